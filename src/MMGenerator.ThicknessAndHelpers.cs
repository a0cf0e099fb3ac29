/*
 * Computes a per-vertex thickness value for a mesh and stores it as vertex colours, and also holds
 * texture and terrain helpers used during baking. GenerateMeshThickness picks a solver: either ray
 * casts against a temporary MeshCollider, or a hidden camera rendered from each vertex. It then
 * shapes the raw values and writes them into RGB or alpha. Both solvers temporarily flip the mesh
 * inside out with InvertMesh and flip it back before returning, so calls must stay paired. Other
 * helpers copy mip levels out of textures, blend terrain splat layers into basemaps on the GPU,
 * blur textures, combine lighting colours, decode lightmap samples and check texture readability.
 */
using System.Collections.Generic;
using UnityEngine;
using VacuumShaders.MeshMaterializer.Internal;

namespace VacuumShaders.MeshMaterializer
{
    public static partial class MMGenerator
    {
        private static int maxVertexCount = 65000;
        private static Vector2 halfVector = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Shader used by BlurTexture; if Shader.Find cannot locate it, the source is copied
        /// unblurred.
        /// </summary>
        private static string shaderNameBlur = "Hidden/VacuumShaders/Mesh Materializer/Blur";

        public enum COMBINE_INFO
        {
            ParentIsNull, NoMeshData, SomeMeshesAreNull, VertexCountLimitExceeded, SkinnedMeshesCannotCombine, OK
        }

        /// <summary>
        /// Returns one colour per vertex, with the shaped thickness in grey RGB or in alpha,
        /// depending on saveChannel.
        /// </summary>
        private static Color[] GenerateMeshThickness(Mesh _mesh, Transform _transform, MMData_MeshThickness _mmThickness)
        {
            // Missing settings fall back to a default MMData_MeshThickness instead of throwing.
            if (_mmThickness == null) _mmThickness = new MMData_MeshThickness();

            float[] meshThickness = null;
            Color[] meshThicknessColors = null;

            if (_mmThickness.solver == MMData_MeshThickness.SOLVER.OcclusionRender)
            {
                meshThickness = GenerateMTH_OcclusionRender(_mesh, _transform, _mmThickness);
            }
            else
            {
                meshThickness = GenerateMTH_RayCast(_mesh, _transform, _mmThickness);
            }

            // Both solvers return an array of vertexCount values, so the loops below index the two
            // arrays in step.
            meshThicknessColors = new Color[_mesh.vertexCount];

            for (int i = 0; i < _mesh.vertexCount; i++)
            {
                // Raw solver values are flipped, optionally flipped back, then scaled and curved.
                // Example: raw 0.75 gives 0.25, and with intensity 2 and power 1 this becomes 0.5,
                // clamped to 0 to 1.
                float mth = meshThickness[i];
                mth = 1.0f - Mathf.Clamp01(mth);
                if (_mmThickness.invert) mth = 1.0f - mth;
                mth = Mathf.Clamp01(Mathf.Pow(mth * _mmThickness.intensity, _mmThickness.power));

                meshThickness[i] = mth;
            }

            // Remap stretches the observed spread onto the limiter range; the other branch only
            // clamps values into that range and then into 0 to 1.
            if (_mmThickness.limiter == MMData_MeshThickness.LIMITER.Remap)
            {
                // The start values are reversed on purpose. Every value is already in 0 to 1, so
                // the first vertex sets both ends.
                float valMin = 1;
                float valMax = 0;

                for (int i = 0; i < _mesh.vertexCount; i++)
                {
                    var val = meshThickness[i];
                    if (val < valMin) valMin = val;
                    if (val > valMax) valMax = val;
                }

                for (int i = 0; i < _mesh.vertexCount; i++)
                {
                    // Stretches the observed range onto limiterMin to limiterMax. Example:
                    // observed 0.2 to 0.6 and limits 0 to 1 map 0.4 to 0.5. When every value is
                    // the same there is no range to stretch, so the value is clamped instead.
                    meshThickness[i] = (valMax > valMin) ? Remap(meshThickness[i], valMin, valMax, _mmThickness.limiterMin, _mmThickness.limiterMax) : Mathf.Clamp(meshThickness[i], _mmThickness.limiterMin, _mmThickness.limiterMax);
                }
            }
            else
            {
                for (int i = 0; i < _mesh.vertexCount; i++)
                {
                    meshThickness[i] = Mathf.Clamp01(Mathf.Clamp(meshThickness[i], _mmThickness.limiterMin, _mmThickness.limiterMax));
                }
            }

            // RGB mode writes grey with alpha 1. Otherwise the colour stays white and only alpha
            // carries the value.
            for (int i = 0; i < _mesh.vertexCount; i++)
            {
                if (_mmThickness.saveChannel == MMData_MeshThickness.SAVE_CHANNEL.RGB)
                {
                    meshThicknessColors[i] = Color.white * meshThickness[i];
                    meshThicknessColors[i].a = 1;
                }
                else
                {
                    meshThicknessColors[i] = new Color(1, 1, 1, meshThickness[i]);
                }
            }

            return meshThicknessColors;
        }

