/*
 * Bakes test meshes through BakeTest.Bake and checks the resulting vertex colours, vertex counts,
 * triangles and channels. The expected values are computed here from the same textures with
 * GetPixelBilinear, times the material tint. Several tests bake the same object again after
 * changing its material, data or renderer. info always holds the outcome of the latest bake. Mesh
 * data is read back from the baked result rather than the input, so the asserts also show what the
 * bake keeps.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using VacuumShaders.MeshMaterializer;
using Xunit;

namespace MMGeneratorTests
{
    public class MaterializeMeshTests : BakeTest
    {
        /// <summary>
        /// Red stays at full while green and blue are halved, so a missing tint multiplication
        /// changes the expected colours.
        /// </summary>
        static readonly Color tint = new Color(1, 0.5f, 0.5f, 1);

        // Bottom row red and green, top row blue and white.
        static Texture2D Corners() => Scene.Texture(2, new Color(1, 0, 0), new Color(0, 1, 0), new Color(0, 0, 1), Color.white);

        [Fact]
        public void Original_ColoursEachVertexWithItsTextureSampleTimesTheTint()
        {
            Texture2D texture = Corners();
            // The cube has 4 vertices on each of its 6 faces, hence the 24 below.
            GameObject cube = Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), Scene.Material(texture, tint));

            Mesh mesh = Bake(cube, TextureAndColor());

            Assert.Equal(new[] { MMGenerator.CONVERTION_INFO.Ok }, info);
            Assert.Equal(24, mesh.vertexCount);
            Vector2[] uv = mesh.uv;
            for (int i = 0; i < mesh.vertexCount; i++)
            {
                // Each vertex carries its own bilinear sample at its uv, with no averaging between
                // vertices.
                Same(texture.GetPixelBilinear(uv[i].x, uv[i].y) * tint, mesh.colors[i]);
            }

            // The material's tiling scales the uv first, then offsets it.
            Material material = cube.GetComponent<MeshRenderer>().sharedMaterials[0];
            // Traced for uv (1, 1): scale gives (0.5, 0.5), offset gives (1, 0.5).
            material.SetTextureScale("_MainTex", new Vector2(0.5f, 0.5f));
            material.SetTextureOffset("_MainTex", new Vector2(0.5f, 0));
            Color[] colors = Bake(cube, TextureAndColor()).colors;
            for (int i = 0; i < mesh.vertexCount; i++)
            {
                Same(texture.GetPixelBilinear(0.5f * uv[i].x + 0.5f, 0.5f * uv[i].y) * tint, colors[i]);
            }

            // A mip level is read also from a texture whose size is not a power of two.
            MMData_MeshTextureAndColor mipmap = TextureAndColor();
            mipmap.texture_1_useMipmap = true;
            // The 6×6 texture is uniformly grey, so any mip level reads grey. The expected colour
            // is the same whichever level the bake picks.
            GameObject grey = Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), Scene.Material(Scene.Texture(6, Enumerable.Repeat(Color.gray, 36).ToArray()), tint));
            Assert.All(Bake(grey, mipmap).colors, _color => Same(Color.gray * tint, _color));
        }

        /// <summary>
        /// The main colour is (0.4, 0.6, 0.8, 0.5) and the second (0.5, 0.5, 0.5, 0.25). Add sums
        /// without clamping: 0.4 + 0.5 = 0.9 and 0.8 + 0.5 = 1.3. SecondTextureAlpha lerps by the
        /// second alpha: 0.4 + 0.25 × (0.5 - 0.4) = 0.425.
        /// </summary>
        [Theory]
        [InlineData(MMData_MeshTextureAndColor.BLEND_TYPE.Add, 0.9f, 1.1f, 1.3f)]
        [InlineData(MMData_MeshTextureAndColor.BLEND_TYPE.SecondTextureAlpha, 0.425f, 0.575f, 0.725f)]
        public void SecondTexture_BlendsWithTheMainOneByItsBlendType(MMData_MeshTextureAndColor.BLEND_TYPE _blendType, float _r, float _g, float _b)
        {
            Material material = Scene.Material(Scene.Texture(1, new Color(0.4f, 0.6f, 0.8f, 0.5f)), Color.white);
            material.SetTexture("_Detail", Scene.Texture(1, new Color(0.5f, 0.5f, 0.5f, 0.25f)));
            MMData_MeshTextureAndColor data = TextureAndColor();
            data.texture_2_Name = "_Detail";
            data.texture_2_blendType = _blendType;
            // With this alpha mode, the result takes the second texture's alpha, 0.25, as in the
            // expected colours below.
            data.alpha = MMData_MeshTextureAndColor.ALPHA.SeconTextureAlpha;

            GameObject cube = Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), material);
            Mesh mesh = Bake(cube, data);

            Assert.All(mesh.colors, _color => Same(new Color(_r, _g, _b, 0.25f), _color));

            // The blend alpha modes start from the main alpha, whatever the blend type made of it.
            foreach (MMData_SurfaceInfo.SURFACE_TYPE surfaceType in new[] { MMData_SurfaceInfo.SURFACE_TYPE.Original, MMData_SurfaceInfo.SURFACE_TYPE.Flat })
            {
                data.alpha = MMData_MeshTextureAndColor.ALPHA.BlendAdd;
                // BlendAdd gives 0.5 + 0.25 = 0.75, and BlendMultiply below gives 0.5 × 0.25 =
                // 0.125. Both are checked for Original and Flat surfaces.
                Assert.All(Bake(cube, data, Surface(surfaceType)).colors, _color => Assert.Equal(0.75f, _color.a, 3));
                data.alpha = MMData_MeshTextureAndColor.ALPHA.BlendMultiply;
                Assert.All(Bake(cube, data, Surface(surfaceType)).colors, _color => Assert.Equal(0.125f, _color.a, 3));
            }
        }

        [Fact]
        public void VertexColor_IsMultipliedInAndCanGiveTheAlpha()
        {
            Mesh cube = Scene.Cube(Vector3.zero, 1);
            cube.colors = Enumerable.Repeat(new Color(0.5f, 1, 0.25f, 0.4f), cube.vertexCount).ToArray();
            MMData_MeshTextureAndColor data = TextureAndColor();
            data.includeVertexColor = true;
            data.alpha = MMData_MeshTextureAndColor.ALPHA.VertexAlpha;

            Mesh mesh = Bake(Scene.MeshObject("Cube", cube, Scene.Material(Scene.Texture(1, new Color(0.5f, 0.5f, 0.5f)), tint)), data);

            // Traced: the grey 0.5 texture times tint gives (0.5, 0.25, 0.25). Times the vertex
            // colour (0.5, 1, 0.25) that gives (0.25, 0.25, 0.0625). Alpha comes from the vertex:
            // 0.4.
            Assert.All(mesh.colors, _color => Same(new Color(0.25f, 0.25f, 0.0625f, 0.4f), _color));

            // A mesh without vertex colours reads as white with alpha 1, also in the blend types.
            Material material = Scene.Material(Scene.Texture(1, Color.gray), Color.white);
            material.SetTexture("_Detail", Scene.Texture(1, tint));
            data.texture_2_Name = "_Detail";
            // This blend type lerps toward the second texture by vertex alpha. On a mesh with no
            // vertex colours that alpha reads as 1, so the result is exactly the second texture,
            // tint. The alpha mode is still VertexAlpha from above, which gives tint's alpha of 1.
            data.texture_2_blendType = MMData_MeshTextureAndColor.BLEND_TYPE.VertexColorAlpha;
            GameObject uncoloured = Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), material);
            foreach (MMData_SurfaceInfo.SURFACE_TYPE surfaceType in new[] { MMData_SurfaceInfo.SURFACE_TYPE.Original, MMData_SurfaceInfo.SURFACE_TYPE.Flat })
            {
                Assert.All(Bake(uncoloured, data, Surface(surfaceType)).colors, _color => Same(tint, _color));
                // The bake still yields a coloured mesh while reporting the missing colours.
                Assert.Equal(new[] { MMGenerator.CONVERTION_INFO.Invalid_Vertex_Color }, info);
            }
        }

        [Fact]
        public void NothingToBake_GivesTheDefaultColour()
        {
            MMData_SurfaceInfo surface = new MMData_SurfaceInfo();
            surface.defaultColor = new Color(0.1f, 0.2f, 0.3f, 1);

            // The material is textured, but only surface info is passed and no texture data, so
            // every vertex takes defaultColor.
            Mesh mesh = Bake(Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), Scene.Material(Corners(), tint)), surface);

            Assert.All(mesh.colors, _color => Same(surface.defaultColor, _color));
        }

        [Fact]
        public void ForceOneSubMaterial_MergesTheSubmeshesAfterEachTookItsOwnMaterial()
        {
            Mesh cube = Scene.Cube(Vector3.zero, 1);
            int[] triangles = cube.triangles;
            cube.subMeshCount = 2;
            // The first 18 indices are 6 triangles, which hold vertices 0 to 11. That is why the
            // first 12 colours below are red.
            cube.SetTriangles(triangles.Take(18).ToArray(), 0);
            cube.SetTriangles(triangles.Skip(18).ToArray(), 1);
            Texture2D white = Scene.Texture(1, Color.white);
            GameObject gameObject = Scene.MeshObject("Cube", cube, Scene.Material(white, Color.red), Scene.Material(white, tint));
            MMData_SurfaceInfo surface = new MMData_SurfaceInfo();
            surface.forceOneSubMaterial = true;

            // Without forceOneSubMaterial the two submeshes stay separate.
            Assert.Equal(2, Bake(gameObject, TextureAndColor()).subMeshCount);
            Mesh mesh = Bake(gameObject, TextureAndColor(), surface);

            Assert.Equal(1, mesh.subMeshCount);
            Assert.Equal(triangles, mesh.triangles);
            // After the merge, each vertex still has its own submesh's material colour: white ×
            // red, then white × tint. The triangle order is unchanged.
            Assert.All(mesh.colors.Take(12), _color => Same(Color.red, _color));
            Assert.All(mesh.colors.Skip(12), _color => Same(tint, _color));
        }

        [Fact]
        public void Flat_GivesEveryTriangleCornerItsOwnVertexAndColour()
        {
            Texture2D texture = Corners();
            GameObject cube = Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), Scene.Material(texture, tint));

            Mesh mesh = Bake(cube, TextureAndColor(), Surface(MMData_SurfaceInfo.SURFACE_TYPE.Flat));

            // 12 triangles times 3 corners give 36 vertices, indexed in order 0 to 35.
            Assert.Equal(36, mesh.vertexCount);
            Assert.Equal(Enumerable.Range(0, 36), mesh.triangles);
            Vector2[] uv = mesh.uv;
            for (int i = 0; i < 36; i++)
            {
                Same(texture.GetPixelBilinear(uv[i].x, uv[i].y) * tint, mesh.colors[i]);
            }

            // FlatSmooth gives the three corners of a triangle their average.
            MMData_MeshTextureAndColor flatSmooth = TextureAndColor();
            flatSmooth.samplingType = MMData_MeshTextureAndColor.SAMPLING_TYPE.FlatSmooth;
            // The average is taken over each triangle's three per-corner samples, so all three
            // corners of a triangle get the same colour.
            Color[] colors = Bake(cube, flatSmooth, Surface(MMData_SurfaceInfo.SURFACE_TYPE.Flat)).colors;
            for (int i = 0; i < 36; i += 3)
            {
                Color average = (texture.GetPixelBilinear(uv[i].x, uv[i].y) + texture.GetPixelBilinear(uv[i + 1].x, uv[i + 1].y) + texture.GetPixelBilinear(uv[i + 2].x, uv[i + 2].y)) / 3 * tint;
                average.a = 1;
                Assert.All(colors.Skip(i).Take(3), _color => Same(average, _color));
            }
        }

        [Fact]
        public void AmbientOcclusion_DarkensTheFloorBesideACubeAndLeavesOpenGroundWhite()
        {
            // One mesh, near the world's origin: rays from the floor toward the cube point back
            // toward the origin.
            List<Vector3> vertices = new List<Vector3>(Scene.Floor(new Vector3(-1.5f, 0, -1.5f), 6, 0.5f).vertices);
            // The floor and cube vertices go into one list, so both are baked as one mesh and the
            // cube occludes the floor.
            vertices.AddRange(Scene.Cube(new Vector3(0, 0.5f, 0), 1).vertices);
            GameObject scene = Scene.MeshObject("Scene", Scene.Quads("Scene", vertices), Scene.Material(Scene.Texture(1, Color.white), Color.white));
            MMData_AmbientOcclusion ambientOcclusion = new MMData_AmbientOcclusion();
            ambientOcclusion.isEnabled = true;

            Mesh mesh = Bake(scene, ambientOcclusion);

            // This floor vertex sits 0.5 from the cube's side at x = 0.5. It only needs to be
            // darker than 0.97.
            Assert.True(ColorAt(mesh, new Vector3(1, 0, 0)).r < 0.97f);
            Same(Color.white, ColorAt(mesh, new Vector3(1.5f, 0, 1.5f)));
            // This vertex is on the cube's top face, with nothing above it.
            Same(Color.white, ColorAt(mesh, new Vector3(0.5f, 1, 0.5f)));
        }

        [Fact]
        public void Thickness_IsBrighterOnAThinSlabThanOnAThickCube_AndTheSameWhereverTheMeshStands()
        {
            Material white = Scene.Material(Scene.Texture(1, Color.white), Color.white);
            // The left cube is flattened to 0.2 high and goes first, so vertices 0 to 23 are the
            // thin slab. The 2-unit cube follows.
            List<Vector3> vertices = Scene.Cube(new Vector3(-3, 0, 0), 1).vertices.Select(_vertex => new Vector3(_vertex.x, _vertex.y * 0.2f, _vertex.z)).ToList();
            vertices.AddRange(Scene.Cube(new Vector3(3, 0, 0), 2).vertices);
            MMData_MeshThickness thickness = new MMData_MeshThickness();
            thickness.isEnabled = true;

            Color[] colors = Bake(Scene.MeshObject("Slabs", Scene.Quads("Slabs", vertices), white), thickness).colors;

            // The slab's mean red must exceed the thick cube's by more than 0.1.
            Assert.True(colors.Take(24).Average(_color => _color.r) > colors.Skip(24).Average(_color => _color.r) + 0.1f);

            // Rays turned toward the world's origin run as far as any others.
            Color[] atOrigin = Bake(Scene.MeshObject("Octahedron", Octahedron(Vector3.zero), white), thickness).colors;
            // The same shape is moved 2 along x. Every vertex must match the centred copy.
            Color[] aside = Bake(Scene.MeshObject("Octahedron", Octahedron(new Vector3(2, 0, 0)), white), thickness).colors;

            for (int i = 0; i < 24; i++)
            {
                Same(atOrigin[i], aside[i]);
            }

            // Remap has no range to stretch when every vertex has the same value, and keeps it.
            GameObject floor = Scene.MeshObject("Floor", Scene.Floor(Vector3.zero, 1, 1), white);
            // The floor is a single quad, 4 vertices, all with the same thickness.
            Color[] clamped = Bake(floor, thickness).colors;
            thickness.limiter = MMData_MeshThickness.LIMITER.Remap;
            Color[] remapped = Bake(floor, thickness).colors;
            for (int i = 0; i < 4; i++)
            {
                Same(clamped[i], remapped[i]);
            }
        }

        /// <summary>
        /// A closed octahedron of radius 1 with a vertex per face corner. No edge of it runs
        /// along a face normal, so no ray of the thickness solver runs exactly along an edge.
        /// </summary>
        static Mesh Octahedron(Vector3 _centre)
        {
            // Bits 0, 1 and 2 of i pick the signs of x, y and z. For example, i = 3 gives corner
            // (-1, -1, 1). Each octant yields one face on the unit axes.
            List<Vector3> vertices = new List<Vector3>();
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(i % 2 == 0 ? 1 : -1, i / 2 % 2 == 0 ? 1 : -1, i / 4 == 0 ? 1 : -1);
                Vector3 a = _centre + new Vector3(corner.x, 0, 0);
                Vector3 b = _centre + new Vector3(0, corner.y, 0);
                Vector3 c = _centre + new Vector3(0, 0, corner.z);
                // The corners are swapped when needed so that the face's cross product points
                // along its octant. This makes all 8 faces wind outward for RecalculateNormals.
                vertices.AddRange(Vector3.Dot(Vector3.Cross(b - a, c - a), corner) > 0 ? new[] { a, b, c } : new[] { a, c, b });
            }

            Mesh mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = Enumerable.Range(0, 24).ToArray();
            mesh.RecalculateNormals();
            return mesh;
        }

        [Fact]
        public void IndirectLighting_SolidColorGivesTheSkyColour_AndIsTheFallbackForAMissingCubeMap()
        {
            GameObject cube = Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), Scene.Material(Corners(), tint));
            MMData_IndirectLighting indirect = new MMData_IndirectLighting();
            indirect.isEnabled = true;
            indirect.skyColor = new Color(0.2f, 0.4f, 0.6f, 1);

            // The default solver gives the sky colour on every vertex. No texture data is passed,
            // so the material is not sampled.
            Assert.All(Bake(cube, indirect).colors, _color => Same(indirect.skyColor, _color));

            indirect.solver = MMData_IndirectLighting.SOLVER.CubeMap;
            // The CubeMap solver is chosen with no cube map set. The bake reports Invalid_Cubemap
            // and falls back to the sky colour.
            Color[] colors = Bake(cube, indirect).colors;

            Assert.Equal(new[] { MMGenerator.CONVERTION_INFO.Invalid_Cubemap }, info);
            Assert.All(colors, _color => Same(indirect.skyColor, _color));
        }

        [Fact]
        public void IndirectLighting_CubeMapGivesTheFaceSeenAlongEachNormal()
        {
            Color[] faceColors = { new Color(1, 0, 0), new Color(0, 1, 1), new Color(0, 1, 0), new Color(1, 0, 1), new Color(0, 0, 1), new Color(1, 1, 0) };
            Cubemap cubeMap = new Cubemap(2, TextureFormat.ARGB32, true);
            for (int face = 0; face < 6; face++)
            {
                // The loop index is cast to Unity's CubemapFace, in the order +X, −X, +Y, −Y, +Z,
                // −Z.
                cubeMap.SetPixels(Enumerable.Repeat(faceColors[face], 4).ToArray(), (CubemapFace)face);
            }
            cubeMap.Apply();
            MMData_IndirectLighting indirect = new MMData_IndirectLighting();
            indirect.isEnabled = true;
            indirect.solver = MMData_IndirectLighting.SOLVER.CubeMap;
            indirect.cubeMap = cubeMap;

            Mesh mesh = Bake(Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), Scene.Material(Corners(), tint)), indirect);

            Vector3[] normals = mesh.normals;
            for (int i = 0; i < mesh.vertexCount; i++)
            {
                Vector3 n = normals[i];
                // Each unit cube normal lies on one axis, so a 0.5 threshold picks the face index
                // in the same order as faceColors.
                int face = n.x > 0.5f ? 0 : n.x < -0.5f ? 1 : n.y > 0.5f ? 2 : n.y < -0.5f ? 3 : n.z > 0.5f ? 4 : 5;
                Same(faceColors[face], mesh.colors[i]);
            }
        }

        [Fact]
        public void Lightmap_IsSampledAtUv2WithTheRenderersScaleAndOffset()
        {
            // Alpha 1/8 with the HDR range of 8 decodes to the texel's own RGB.
            Texture2D lightmap = Scene.Texture(2, new Color(1, 0, 0, 0.125f), new Color(0, 1, 0, 0.125f), new Color(0, 0, 1, 0.125f), new Color(1, 1, 1, 0.125f));
            LightmapData lightmapData = new LightmapData();
            lightmapData.lightmapColor = lightmap;
            LightmapSettings.lightmaps = new[] { lightmapData };
            Mesh cube = Scene.Cube(Vector3.zero, 1);
            cube.uv2 = cube.uv;
            GameObject gameObject = Scene.MeshObject("Cube", cube, Scene.Material(Corners(), tint));
            MeshRenderer renderer = gameObject.GetComponent<MeshRenderer>();
            renderer.lightmapIndex = 0;
            // The scale is in x, y and the offset in z, w. uv2 (1, 1) samples at (0.5 × 1 + 0.5,
            // 0.5 × 1 + 0.25) = (1, 0.75).
            renderer.lightmapScaleOffset = new Vector4(0.5f, 0.5f, 0.5f, 0.25f);
            MMData_Lightmap data = new MMData_Lightmap();
            data.isEnabled = true;

            Mesh mesh = Bake(gameObject, data);

            Vector2[] uv2 = mesh.uv2;
            for (int i = 0; i < mesh.vertexCount; i++)
            {
                Color expected = lightmap.GetPixelBilinear(0.5f * uv2[i].x + 0.5f, 0.5f * uv2[i].y + 0.25f);
                expected.a = 1;
                Same(expected, mesh.colors[i]);
            }

            // Only one lightmap is set, so index 1 is out of range. The bake reports it and leaves
            // every colour white.
            renderer.lightmapIndex = 1;
            mesh = Bake(gameObject, data);

            Assert.Equal(new[] { MMGenerator.CONVERTION_INFO.Invalid_Lightmap_Index }, info);
            Assert.All(mesh.colors, _color => Same(Color.white, _color));
        }

        [Fact]
        public void Displace_MovesVerticesAlongTheirNormalsOrSavesTheValueToColour()
        {
            // One upward quad; its left edge reads 0.5 from the displace texture, its right
            // edge 1.
            GameObject floor = Scene.MeshObject("Floor", Scene.Floor(Vector3.zero, 1, 1), Scene.Material(Scene.Texture(2, Color.gray, Color.white), Color.white));
            MMData_MeshDisplace displace = new MMData_MeshDisplace();
            displace.isEnabled = true;
            displace.strength = 0.4f;

            Mesh mesh = Bake(floor, displace);

            Vector3[] vertices = mesh.vertices;
            Vector2[] uv = mesh.uv;
            for (int i = 0; i < 4; i++)
            {
                // Height is the texture value times strength: 0.5 × 0.4 = 0.2 on the left edge and
                // 1 × 0.4 = 0.4 on the right.
                Assert.Equal(uv[i].x == 0 ? 0.2f : 0.4f, vertices[i].y, 4);
                // The tangents follow the sloped surface and its new normals.
                Vector4 tangent = mesh.tangents[i];
                // A zero dot product shows each tangent is perpendicular to its new normal.
                Assert.Equal(0, Vector3.Dot(mesh.normals[i], new Vector3(tangent.x, tangent.y, tangent.z)), 4);
            }

            displace.saveType = MMData_MeshDisplace.SAVE_TYPE.SaveToColor;
            mesh = Bake(floor, displace);

            // SaveToColor leaves the vertices flat at y = 0 and stores the same 0.2 or 0.4 as
            // grey.
            Assert.All(mesh.vertices, _vertex => Assert.Equal(0, _vertex.y));
            for (int i = 0; i < 4; i++)
            {
                float value = uv[i].x == 0 ? 0.2f : 0.4f;
                Same(new Color(value, value, value, 1), mesh.colors[i]);
            }

            // A flat surface saves the value relative to the largest one.
            mesh = Bake(floor, displace, Surface(MMData_SurfaceInfo.SURFACE_TYPE.Flat));

            uv = mesh.uv;
            // The flat surface has 6 vertices for 2 triangles. Its values are divided by the
            // largest, 0.4, giving 0.2 / 0.4 = 0.5 and 1.
            for (int i = 0; i < 6; i++)
            {
                float value = uv[i].x == 0 ? 0.5f : 1;
                Same(new Color(value, value, value, 1), mesh.colors[i]);
            }
        }

        [Fact]
        public void Optimize_DropsTheChannelsNotKept()
        {
            Mesh cube = Scene.Cube(Vector3.zero, 1);
            cube.uv2 = cube.uv;
            MMData_Optimize optimize = new MMData_Optimize();
            optimize.isEnabled = true;
            optimize.saveUV = optimize.saveNormal = optimize.saveColor = false;

            Mesh mesh = Bake(Scene.MeshObject("Cube", cube, Scene.Material(Corners(), tint)), TextureAndColor(), optimize);

            Assert.Equal(24, mesh.vertexCount);
            // uv2 survives with all 24 entries, while uv, normals and colours are dropped.
            Assert.Equal(24, mesh.uv2.Length);
            Assert.Empty(mesh.uv);
            Assert.Empty(mesh.normals);
            Assert.Empty(mesh.colors);
        }
    }
}
