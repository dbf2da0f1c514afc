/*
 * Defines settings that carry a category, subcategory, name and description and keep a typed
 * current value. That value is persisted to PlayerPrefs under a key built from the three names.
 * TypedOption creates concrete options through New, and every assignment raises ValueChanged and
 * then saves. The int, float and bool subclasses differ only in how they read and write
 * PlayerPrefs.
 */
using System;
using UnityEngine;

public abstract class Option
{
    public string Category { get; protected set; }
    public string Subcategory { get; protected set; }
    public string Name { get; protected set; }
    public string Description { get; protected set; }

    /// <summary>
    /// For example "Game / Camera / Field of View".
    /// </summary>
    public string PlayerPrefsKey => Category + " / " + Subcategory + " / " + Name;

    public abstract void SavePreference();
    public abstract void LoadPreference();
}

/// <summary>
/// T2 is the concrete subclass itself, so New can construct it and fluent calls such as Min return
/// the concrete type.
/// </summary>
public abstract class TypedOption<T, T2> : Option where T2 : TypedOption<T, T2>, new()
{
    private T currentValue;
    public T CurrentValue
    {
        get => currentValue;
        set
        {
            // Order is store, notify, then save; the save runs even when the value is unchanged.
            currentValue = value;
            ValueChanged?.Invoke(value);
            SavePreference();
        }
    }

    public T InitialValue { get; private set; }

    public event Action<T> ValueChanged;

    public static T2 New(string category, string subCategory, string name, string description, T initialValue, Action<T> onValueChanged)
    {
        // Sets the field rather than CurrentValue, so construction neither fires ValueChanged nor
        // writes PlayerPrefs.
        var option = new T2()
        {
            Category = category,
            Subcategory = subCategory,
            Name = name,
            Description = description,
            currentValue = initialValue,
            InitialValue = initialValue
        };

        option.ValueChanged += onValueChanged;
        return option;
    }
}

public class IntOption : TypedOption<int, IntOption>
{
    public override void LoadPreference()
    {
        CurrentValue = PlayerPrefs.GetInt(PlayerPrefsKey, InitialValue);
    }

    public override void SavePreference() => PlayerPrefs.SetInt(PlayerPrefsKey, CurrentValue);
}

public class FloatOption : TypedOption<float, FloatOption>
{
    public float? MinValue { get; private set; }
    public float? MaxValue { get; private set; }
    public float? StepValue { get; private set; }

    public override void LoadPreference()
    {
        CurrentValue = PlayerPrefs.GetFloat(PlayerPrefsKey, InitialValue);
    }

    public override void SavePreference() => PlayerPrefs.SetFloat(PlayerPrefsKey, CurrentValue);

    /// <summary>
    /// These bounds are only stored for callers to read; nothing in this class constrains
    /// CurrentValue with them.
    /// </summary>
    public FloatOption Min(float? minValue)
    {
        MinValue = minValue;
        return this;
    }
    public FloatOption Max(float? maxValue)
    {
        MaxValue = maxValue;
        return this;
    }
    public FloatOption Step(float? step)
    {
        StepValue = step;
        return this;
    }
}

public class BooleanOption : TypedOption<bool, BooleanOption>
{
    public override void LoadPreference()
    {
        // Stored as 1 or 0; any positive stored integer reads as true.
        CurrentValue = PlayerPrefs.GetInt(PlayerPrefsKey, InitialValue ? 1 : 0) > 0;
    }

    public override void SavePreference() => PlayerPrefs.SetInt(PlayerPrefsKey, CurrentValue ? 1 : 0);
}
