// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Globalization;

namespace UnityEngine.UIElements
{
	public enum Visibility
	{
		Visible,
		Hidden
	}

	public enum DisplayStyle
	{
		Flex,
		None
	}

	public enum StyleKeyword
	{
		Undefined,
		Null,
		Auto,
		None,
		Initial
	}

	public enum LengthUnit
	{
		Pixel,
		Percent
	}

	/// <summary>
	/// The inline style of an element, as plain values; unset values have the Null keyword.
	/// </summary>
	public interface IStyle
	{
		/// <summary>
		/// Only these eight properties exist here. Unity's IStyle also has margins, padding,
		/// borders, colors, fonts, flex settings and many others.
		/// </summary>
		StyleLength left { get; set; }
		StyleLength top { get; set; }
		StyleLength width { get; set; }
		StyleLength height { get; set; }
		StyleFloat opacity { get; set; }
		StyleEnum<Visibility> visibility { get; set; }
		StyleEnum<DisplayStyle> display { get; set; }
		StyleBackground backgroundImage { get; set; }
	}

	internal sealed class InlineStyle : IStyle
	{
		public StyleLength left { get; set; } = StyleKeyword.Null;
		public StyleLength top { get; set; } = StyleKeyword.Null;
		public StyleLength width { get; set; } = StyleKeyword.Null;
		public StyleLength height { get; set; } = StyleKeyword.Null;
		public StyleFloat opacity { get; set; } = StyleKeyword.Null;
		public StyleEnum<Visibility> visibility { get; set; } = StyleKeyword.Null;
		public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;
		public StyleBackground backgroundImage { get; set; } = StyleKeyword.Null;

		/// <summary>
		/// Reads a UXML style attribute such as "width: 50%; display: none"; other properties are ignored.
		/// </summary>
		internal void Parse(string text)
		{
			// backgroundImage is never filled from the attribute, although IStyle has it. Unity
			// reads background-image and any other USS property written in a UXML style attribute.
			foreach (string declaration in text.Split(';'))
			{
				int colon = declaration.IndexOf(':');
				if (colon < 0)
					continue;
				string property = declaration.Substring(0, colon).Trim();
				string value = declaration.Substring(colon + 1).Trim();
				switch (property)
				{
					case "left": left = ParseLength(value); break;
					case "top": top = ParseLength(value); break;
					case "width": width = ParseLength(value); break;
					case "height": height = ParseLength(value); break;
					case "opacity":
						if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
							opacity = number;
						break;
					case "display": display = value == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
					case "visibility": visibility = value == "hidden" ? Visibility.Hidden : Visibility.Visible; break;
				}
			}
		}

		private static StyleLength ParseLength(string value)
		{
			if (value == "auto")
				return StyleKeyword.Auto;
			bool percent = value.EndsWith("%", StringComparison.Ordinal);
			string number = percent ? value.TrimEnd('%') : value.EndsWith("px", StringComparison.Ordinal) ? value.Substring(0, value.Length - 2) : value;
			if (!float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out float amount))
				return StyleKeyword.Null;
			return new Length(amount, percent ? LengthUnit.Percent : LengthUnit.Pixel);
		}
	}

	public struct Length
	{
		public Length(float value, LengthUnit unit = LengthUnit.Pixel)
		{
			this.value = value;
			this.unit = unit;
		}

		public float value { get; set; }
		public LengthUnit unit { get; set; }

		public static Length Percent(float value) => new Length(value, LengthUnit.Percent);

		public static implicit operator Length(float value) => new Length(value);

		public override string ToString() => unit == LengthUnit.Percent ? value.ToString(CultureInfo.InvariantCulture) + "%" : value.ToString(CultureInfo.InvariantCulture) + "px";
	}

	public struct StyleLength
	{
		public StyleLength(Length v)
		{
			value = v;
			keyword = StyleKeyword.Undefined;
		}

		public StyleLength(StyleKeyword keyword)
		{
			value = default;
			this.keyword = keyword;
		}

		public Length value { get; set; }
		public StyleKeyword keyword { get; set; }

		public static implicit operator StyleLength(float v) => new StyleLength(new Length(v));
		public static implicit operator StyleLength(Length v) => new StyleLength(v);
		public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength(keyword);

		public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
	}

	public struct StyleFloat
	{
		public StyleFloat(float v)
		{
			value = v;
			keyword = StyleKeyword.Undefined;
		}

		public StyleFloat(StyleKeyword keyword)
		{
			value = 0f;
			this.keyword = keyword;
		}

		public float value { get; set; }
		public StyleKeyword keyword { get; set; }

		public static implicit operator StyleFloat(float v) => new StyleFloat(v);
		public static implicit operator StyleFloat(StyleKeyword keyword) => new StyleFloat(keyword);
	}

	public struct StyleEnum<T> where T : struct, IConvertible
	{
		public StyleEnum(T v)
		{
			value = v;
			keyword = StyleKeyword.Undefined;
		}

		public StyleEnum(StyleKeyword keyword)
		{
			value = default;
			this.keyword = keyword;
		}

		public T value { get; set; }
		public StyleKeyword keyword { get; set; }

		public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
		public static implicit operator StyleEnum<T>(StyleKeyword keyword) => new StyleEnum<T>(keyword);
	}

	/// <summary>
	/// An image for a background: a texture, a sprite or a render texture.
	/// </summary>
	public struct Background
	{
		/// <summary>
		/// Unity's Background also has a vectorImage source, which this stub lacks.
		/// </summary>
		public Texture2D texture { get; set; }
		public Sprite sprite { get; set; }
		public RenderTexture renderTexture { get; set; }

		public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
		public static Background FromSprite(Sprite s) => new Background { sprite = s };
		public static Background FromRenderTexture(RenderTexture rt) => new Background { renderTexture = rt };
	}

	public struct StyleBackground
	{
		public StyleBackground(Background v)
		{
			value = v;
			keyword = StyleKeyword.Undefined;
		}

		public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v))
		{
		}

		public StyleBackground(Sprite v) : this(Background.FromSprite(v))
		{
		}

		public StyleBackground(StyleKeyword keyword)
		{
			value = default;
			this.keyword = keyword;
		}

		public Background value { get; set; }
		public StyleKeyword keyword { get; set; }

		public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
		public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);
		public static implicit operator StyleBackground(StyleKeyword keyword) => new StyleBackground(keyword);
	}
}
