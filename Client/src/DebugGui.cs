/*
 * Runs a debug panel that shows the current world, stats from the latest world update, the control
 * unit and a running log of debug messages. OnEnable looks up the labels, fills their first text
 * and subscribes to the client's world, control unit and log events. OnDisable removes those same
 * handlers. Each logged message is appended to the log label, and the scroll view is moved to the
 * bottom one frame later.
 */
using System;
using MagnaliumEngine;
using UnityEngine.UIElements;
using VoidKingdoms.Game;
using VoidKingdoms.Net.Commands;

public class DebugGui : SingletonGui<DebugGui>
{
	private Label worldInfoLabel;

	private Label worldUpdateStatsLabel;

	private Label controlUnitInfoLabel;

	private ScrollView debugScrollView;

	private Label debugLogLabel;

	/// <summary>
	/// The labels are looked up before anything writes to them, and the events are subscribed last,
	/// so a handler that fires finds its labels already set.
	/// </summary>
	private void OnEnable()
	{
		worldInfoLabel = Q<Label>("WorldInfoLabel");
		worldUpdateStatsLabel = Q<Label>("WorldUpdateStatsLabel");
		controlUnitInfoLabel = Q<Label>("ControlUnitInfoLabel");
		debugScrollView = Q<ScrollView>("DebugScrollView");
		debugLogLabel = Q<Label>("DebugLogLabel");

		UpdateWorldInfoLabel(VKClient.Client.World);
		worldUpdateStatsLabel.text = "";
		controlUnitInfoLabel.text = "";
		debugLogLabel.text = "";

		VKClient.Client.WorldChanged += OnWorldChanged;
		VKClient.Client.WorldUpdated += OnWorldUpdated;
		VKClient.Client.ControlUnitChanged += OnControlUnitChanged;
		Debug.MessageLogged += OnDebugMessageLogged;
	}

	/// <summary>
	/// These are the same four handlers OnEnable added, so a hidden panel stops receiving client
	/// and log events.
	/// </summary>
	private void OnDisable()
	{
		VKClient.Client.WorldChanged -= OnWorldChanged;
		VKClient.Client.WorldUpdated -= OnWorldUpdated;
		VKClient.Client.ControlUnitChanged -= OnControlUnitChanged;
		Debug.MessageLogged -= OnDebugMessageLogged;
	}

	public override void OnEscape()
	{
		Hide();
	}

	private void OnWorldChanged(WorldChangedEventArgs args)
	{
		UpdateWorldInfoLabel(args.CurrentWorld);
	}

	private void UpdateWorldInfoLabel(World world)
	{
		if (world == null)
		{
			worldInfoLabel.text = "World: None";
			return;
		}

		// For example, a world named "Arena" with a 64 by 32 grid shows "World: Arena" on one line
		// and "Grid Size: 64x32" on the next.
		worldInfoLabel.text = $"World: {world.Name}\r\nGrid Size: {world.Grid.Width}x{world.Grid.Length}";
	}

	private void OnWorldUpdated(WorldUpdate update)
	{
		worldUpdateStatsLabel.text = $"{DateTime.UtcNow.TimeOfDay:g}\r\nNet Events: {update.NetEvents.Count}\r\nGhosted Objects: {update.GhostedObjects.Count}";

		// The control unit text is rebuilt on every world update, so the position and ghost state
		// follow each update from the server.
		var controlUnit = VKClient.Client.GetControlUnit();

		if (controlUnit == null)
		{
			controlUnitInfoLabel.text = "[No control unit]";
			return;
		}

		controlUnitInfoLabel.text = $"Control Unit: {controlUnit.Name} ({controlUnit.Id})\r\n" + 
									$"Position: {controlUnit.Position}\r\n" +
									$"Ghosted: {controlUnit.Ghosted}";
	}

	private void OnControlUnitChanged(EntityId? previousControlUnitId, EntityId? controlUnitId)
	{
		UpdateControlUnitInfo();
	}

	private void UpdateControlUnitInfo()
	{
		var controlUnit = VKClient.Client.GetControlUnit();
	}

	private void OnDebugMessageLogged(object sender, DebugMessage e)
	{
		// The log only grows, and each message is added after a newline, so the text starts with
		// an empty line.
		debugLogLabel.text += "\n" + e.Text;
		StartCoroutine(ScrollToBottomAsync());
	}

	private async UnityEngine.Awaitable ScrollToBottomAsync()
	{
		// Waiting one frame lets layout include the new text. Content max minus viewport size puts
		// the content's bottom at the viewport's bottom: a content max y of 500 and a viewport
		// height of 200 give an offset y of 300.
		await UnityEngine.Awaitable.NextFrameAsync();
		debugScrollView.scrollOffset = debugScrollView.contentContainer.layout.max - debugScrollView.contentViewport.layout.size;
	}
}
