using System;
using System.Linq;
using UnityEngine;
using VacuumShaders.MeshMaterializer;
using Xunit;

// MMGenerator keeps each conversion's state in static fields, as do the engine's settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MMGeneratorTests
{
    /// <summary>
    /// Calls the library the way the editor does: the progress callback is set before every
    /// conversion, and each test starts with the engine's settings at their defaults.
    /// </summary>
    public abstract class BakeTest
    {
        protected MMGenerator.CONVERTION_INFO[] info;
        protected string[] infoFull;

        protected BakeTest()
        {
            QualitySettings.activeColorSpace = ColorSpace.Gamma;
            LightmapSettings.lightmaps = new LightmapData[0];
        }

        protected Mesh Bake(GameObject _gameObject, params MMData[] _data)
        {
            MMGenerator.callback = (_name, _value) => { };
            return MMGenerator.MaterializeMesh(_gameObject == null ? null : _gameObject.GetComponent<Renderer>(), out info, out infoFull, _data);
        }

        protected Mesh[] Bake(Terrain _terrain, params MMData[] _data)
        {
            MMGenerator.callback = (_name, _value) => { };
            return MMGenerator.MaterializeTerrain(_terrain, out info, out infoFull, _data);
        }

        protected static MMData_MeshTextureAndColor TextureAndColor()
        {
            MMData_MeshTextureAndColor data = new MMData_MeshTextureAndColor();
            data.isEnabled = true;
            return data;
        }

        protected static MMData_SurfaceInfo Surface(MMData_SurfaceInfo.SURFACE_TYPE _surfaceType)
        {
            MMData_SurfaceInfo data = new MMData_SurfaceInfo();
            data.surfaceType = _surfaceType;
            return data;
        }

        /// <summary>
        /// The colour of the vertex at _position.
        /// </summary>
        protected static Color ColorAt(Mesh _mesh, Vector3 _position)
        {
            Vector3[] vertices = _mesh.vertices;
            return _mesh.colors[Enumerable.Range(0, vertices.Length).First(_i => Vector3.Distance(vertices[_i], _position) < 1e-4f)];
        }

        protected static void Same(Color _expected, Color _actual)
        {
            Assert.True(Math.Abs(_expected.r - _actual.r) < 1e-3f && Math.Abs(_expected.g - _actual.g) < 1e-3f && Math.Abs(_expected.b - _actual.b) < 1e-3f && Math.Abs(_expected.a - _actual.a) < 1e-3f, "expected " + _expected + ", got " + _actual);
        }
    }
}
