// Stand-in for the Unity engine (UnityEngine), which can't run here: terrains with a heightmap,
// splat layers and their alphamaps, with only the members that the library, the example and
// the tests call; see README.md.
using System;

namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public int lightmapIndex { get; set; } = -1;

        /// <summary>
        /// xy scale, zw offset.
        /// </summary>
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);

        /// <summary>
        /// The heightmap interpolated at the point, as a height above the terrain's position.
        /// Points outside the terrain read its edge.
        /// </summary>
        public float SampleHeight(Vector3 _worldPosition)
        {
            Vector3 local = _worldPosition - transform.position;
            return terrainData.InterpolatedHeight(local.x / terrainData.size.x, local.z / terrainData.size.z) * terrainData.size.y;
        }
    }

    /// <summary>
    /// Heights are 0..1 of size.y, indexed [z, x]; alphamaps are layer weights indexed
    /// [z, x, layer], one layer per splat prototype.
    /// </summary>
    public sealed class TerrainData : Object
    {
        float[,] heights = new float[33, 33];
        float[,,] alphamaps;
        int alphamapSide = 16;

        public Vector3 size { get; set; } = new Vector3(1000, 600, 1000);
        public SplatPrototype[] splatPrototypes { get; set; } = new SplatPrototype[0];

        /// <summary>
        /// Host side: setting it clears the heights.
        /// </summary>
        public int heightmapResolution
        {
            get => heights.GetLength(0);
            set => heights = new float[value, value];
        }

        /// <summary>
        /// Host side: setting it clears the alphamaps.
        /// </summary>
        public int alphamapResolution
        {
            get => alphamapSide;
            set
            {
                alphamapSide = value;
                alphamaps = null;
            }
        }

        public int alphamapWidth => alphamapSide;
        public int alphamapHeight => alphamapSide;

        /// <summary>
        /// The weights packed four layers to a texture, in rgba.
        /// </summary>
        public Texture2D[] alphamapTextures
        {
            get
            {
                float[,,] weights = Alphamaps();
                int layers = weights.GetLength(2);
                Texture2D[] textures = new Texture2D[(layers + 3) / 4];

                for (int t = 0; t < textures.Length; t++)
                {
                    Color[] pixels = new Color[alphamapSide * alphamapSide];
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        int y = i / alphamapSide;
                        int x = i % alphamapSide;
                        Func<int, float> weight = _channel => 4 * t + _channel < layers ? weights[y, x, 4 * t + _channel] : 0;
                        pixels[i] = new Color(weight(0), weight(1), weight(2), weight(3));
                    }

                    textures[t] = new Texture2D(alphamapSide, alphamapSide, TextureFormat.ARGB32, false);
                    textures[t].SetPixels(pixels);
                    textures[t].Apply();
                }
                return textures;
            }
        }

        /// <summary>
        /// Host side: _heights[z, x] from (_xBase, _yBase).
        /// </summary>
        public void SetHeights(int _xBase, int _yBase, float[,] _heights)
        {
            for (int y = 0; y < _heights.GetLength(0); y++)
            {
                for (int x = 0; x < _heights.GetLength(1); x++)
                {
                    heights[_yBase + y, _xBase + x] = _heights[y, x];
                }
            }
        }

        public float[,,] GetAlphamaps(int _x, int _y, int _width, int _height)
        {
            float[,,] weights = Alphamaps();
            float[,,] block = new float[_height, _width, weights.GetLength(2)];
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    for (int layer = 0; layer < weights.GetLength(2); layer++)
                    {
                        block[y, x, layer] = weights[_y + y, _x + x, layer];
                    }
                }
            }
            return block;
        }

        /// <summary>
        /// Host side: _map[z, x, layer] from (_x, _y).
        /// </summary>
        public void SetAlphamaps(int _x, int _y, float[,,] _map)
        {
            float[,,] weights = Alphamaps();
            for (int y = 0; y < _map.GetLength(0); y++)
            {
                for (int x = 0; x < _map.GetLength(1); x++)
                {
                    for (int layer = 0; layer < _map.GetLength(2); layer++)
                    {
                        weights[_y + y, _x + x, layer] = _map[y, x, layer];
                    }
                }
            }
        }

        /// <summary>
        /// Bilinear height at the normalised position (0..1 across the terrain).
        /// </summary>
        internal float InterpolatedHeight(float _u, float _v)
        {
            int last = heights.GetLength(0) - 1;
            float x = Mathf.Clamp01(_u) * last;
            float z = Mathf.Clamp01(_v) * last;
            int x0 = Math.Min((int)x, last - 1);
            int z0 = Math.Min((int)z, last - 1);
            float tx = x - x0;
            float tz = z - z0;

            float near = heights[z0, x0] + (heights[z0, x0 + 1] - heights[z0, x0]) * tx;
            float far = heights[z0 + 1, x0] + (heights[z0 + 1, x0 + 1] - heights[z0 + 1, x0]) * tx;
            return near + (far - near) * tz;
        }

        /// <summary>
        /// One layer per splat prototype; a new layer count clears the weights.
        /// </summary>
        float[,,] Alphamaps()
        {
            if (alphamaps == null || alphamaps.GetLength(2) != Math.Max(1, splatPrototypes.Length))
            {
                alphamaps = new float[alphamapSide, alphamapSide, Math.Max(1, splatPrototypes.Length)];
            }
            return alphamaps;
        }
    }

    public sealed class SplatPrototype
    {
        public Texture2D texture { get; set; }
        public Texture2D normalMap { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15, 15);
        public Vector2 tileOffset { get; set; }
    }
}
