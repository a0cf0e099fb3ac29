/*
 * Bakes per-vertex data into meshes: texture-driven displacement along normals, indirect lighting
 * from a solid color, a cubemap or a rendered skybox, and ambient occlusion from raycasts or
 * per-vertex occlusion renders. Displacement edits the passed mesh in place, while the lighting
 * and occlusion methods return a color or float per vertex, indexed the same as the mesh's vertex
 * array. Several methods recalculate missing normals before they run and strip them again at the
 * end, so the mesh keeps the normals it came with. The render-based paths share the static
 * occlusionGO, a temporary camera object that is created and destroyed within one call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VacuumShaders.MeshMaterializer.Internal;

namespace VacuumShaders.MeshMaterializer
{
    public static partial class MMGenerator
    {
        /// <summary>
        /// Reads one height value per vertex from the submesh's displace texture and either moves
        /// the vertex along its normal, records the value for later color output, or both,
        /// depending on saveType. _maxDisplaceValue is only ever raised here and never reset, so
        /// the caller's starting value acts as a floor.
        /// </summary>
        private static void GenerateDisplace(Mesh _mesh, ref float[] _displaceValues, ref float _maxDisplaceValue)
        {
            Vector3[] _vertices = _mesh.vertices;
            // When the mesh has no usable normals, temporary ones are computed so displacement has
            // a direction; the flag records that they must be stripped again before returning.
            bool deleteNormalsAtEnd = false;
            if (_mesh.normals == null || _mesh.normals.Length != _mesh.vertexCount)
            {
                _mesh.RecalculateNormals();
                deleteNormalsAtEnd = true;
            }
            Vector3[] _normals = _mesh.normals;
            Vector2[] _uvs = _mesh.uv;

            // The enum names are offset by one from the mesh channels: UV1 selects mesh.uv2, UV2
            // selects uv3 and UV3 selects uv4, and any other value keeps mesh.uv.
            if (mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV1)
            {
                if (_mesh.uv2 == null || _mesh.uv2.Length != _mesh.vertexCount)
                {
                    // A missing or wrongly sized UV channel switches displacement off on the
                    // shared settings object and leaves the vertex positions unchanged.
                    mmMeshDisplace.isEnabled = false;
                    return;
                }
                _uvs = _mesh.uv2;
            }
            else if (mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV2)
            {
                if (_mesh.uv3 == null || _mesh.uv3.Length != _mesh.vertexCount)
                {
                    mmMeshDisplace.isEnabled = false;
                    return;
                }
                _uvs = _mesh.uv3;
            }
            else if (mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV3)
            {
                if (_mesh.uv4 == null || _mesh.uv4.Length != _mesh.vertexCount)
                {
                    mmMeshDisplace.isEnabled = false;
                    return;
                }
                _uvs = _mesh.uv4;
            }

            // Entries start at zero and are filled only for indices that some triangle references,
            // so a vertex used by no triangle would end up at the origin if this array is written
            // back.
            Vector3[] _newVertices = new Vector3[_mesh.vertexCount];

            // An empty array is the result when only vertex displacement is requested; the
            // full-size array exists only when values are saved for color.
            _displaceValues = new float[0];
            if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.SaveToColor || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
            {
                _displaceValues = new float[_mesh.vertexCount];
            }

            // Vertices are reached through triangle indices, so a shared vertex is processed once
            // per use; the result is the same each time within a submesh, but across submeshes the
            // last one to touch the vertex decides.
            for (int submeshID = 0; submeshID < _mesh.subMeshCount; submeshID++)
            {
                int[] _triangles = _mesh.GetTriangles(submeshID);
                foreach (int index in _triangles)
                {
                    // Only submeshes whose perSubMeshData entry has displace set sample a texture;
                    // the others copy their vertices through unchanged.
                    if (perSubMeshData[submeshID].displace)
                    {
                        // The submesh's texture slot supplies scale and offset, applied as uv *
                        // scale + offset; for example uv (0.5, 0.5) with scale (2, 2) and offset
                        // (0.1, 0) samples at (1.1, 1.0).
                        Vector2 finalUV = Vector2.Scale(displaceTextures_Scale[displaceTexturesIDs[submeshID]], _uvs[index]) + displaceTextures_Offset[displaceTexturesIDs[submeshID]];
                        Color col = displaceTextures[displaceTexturesIDs[submeshID]].GetPixelBilinear(finalUV.x, finalUV.y);

                        float displaceValue = 0;

                        if (mmMeshDisplace.readFrom == MMData_MeshDisplace.READ_FROM.R)
                            displaceValue = col.r;
                        else if (mmMeshDisplace.readFrom == MMData_MeshDisplace.READ_FROM.G)
                            displaceValue = col.g;
                        else if (mmMeshDisplace.readFrom == MMData_MeshDisplace.READ_FROM.B)
                            displaceValue = col.b;
                        else if (mmMeshDisplace.readFrom == MMData_MeshDisplace.READ_FROM.A)
                            displaceValue = col.a;
                        else if (mmMeshDisplace.readFrom == MMData_MeshDisplace.READ_FROM.Grayscale)
                            displaceValue = col.grayscale;

                        // The power shapes the curve and the strength scales it: a sampled 0.5
                        // with power 2 gives 0.25, and strength 4 turns that into a 1.0 unit
                        // offset.
                        displaceValue = Mathf.Pow(displaceValue, mmMeshDisplace.power);
                        displaceValue *= mmMeshDisplace.strength;

                        if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertex || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
                        {
                            // The offset follows the original (or temporary) normal, so vertices
                            // with no normal component in a direction do not move in it.
                            _newVertices[index] = _vertices[index] + _normals[index] * displaceValue;
                        }

                        if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.SaveToColor || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
                        {
                            _displaceValues[index] = displaceValue;

                            if (displaceValue > _maxDisplaceValue)
                                _maxDisplaceValue = displaceValue;
                        }
                    }
                    else
                    {
                        // Vertices of non-displaced submeshes are copied so they are not left at
                        // the zero default when the array is written back.
                        _newVertices[index] = _vertices[index];
                    }
                }
            }

            // The mesh is only rewritten for the displacing save types; SaveToColor alone leaves
            // positions untouched.
            if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertex || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
            {
                _mesh.vertices = _newVertices;
            }

            // Normal recalculation runs before tangents so the tangent pass sees the normals of
            // the displaced surface.
            if (mmMeshDisplace.recalculateNormals)
                _mesh.RecalculateNormals();

            if (mmMeshDisplace.recalculateTangents)
            {
                Vector4[] _tangents;
                // Tangents are built from the same UV set used for sampling and from the triangles
                // of all submeshes together.
                GenerateTangents(_mesh.vertices, _mesh.triangles, _mesh.normals, _uvs, out _tangents);
                _mesh.tangents = _tangents;
            }

            // Removing the temporary normals happens after the tangent pass, which needed them.
            if (deleteNormalsAtEnd)
            {
                _mesh.normals = null;
            }

            // Bounds are refreshed because vertex positions may have moved.
            _mesh.RecalculateBounds();
        }

        /// <summary>
        /// Accumulates, per vertex, the object-space directions in which the U and V texture
        /// coordinates increase across each adjacent triangle, then turns them into unit tangents
        /// perpendicular to the normal, with w storing handedness. _texcoords and _normals must
        /// have at least as many entries as there are vertices.
        /// </summary>
        private static void GenerateTangents(Vector3[] _vertices, int[] _triangles, Vector3[] _normals, Vector2[] _texcoords, out Vector4[] _tangents)
        {
            int vertexCount = _vertices.Length;
            // Integer division ignores any trailing indices that do not form a whole triangle.
            int triangleCount = _triangles.Length / 3;

            _tangents = new Vector4[vertexCount];

            Vector3[] tan1 = new Vector3[vertexCount];
            Vector3[] tan2 = new Vector3[vertexCount];

            int tri = 0;
            for (int i = 0; i < triangleCount; i++)
            {
                int i1 = _triangles[tri];
                int i2 = _triangles[tri + 1];
                int i3 = _triangles[tri + 2];

                Vector3 v1 = _vertices[i1];
                Vector3 v2 = _vertices[i2];
                Vector3 v3 = _vertices[i3];

                Vector2 w1 = _texcoords[i1];
                Vector2 w2 = _texcoords[i2];
                Vector2 w3 = _texcoords[i3];

                // Edge vectors of the triangle in position space, relative to its first corner.
                float x1 = v2.x - v1.x;
                float x2 = v3.x - v1.x;
                float y1 = v2.y - v1.y;
                float y2 = v3.y - v1.y;
                float z1 = v2.z - v1.z;
                float z2 = v3.z - v1.z;

                // Matching edge deltas in UV space; s is the U change and t the V change along
                // each edge.
                float s1 = w2.x - w1.x;
                float s2 = w3.x - w1.x;
                float t1 = w2.y - w1.y;
                float t2 = w3.y - w1.y;

                float r = 0;
                // A zero UV determinant means the triangle is degenerate in UV space; r stays 0 so
                // the triangle adds nothing rather than dividing by zero.
                if (s1 * t2 - s2 * t1 != 0)
                    r = 1.0f / (s1 * t2 - s2 * t1);

                // Solving the 2x2 system of the UV edge deltas gives sdir, the direction of
                // increasing U, and tdir, the direction of increasing V, both scaled by r.
                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                // Each corner receives the full triangle direction, so a vertex shared by several
                // triangles gets their sum, which smooths the tangent across them.
                tan1[i1] += sdir;
                tan1[i2] += sdir;
                tan1[i3] += sdir;

                tan2[i1] += tdir;
                tan2[i2] += tdir;
                tan2[i3] += tdir;

                tri += 3;
            }

            for (int i = 0; i < vertexCount; i++)
            {
                Vector3 n = _normals[i];
                Vector3 t = tan1[i];

                // OrthoNormalize normalizes the normal and makes t perpendicular to it and unit
                // length, removing any component along the normal.
                Vector3.OrthoNormalize(ref n, ref t);

                _tangents[i].x = t.x;
                _tangents[i].y = t.y;
                _tangents[i].z = t.z;

                // Handedness is +1 when normal × tangent points the same way as the accumulated V
                // direction and -1 when opposite, which covers mirrored UVs.
                _tangents[i].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0.0f) ? -1.0f : 1.0f;
            }
        }

        /// <summary>
        /// Checks its inputs, then picks the indirect lighting source. It returns null after
        /// logging an error for bad input, plain white when the settings are absent or disabled, a
        /// flat sky color for SolidColor or a CubeMap solver with no cubemap assigned, and
        /// otherwise delegates to the cubemap or skybox solver.
        /// </summary>
        private static Color[] GenerateIndirectLighting(Vector3[] _vertices, Vector3[] _normals, Transform _transform, MMData_IndirectLighting _indirectLighting)
        {
            // Normals must pair one-to-one with vertices because every solver indexes both arrays
            // with the same index.
            if (_vertices == null || _vertices.Length == 0 || _normals == null || _normals.Length != _vertices.Length || _transform == null)
            {
                Debug.LogError("Error GenerateIndirectLighting()\n");
                return null;
            }

            if (_indirectLighting == null || _indirectLighting.isEnabled == false)
            {
                Color[] _color = new Color[_vertices.Length];
                for (int c = 0; c < _vertices.Length; c++) _color[c] = Color.white;
                return _color;
            }


            if (_indirectLighting.solver == MMData_IndirectLighting.SOLVER.SolidColor || (_indirectLighting.solver == MMData_IndirectLighting.SOLVER.CubeMap && _indirectLighting.cubeMap == null))
            {
                Color[] _color = new Color[_vertices.Length];
                for (int c = 0; c < _vertices.Length; c++) _color[c] = _indirectLighting.skyColor;
                return _color;
            }
            else if (_indirectLighting.solver == MMData_IndirectLighting.SOLVER.CubeMap)
            {
                return GenerateIndirectLighting_CubeMap(_vertices, _normals, _transform, _indirectLighting);
            }
            else if (_indirectLighting.solver == MMData_IndirectLighting.SOLVER.SceneSkybox)
            {
                return GenerateIndirectLighting_SceneSkybox(_vertices, _normals, _transform, _indirectLighting);
            }

            // Reached only for a solver value that matches none of the branches above.
            return null;
        }

        /// <summary>
        /// Samples the cubemap in each vertex's world-space normal direction and returns one color
        /// per vertex. The six faces are first copied into ordinary 2D textures so they can be
        /// sampled bilinearly.
        /// </summary>
        private static Color[] GenerateIndirectLighting_CubeMap(Vector3[] _vertices, Vector3[] _normals, Transform _transform, MMData_IndirectLighting _indirectLighting)
        {
            Texture2D textureX = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);
            Texture2D textureY = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);
            Texture2D textureZ = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);
            Texture2D textureMX = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);
            Texture2D textureMY = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);
            Texture2D textureMZ = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);
            // Clamp wrapping stops bilinear samples at a face edge from blending in pixels from
            // the opposite edge of the same face.
            textureX.wrapMode = TextureWrapMode.Clamp;
            textureY.wrapMode = TextureWrapMode.Clamp;
            textureZ.wrapMode = TextureWrapMode.Clamp;
            textureMX.wrapMode = TextureWrapMode.Clamp;
            textureMY.wrapMode = TextureWrapMode.Clamp;
            textureMZ.wrapMode = TextureWrapMode.Clamp;
            textureX.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.PositiveX)); textureX.Apply();
            textureY.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.PositiveY)); textureY.Apply();
            textureZ.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.PositiveZ)); textureZ.Apply();
            textureMX.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.NegativeX)); textureMX.Apply();
            textureMY.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.NegativeY)); textureMY.Apply();
            textureMZ.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.NegativeZ)); textureMZ.Apply();
            // The temporary textures are hidden and excluded from saving; they are destroyed
            // explicitly once all vertices have been sampled.
            textureX.hideFlags = HideFlags.HideAndDontSave;
            textureY.hideFlags = HideFlags.HideAndDontSave;
            textureZ.hideFlags = HideFlags.HideAndDontSave;
            textureMX.hideFlags = HideFlags.HideAndDontSave;
            textureMY.hideFlags = HideFlags.HideAndDontSave;
            textureMZ.hideFlags = HideFlags.HideAndDontSave;

            Color[] _color = new Color[_vertices.Length];
            for (int i = 0; i < _vertices.Length; i++)
            {
                // TransformDirection applies the transform's rotation only, so the result is
                // normalized to get a pure direction for face selection.
                Vector3 _dirWorld = _transform.TransformDirection(_normals[i]);
                _dirWorld.Normalize();

                CubemapFace _face; Vector2 _uv;
                GetFace(_dirWorld, out _face, out _uv);

                Color _faceColor;
                switch (_face)
                {

                    case CubemapFace.PositiveX: _faceColor = textureX.GetPixelBilinear(_uv.x, _uv.y); break;
                    case CubemapFace.PositiveY: _faceColor = textureY.GetPixelBilinear(_uv.x, _uv.y); break;
                    case CubemapFace.PositiveZ: _faceColor = textureZ.GetPixelBilinear(_uv.x, _uv.y); break;
                    case CubemapFace.NegativeX: _faceColor = textureMX.GetPixelBilinear(_uv.x, _uv.y); break;
                    case CubemapFace.NegativeY: _faceColor = textureMY.GetPixelBilinear(_uv.x, _uv.y); break;
                    case CubemapFace.NegativeZ: _faceColor = textureMZ.GetPixelBilinear(_uv.x, _uv.y); break;
                    default: _faceColor = Color.white; break;
                }

                // Contrast pivots around mid gray before the sky color and intensity are applied:
                // a face value of 0.75 with contrast 2 becomes (0.25 * 2 + 0.5) = 1.0, then it is
                // multiplied by skyColor and intensity.
                _color[i] = _indirectLighting.skyColor * ((_faceColor - Color.gray) * _indirectLighting.contrast + Color.gray) * _indirectLighting.intensity;
                // Alpha is forced to 1 because the multiplication above would also scale it.
                _color[i].a = 1;
            }

            UnityEngine.Object.DestroyImmediate(textureX); UnityEngine.Object.DestroyImmediate(textureY); UnityEngine.Object.DestroyImmediate(textureZ);
            UnityEngine.Object.DestroyImmediate(textureMX); UnityEngine.Object.DestroyImmediate(textureMY); UnityEngine.Object.DestroyImmediate(textureMZ);

            return _color;
        }

        /// <summary>
        /// Renders the scene skybox from each vertex, facing along its world normal, and stores the
        /// color the OcclusionRenderCamera component reports for that render. The global Unity
        /// random generator is reseeded with 1 on entry and on exit.
        /// </summary>
        private static Color[] GenerateIndirectLighting_SceneSkybox(Vector3[] _vertices, Vector3[] _normals, Transform _transform, MMData_IndirectLighting _indirectLighting)
        {
            UnityEngine.Random.InitState(1);

            //Camera
            occlusionGO = new GameObject("occlusionGO");
            // The camera is disabled so it renders only when Render is called explicitly below,
            // never on its own each frame.
            Camera _camera = occlusionGO.AddComponent<Camera>();
            _camera.enabled = false;
            OcclusionRenderCamera _camera_Occlusion = _camera.gameObject.AddComponent<OcclusionRenderCamera>();
            {
                _camera.clearFlags = CameraClearFlags.Skybox;
                _camera.backgroundColor = Color.white;
                // A culling mask of 0 draws no objects, so each render shows only the skybox from
                // the clear flags.
                _camera.cullingMask = 0;
                _camera.fieldOfView = 75;
                _camera.nearClipPlane = 0.001f;
                _camera.farClipPlane = 1000;
                _camera.renderingPath = RenderingPath.Forward;
                _camera.aspect = 1;
            }

            //Render data
            RenderTexture _renderTexture = new RenderTexture(128, 128, 16, RenderTextureFormat.ARGB32);
            // The previously active render texture is saved so it can be restored once the loop
            // finishes.
            RenderTexture _prevRenderTexture = RenderTexture.active;

            RenderTexture.active = _renderTexture;
            _camera.targetTexture = _renderTexture;
            // The pixel rect covers the whole 128 by 128 target with a square aspect.
            _camera.pixelRect = new Rect(0, 0, RenderTexture.active.width, RenderTexture.active.height);


            //Render
            Color[] _color = new Color[_vertices.Length];
            for (int v = 0; v < _vertices.Length; v++)
            {
                // Progress is reported every 100 vertices as a 0 to 1 fraction.
                if (callback != null && v % 100 == 0)
                    callback.Invoke("Generating Indirect Lighting ", (float)v / _vertices.Length);

                Vector3 _position = _transform.TransformPoint(_vertices[v]);
                Vector3 _normal = _transform.TransformDirection(_normals[v]);
                _normal.Normalize();

                // The camera sits on the world-space vertex and looks along its normal, so the
                // rendered view is the hemisphere the vertex faces.
                occlusionGO.transform.position = _position;
                occlusionGO.transform.LookAt(_position + _normal);

                // The flag is set before rendering and the loop spins until it reads false again;
                // only then is vertexAOValue taken as this vertex's result.
                _camera_Occlusion.isRendering = true;
                _camera.Render();
                do { } while (_camera_Occlusion.isRendering);

                _color[v] = _camera_Occlusion.vertexAOValue;
            }


            // Teardown order: the texture is detached from the active slot and the camera before
            // it is released and destroyed, and then the saved active texture is put back.
            RenderTexture.active = null;
            _camera.targetTexture = null;
            _renderTexture.Release();
            UnityEngine.Object.DestroyImmediate(_renderTexture);
            _renderTexture = null;
            RenderTexture.active = _prevRenderTexture;

            //Destroy occlusion go
            UnityEngine.Object.DestroyImmediate(occlusionGO);

            UnityEngine.Random.InitState(1);

            return _color;
        }

        /// <summary>
        /// Maps a direction to the cubemap face on its dominant axis and to a 0 to 1 coordinate on
        /// that face. Ties go to x first, then y, then z. The two other components are divided by
        /// the dominant component's magnitude, then scaled by 0.5 and shifted by halfVector; for
        /// (0.6, 0.8, 0) the y face wins and (0.6, 0) / 0.8 * 0.5 gives (0.375, 0) before the
        /// shift.
        /// </summary>
        private static void GetFace(Vector3 _normalWorldSpace, out CubemapFace _face, out Vector2 _uv)
        {
            if (Mathf.Abs(_normalWorldSpace.x) >= Mathf.Abs(_normalWorldSpace.y) && Mathf.Abs(_normalWorldSpace.x) >= Mathf.Abs(_normalWorldSpace.z))
            {
                _uv = new Vector2(_normalWorldSpace.z, _normalWorldSpace.y);
                _uv = _uv / Mathf.Abs(_normalWorldSpace.x);
                _uv = _uv * 0.5f + halfVector;

                if (_normalWorldSpace.x > 0)
                {
                    _face = CubemapFace.PositiveX;
                    // The flips per face line the coordinates up with how each face's pixels are
                    // stored; the positive X face flips both axes and the negative X face flips
                    // only the vertical axis.
                    _uv.x = 1 - _uv.x;
                    _uv.y = 1 - _uv.y;
                }
                else
                {
                    _face = CubemapFace.NegativeX;
                    _uv.y = 1 - _uv.y;
                }
                return;
            }
            else if (Mathf.Abs(_normalWorldSpace.y) >= Mathf.Abs(_normalWorldSpace.x) && Mathf.Abs(_normalWorldSpace.y) >= Mathf.Abs(_normalWorldSpace.z))
            {
                _uv = new Vector2(_normalWorldSpace.x, _normalWorldSpace.z);
                _uv = _uv / Mathf.Abs(_normalWorldSpace.y);
                _uv = _uv * 0.5f + halfVector;

                if (_normalWorldSpace.y > 0)
                {
                    _face = CubemapFace.PositiveY;
                }
                else
                {
                    _face = CubemapFace.NegativeY;
                    _uv.y = 1 - _uv.y;
                }

                return;
            }
            else
            {
                _uv = new Vector2(_normalWorldSpace.x, _normalWorldSpace.y);
                _uv = _uv / Mathf.Abs(_normalWorldSpace.z);
                _uv = _uv * 0.5f + halfVector;

                if (_normalWorldSpace.z > 0)
                {
                    _face = CubemapFace.PositiveZ;
                    _uv.y = 1 - _uv.y;
                }
                else
                {
                    _face = CubemapFace.NegativeZ;
                    _uv.x = 1 - _uv.x;
                    _uv.y = 1 - _uv.y;
                }
                return;
            }
        }

        /// <summary>
        /// Produces ambient occlusion colors per vertex: a raw occlusion value comes from the
        /// raycast or render solver (or 1 when disabled), then intensity and power are applied, an
        /// optional dirt texture is mixed in, and the result is written to RGB or to alpha only.
        /// The dirt texture is sampled with mesh.uv, independent of any UV choice made for
        /// displacement.
        /// </summary>
        private static Color[] GenerateMeshAmbientOcclusion(Mesh _mesh, Transform _transform, MMData_AmbientOcclusion _mmAmbientOcclusion)
        {
            //Initialize data
            float[] _ao = new float[_mesh.vertexCount];
            Color[] _color = new Color[_mesh.vertexCount];
            Vector2[] _uv = _mesh.uv;

            //Texture
            bool _useTexture = false;
            // The dirt texture is used only when it is enabled and TextureCanBeBaked accepts it
            // for this mesh.
            if (_mmAmbientOcclusion.useDirtTexture)
                _useTexture = TextureCanBeBaked(_mmAmbientOcclusion.dirtTexture, _mesh);


            //Generate AO (Disabled)
            if (_mmAmbientOcclusion == null || _mmAmbientOcclusion.isEnabled == false)
            {
                // With occlusion disabled every vertex starts fully unoccluded at 1.
                Debug.LogWarning("_mmAmbientOcclusion == null || _mmAmbientOcclusion.isEnabled == false.\n");
                for (int v = 0; v < _mesh.vertexCount; v++) _ao[v] = 1;
            }
            //Generate AO (Occlusion Render)
            else if (_mmAmbientOcclusion.solver == MMData_AmbientOcclusion.SOLVER.OcclusionRender)
            {
                _ao = GenerateMeshAO_OcclusionRender(_mesh, _transform, _mmAmbientOcclusion);
            }
            //Generate AO (RayCast)
            else
            {
                _ao = GenerateMeshAO_RayCast(_mesh, _transform, _mmAmbientOcclusion);
            }


            //Build and Set Color
            for (int v = 0; v < _mesh.vertexCount; v++)
            {
                //Mix with intensity and shadow
                if (_mmAmbientOcclusion.solver == MMData_AmbientOcclusion.SOLVER.OcclusionRender || _mmAmbientOcclusion.isEnabled == false)
                    _ao[v] = 1 - Mathf.Clamp01((1 - _ao[v]) * _mmAmbientOcclusion.intensity);
                else
                    _ao[v] = Mathf.Clamp01(1 - (_ao[v] * _mmAmbientOcclusion.intensity / _mmAmbientOcclusion.rayCount));

                // By this point _ao is remapped to 1 = unoccluded. Render values are treated as
                // visibility, so 0.6 with intensity 2 gives 1 - clamp01(0.4 * 2) = 0.2, while
                // raycast values are hit sums averaged by ray count, so 2 with 8 rays at intensity
                // 1 gives 0.75. The power then darkens or lightens that curve.
                _ao[v] = Mathf.Pow(_ao[v], _mmAmbientOcclusion.power);


                //Build color
                Color finalColor = _useTexture ? _mmAmbientOcclusion.dirtTexture.GetPixelBilinear(_uv[v].x * _mmAmbientOcclusion.dirtTextureUVScale, _uv[v].y * _mmAmbientOcclusion.dirtTextureUVScale) : Color.white;
                // With alpha masking, texture alpha scales how much occlusion remains: alpha 0
                // gives 1 (no occlusion) and alpha 1 keeps the value.
                if (_useTexture && _mmAmbientOcclusion.dirtTextureMaskWithAlpha)
                    _ao[v] = 1 - (1 - _ao[v]) * finalColor.a;

                // In RGB mode the color runs from the shadow color (tinted by the dirt texture if
                // used) at full occlusion to white at none; for example ao 0.5 gives halfway
                // between white and half the shadow color.
                if (_mmAmbientOcclusion.saveChannel == MMData_AmbientOcclusion.SAVE_CHANNEL.RGB)
                {
                    if (_useTexture)
                        _color[v] = Color.Lerp(_mmAmbientOcclusion.shadowColor * finalColor * (1 - _ao[v]), Color.white, _ao[v]);
                    else
                        _color[v] = Color.Lerp(_mmAmbientOcclusion.shadowColor * (1 - _ao[v]), Color.white, _ao[v]);

                    // Alpha is fixed at 1 in RGB mode so only the color channels carry occlusion.
                    _color[v].a = 1;
                }
                else
                {
                    // In alpha mode RGB stays white and the occlusion goes into alpha; with a
                    // texture, that alpha is the grayscale of the tinted color lerped toward
                    // white.
                    if (_useTexture)
                        _color[v] = new Color(1, 1, 1, Color.Lerp(finalColor * _mmAmbientOcclusion.shadowColor, Color.white, _ao[v]).grayscale);
                    else
                        _color[v] = new Color(1, 1, 1, _ao[v]);
                }
            }


            // The array has one color per mesh vertex.
            return _color;
        }

        /// <summary>
        /// Casts rayCount random rays per vertex against a temporary MeshCollider built from this
        /// mesh and sums a distance falloff for each hit, so a vertex can score between 0 and
        /// rayCount. rayCount and range are first clamped in place on the settings object to at
        /// least 1 and the minimum range. The global random generator is seeded with 1 so repeated
        /// bakes give the same rays, and it is reseeded with 1 before returning.
        /// </summary>
        private static float[] GenerateMeshAO_RayCast(Mesh _mesh, Transform _transform, MMData_AmbientOcclusion _mmAmbientOcclusion)
        {
            //ray count min
            if (_mmAmbientOcclusion.rayCount < 1)
                _mmAmbientOcclusion.rayCount = 1;

            //range min
            if (_mmAmbientOcclusion.range < MMData_AmbientOcclusion.GetMinRange())
                _mmAmbientOcclusion.range = MMData_AmbientOcclusion.GetMinRange();


            //Seed Random
            UnityEngine.Random.InitState(1);

            //Get mesh data
            Vector3[] _vertices = _mesh.vertices;
            bool deleteNormalsAtEnd = false;
            if (_mesh.normals == null || _mesh.normals.Length != _mesh.vertexCount)
            {
                _mesh.RecalculateNormals();
                deleteNormalsAtEnd = true;
            }
            Vector3[] _normals = _mesh.normals;

            //Apply collider
            MeshCollider _meshCollider = _transform.gameObject.AddComponent<MeshCollider>();
            // MeshCollider.Raycast tests only this collider, so occlusion comes from the mesh
            // itself and not from other scene objects; the collider is destroyed after the loop.
            _meshCollider.sharedMesh = _mesh;

            //Generate ambient occlusion
            float[] _ao = new float[_mesh.vertexCount];
            for (int v = 0; v < _mesh.vertexCount; v++)
            {
                if (callback != null && v % 100 == 0)
                    callback.Invoke("Generating Ambient Occlusion ", (float)v / _mesh.vertexCount);

                Vector3 _normal = _normals[v];
                Vector3 _vertex_Pos = _transform.TransformPoint(_vertices[v]);
                // Transforming both the vertex and the vertex plus normal, then normalizing the
                // difference, gives the normal's world direction including the transform's
                // rotation and any non-uniform scale.
                Vector3 _vertex_PosNormal = _transform.TransformPoint(_vertices[v] + _normal);
                Vector3 _normal_World = (_vertex_PosNormal - _vertex_Pos).normalized;

                float value = 0;
                for (int r = 0; r < _mmAmbientOcclusion.rayCount; r++)
                {
                    //Direction in local space
                    float rX = UnityEngine.Random.Range(0f, 180f) - 90f;
                    float rY = UnityEngine.Random.Range(0f, 180f) - 90f;
                    float rZ = UnityEngine.Random.Range(0f, 180f) - 90f;
                    // Three random Euler angles, each between -90 and 90 degrees, tilt the up
                    // vector into a random direction in the space of a normal pointing up.
                    Vector3 direction_Local = Quaternion.Euler(rX, rY, rZ) * Vector3.up;

                    //Direction rotation
                    Quaternion directionRotation = Quaternion.FromToRotation(Vector3.up, _normal_World);
                    // The rotation from up onto the world normal carries that local direction into
                    // the vertex's frame; the reflection of the ray across the normal is used only
                    // to offset the ray origin.
                    Vector3 rayDirection = directionRotation * direction_Local;
                    Vector3 reflect = Vector3.Reflect(rayDirection, _normal_World);

                    //Final direction
                    rayDirection *= (_mmAmbientOcclusion.range / rayDirection.magnitude);

                    //Raycast
                    RaycastHit hitData;
                    // The ray starts 0.1 units back along the reflected direction and reaches at
                    // most range; hits closer than the minimum range are discarded, which keeps
                    // the surface right at the vertex from counting.
                    if (_meshCollider.Raycast(new Ray(_vertex_Pos - (reflect * 0.1f), rayDirection), out hitData, Vector3.Magnitude(rayDirection)) && hitData.distance > MMData_AmbientOcclusion.GetMinRange())
                    {
                        // Nearer hits weigh more: a hit at 0.25 with range 1 adds 0.75, and a hit
                        // at the full range adds 0.
                        value += Mathf.Clamp01(1 - (hitData.distance / _mmAmbientOcclusion.range));
                    }
                }

                // The raw sum is stored; division by rayCount happens later in
                // GenerateMeshAmbientOcclusion.
                _ao[v] = value;
            }

            //Delete collider
            UnityEngine.Object.DestroyImmediate(_meshCollider);

            //Remove normals if needed
            if (deleteNormalsAtEnd)
            {
                // Normals are stripped here, before smoothing, which works only on positions and
                // AO values.
                _mesh.normals = null;
            }

            //Smooth
            if (_mmAmbientOcclusion.useSmooth)
            {
                // For each vertex, every other vertex within smoothRadius in object space is
                // gathered and the whole group is set to its average. Values are overwritten in
                // place, so later groups average already-smoothed values; the pairwise search
                // costs vertexCount squared distance checks.
                for (int v = 0; v < _mesh.vertexCount; v++)
                {
                    if (callback != null && v % 100 == 0)
                        callback.Invoke("Generating Ambient Occlusion ", (float)v / _mesh.vertexCount);

                    List<int> _vList = new List<int>();
                    _vList.Add(v);
                    for (int v2 = 0; v2 < _mesh.vertexCount; v2++)
                    {
                        if (v == v2)
                            continue;

                        if (Vector3.Distance(_vertices[v], _vertices[v2]) <= _mmAmbientOcclusion.smoothRadius)
                        {
                            _vList.Add(v2);
                        }
                    }

                    if (_vList.Count > 1)
                    {
                        float sValue = 0;
                        for (int i = 0; i < _vList.Count; i++)
                            sValue += _ao[_vList[i]];

                        // A group of only the vertex itself is skipped, leaving isolated vertices
                        // unchanged.
                        sValue /= _vList.Count;

                        for (int i = 0; i < _vList.Count; i++)
                            _ao[_vList[i]] = sValue;
                    }
                }
            }

            //Unseed Random
            UnityEngine.Random.InitState(1);

            // Values are raw sums, and with smoothing enabled they are group averages of those
            // sums.
            return _ao;
        }

        /// <summary>
        /// Renders the scene from each vertex with the occlusion replacement shader and stores the
        /// red channel of the result as that vertex's visibility, with 1 meaning unoccluded after
        /// the later remap. The global random generator is seeded with 1 on entry and again before
        /// returning.
        /// </summary>
        private static float[] GenerateMeshAO_OcclusionRender(Mesh _mesh, Transform _transform, MMData_AmbientOcclusion _mmAmbientOcclusion)
        {
            //Seed Random
            UnityEngine.Random.InitState(1);

            //Disable mesh displace
            Mesh _previousSharedMesh = null;
            // While displacement is enabled, the object's MeshFilter or SkinnedMeshRenderer
            // temporarily shows _mesh, so the renders see the processed geometry; the previous
            // mesh is saved and put back after the loop.
            if (mmMeshDisplace != null && mmMeshDisplace.isEnabled)
            {
                if (_transform.GetComponent<MeshFilter>() != null)
                {
                    _previousSharedMesh = _transform.GetComponent<MeshFilter>().sharedMesh;
                    _transform.GetComponent<MeshFilter>().sharedMesh = _mesh;
                }
                else if (_transform.GetComponent<SkinnedMeshRenderer>() != null)
                {
                    _previousSharedMesh = _transform.GetComponent<SkinnedMeshRenderer>().sharedMesh;
                    _transform.GetComponent<SkinnedMeshRenderer>().sharedMesh = _mesh;
                }
            }


            //Get mesh data
            Vector3[] _vertices = _mesh.vertices;
            bool deleteNormalsAtEnd = false;
            if (_mesh.normals == null || _mesh.normals.Length != _mesh.vertexCount)
            {
                _mesh.RecalculateNormals();
                deleteNormalsAtEnd = true;
            }
            // Normals give each vertex's view direction; missing ones are computed temporarily and
            // stripped after the renders.
            Vector3[] _normals = _mesh.normals;


            //Camera
            occlusionGO = new GameObject("occlusionGO");
            Camera _camera = occlusionGO.AddComponent<Camera>();
            _camera.enabled = false;
            OcclusionRenderCamera _camera_Occlusion = _camera.gameObject.AddComponent<OcclusionRenderCamera>();
            {
                // The background clears to white, so directions where nothing is drawn count as
                // open.
                _camera.clearFlags = CameraClearFlags.SolidColor;
                _camera.backgroundColor = Color.white;
                // Only layers in the configured layer mask are drawn as occluders.
                _camera.cullingMask = _mmAmbientOcclusion.layerMask.value;
                _camera.fieldOfView = 100;
                _camera.nearClipPlane = 0.001f;
                // The far plane limits occluders to occlusionDistance from the vertex.
                _camera.farClipPlane = _mmAmbientOcclusion.occlusionDistance;
                _camera.renderingPath = RenderingPath.Forward;
                _camera.aspect = 1;

                // Every visible object is drawn with the per-vertex ambient occlusion replacement
                // shader instead of its own material.
                _camera.SetReplacementShader(Shader.Find("Hidden/VacuumShaders/Per-Vertex Ambient Occlusion"), string.Empty);
            }

            //Render data
            RenderTexture _renderTexture = new RenderTexture(32, 32, 16, RenderTextureFormat.ARGB32);
            // A 32 by 32 target keeps each of the per-vertex renders small.
            RenderTexture _prevRenderTexture = RenderTexture.active;

            RenderTexture.active = _renderTexture;
            _camera.targetTexture = _renderTexture;
            _camera.pixelRect = new Rect(0, 0, RenderTexture.active.width, RenderTexture.active.height);


            //Render
            float[] _ao = new float[_mesh.vertexCount];
            for (int v = 0; v < _mesh.vertexCount; v++)
            {
                if (callback != null && v % 100 == 0)
                    callback.Invoke("Generating Ambient Occlusion ", (float)v / _mesh.vertexCount);

                Vector3 _position = _transform.TransformPoint(_vertices[v]);
                Vector3 _normal = _transform.TransformDirection(_normals[v]);
                _normal.Normalize();

                occlusionGO.transform.position = _position;
                occlusionGO.transform.LookAt(_position + _normal);

                _camera_Occlusion.isRendering = true;
                _camera.Render();
                do { } while (_camera_Occlusion.isRendering);

                // Only the red channel of the reported value is kept as the vertex's occlusion
                // result.
                _ao[v] = _camera_Occlusion.vertexAOValue.r;
            }


            //Remove normals if needed
            if (deleteNormalsAtEnd)
            {
                // Normals are stripped before the camera teardown and before the original shared
                // mesh is restored.
                _mesh.normals = null;
            }

            RenderTexture.active = null;
            _camera.targetTexture = null;
            _renderTexture.Release();
            UnityEngine.Object.DestroyImmediate(_renderTexture);
            _renderTexture = null;
            RenderTexture.active = _prevRenderTexture;

            //Destroy occlusion go
            UnityEngine.Object.DestroyImmediate(occlusionGO);


            //Revert Mesh Displace
            if (_previousSharedMesh != null)
            {
                // The mesh is restored on the same component type that was swapped above, checking
                // MeshFilter first.
                if (_transform.GetComponent<MeshFilter>() != null)
                {
                    _transform.GetComponent<MeshFilter>().sharedMesh = _previousSharedMesh;
                }
                else if (_transform.GetComponent<SkinnedMeshRenderer>() != null)
                {
                    _transform.GetComponent<SkinnedMeshRenderer>().sharedMesh = _previousSharedMesh;
                }
            }

            //Unseed Random
            UnityEngine.Random.InitState(1);

            // One value per mesh vertex, with the render's red channel used as-is.
            return _ao;
        }
    }
}
