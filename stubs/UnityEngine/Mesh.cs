// Stand-in for the Unity engine (UnityEngine), which can't run here: the mesh as a data store
// with submeshes, normals and mesh combining, with only the members that the library, the
// example and the tests call; see README.md.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Getters return copies. An absent channel reads as an empty array, and assigning null or
    /// an empty array clears it.
    /// </summary>
    public sealed class Mesh : Object
    {
        internal Vector3[] vertexData = new Vector3[0];
        internal List<int[]> subMeshes = new List<int[]> { new int[0] };
        Vector3[] normalData = new Vector3[0];
        Vector4[] tangentData = new Vector4[0];
        Vector4[][] uvData = { new Vector4[0], new Vector4[0], new Vector4[0], new Vector4[0] };
        Color[] colorData = new Color[0];
        BoneWeight[] boneWeightData = new BoneWeight[0];
        Matrix4x4[] bindposeData = new Matrix4x4[0];
        bool readable = true;

        public bool isReadable => readable;
        public int vertexCount => vertexData.Length;

        /// <summary>
        /// Growing it adds empty submeshes; shrinking it drops the last ones.
        /// </summary>
        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value)
                {
                    subMeshes.Add(new int[0]);
                }
                subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        public Vector3[] vertices { get => Copy(vertexData); set => vertexData = Copy(value); }
        public Vector3[] normals { get => Copy(normalData); set => normalData = Copy(value); }
        public Vector4[] tangents { get => Copy(tangentData); set => tangentData = Copy(value); }
        public Color[] colors { get => Copy(colorData); set => colorData = Copy(value); }
        public BoneWeight[] boneWeights { get => Copy(boneWeightData); set => boneWeightData = Copy(value); }
        public Matrix4x4[] bindposes { get => Copy(bindposeData); set => bindposeData = Copy(value); }

        /// <summary>
        /// uv to uv4 show x and y of UV channels 0 to 3.
        /// </summary>
        public Vector2[] uv { get => GetUV(0); set => SetUV(0, value); }
        public Vector2[] uv2 { get => GetUV(1); set => SetUV(1, value); }
        public Vector2[] uv3 { get => GetUV(2); set => SetUV(2, value); }
        public Vector2[] uv4 { get => GetUV(3); set => SetUV(3, value); }

        /// <summary>
        /// Reading joins all submeshes; setting leaves one submesh.
        /// </summary>
        public int[] triangles
        {
            get => subMeshes.SelectMany(_triangles => _triangles).ToArray();
            set => subMeshes = new List<int[]> { Copy(value) };
        }

        public int[] GetTriangles(int _submesh) => Copy(subMeshes[_submesh]);

        public void SetTriangles(int[] _triangles, int _submesh)
        {
            subMeshes[_submesh] = Copy(_triangles);
        }

        public void GetUVs(int _channel, List<Vector4> _uvs)
        {
            _uvs.Clear();
            _uvs.AddRange(uvData[_channel]);
        }

        public void SetUVs(int _channel, List<Vector4> _uvs)
        {
            uvData[_channel] = _uvs == null ? new Vector4[0] : _uvs.ToArray();
        }

        /// <summary>
        /// Each vertex gets the normalised sum of the face normals Cross(b-a, c-a) of the
        /// triangles that use its index.
        /// </summary>
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[vertexData.Length];

            foreach (int[] tris in subMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = vertexData[tris[i]];
                    Vector3 normal = Vector3.Cross(vertexData[tris[i + 1]] - a, vertexData[tris[i + 2]] - a);

                    sums[tris[i]] += normal;
                    sums[tris[i + 1]] += normal;
                    sums[tris[i + 2]] += normal;
                }
            }

            normalData = sums.Select(_sum => _sum.normalized).ToArray();
        }

        /// <summary>
        /// Nothing here reads bounds.
        /// </summary>
        public void RecalculateBounds()
        {
        }

        public void Clear()
        {
            vertexData = normalData = new Vector3[0];
            tangentData = new Vector4[0];
            uvData = new[] { new Vector4[0], new Vector4[0], new Vector4[0], new Vector4[0] };
            colorData = new Color[0];
            boneWeightData = new BoneWeight[0];
            bindposeData = new Matrix4x4[0];
            subMeshes = new List<int[]> { new int[0] };
        }

        /// <summary>
        /// Merges into one submesh. With _useMatrices each mesh is placed by its matrix: positions
        /// with it, normals and tangents with its rotation. Null meshes are skipped. A channel
        /// that some meshes lack is filled with zeros there (white for colours).
        /// </summary>
        public void CombineMeshes(CombineInstance[] _combine, bool _mergeSubMeshes, bool _useMatrices)
        {
            Mesh[] meshes = _combine.Where(_instance => _instance.mesh != null).Select(_instance => _instance.mesh).ToArray();
            Matrix4x4[] matrices = _combine.Where(_instance => _instance.mesh != null).Select(_instance => _useMatrices ? _instance.transform : Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one)).ToArray();

            List<Vector3> newVertices = new List<Vector3>();
            List<int> newTriangles = new List<int>();

            for (int i = 0; i < meshes.Length; i++)
            {
                int offset = newVertices.Count;
                newVertices.AddRange(meshes[i].vertexData.Select(_vertex => matrices[i].MultiplyPoint3x4(_vertex)));
                newTriangles.AddRange(meshes[i].subMeshes.SelectMany(_triangles => _triangles).Select(_index => _index + offset));
            }

            vertices = newVertices.ToArray();
            triangles = newTriangles.ToArray();

            normals = Join(meshes, _mesh => _mesh.normalData, Vector3.zero, (_normal, _i) => matrices[_i].MultiplyVector(_normal).normalized);
            tangents = Join(meshes, _mesh => _mesh.tangentData, Vector4.zero, (_tangent, _i) =>
            {
                Vector3 direction = matrices[_i].MultiplyVector(new Vector3(_tangent.x, _tangent.y, _tangent.z)).normalized;
                return new Vector4(direction.x, direction.y, direction.z, _tangent.w);
            });
            colors = Join(meshes, _mesh => _mesh.colorData, Color.white, (_color, _i) => _color);
            for (int channel = 0; channel < 4; channel++)
            {
                uvData[channel] = Join(meshes, _mesh => _mesh.uvData[channel], Vector4.zero, (_uv, _i) => _uv);
            }
        }

        /// <summary>
        /// Host side: with true the mesh data can no longer be read.
        /// </summary>
        public void UploadMeshData(bool _markNoLongerReadable)
        {
            readable = !_markNoLongerReadable && readable;
        }

        internal override Object Clone()
        {
            Mesh copy = (Mesh)MemberwiseClone();
            copy.subMeshes = new List<int[]>(subMeshes);
            copy.uvData = (Vector4[][])uvData.Clone();
            return copy;
        }

        Vector2[] GetUV(int _channel) => uvData[_channel].Select(_uv => new Vector2(_uv.x, _uv.y)).ToArray();

        void SetUV(int _channel, Vector2[] _uvs)
        {
            uvData[_channel] = (_uvs ?? new Vector2[0]).Select(_uv => new Vector4(_uv.x, _uv.y, 0, 0)).ToArray();
        }

        static T[] Copy<T>(T[] _array) => _array == null ? new T[0] : (T[])_array.Clone();

        static T[] Join<T>(Mesh[] _meshes, Func<Mesh, T[]> _channel, T _missing, Func<T, int, T> _place)
        {
            if (_meshes.All(_mesh => _channel(_mesh).Length != _mesh.vertexCount))
            {
                return new T[0];
            }

            List<T> result = new List<T>();
            for (int i = 0; i < _meshes.Length; i++)
            {
                T[] values = _channel(_meshes[i]);
                int index = i;
                result.AddRange(values.Length == _meshes[i].vertexCount ? values.Select(_value => _place(_value, index)) : Enumerable.Repeat(_missing, _meshes[i].vertexCount));
            }
            return result.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }
}
