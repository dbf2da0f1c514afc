/*
 * Stores a colour as three bytes, builds one from hue, saturation and lightness, and writes or
 * reads it as three bytes in R, G, B order.
 */
using System;
using System.IO;

namespace MagnaliumEngine.Data;

/// <summary>
/// A colour of three 8-bit channels.
/// </summary>
public struct ColorRgb24
{
    public byte R;
    public byte G;
    public byte B;

    public ColorRgb24(byte r, byte g, byte b)
    {
        R = r;
        G = g;
        B = b;
    }

    /// <summary>
    /// Hue, saturation and lightness each run from 0 to 1.
    /// </summary>
    public static ColorRgb24 FromHsl(float h, float s, float l)
    {
        // Wraps the hue into 0 to 1 even when it is negative: -0.25 becomes 0.75.
        h = (h % 1f + 1f) % 1f;
        s = Math.Clamp(s, 0f, 1f);
        l = Math.Clamp(l, 0f, 1f);

        // For example, l 0.5 and s 1 give q 1 and p 0. Hue 0 then yields red 255, green 0 and blue
        // 0.
        float q = l < 0.5f ? l * (1f + s) : l + s - l * s;
        float p = 2f * l - q;

        return new ColorRgb24(ToByte(HueToRgb(p, q, h + 1f / 3f)), ToByte(HueToRgb(p, q, h)), ToByte(HueToRgb(p, q, h - 1f / 3f)));
    }

    static float HueToRgb(float p, float q, float t)
    {
        if (t < 0f) t += 1f;
        if (t > 1f) t -= 1f;
        if (t < 1f / 6f) return p + (q - p) * 6f * t;
        if (t < 1f / 2f) return q;
        if (t < 2f / 3f) return p + (q - p) * (2f / 3f - t) * 6f;
        return p;
    }

    /// <summary>
    /// The value is clamped before scaling so the rounded result stays within 0 to 255.
    /// </summary>
    static byte ToByte(float value) => (byte)MathF.Round(Math.Clamp(value, 0f, 1f) * 255f);

    public void Serialize(BinaryWriter writer)
    {
        writer.Write(R);
        writer.Write(G);
        writer.Write(B);
    }

    public static ColorRgb24 Deserialize(BinaryReader reader) => new(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
}