        /// <summary>
        /// Casts rayCount random rays per vertex inside an inverted copy of the surface and turns
        /// the number and nearness of hits into a value where 1 means nothing was hit. The mesh is
        /// inverted on entry and restored before returning.
        /// </summary>
        private static float[] GenerateMTH_RayCast(Mesh _mesh, Transform _transform, MMData_MeshThickness _mmThickness)
        {
            // Ensure correct values
            if (_mmThickness.rayCount < 1) _mmThickness.rayCount = 1;
            // Lengths below the minimum range are raised to it. Hits closer than that range are
            // ignored later, so a shorter ray could never count a hit.
            if (_mmThickness.rayLength < MMData_MeshThickness.GetMinRange()) _mmThickness.rayLength = MMData_MeshThickness.GetMinRange();

            // Generate shoots from same angle
            UnityEngine.Random.InitState(1);

            // Original vertices
            Vector3[] vertices = _mesh.vertices;

            // Recalculate normals
            bool recalculateNormals = false;
            // Normals are computed only when missing or mismatched, and the flag lets the method
            // clear them again afterwards.
            if (_mesh.normals == null || _mesh.normals.Length != _mesh.vertexCount)
            {
                _mesh.RecalculateNormals();
                recalculateNormals = true;
            }
            // Flips normals and winding so the surface faces inward. The normals read next
            // therefore point into the mesh.
            InvertMesh(_mesh);

            Vector3[] normals = _mesh.normals;

            // Create Raycast collider
            MeshCollider collider = _transform.gameObject.AddComponent<MeshCollider>();
            // The collider uses the inverted mesh and is destroyed after the vertex loop. It is
            // added to the caller's GameObject for that time.
            collider.sharedMesh = _mesh;

            // Create arrays
            float[] thicknessValues = new float[_mesh.vertexCount];


            // Vertex Loop
            for (int i = 0; i < _mesh.vertexCount; i++)
            {
                // Progress is reported every 100 vertices. With smoothing on, ray casting fills
                // only the first half of the bar: vertex 500 of 1000 reports 0.25.
                if (callback != null)
                {
                    if (i % 100 == 0)
                    {
                        callback(string.Empty, ((float)i / _mesh.vertexCount) * ((_mmThickness.useSmooth) ? 0.5f : 1.0f));
                    }
                }

                Vector3 normal = normals[i];
                // Transforming vertex plus normal, rather than the normal alone, keeps the
                // direction right under the object's scale and rotation.
                Vector3 origPos = _transform.TransformPoint(vertices[i]);
                Vector3 normalPos = _transform.TransformPoint(vertices[i] + normal);
                Vector3 normalDir = (normalPos - origPos).normalized;

                // The search distance is 2.5 times rayLength. Hit weights below are measured
                // against this same scaled length.
                float rayLengthCorrectScale = _mmThickness.rayLength * 2.5f;

                float hitWeightSum = 0;

                for (int j = 0; j < _mmThickness.rayCount; j++)
                {
                    // Calculate direction
                    float difX = UnityEngine.Random.Range(0f, 180f) - 90;
                    // Each Euler angle lies in -90 to 90 degrees. Rotating world up by them and
                    // then into the normal's frame spreads the rays around the inward normal.
                    float difY = UnityEngine.Random.Range(0f, 180f) - 90;
                    float difZ = UnityEngine.Random.Range(0f, 180f) - 90;

                    // Random ray from normal direction
                    Vector3 randomRayNormalWay = Quaternion.Euler(difX, difY, difZ) * Vector3.up;

                    // Rotate random ray
                    Quaternion normalRotation = Quaternion.FromToRotation(Vector3.up, normalDir);
                    // The ray starts 0.1 units behind the vertex along the reflected direction, so
                    // its origin is not exactly on the surface it leaves.
                    Vector3 rayDirection = normalRotation * randomRayNormalWay;

                    // Reflected ray
                    Vector3 reflectDirection = Vector3.Reflect(rayDirection, normalDir);

                    // Normalize ray length
                    rayDirection *= (rayLengthCorrectScale) / rayDirection.magnitude;

                    RaycastHit hit;
                    // The direction was scaled to the search length, so its magnitude is used as
                    // the maximum hit distance.
                    if (collider.Raycast(new Ray(origPos - reflectDirection * 0.1f, rayDirection), out hit, Vector3.Magnitude(rayDirection)))
                    {
                        // A hit at distance d adds 1 minus d over the scaled length. Example:
                        // length 5 and a hit at 1 add 0.8.
                        if (hit.distance > MMData_MeshThickness.GetMinRange())
                        {
                            hitWeightSum += Mathf.Clamp01(1.0f - hit.distance / rayLengthCorrectScale);
                        }
                    }
                }

                // Each hit adds up to 1, so the value falls as more rays hit, and hit closer.
                // Example: 4 rays with two hits at half the scaled length give hitWeightSum = 1
                // and a value of 1 - 1/4 = 0.75.
                thicknessValues[i] = 1 - hitWeightSum / _mmThickness.rayCount;
            }

            // The temporary collider is removed at once, before smoothing, which reads only
            // arrays.
            Object.DestroyImmediate(collider);

            // Vertex Loop End

            // Restore normals
            if (recalculateNormals)
            {
                // Clears normals that this method computed, so the mesh does not keep them.
                _mesh.normals = null;
            }

            // Smooth
            if (_mmThickness.useSmooth)
            {
                // Smoothing compares every vertex with every other one, so its cost grows with the
                // square of the vertex count. Distances are in object space, before the transform
                // is applied.
                for (int i = 0; i < _mesh.vertexCount; i++)
                {
                    if (callback != null)
                    {
                        if (i % 100 == 0)
                        {
                            callback(string.Empty, (0.5f + (((float)i / _mesh.vertexCount)) * 0.5f));
                        }
                    }

                    List<int> indicesToCombine = new List<int>();
                    indicesToCombine.Add(i);

                    // Vertices within smoothRadius are gathered, including duplicates at the same
                    // position, such as UV seams.
                    for (int j = 0; j < _mesh.vertexCount; j++)
                    {
                        if (i != j)
                        {
                            float dist = Vector3.Distance(vertices[i], vertices[j]);
                            if (dist <= _mmThickness.smoothRadius)
                            {
                                indicesToCombine.Add(j);
                            }
                        }
                    }

                    // The group's mean overwrites every member. Later vertices read values already
                    // averaged, so the result depends on vertex order.
                    if (indicesToCombine.Count > 1)
                    {
                        float combinedValue = 0;
                        for (int j = 0; j < indicesToCombine.Count; j++)
                        {
                            combinedValue += thicknessValues[indicesToCombine[j]];
                        }

                        combinedValue /= indicesToCombine.Count;

                        for (int j = 0; j < indicesToCombine.Count; j++)
                        {
                            thicknessValues[indicesToCombine[j]] = combinedValue;
                        }
                    }
                }

            }

            // Reseeding leaves the global generator in a fixed state after the bake.
            UnityEngine.Random.InitState(1);
            // A second inversion swaps the same index pairs and negates again, which restores the
            // original winding.
            InvertMesh(_mesh);
            return thicknessValues;
        }

