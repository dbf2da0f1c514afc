/*
 * Runs the character creation menu that the server opens. OnOpen reads the avatar options, the sex
 * buttons rebuild one dropdown per layer, and the color sliders come from
 * Avatar.PlayerChosenColors. Every change schedules a debounced preview download. Continue sends
 * the sex and the assembled Avatar, and any other close logs the client out. OnOpen must run
 * before a sex button is used, because OnSexSelected filters avatarOptions.
 */
using MagnaliumEngine.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UIElements;
using VoidKingdoms.Game;

public class CreateCharacterMenuGui : MenuBase<CreateCharacterMenuGui>
{
	[SerializeField] private AssetLoader assetLoader;

	private VisualElement root;
	private Button maleButton;
	private Button femaleButton;
	private VisualElement layerOptionsContainer;
	private VisualElement colorOptionsContainer;
	private VisualElement avatarPreviewImage;

	private List<AvatarOption> avatarOptions;
	private Dictionary<string, AvatarLayerInput> avatarLayerInputs;
	private Dictionary<string, AvatarColorInput> avatarColorInputs;

	private Button cancelButton;
	private Button randomizeButton;
	private Button continueButton;

	private Sex selectedSex;
	/// <summary>
	/// Set while a create request is in flight or after it succeeds, so OnClosed skips the logout;
	/// OnEnable resets it.
	/// </summary>
	private bool continuing;
	/// <summary>
	/// Belongs to the only preview update still allowed to finish, because each new update cancels
	/// the one before it.
	/// </summary>
	private CancellationTokenSource updateAvatarTokenSource;

	private void OnEnable()
	{
		root = GetComponent<UIDocument>().rootVisualElement;

		maleButton = root.Q<Button>("MaleButton");
		maleButton.RegisterCallback<ClickEvent>(click => OnSexSelected(Sex.Male));
		femaleButton = root.Q<Button>("FemaleButton");
		femaleButton.RegisterCallback<ClickEvent>(click => OnSexSelected(Sex.Female));

		layerOptionsContainer = root.Q<VisualElement>("LayerOptionsContainer");
		colorOptionsContainer = root.Q<VisualElement>("ColorOptionsContainer");
		avatarPreviewImage = root.Q<VisualElement>("AvatarPreviewImage");

		colorOptionsContainer.Clear();
		avatarColorInputs = new Dictionary<string, AvatarColorInput>();
		// Color inputs are built once per enable from a fixed list and keyed by ColorId, unlike
		// the layer inputs, which depend on the server's options and the chosen sex.
		foreach (AvatarColor color in Avatar.PlayerChosenColors)
		{
			var avatarColorInputElement = new AvatarColorInput(color.ColorId, color.MinH, color.MaxH, color.MinS, color.MaxS, color.MinL, color.MaxL);
			avatarColorInputs[color.ColorId] = avatarColorInputElement;
			avatarColorInputElement.ColorChanged += UpdateAvatarPreview;
			colorOptionsContainer.Add(avatarColorInputElement);
		}

		cancelButton = root.Q<Button>("CancelButton");
		cancelButton.RegisterCallback<ClickEvent>(click => Close());

		randomizeButton = root.Q<Button>("RandomizeButton");
		randomizeButton.RegisterCallback<ClickEvent>(click =>
		{
			RandomizeAll();
			UpdateAvatarPreview();
		});

		continueButton = root.Q<Button>("ContinueButton");
		continueButton.RegisterCallback<ClickEvent>(async click =>
		{
			continuing = true;
			try
			{
				// The payload is one byte for the sex followed by the serialized avatar, in that
				// order.
				await VKClient.SendCommand("RequestCreateCharacter", writer =>
				{
					// @Volatile
					writer.Write((byte)selectedSex);
					GetAvatar().Serialize(writer, VKClient.TransmitToServerContext);
				});
			}
			catch (Exception e)
			{
				// The request failed, so the menu stays open and a later cancel still logs out.
				continuing = false;
				Debug.LogError("Could not create the character: " + e.Message);
				return;
			}
			// Reached only after the send succeeds, while continuing is still true, so OnClosed
			// does not log out.
			Close();
		});
		continuing = false;
	}

