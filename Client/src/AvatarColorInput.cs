/*
 * Lets the player pick one avatar color with three sliders for hue, saturation and lightness, each
 * held to the range passed to the constructor. Reading SelectedColor turns the current slider
 * values into RGB through ColorRgb24.FromHsl. Any slider change raises ColorChanged with no
 * arguments, so listeners read the color again themselves.
 */
using MagnaliumEngine.Data;
using System;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class AvatarColorInput : VisualElement
{
	private readonly Label label;
	private readonly Slider hueSlider;
	private readonly Slider saturationSlider;
	private readonly Slider lightnessSlider;

	public ColorRgb24 SelectedColor
	{
		get
		{
			var hue = hueSlider.value;
			var sat = saturationSlider.value;
			var lit = lightnessSlider.value;
			var color = ColorRgb24.FromHsl(hue, sat, lit);

			Debug.Log($"Getting selected {label.text} color: hsl({hue}, {sat}, {lit}) => rgb({color.R}, {color.G}, {color.B});");

			return color;
		}
	}

	public event Action ColorChanged;

	public AvatarColorInput()
	{
		// This constructor is used by the UI Builder, we'll just set everything up later in code
	}

	/// <summary>
	/// Each min/max pair becomes one slider's lowValue and highValue, and Randomize later reads
	/// these back as its bounds.
	/// </summary>
	public AvatarColorInput(string labelText, float minH, float maxH, float minS, float maxS, float minL, float maxL)
	{
		label = new Label(labelText);
		Add(label);

		hueSlider = new Slider(string.Empty, minH, maxH);
		hueSlider.RegisterValueChangedCallback(change => ColorChanged?.Invoke());
		Add(hueSlider);

		saturationSlider = new Slider(string.Empty, minS, maxS);
		saturationSlider.RegisterValueChangedCallback(change => ColorChanged?.Invoke());
		Add(saturationSlider);

		lightnessSlider = new Slider(string.Empty, minL, maxL);
		lightnessSlider.RegisterValueChangedCallback(change => ColorChanged?.Invoke());
		Add(lightnessSlider);
	}

	public void Randomize()
	{
		// Each assignment goes through the slider's value setter, so a change made here raises
		// ColorChanged just as a drag by the user would.
		hueSlider.value = UnityEngine.Random.Range(hueSlider.lowValue, hueSlider.highValue);
		saturationSlider.value = UnityEngine.Random.Range(saturationSlider.lowValue, saturationSlider.highValue);
		lightnessSlider.value = UnityEngine.Random.Range(lightnessSlider.lowValue, lightnessSlider.highValue);
	}
}
