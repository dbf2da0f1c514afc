/*
 * Builds the options screen from GameOptions.Instance.Options. The reader may carry one selected
 * string, either "Category" or "Category / Subcategory". The first pass fills the navigation list
 * with an "All Options" button plus category and subcategory buttons. The second pass fills the
 * container with headings and a slider or toggle for each option that matches the selection.
 * Clicking a navigation button calls SelectCategory, which encodes the choice into a stream and
 * rebuilds everything through OnOpen.
 */
using System.IO;
using UnityEngine.UIElements;
using VoidKingdoms.Game;

public class OptionsMenu : MenuBase<OptionsMenu>
{
	#region Fields

	private VisualElement categoryList;
	private VisualElement optionsContainer;
	private Button closeButton;

	#endregion

	#region MenuBase

	protected override void OnOpen(BinaryReader reader, MagnaliumEngine.Data.SerializationContext ctx)
	{
		string selectedCategory = null;

		// Did we get a category to be selected?
		if (reader != null && reader.BaseStream.Position < reader.BaseStream.Length)
		{
			selectedCategory = reader.ReadString();
		}

		var root = GetComponent<UIDocument>().rootVisualElement;
		categoryList = root.Q<VisualElement>("CategoryList");
		// Both containers are cleared because OnOpen is run again on every category click.
		categoryList.Clear();

		// Create "All options" category button
		AudioButton optionCategoryButton = new AudioButton()
		{
			text = "All Options"
		};
		optionCategoryButton.RegisterCallback<ClickEvent>((ClickEvent click) => SelectCategory());
		optionCategoryButton.AddToClassList("category-option");
		if (selectedCategory == null)
		{
			optionCategoryButton.AddToClassList("current-option");
		}
		categoryList.Add(optionCategoryButton);

		// Create all categories buttons
		string category = null;
		string subCategory = null;
		foreach (Option option in GameOptions.Instance.Options)
		{
			// Create the category button if the category has changed
			if (option.Category != category)
			{
				category = option.Category;
				// The subcategory is reset so each new category always emits its first
				// subcategory, even one whose name matches the last one.
				subCategory = null;
				optionCategoryButton = new AudioButton()
				{
					text = option.Category
				};
				// A foreach variable is fresh on each iteration, so each lambda captures its own
				// option.
				optionCategoryButton.RegisterCallback<ClickEvent>((ClickEvent click) => SelectCategory(option.Category));
				optionCategoryButton.AddToClassList("category-option");
				if (selectedCategory == option.Category)
				{
					optionCategoryButton.AddToClassList("current-option");
				}
				categoryList.Add(optionCategoryButton);
			}

			// Create the subcategory button if the subcategory has changed
			if (option.Subcategory != subCategory)
			{
				subCategory = option.Subcategory;
				optionCategoryButton = new AudioButton()
				{
					text = option.Subcategory
				};
				optionCategoryButton.RegisterCallback<ClickEvent>((ClickEvent click) => SelectCategory(option.Category, option.Subcategory));
				optionCategoryButton.AddToClassList("subcategory-option");
				// The selection string joins category and subcategory with " / ", the same form
				// SelectCategory writes.
				if (selectedCategory == option.Category + " / " + option.Subcategory)
				{
					optionCategoryButton.AddToClassList("current-option");
				}
				categoryList.Add(optionCategoryButton);
			}
		}

		// Create options elements
		optionsContainer = root.Q<VisualElement>("OptionsContainer");
		optionsContainer.Clear();
		category = null;
		subCategory = null;
		foreach (Option option in GameOptions.Instance.Options)
		{
			// An option is kept when nothing is selected or its category or combined pair matches.
			// For example, "Audio" keeps every Audio option, while "Audio / Music" keeps only that
			// subcategory.
			if (selectedCategory != null && selectedCategory != option.Category && selectedCategory != $"{option.Category} / {option.Subcategory}")
			{
				continue;
			}

			// Create the category label if the category has changed
			if (option.Category != category)
			{
				category = option.Category;
				subCategory = null;
				Label categoryLabel = new Label(option.Category);
				categoryLabel.AddToClassList("category-label");
				optionsContainer.Add(categoryLabel);
			}

			// Create the subcategory label if the subcategory has changed
			if (option.Subcategory != subCategory)
			{
				subCategory = option.Subcategory;
				Label subCategoryLabel = new Label(option.Subcategory);
				subCategoryLabel.AddToClassList("subcategory-label");
				optionsContainer.Add(subCategoryLabel);
			}

			// Create the control element for the option
			switch (option)
			{
				case FloatOption floatOption:
					// A missing minimum or maximum defaults to 0 or 1, and a step value becomes
					// the slider's page size.
					Slider slider = new(option.Name, floatOption.MinValue ?? 0, floatOption.MaxValue ?? 1, SliderDirection.Horizontal, 0)
					{
					fill = true,
					showInputField = true,
					value = floatOption.CurrentValue,
					tooltip = option.Description
					};
				if (floatOption.StepValue.HasValue)
				{
					slider.pageSize = floatOption.StepValue.Value;
				}
				slider.RegisterValueChangedCallback((valueChangedEvent) =>
				{
					// Changes are written to the option at once; there is no apply step.
					floatOption.CurrentValue = valueChangedEvent.newValue;
				});
					optionsContainer.Add(slider);
					break;
				case BooleanOption boolOption:
					Toggle toggle = new(option.Name)
					{
						value = boolOption.CurrentValue,
						tooltip = option.Description
					};
					toggle.RegisterValueChangedCallback((valueChangedEvent) =>
					{
						boolOption.CurrentValue = valueChangedEvent.newValue;
					});
					optionsContainer.Add(toggle);
					break;
				default:
					// Any option type other than float or boolean throws and stops the rebuild
					// partway through.
					throw new System.NotImplementedException("There is no settings control element implementation for option: " + option.Name);
			}
		}

		closeButton = root.Q<Button>("CloseButton");
		closeButton.RegisterCallback<ClickEvent>((onClick) => Close());
	}

	#endregion

	#region Methods

	private void SelectCategory(string category = null, string subCategory = null)
	{
		using MemoryStream stream = new MemoryStream();
		using BinaryWriter writer = new BinaryWriter(stream);
		using BinaryReader reader = new BinaryReader(stream);
		// If both arguments are empty nothing is written, so the reader finds an empty stream and
		// "All Options" is selected.
		if (string.IsNullOrEmpty(subCategory))
		{
			if (!string.IsNullOrEmpty(category))
			{
				writer.Write(category);
			}
		}
		else
		{
			writer.Write(category + " / " + subCategory);
		}
		// The writer and reader share one stream, so it is rewound before OnOpen reads the
		// length-prefixed string back with ReadString.
		stream.Position = 0;
		// OnOpen is called directly rather than through Open, so the menu stays active and only
		// its content is rebuilt.
		OnOpen(reader, MagnaliumEngine.Data.SerializationContext.Copy);
	}

	#endregion
}
