/*
 * Wraps one public instance property or field with reflection-based get and set delegates, a text
 * parser for a few simple types, and display and validation data read from its data-annotation
 * attributes. GetMemberAccessors builds one accessor for each public instance property or field of
 * a type, and GetMemberAccessor builds one for a single member by name. SetValue stays null for a
 * property with no public setter. ParseValue stays null when SetValue is null or the member type
 * is not string, int, float, bool, TimeSpan or an enum.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace MagnaliumEngine.Data;

/// <summary>
/// Defines a member accessor used to interact with a member and its value on a given object.
/// </summary>
public class MemberAccessor
{
    public string Name { get; private set; }
    public Type Type { get; private set; }
    public Func<object, object> GetValue { get; private set; }
    public Action<object, object> SetValue { get; private set; } 
    public Func<string, object> ParseValue { get; private set; }

    public DisplayAttribute? Display { get; private set; }
    public string DisplayName => Display?.Name ?? Name;
    public string? Description => Display?.Description;

    public DisplayFormatAttribute? Format { get; private set; }

    public int? MinLength { get; private set; }
    public int? MaxLength { get; private set; }

    public float? MinValue { get; private set; }
    public float? MaxValue { get; private set; }

    public MemberAccessor(MemberInfo memberInfo)
    {
        Name = memberInfo.Name;

        if (memberInfo is PropertyInfo propInfo)
        {
            Type = propInfo.PropertyType;

            GetValue = propInfo.GetValue;

            // Passing false returns only a public setter, so get-only properties and properties
            // with a private setter stay without SetValue.
            var setMethod = propInfo.GetSetMethod(false);

            if (setMethod != null)
                SetValue = (o, v) => setMethod.Invoke(o, new[] { v });
        }

        else if (memberInfo is FieldInfo fieldInfo)
        {
            Type = fieldInfo.FieldType;

            GetValue = fieldInfo.GetValue;
            SetValue = fieldInfo.SetValue;
        }

        else
            throw new ArgumentException($"MemberInfo type not supported: {memberInfo.GetType().Name}", nameof(memberInfo));

        if (SetValue is not null)
        {
            if (Type == typeof(string))
                ParseValue = str => str;

            else if (Type == typeof(int))
                ParseValue = str => int.Parse(str);

            else if (Type == typeof(float))
                ParseValue = str => float.Parse(str);

            else if (Type == typeof(bool))
                ParseValue = str => str == "1";

            else if (Type == typeof(TimeSpan))
                ParseValue = str => TimeSpan.Parse(str);

            else if (Type.IsEnum)
                ParseValue = str => Enum.Parse(Type, str);
        }

        Display = memberInfo.GetCustomAttribute<DisplayAttribute>();
        Format = memberInfo.GetCustomAttribute<DisplayFormatAttribute>();

        MinLength = memberInfo.GetCustomAttribute<MinLengthAttribute>()?.Length;
        MaxLength = memberInfo.GetCustomAttribute<MaxLengthAttribute>()?.Length;

        var rangeAttribute = memberInfo.GetCustomAttribute<RangeAttribute>();

        // Bounds given as int or double are converted. A range declared with a type and string
        // bounds stores strings, so both values become null. A double bound such as
        // double.MaxValue becomes infinity when cast to float.
        MinValue = ToRangeValue(rangeAttribute?.Minimum);
        MaxValue = ToRangeValue(rangeAttribute?.Maximum);
    }

    static float? ToRangeValue(object? value) => value switch
    {
        float f => f,
        int i => (float?)i,
        double d => (float?)d,
        _ => null
    };

    /// <summary>
    /// A direct cast, so a wrong type throws InvalidCastException and a null value throws when T is
    /// a value type.
    /// </summary>
    public T RequireValue<T>(object obj) =>
        (T)GetValue(obj);

    public string? FormatValue(object? value)
    {
        // Without a format string this falls back to ToString, and a null value gives null.
        if (string.IsNullOrWhiteSpace(Format?.DataFormatString))
            return value?.ToString();

        // With a format string of "{0:F2}" and a value of 1.5, this returns "1.50".
        return string.Format(Format!.DataFormatString!, value);
    }

    public static MemberAccessor[] GetMemberAccessors(Type type) =>
        (from member in type.GetMembers(BindingFlags.Instance | BindingFlags.Public)
         where member is PropertyInfo or FieldInfo
         select new MemberAccessor(member)).ToArray();

    public static MemberAccessor? GetMemberAccessor(Type type, string memberName)
    {
        var results = type.GetMember(memberName, MemberTypes.Field | MemberTypes.Property, BindingFlags.Instance | BindingFlags.Public);
        // Only the first match is wrapped, and the name lookup is case-sensitive.
        return results.Length == 0 ? null : new MemberAccessor(results[0]);
    }
}