        /// <summary>
        /// Renders a small view from every vertex along its inward normal with a replacement
        /// shader, and takes the red channel that OcclusionRenderCamera exposes as the value.
        /// </summary>
        private static float[] GenerateMTH_OcclusionRender(Mesh _mesh, Transform _transform, MMData_MeshThickness _mmThickness)
        {
            // The layer is read here and written back at the end.
            int originalLayer = _transform.gameObject.layer;

            UnityEngine.Random.InitState(1);

            // Original vertices
            Vector3[] vertices = _mesh.vertices;

            // Recalculate normals
            bool recalculateNormals = false;
            if (_mesh.normals == null || _mesh.normals.Length != _mesh.vertexCount)
            {
                _mesh.RecalculateNormals();
                recalculateNormals = true;
            }
            // As in the ray-cast solver, inversion makes the stored normals point into the mesh,
            // so each camera looks through the inside of the object.
            InvertMesh(_mesh);

            Vector3[] normals = _mesh.normals;

            // OCCLUsion Camera Init
            occlusionGO = new GameObject();

            Camera occlusionCamera = occlusionGO.AddComponent<Camera>();
            // The camera stays disabled and is drawn only by explicit Render calls inside the
            // vertex loop.
            occlusionCamera.enabled = false;

            OcclusionRenderCamera occCam = occlusionCamera.gameObject.AddComponent<OcclusionRenderCamera>();

            occlusionCamera.clearFlags = CameraClearFlags.SolidColor;
            occlusionCamera.backgroundColor = Color.white;

            // Only layers in layerMask are drawn, and farClipPlane below limits the view to
            // rayLength.
            occlusionCamera.cullingMask = _mmThickness.layerMask.value;

            // A 100 degree view and a very near clip plane take in most of the space in front of
            // each vertex.
            occlusionCamera.fieldOfView = 100;
            occlusionCamera.nearClipPlane = 0.001f;
            occlusionCamera.farClipPlane = _mmThickness.rayLength;
            occlusionCamera.renderingPath = RenderingPath.Forward;

            // Shader.Find may return null if the baker shader is not found.
            occlusionCamera.SetReplacementShader(Shader.Find("Hidden/VacuumShaders/Mesh Thickness Baker"), string.Empty);

            // A 32 by 32 target is enough because only one summary colour per vertex is read back.
            RenderTexture rt = new RenderTexture(32, 32, 16, RenderTextureFormat.ARGB32);
            RenderTexture renderPrev = RenderTexture.active;

            RenderTexture.active = rt;
            occlusionCamera.targetTexture = rt;
            // The previous active render texture is kept in renderPrev and restored after the
            // loop.
            occlusionCamera.pixelRect = new Rect(0, 0, RenderTexture.active.width, RenderTexture.active.height);


            // Create vertexAO array
            float[] thicknessValues = new float[_mesh.vertexCount];

            // Vertex Loop
            for (int i = 0; i < _mesh.vertexCount; i++)
            {
                if (callback != null)
                {
                    if (i % 100 == 0)
                    {
                        callback(string.Empty, ((float)i / _mesh.vertexCount));
                    }
                }

                Vector3 surfacePos = _transform.TransformPoint(vertices[i]);
                Vector3 surfaceNormal = _transform.TransformDirection(normals[i]).normalized;

                occlusionGO.transform.position = surfacePos;
                // The camera sits on the vertex in world space and faces along the transformed
                // inward normal.
                occlusionGO.transform.LookAt(surfacePos + surfaceNormal);

                // The flag is raised before Render. The loop below spins until occCam.isRendering
                // reads false, and only then is vertexAOValue read.
                occCam.isRendering = true;
                occlusionCamera.Render();
                do
                {
                }
                while (occCam.isRendering);

                thicknessValues[i] = occCam.vertexAOValue.r;
            }

            // Clears normals computed by this method, as in the ray-cast path.
            if (recalculateNormals)
            {
                _mesh.normals = null;
            }

            // Release order: detach the target, release and destroy the texture, then restore the
            // previously active target.
            RenderTexture.active = null;
            occlusionCamera.targetTexture = null;
            rt.Release();
            GameObject.DestroyImmediate(rt);
            rt = null;
            RenderTexture.active = renderPrev;

            GameObject.DestroyImmediate(occlusionGO);

            UnityEngine.Random.InitState(1);
            // Restores the winding that the inversion at the start flipped.
            InvertMesh(_mesh);

            _transform.gameObject.layer = originalLayer;
            return thicknessValues;
        }

