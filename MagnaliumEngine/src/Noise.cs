/*
 * Builds a fractal noise map by summing several octaves of FastNoiseLite samples per cell, each
 * octave at a higher frequency and lower weight than the one before, with its own offset. The sums
 * are rescaled so the smallest cell becomes 0 and the largest 1, then optionally raised to a
 * power. NoiseGenerationArgs supplies octave count, scale, persistence, lacunarity and power; by
 * default there are 3 octaves, each halving amplitude and doubling frequency.
 */
using Random = System.Random;

namespace MagnaliumEngine
{
    public static class Noise
    {
        public static float[,] GenerateNoiseMap(int width, int height, int seed, NoiseGenerationArgs args)
        {
            var noise = new FastNoiseLite(seed);
            var noiseMap = new float[width, height];

            var minValue = float.PositiveInfinity;
            var maxValue = float.NegativeInfinity;

            var iterations = args.Iterations;
            // Scale is relative to map size: with ScaleX 1 and width 256, x covers 0 to about
            // 0.996 in sample space at the first octave.
            var scaleX = args.ScaleX * width;
            var scaleY = args.ScaleY * height;
            var persistence = args.Persistence;
            var lacunarity = args.Lacunarity;
            var power = args.Power;

            // Offsets come from a Random seeded like the noise, so the same seed and args always
            // give the same map. They stay small enough that a float still tells neighbouring
            // cells of a map thousands of cells wide apart.
            var rng = new Random(seed);
            var offsets = new (float x, float y)[iterations];
            for (int i = 0; i < iterations; i++)
                offsets[i] = (rng.Next(-1000, 1000), rng.Next(-1000, 1000));

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    var amplitude = 1f;
                    var frequency = 1f;
                    var noiseHeight = 0f;

                    // With the defaults the three octaves use amplitudes 1, 0.5, 0.25 and
                    // frequencies 1, 2, 4.
                    for (int i = 0; i < iterations; i++)
                    {
                        float sampleX = x / scaleX * frequency + offsets[i].x;
                        float sampleY = y / scaleY * frequency + offsets[i].y;
                        noiseHeight += noise.GetNoise(sampleX, sampleY) * amplitude;
                        amplitude *= persistence;
                        frequency *= lacunarity;
                    }

                    noiseMap[x, y] = noiseHeight;
                    if (noiseHeight > maxValue) maxValue = noiseHeight;
                    if (noiseHeight < minValue) minValue = noiseHeight;
                }
            }

            // maxValue now holds the range; if every cell had the same value it is 0, and the map
            // is returned without rescaling or the power step.
            maxValue -= minValue;
            if (maxValue != 0)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        noiseMap[x, y] = (noiseMap[x, y] - minValue) / maxValue;
                        // Values are in 0..1 here, so a power above 1 lowers mid values and one
                        // below 1 raises them; for example 0.5 with power 2 becomes 0.25.
                        if (power != 1) noiseMap[x, y] = Mathf.Pow(noiseMap[x, y], power);
                    }
                }
            }

            return noiseMap;
        }
    }

    public class NoiseGenerationArgs
    {
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public float Lacunarity { get; set; } = 2f;
        public float Persistence { get; set; } = 0.5f;
        public int Iterations { get; set; } = 3;
        public float Power { get; set; } = 1f;
    }
}