	protected override void OnOpen(BinaryReader reader, SerializationContext ctx)
	{
		// The server opens the menu on us, and sends the avatar options
		int avatarOptionCount = reader.ReadInt32();
		// The stream holds an Int32 count followed by that many serialized AvatarOption records.
		avatarOptions = new List<AvatarOption>(avatarOptionCount);
		for (int i = 0; i < avatarOptionCount; ++i)
		{
			var avatarOption = new AvatarOption();
			avatarOption.Deserialize(reader, ctx);
			avatarOptions.Add(avatarOption);
		}

		// Male is the default. This builds and randomizes the layer inputs and starts a preview,
		// and then the colors are randomized as well.
		OnSexSelected(Sex.Male);
		RandomizeColors();
	}

	protected override void OnClosed()
	{
		// If we close the menu without hitting Continue, log out
		if (continuing)
			return;

		VKClient.LogOut();
	}

	private void RandomizeLayers()
	{
		foreach (var layerInput in avatarLayerInputs.Values)
		{
			layerInput.Randomize();
		}
	}

	private void RandomizeColors()
	{
		foreach (var colorInput in avatarColorInputs.Values)
			colorInput.Randomize();
	}

	private void RandomizeAll()
	{
		RandomizeLayers();
		RandomizeColors();
	}

	private void OnSexSelected(Sex sex)
	{
		selectedSex = sex;

		layerOptionsContainer.Clear();
		avatarLayerInputs = new Dictionary<string, AvatarLayerInput>();

		// Options marked Sex.Both appear for both sexes.
		var options = avatarOptions.Where(o => o.Sex == Sex.Both || o.Sex == sex);
		var layerOptions = options.GroupBy(o => o.LayerId);
		foreach (var layerOption in layerOptions)
		{
			var layerId = layerOption.Key;
			// If two options in one layer share a Name, the one that comes later in description
			// order overwrites the earlier entry.
			var layerInputSelectionDescriptions = new Dictionary<string, string>(layerOption.Count());
			foreach (var option in layerOption.OrderBy(o => o.Description))
				layerInputSelectionDescriptions[option.Name] = option.Description;

			var layerInputElement = new AvatarLayerInput(layerId, layerInputSelectionDescriptions);
			avatarLayerInputs[layerId] = layerInputElement;
			layerInputElement.LayerChanged += UpdateAvatarPreview;
			layerOptionsContainer.Add(layerInputElement);
		}

		// Rebuilt dropdowns start at index 0, so the layers are randomized to give a fresh pick
		// for the new sex.
		RandomizeLayers();
		UpdateAvatarPreview();
	}

	private void UpdateAvatarPreview()
	{
		// Randomizing fires one change for each slider and dropdown. Cancelling the previous token
		// here means a burst of calls ends in a single download, the last one.
		updateAvatarTokenSource?.Cancel();
		updateAvatarTokenSource = new CancellationTokenSource();
		StartCoroutine(UpdateAvatarPreviewAsync(updateAvatarTokenSource.Token));
	}

	private async Awaitable UpdateAvatarPreviewAsync(CancellationToken token)
	{
		// Add an artificial delay while all of the UI updates happen
		await Awaitable.WaitForSecondsAsync(0.1f);
		// Checked after the 0.1 s wait, so only a call that was not replaced during that wait goes
		// on to build the URL.
		if (token.IsCancellationRequested)
			return;

		Avatar avatar = GetAvatar();
		string avatarUrl = VKClient.GetAvatarUrl(size: 512, sex: selectedSex, avatar);
		Texture2D image = await assetLoader.DownloadTextureAsync(avatarUrl);
		// Checked again after the download, so a slower earlier request cannot overwrite a newer
		// preview.
		if (token.IsCancellationRequested)
			return;

		avatarPreviewImage.style.backgroundImage = image;
	}

	private Avatar GetAvatar()
	{
		var avatar = new Avatar();

		foreach ((string layerId, AvatarLayerInput input) in avatarLayerInputs)
		{
			avatar.Layers[layerId] = input.SelectedOptionName;
		}

		foreach ((string colorId, AvatarColorInput input) in avatarColorInputs)
		{
			avatar.Colors[colorId] = input.SelectedColor;
		}

		return avatar;
	}

	private void RequestCreateCharacter()
	{

	}
}