        /// <summary>
        /// Negates every normal and swaps the first two indices of each triangle in every submesh,
        /// which reverses the winding. Running it twice returns the mesh to its original state.
        /// </summary>
        private static void InvertMesh(Mesh mesh)
        {
            Vector3[] normals = mesh.normals;
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = -normals[i];
            }
            mesh.normals = normals;

            for (int m = 0; m < mesh.subMeshCount; m++)
            {
                int[] triangles = mesh.GetTriangles(m);
                // Indices come in groups of three, and only the first two in each group trade
                // places.
                for (int i = 0; i < triangles.Length; i += 3)
                {
                    int temp = triangles[i];
                    triangles[i] = triangles[i + 1];
                    triangles[i + 1] = temp;
                }
                mesh.SetTriangles(triangles, m);
            }
        }

        /// <summary>
        /// Extracts mipmap
        /// </summary>
        private static Texture2D GetTextureByMipmap(Texture2D _srcTexture, int _mipmap)
        {
            // Each mip level halves the size, rounding down, also when it is not a power of two.
            // Example: width 1024 at mip 3 gives 128, and width 6 at mip 1 gives 3. Reading mip
            // pixels needs a readable source.
            int texWidth = _srcTexture.width >> _mipmap;
            int texHeight = _srcTexture.height >> _mipmap;

            // Sides are clamped at 1 pixel.
            if (texWidth < 1) texWidth = 1;
            if (texHeight < 1) texHeight = 1;

            Texture2D tex = new Texture2D(texWidth, texHeight, TextureFormat.ARGB32, false);

            tex.name = _srcTexture.name + "_mipmap_" + _mipmap;

            tex.wrapMode = TextureWrapMode.Repeat;
            // The copy is hidden and not saved with the scene, so the caller must destroy it.
            tex.hideFlags = HideFlags.HideAndDontSave;

            // GetPixels at that mip level has exactly texWidth times texHeight pixels, which
            // matches the new texture's size.
            tex.SetPixels(_srcTexture.GetPixels(_mipmap));
            tex.Apply();

            return tex;
        }
        /// <summary>
        /// Extracts mipmap
        /// </summary>
        private static Cubemap GetTextureByMipmap(Cubemap _srcTexture, int _mipmap)
        {
            // All cube faces share one size, taken from width. Example: 256 at mip 2 gives 64, and
            // it never drops below 1.
            int cubeSize = Mathf.Max(1, _srcTexture.width >> _mipmap);

            Cubemap tex = new Cubemap(cubeSize, TextureFormat.ARGB32, false);
            tex.name = _srcTexture.name + "_mipmap_" + _mipmap;
            tex.hideFlags = HideFlags.HideAndDontSave;

            // Each of the six faces is copied from the same mip level, so the source must be
            // readable.
            tex.SetPixels(_srcTexture.GetPixels(CubemapFace.PositiveX, _mipmap), CubemapFace.PositiveX);
            tex.SetPixels(_srcTexture.GetPixels(CubemapFace.NegativeX, _mipmap), CubemapFace.NegativeX);

            tex.SetPixels(_srcTexture.GetPixels(CubemapFace.PositiveY, _mipmap), CubemapFace.PositiveY);
            tex.SetPixels(_srcTexture.GetPixels(CubemapFace.NegativeY, _mipmap), CubemapFace.NegativeY);

            tex.SetPixels(_srcTexture.GetPixels(CubemapFace.PositiveZ, _mipmap), CubemapFace.PositiveZ);
            tex.SetPixels(_srcTexture.GetPixels(CubemapFace.NegativeZ, _mipmap), CubemapFace.NegativeZ);

            tex.Apply();

            return tex;
        }

