// Stand-in for the FastNoiseLite noise library (no package serves it here), written from its one
// caller, MagnaliumEngine.Noise: seeded 2-D gradient (Perlin-style) noise in about -1..1.
using System;

public class FastNoiseLite
{
    private readonly int[] permutation = new int[512];

    public FastNoiseLite(int seed = 1337)
    {
        var random = new Random(seed);
        var values = new int[256];
        for (int i = 0; i < 256; i++) values[i] = i;
        for (int i = 255; i > 0; i--)
        {
            int j = random.Next(i + 1);
            (values[i], values[j]) = (values[j], values[i]);
        }
        for (int i = 0; i < 512; i++) permutation[i] = values[i & 255];
    }

    public float GetNoise(float x, float y)
    {
        // Inputs are scaled like the library's default frequency, so whole-number steps differ.
        x *= 0.01f;
        y *= 0.01f;

        int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
        float fx = x - x0, fy = y - y0;
        int xi = x0 & 255, yi = y0 & 255;

        float u = Fade(fx), v = Fade(fy);
        float n00 = Gradient(permutation[permutation[xi] + yi], fx, fy);
        float n10 = Gradient(permutation[permutation[xi + 1] + yi], fx - 1, fy);
        float n01 = Gradient(permutation[permutation[xi] + yi + 1], fx, fy - 1);
        float n11 = Gradient(permutation[permutation[xi + 1] + yi + 1], fx - 1, fy - 1);

        float nx0 = n00 + u * (n10 - n00);
        float nx1 = n01 + u * (n11 - n01);
        return Math.Clamp((nx0 + v * (nx1 - nx0)) * 1.4142135f, -1f, 1f);
    }

    private static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);

    private static float Gradient(int hash, float x, float y) => (hash & 7) switch
    {
        0 => x + y,
        1 => -x + y,
        2 => x - y,
        3 => -x - y,
        4 => x,
        5 => -x,
        6 => y,
        _ => -y,
    };
}
