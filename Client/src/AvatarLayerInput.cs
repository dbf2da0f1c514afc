/*
 * Shows one avatar layer as a labelled dropdown whose visible choices are descriptions, while the
 * selection is reported by option name. Names and descriptions are matched by position, and every
 * dropdown change raises LayerChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class AvatarLayerInput : VisualElement
{
	private readonly Label label;
	private readonly string[] optionNames;
	private readonly DropdownField dropdownField;

	public string SelectedOptionName
	{
		get
		{
			if (dropdownField.index < 0)
				return null;
			return optionNames[dropdownField.index];
		}
	}

	public event Action LayerChanged;

	public AvatarLayerInput()
	{
		// This constructor is used by the UI Builder, we can set everything up later in code
	}

	public AvatarLayerInput(string labelText, Dictionary<string, string> optionNameDescriptions)
	{
		label = new Label(labelText);
		Add(label);

		// Keys and the key/value pairs of one dictionary enumerate in the same order, so
		// choices[i] added below is the description of optionNames[i].
		optionNames = optionNameDescriptions.Keys.ToArray();

		dropdownField = new DropdownField(string.Empty);
		dropdownField.RegisterValueChangedCallback(change => LayerChanged?.Invoke());
		foreach (var nameDescription in optionNameDescriptions)
		{
			dropdownField.choices.Add(nameDescription.Value);
		}
		if (dropdownField.choices.Count > 0)
			dropdownField.index = 0;

		Add(dropdownField);
	}

	public void Randomize()
	{
		dropdownField.index = UnityEngine.Random.Range(0, dropdownField.choices.Count);
	}


}