        /// <summary>
        /// Returns the terrain's splat control textures, or null when the terrain or its data is
        /// missing.
        /// </summary>
        public static Texture2D[] ExtractTerrainSplatmaps(Terrain _terrain)
        {
            if (_terrain != null && _terrain.terrainData != null)
            {
                return _terrain.terrainData.alphamapTextures;
            }
            else return null;
        }

        /// <summary>
        /// Blends the terrain's splat layers into one diffuse map and one normal map of the
        /// requested size. An output stays null when that kind of texture is absent.
        /// </summary>
        public static void ExtractTerrainBasemap(Terrain _terrain, out Texture2D _diffuseMap, out Texture2D _normalMap, int _width, int _height)
        {
            // Sizes below 4 are raised to 4 before the outputs are cleared and any check runs.
            if (_width < 4) _width = 4;
            if (_height < 4) _height = 4;

            _diffuseMap = null;
            _normalMap = null;

            if (_terrain == null || _terrain.terrainData == null || _terrain.terrainData.alphamapTextures == null || _terrain.terrainData.alphamapTextures.Length == 0)
            {
                Debug.LogWarning("Can not create basemap, terrain has no splatmaps\n");
                return;
            }

            Shader blendShader = Shader.Find("Hidden/VacuumShaders/Terrain To Mesh/Basemap");

            if (blendShader == null)
            {
                Debug.LogWarning("'Hidden/VacuumShaders/Terrain To Mesh/Basemap' shader not found\n");
                return;
            }

            Material blendMat = new Material(blendShader);

            //-------------------------
            //---GET TERRAIN INFORMATION
            Texture2D[] controlTextures = _terrain.terrainData.alphamapTextures;
            Texture2D[] diffuseTextures;
            Texture2D[] normalTextures;
            Vector2[] uvScale;
            Vector2[] uvOffset;

            // A count of 0 means neither diffuse nor normal textures exist, so nothing is
            // rendered.
            int splatprototypeCount = ExtractTerrainTexturesInfo(_terrain, out diffuseTextures, out normalTextures, out uvScale, out uvOffset);
            if (splatprototypeCount == 0)
            {
                Debug.LogWarning("Terrain has no enough data for Basemap generating\n");
                return;
            }

            //---INIT MESH BILLBOARD TEXTURE

            Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            // A 2 by 2 clear texture is blitted first, so each blend starts from transparent
            // black.
            tex.SetPixels(new Color[4] { Color.clear, Color.clear, Color.clear, Color.clear });
            tex.Apply();

            RenderTexture renderPrev = RenderTexture.active;
            // Two temporary targets ping-pong: each layer is blended from mainRT into blendRT,
            // then copied back into mainRT.
            RenderTexture mainRT = RenderTexture.GetTemporary(_width, _height, 24);
            RenderTexture blendRT = RenderTexture.GetTemporary(_width, _height, 24);


            if (diffuseTextures != null)
            {
                Graphics.Blit(tex, mainRT);

                for (int i = 0; i < splatprototypeCount; i++)
                {
                    // Each control texture holds four layers in its RGBA channels. Example: layer
                    // 5 uses control texture 1, and the channel value 1.5 points at its second
                    // channel.
                    if (i % 4 == 0) blendMat.SetTexture("_V_T2M_Control", controlTextures[i / 4]);
                    blendMat.SetFloat("_V_T2M_ChannelIndex", 0.5f + i % 4);

                    if (diffuseTextures[i] == null)
                    {
                        Debug.LogWarning("Terrain '" + _terrain.name + "' is missing diffuse texture " + i);

                        // A missing diffuse layer is still drawn with a null texture, and uvScale
                        // keeps its last set value.
                        blendMat.SetTexture("_V_T2M_Splat_D", null);
                    }
                    else
                    {
                        blendMat.SetTexture("_V_T2M_Splat_D", diffuseTextures[i]);
                        blendMat.SetVector("_V_T2M_Splat_uvScale", new Vector4(uvScale[i].x, uvScale[i].y, uvOffset[i].x, uvOffset[i].y));
                    }

                    blendRT.DiscardContents();
                    // Pass 0 blends diffuse layers. The normal branch uses pass 1 per layer and
                    // pass 2 once at the end.
                    Graphics.Blit(mainRT, blendRT, blendMat, 0);

                    mainRT.DiscardContents();
                    Graphics.Blit(blendRT, mainRT);
                }

                // ReadPixels copies from the active render texture, so mainRT is made active
                // first.
                RenderTexture.active = mainRT;
                _diffuseMap = new Texture2D(_width, _height, TextureFormat.ARGB32, true);
                _diffuseMap.ReadPixels(new Rect(0, 0, _width, _height), 0, 0);
                _diffuseMap.Apply();
            }


            if (normalTextures != null)
            {
                Graphics.Blit(tex, mainRT);

                for (int i = 0; i < splatprototypeCount; i++)
                {
                    if(i % 4 == 0) blendMat.SetTexture("_V_T2M_Control", controlTextures[i / 4]);
                    blendMat.SetFloat("_V_T2M_ChannelIndex", 0.5f + i % 4);

                    if (normalTextures[i] == null)
                    {
                        Debug.LogWarning("Terrain '" + _terrain.name + "' is missing normal texture " + i);

                        blendMat.SetTexture("_V_T2M_Splat_N", null);
                        // For a missing normal layer, the tiling is reset to zero along with the
                        // texture.
                        blendMat.SetVector("_V_T2M_Splat_uvScale", Vector4.zero);
                    }
                    else
                    {
                        blendMat.SetTexture("_V_T2M_Splat_N", normalTextures[i]);
                        blendMat.SetVector("_V_T2M_Splat_uvScale", new Vector4(uvScale[i].x, uvScale[i].y, uvOffset[i].x, uvOffset[i].y));
                    }

                    blendRT.DiscardContents();
                    Graphics.Blit(mainRT, blendRT, blendMat, 1);

                    mainRT.DiscardContents();
                    Graphics.Blit(blendRT, mainRT);
                }

                // The final pass writes into blendRT, and the normal map is read from there, not
                // from mainRT.
                Graphics.Blit(mainRT, blendRT, blendMat, 2);

                RenderTexture.active = blendRT;
                _normalMap = new Texture2D(_width, _height, TextureFormat.ARGB32, true);
                _normalMap.ReadPixels(new Rect(0, 0, _width, _height), 0, 0);
                _normalMap.Apply();
                
            }


            RenderTexture.active = null;
            // The prior active render texture is restored only while the application is playing;
            // otherwise active stays null.
            if (Application.isPlaying) RenderTexture.active = renderPrev;
            Object.DestroyImmediate(blendMat);
            Object.DestroyImmediate(tex);
            RenderTexture.ReleaseTemporary(mainRT);
            RenderTexture.ReleaseTemporary(blendRT);
        }

