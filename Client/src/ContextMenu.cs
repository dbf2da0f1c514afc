using MagnaliumEngine.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Right-click options menu; options are rebuilt from a ContextMenuData each time it is displayed
/// and any mouse leave or click closes it.
/// </summary>
public class ContextMenu : MenuBase<ContextMenu>
{
	[SerializeField] private SelectionManager selectionManager;

	private VisualElement optionsContainer;

	private void OnEnable()
	{
		// Close the window when the mouse leaves it.
		optionsContainer = Q<VisualElement>("OptionsContainer");
		optionsContainer.RegisterCallback<MouseLeaveEvent>(ev => ClearAndClose());
	}

	protected override void OnOpen(BinaryReader reader, SerializationContext ctx = null)
	{
	}

	/// <summary>
	/// Spawns context menu options based on the given <see cref="ContextMenuData"/>.
	/// </summary>
	public void DisplayContextMenu(ContextMenuData contextMenu)
	{
		Clear();

		// A null or empty menu leaves the container cleared and hidden but does not close the
		// window.
		if (contextMenu == null || !contextMenu.Options.Any())
		{
			Debug.LogWarning("No context menu options to display.");
			return;
		}

		// Create the buttons for the options
		foreach (var option in contextMenu.Options)
		{
			var button = new AudioButton()
			{
				text = option.Label,
			};
			button.AddToClassList("button-wide");
			button.AddToClassList("flex");
			button.RegisterCallback<ClickEvent>(async e =>
			{
				// The menu is closed before the option's task runs, so a slow or failing option
				// never leaves stale buttons on screen.
				ClearAndClose();
				await option.Selected();
			});
			optionsContainer.Add(button);
		}

		// Position the menu at the mouse position, with some padding
		optionsContainer.style.left = Input.mousePosition.x / GetComponent<UIDocument>().panelSettings.scale - 8f;
		optionsContainer.style.top = (Screen.height - Input.mousePosition.y) / GetComponent<UIDocument>().panelSettings.scale - 8f;
		// The 8 unit offset places the cursor inside the menu, so the mouse leave callback does
		// not fire before the user has reached it.
		optionsContainer.style.visibility = Visibility.Visible;
	}


	/// <summary>
	/// Removes all children of the <see cref="optionsContainer"/> and sets its visibility to <see cref="Visibility.Hidden"/>
	/// </summary>
	public void Clear()
	{
		optionsContainer.Clear();
		optionsContainer.style.visibility = Visibility.Hidden;
	}

	/// <summary>
	/// Clears out the menu and closes it
	/// </summary>
	public void ClearAndClose()
	{
		Clear();
		Close();
	}
}

/// <summary>
/// Contains the pixel position where the menu generally should appear, aand a collection of <see cref="ContextMenuOption"/>
/// to display in the menu. Also has a Target to query for context-relevant options.
/// </summary>
public class ContextMenuData
{
	public Vector3 ReferencePosition { get; set; }
	public ISelectable Target { get; set; }
	public List<ContextMenuOption> Options { get; }

	/// <summary>
	/// ReferencePosition defaults to Vector3.zero because a nullable default can't be a
	/// non-constant Vector3.
	/// </summary>
	public ContextMenuData(Vector3? referencePosition = null, ISelectable target = null)
	{
		ReferencePosition = referencePosition ?? Vector3.zero;
		Target = target;
		Options = new List<ContextMenuOption>();
	}

	/// <summary>
	/// Inserts the given <see cref="ContextMenuOption"/> at the end of the list, or the given index if one is specified.
	/// </summary>
	public ContextMenuData AddOption(ContextMenuOption option, int? atIndex = null)
	{
		// An out-of-range index is clamped rather than thrown: below zero inserts first, above
		// Count appends. With 3 options, index 10 becomes 3.
		if (atIndex != null)
		{
			if (atIndex < 0)
				atIndex = 0;
			else if (atIndex > Options.Count)
				atIndex = Options.Count;
			Options.Insert(atIndex.Value, option);
		}
		else
		{
			Options.Add(option);
		}
		return this;
	}

	public ContextMenuData AddOption(string actionIcon, string label, Func<Task> selected, int? atIndex = null)
	{
		var newOption = new ContextMenuOption(actionIcon, label, selected);
		AddOption(newOption, atIndex);
		return this;
	}
}

public class ContextMenuOption
{
	public string ActionIcon { get; set; }
	public string Label { get; set; }
	public Func<Task> Selected { get; set; }

	public ContextMenuOption(string actionIcon, string label, Func<Task> selected)
	{
		ActionIcon = actionIcon;
		Label = label;
		Selected = selected;
	}
}
