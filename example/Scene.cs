using System;
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Builds, in the Unity stand-in, what the Unity editor would hand the library: meshes,
    /// textures, materials, objects and a terrain.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// A cube of side _size centred on _centre: four vertices and two outward-facing
        /// triangles a face, each face with UVs 0..1 and its normal.
        /// </summary>
        public static Mesh Cube(Vector3 _centre, float _size)
        {
            Vector3 x = new Vector3(_size, 0, 0);
            Vector3 y = new Vector3(0, _size, 0);
            Vector3 z = new Vector3(0, 0, _size);
            List<Vector3[]> faces = new List<Vector3[]>
            {
                new[] { y, z }, new[] { z, y }, new[] { z, x }, new[] { x, z }, new[] { x, y }, new[] { y, x }
            };

            List<Vector3> vertices = new List<Vector3>();
            foreach (Vector3[] face in faces)
            {
                Vector3 normal = Vector3.Cross(face[0], face[1]).normalized * (_size / 2);
                Vector3 corner = _centre + normal - face[0] / 2 - face[1] / 2;
                vertices.AddRange(new[] { corner, corner + face[0], corner + face[0] + face[1], corner + face[1] });
            }
            return Quads("Cube", vertices);
        }

        /// <summary>
        /// A floor of _count x _count quads of side _size, facing up, with its corner at
        /// _corner.
        /// </summary>
        public static Mesh Floor(Vector3 _corner, int _count, float _size)
        {
            List<Vector3> vertices = new List<Vector3>();
            for (int i = 0; i < _count * _count; i++)
            {
                Vector3 corner = _corner + new Vector3(i % _count, 0, i / _count) * _size;
                vertices.AddRange(new[] { corner, corner + new Vector3(0, 0, _size), corner + new Vector3(_size, 0, _size), corner + new Vector3(_size, 0, 0) });
            }
            return Quads("Floor", vertices);
        }

        /// <summary>
        /// A mesh of quads, four vertices each, with UVs (0,0), (1,0), (1,1), (0,1) and
        /// recalculated normals.
        /// </summary>
        public static Mesh Quads(string _name, List<Vector3> _vertices)
        {
            List<int> triangles = new List<int>();
            List<Vector2> uvs = new List<Vector2>();
            for (int i = 0; i < _vertices.Count; i += 4)
            {
                triangles.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
                uvs.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) });
            }

            Mesh mesh = new Mesh();
            mesh.name = _name;
            mesh.vertices = _vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.RecalculateNormals();
            return mesh;
        }

        /// <summary>
        /// A readable texture, clamped at its edges, with _colors from the bottom row up.
        /// </summary>
        public static Texture2D Texture(int _width, params Color[] _colors)
        {
            Texture2D texture = new Texture2D(_width, _colors.Length / _width);
            texture.name = "Texture";
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.SetPixels(_colors);
            texture.Apply();
            return texture;
        }

        public static Material Material(Texture2D _mainTexture, Color _tint)
        {
            Material material = new Material(Shader.Find("Standard"));
            material.name = "Material";
            material.SetTexture("_MainTex", _mainTexture);
            material.SetColor("_Color", _tint);
            return material;
        }

        /// <summary>
        /// A GameObject with a MeshFilter and a MeshRenderer.
        /// </summary>
        public static GameObject MeshObject(string _name, Mesh _mesh, params Material[] _materials)
        {
            GameObject gameObject = new GameObject(_name);
            gameObject.AddComponent<MeshFilter>().sharedMesh = _mesh;
            gameObject.AddComponent<MeshRenderer>().sharedMaterials = _materials;
            return gameObject;
        }

        /// <summary>
        /// A _size x _size terrain, _height high, with a hill in its middle and two splat
        /// layers: the first on the left, fading into the second on the right.
        /// </summary>
        public static Terrain Terrain(float _size, float _height, Texture2D _left, Texture2D _right)
        {
            TerrainData data = new TerrainData();
            data.name = "TerrainData";
            data.heightmapResolution = 17;
            data.size = new Vector3(_size, _height, _size);

            float[,] heights = new float[17, 17];
            for (int i = 0; i < heights.Length; i++)
            {
                heights[i / 17, i % 17] = (float)(Math.Sin(Math.PI * (i / 17) / 16) * Math.Sin(Math.PI * (i % 17) / 16));
            }
            data.SetHeights(0, 0, heights);

            data.splatPrototypes = new[] { new SplatPrototype { texture = _left, tileSize = new Vector2(_size, _size) }, new SplatPrototype { texture = _right, tileSize = new Vector2(_size, _size) } };
            data.alphamapResolution = 8;
            float[,,] weights = new float[8, 8, 2];
            for (int i = 0; i < 64; i++)
            {
                weights[i / 8, i % 8, 1] = (i % 8) / 7f;
                weights[i / 8, i % 8, 0] = 1 - weights[i / 8, i % 8, 1];
            }
            data.SetAlphamaps(0, 0, weights);

            Terrain terrain = new GameObject("Terrain").AddComponent<Terrain>();
            terrain.terrainData = data;
            return terrain;
        }
    }
}