        /// <summary>
        /// Linear map from one range to another. Example: 0.4 in 0.2 to 0.6 maps to 0.5 in 0 to 1.
        /// Equal from1 and to1 divide by zero, so callers check this first.
        /// </summary>
        private static float Remap(float value, float from1, float to1, float from2, float to2)
        {
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }

        /// <summary>
        /// Fills per-layer textures and UV tiling from the terrain's splat prototypes and returns
        /// the layer count. It returns 0, with all outputs null, when there is nothing usable.
        /// </summary>
        public static int ExtractTerrainTexturesInfo(Terrain _terrain, out Texture2D[] _diffuseTextures, out Texture2D[] _normalTextures, out Vector2[] _uvScale, out Vector2[] _uvOffset)
        {
            _diffuseTextures = null;
            _normalTextures = null;
            _uvScale = null;
            _uvOffset = null;

            // Every output is set to null before this early return, so callers may test the arrays
            // safely.
            if (_terrain == null || _terrain.terrainData == null || _terrain.terrainData.splatPrototypes == null || _terrain.terrainData.splatPrototypes.Length == 0)
            {
                return 0;
            }

            int splatprototypeCount = _terrain.terrainData.splatPrototypes.Length;

            _diffuseTextures = new Texture2D[splatprototypeCount];
            _normalTextures = new Texture2D[splatprototypeCount];
            _uvScale = new Vector2[splatprototypeCount];
            _uvOffset = new Vector2[splatprototypeCount];

            for (int i = 0; i < splatprototypeCount; i++)
            {
                SplatPrototype prototype = _terrain.terrainData.splatPrototypes[i];

                // A null prototype gets neutral tiling, with scale 1 and offset 0, and no
                // textures.
                if (prototype == null)
                {
                    _diffuseTextures[i] = null;
                    _normalTextures[i] = null;
                    _uvScale[i] = Vector2.one;
                    _uvOffset[i] = Vector2.zero;
                }
                else
                {
                    // Diffuse texture
                    if (prototype.texture == null)
                    {
                        _diffuseTextures[i] = null;
                    }
                    else
                    {
                        _diffuseTextures[i] = prototype.texture;
                    }

                    // Normal texture
                    if (prototype.normalMap == null)
                    {
                        _normalTextures[i] = null;
                    }
                    else
                    {
                        _normalTextures[i] = prototype.normalMap;
                    }

                    // Tiling is terrain size over tile size. Example: a 500 unit terrain with 15
                    // unit tiles gives about 33.3. A tile size of zero gives 0 instead of
                    // dividing.
                    float uvScaleX = (prototype.tileSize.x == 0) ? 0 : _terrain.terrainData.size.x / prototype.tileSize.x;
                    float uvScaleZ = (prototype.tileSize.y == 0) ? 0 : _terrain.terrainData.size.z / prototype.tileSize.y;

                    // The offset is expressed in tiles. Example: offset 5 with tile size 10 gives
                    // 0.5.
                    float uvOffsetX = (prototype.tileSize.x == 0) ? 0 : (prototype.tileOffset.x / prototype.tileSize.x);
                    float uvOffsetZ = (prototype.tileSize.y == 0) ? 0 : (prototype.tileOffset.y / prototype.tileSize.y);

                    _uvScale[i] = new Vector2(uvScaleX, uvScaleZ);
                    _uvOffset[i] = new Vector2(uvOffsetX, uvOffsetZ);
                }
            }

            // Diffuse
            bool diffuseOK = false;
            // One non-null texture is enough to keep the array. An array with only nulls is
            // replaced by null.
            for (int i = 0; i < _diffuseTextures.Length; i++)
            {
                if (_diffuseTextures[i] != null) diffuseOK = true;
            }
            if (diffuseOK == false) _diffuseTextures = null;

            // Normal
            bool normalOK = false;
            for (int i = 0; i < _normalTextures.Length; i++)
            {
                if (_normalTextures[i] != null) normalOK = true;
            }
            if (normalOK == false) _normalTextures = null;

            // The count is kept when only one kind of texture exists, and the UV arrays are
            // dropped only when neither does.
            if (diffuseOK == false && normalOK == false)
            {
                _uvScale = null;
                _uvOffset = null;
                splatprototypeCount = 0;
            }

            return splatprototypeCount;
        }


        /// <summary>
        /// Blurs a texture on the GPU at reduced size and writes the result into _dstTexture, which
        /// is created when null and resized otherwise.
        /// </summary>
        private static void BlurTexture(Texture2D _srcTexture, int _iterationCount, int _downSample, ref Texture2D _dstTexture)
        {
            //---ERROR CHECK
            if (_srcTexture == null)
            {
                Debug.LogError("Error BlurImageGPU()\n'_srcTexture' == null");
                return;
            }

            Shader shader = Shader.Find(shaderNameBlur);

            // Without the shader, the source is copied at full size and unblurred.
            if (shader == null)
            {
                if (_dstTexture != null) _dstTexture.Resize(_srcTexture.width, _srcTexture.height, TextureFormat.ARGB32, false);
                else _dstTexture = new Texture2D(_srcTexture.width, _srcTexture.height, TextureFormat.ARGB32, false);

                _dstTexture.SetPixels(_srcTexture.GetPixels());
                _dstTexture.Apply();

                Debug.LogWarning("Shader '" + shaderNameBlur + "' is missing.\n'" + _srcTexture.name + "' will not be blured.");
                return;
            }


            // Iterations are clamped to 1 to 64 and the downsample step to 0 to 5.
            _iterationCount = Mathf.Clamp(_iterationCount, 1, 64);
            _downSample = Mathf.Clamp(_downSample, 0, 5);

            Material mat = new Material(shader);

            // The size halves once per step and is floored, with a minimum of 4. Example: 1024 at
            // step 2 gives 256, and 10 at step 3 gives 1, which is raised to 4.
            int rtWidth = (int)(_srcTexture.width / Mathf.Pow(2, _downSample));
            int rtHeight = (int)(_srcTexture.height / Mathf.Pow(2, _downSample));

            if (rtWidth < 4) rtWidth = 4;
            if (rtHeight < 4) rtHeight = 4;

            RenderTexture rtSource = RenderTexture.GetTemporary(rtWidth, rtHeight);
            rtSource.wrapMode = TextureWrapMode.Clamp;

            RenderTexture rtDest = RenderTexture.GetTemporary(rtWidth, rtHeight);
            rtDest.wrapMode = TextureWrapMode.Clamp;

            Graphics.Blit(_srcTexture, rtSource);

            // Pass 0 writes rtDest and pass 1 writes back, so the finished image always ends in
            // rtSource.
            for (int i = 0; i < _iterationCount; i++)
            {
                Graphics.Blit(rtSource, rtDest, mat, 0);
                Graphics.Blit(rtDest, rtSource, mat, 1);
            }

            RenderTexture renderPrev = RenderTexture.active;
            RenderTexture.active = rtSource;

            // The destination takes the reduced size, not the source's size.
            if (_dstTexture != null) _dstTexture.Resize(rtWidth, rtHeight, TextureFormat.ARGB32, false);
            else _dstTexture = new Texture2D(rtWidth, rtHeight, TextureFormat.ARGB32, false);

            _dstTexture.ReadPixels(new Rect(0, 0, rtWidth, rtHeight), 0, 0);
            _dstTexture.Apply();
            _dstTexture.wrapMode = TextureWrapMode.Clamp;

            RenderTexture.active = null;
            if (Application.isPlaying) RenderTexture.active = renderPrev;
            Object.DestroyImmediate(mat);
            RenderTexture.ReleaseTemporary(rtSource);
            RenderTexture.ReleaseTemporary(rtDest);
        }

        /// <summary>
        /// Multiplies albedo by the enabled lighting terms and returns it. _albedo and _ibl are
        /// changed in place through ref.
        /// </summary>
        private static Color GetShaderColor(ref Color _albedo, ref Color _lm, ref Color _ibl, ref Color _ao, ref Color _meshThickness)
        {
            // The lightmap multiplies albedo directly only when indirect lighting is off.
            // Otherwise it is added into the indirect term instead.
            if (mmLightmap.isEnabled && !mmIndirectLighting.isEnabled)
            {
                _albedo = _albedo * _lm;
            }

            if (mmIndirectLighting.isEnabled)
            {
                // Indirect light is a flat white strength plus the sampled value. Example:
                // strength 0.5 and sample 0.2 give 0.7 per channel.
                _ibl = Color.white * mmIndirectLighting.lightStrength + _ibl;

                if (mmLightmap.isEnabled)
                {
                    _ibl += _lm;
                }

                _albedo = _albedo * _ibl;
            }

            // Ambient occlusion and thickness are applied last, each only when its settings object
            // exists and is enabled.
            if (mmAmbientOcclusion != null && mmAmbientOcclusion.isEnabled)
            {
                _albedo = _albedo * _ao;
            }

            if (mmMeshThickness != null && mmMeshThickness.isEnabled)
            {
                _albedo = _albedo * _meshThickness;
            }

            return _albedo;
        }

        /// <summary>
        /// Turns an encoded lightmap sample into a light colour, shaped by gamma, HDR scale and
        /// intensity, and writes it to the chosen channel.
        /// </summary>
        private static Color DecodeLightmap(Color _src)
        {
            // All four channels are scaled by alpha to the power gamma times lightmapHDR. Example:
            // 0.5 everywhere with gamma 1 and HDR 8 gives 2.
            Color decodedLightmap = _src * (Mathf.Pow(_src.a, mmLightmap.gamma) * mmLightmap.lightmapHDR);
            // Intensity blends from white toward the decoded value. Continuing the example,
            // intensity 0.5 gives 1.5.
            decodedLightmap = Color.Lerp(Color.white, decodedLightmap, mmLightmap.intensity);

            // Alpha mode stores Unity's weighted grey in alpha on a white colour. Otherwise alpha
            // is forced to 1.
            if (mmLightmap.saveChannel == MMData_Lightmap.SAVE_CHANNEL.Alpha)
            {
                decodedLightmap = new Color(1, 1, 1, decodedLightmap.grayscale);
            }
            else
            {
                decodedLightmap.a = 1;
            }

            // In alpha mode the RGB channels are already 1, so grey conversion leaves them white.
            if (mmLightmap.grayscale)
            {
                decodedLightmap.r = decodedLightmap.g = decodedLightmap.b = decodedLightmap.grayscale;
            }

            return decodedLightmap;
        }

        /// <summary>
        /// A texture passes only when it is non-null, the mesh has one UV per vertex, and a pixel
        /// read succeeds. Each check runs only if the previous one passed.
        /// </summary>
        private static bool TextureCanBeBaked(Texture2D _texture, Mesh _mesh)
        {
            bool result = true;

            if (_texture == null)
            {
                result = false;
            }

            if (result)
            {
                // A null UV array or a count that differs from the vertex count means the texture
                // cannot be sampled per vertex.
                if (_mesh.uv == null || _mesh.uv.Length != _mesh.vertexCount)
                {
                    result = false;
                }
            }

            if (result)
            {
                if (!IsTextureReadable(_texture))
                {
                    result = false;
                }
            }

            if (result)
            {
                try
                {
                    _texture.GetPixelBilinear(0, 0);
                }
                catch
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Removes each listed punctuation mark; letters, digits, spaces, hyphens, underscores and
        /// parentheses stay. A null string throws.
        /// </summary>
        public static string CorrectName(string _str)
        {
            string[] unnecessaryChar = new string[28] {
            "`","~","!","@",
            "#","$","%","^",
            "&","*","=","+",
            "[","{","]","}",
            "\\","|",";",":",
            "'","\"",",","<",
            ".",">","/","?"
        };

            foreach (string item in unnecessaryChar)
            {
                _str = _str.Replace(item, string.Empty);
            }

            return _str;
        }

        /// <summary>
        /// Reports readability by trying to read one pixel. Any exception, including one from a
        /// null reference, gives false.
        /// </summary>
        public static bool IsTextureReadable(Texture2D _texture)
        {
            bool result = true;

            try
            {
                _texture.GetPixelBilinear(0, 0);
            }
            catch
            {
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Does the same for a cubemap, probing only the positive X face.
        /// </summary>
        public static bool IsTextureReadable(Cubemap _cubemap)
        {
            bool result = true;

            try
            {
                _cubemap.GetPixels(CubemapFace.PositiveX);

            }
            catch
            {
                result = false;
            }

            return result;
        }
    }
}
