/*
 * Checks how the mesh generator reports bad input through the `info` list that each bake fills in.
 * A renderer that cannot give a readable mesh makes the bake return null. A missing material,
 * texture, material property or UV set, or a texture without mipmaps, still gives a mesh, with its
 * own entries in `info`. Each assertion on `info` lists the expected entries in order. Colours
 * then fall back to the surface default colour or to the material tint.
 */
using Example;
using UnityEngine;
using VacuumShaders.MeshMaterializer;
using Xunit;
using static VacuumShaders.MeshMaterializer.MMGenerator.CONVERTION_INFO;

namespace MMGeneratorTests
{
    public class MeshErrorTests : BakeTest
    {
        [Fact]
        public void ARendererThatGivesNoReadableMesh_StopsTheConversion()
        {
            // A null GameObject has no renderer at all, so it is reported like an unsupported
            // renderer and not as a missing mesh.
            Assert.Null(Bake((GameObject)null, TextureAndColor()));
            Assert.Equal(new[] { Renderer_Is_Not_Valid }, info);

            // The object has a MeshFilter whose mesh is null, so the renderer check passes and the
            // mesh check fails.
            GameObject noMesh = Scene.MeshObject("NoMesh", null);
            Assert.Null(Bake(noMesh, TextureAndColor()));
            Assert.Equal(new[] { Mesh_Is_Null }, info);

            // A MeshFilter's mesh needs a MeshRenderer for its materials.
            GameObject noMeshRenderer = new GameObject("NoMeshRenderer");
            noMeshRenderer.AddComponent<MeshFilter>().sharedMesh = Scene.Cube(Vector3.zero, 1);
            // A mesh is present, but the renderer beside it is a SkinnedMeshRenderer, which the
            // assertion below expects to be rejected as invalid.
            noMeshRenderer.AddComponent<SkinnedMeshRenderer>();
            Assert.Null(Bake(noMeshRenderer, TextureAndColor()));
            Assert.Equal(new[] { Renderer_Is_Not_Valid }, info);

            Mesh unreadable = Scene.Cube(Vector3.zero, 1);
            // UploadMeshData(true) frees the CPU copy of the mesh, so its vertex data can no
            // longer be read.
            unreadable.UploadMeshData(true);
            Assert.Null(Bake(Scene.MeshObject("Unreadable", unreadable, Scene.Material(Scene.Texture(1, Color.white), Color.white)), TextureAndColor()));
            Assert.Equal(new[] { Mesh_Is_Not_Readable }, info);
        }

        [Fact]
        public void AMaterialWithoutTheNamedProperties_BakesWithoutThemAndSaysSo()
        {
            // Only the name is set on this material, so nothing here assigns a colour or a texture
            // to it.
            Material material = new Material(Shader.Find("Standard"));
            material.name = "Bare";
            // defaultColor is the colour expected on every vertex once the material gives neither
            // colour nor texture.
            MMData_SurfaceInfo surface = new MMData_SurfaceInfo();
            surface.defaultColor = Color.red;

            Mesh mesh = Bake(Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), material), TextureAndColor(), surface);

            // The colour entry comes before the texture entry, and the baked colours fall back to
            // surface.defaultColor.
            Assert.Equal(new[] { Material_Has_No_Variable_Color, Material_Has_No_Variable_Texture }, info);
            Assert.All(mesh.colors, _color => Same(Color.red, _color));

            // A renderer without any material bakes as one with a missing material.
            mesh = Bake(Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1)), TextureAndColor(), surface);

            // With no material, the bake reports Material_Is_Null twice, in place of the two
            // missing-property entries above, and still falls back to red.
            Assert.Equal(new[] { Material_Is_Null, Material_Is_Null }, info);
            Assert.All(mesh.colors, _color => Same(Color.red, _color));
        }

        [Fact]
        public void AnUnreadableOrMissingTexture_IsLeftOutAndTheTintStays()
        {
            Texture2D unreadable = Scene.Texture(1, Color.white);
            // Apply with makeNoLongerReadable set to true drops the CPU copy of the pixels, so the
            // texture becomes unreadable.
            unreadable.Apply(false, true);
            Color tint = new Color(0.2f, 0.4f, 0.6f, 1);

            Mesh mesh = Bake(Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), Scene.Material(unreadable, tint)), TextureAndColor());

            Assert.Equal(new[] { Mesh_Texture_1_Is_Not_Readable }, info);
            // The unreadable texture is left out, yet the material tint still colours every
            // vertex.
            Assert.All(mesh.colors, _color => Same(tint, _color));

            // Here the material has no texture, so the report changes from unreadable to null.
            Bake(Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), Scene.Material(null, tint)), TextureAndColor());
            Assert.Equal(new[] { Mesh_Texture_1_Is_Null }, info);
        }

        [Fact]
        public void AMeshWithoutTheUvSetAskedFor_BakesNoTexture()
        {
            MMData_MeshTextureAndColor data = TextureAndColor();
            // The test asks for texture 1 through the UV1 set, which the assertion below reports
            // as missing on this cube.
            data.texture_1_UVSet = MMData_MeshTextureAndColor.UV_SET.UV1;
            Color tint = new Color(0.2f, 0.4f, 0.6f, 1);

            Mesh mesh = Bake(Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), Scene.Material(Scene.Texture(1, Color.gray), tint)), data);

            Assert.Equal(new[] { Mesh_Has_No_UV1 }, info);
            Assert.All(mesh.colors, _color => Same(tint, _color));
        }

        [Fact]
        public void ATextureWithoutMipmaps_IsBakedAtFullSizeAndLeftToItsOwner()
        {
            // 1 x 1 textures have only their base level; the lightmap decodes to white.
            Texture2D texture = Scene.Texture(1, Color.gray);
            Texture2D splat = Scene.Texture(1, Color.red);
            LightmapData lightmapData = new LightmapData();
            // Entry 0 of the lightmap array uses the colour that the comment above says decodes to
            // white.
            lightmapData.lightmapColor = Scene.Texture(1, new Color(1, 1, 1, 0.125f));
            LightmapSettings.lightmaps = new[] { lightmapData };
            Mesh cube = Scene.Cube(Vector3.zero, 1);
            // Copying uv into uv2 gives the cube the second UV set that it needs for the lightmap
            // lookup.
            cube.uv2 = cube.uv;
            GameObject gameObject = Scene.MeshObject("Cube", cube, Scene.Material(texture, Color.white));
            gameObject.GetComponent<MeshRenderer>().lightmapIndex = 0;
            Terrain terrain = Scene.Terrain(16, 4, splat, texture);
            terrain.lightmapIndex = 0;

            MMData_MeshTextureAndColor textures = TextureAndColor();
            // Mipmaps are asked for on every texture input, yet none of these 1 x 1 textures has
            // more than its base level.
            textures.texture_1_useMipmap = textures.texture_2_useMipmap = true;
            // Texture 2 reads _MainTex, the same gray texture as texture 1.
            textures.texture_2_Name = "_MainTex";
            MMData_MeshDisplace displace = new MMData_MeshDisplace();
            displace.isEnabled = displace.useMipmap = true;
            MMData_Lightmap lightmap = new MMData_Lightmap();
            lightmap.isEnabled = lightmap.useMipmap = true;
            MMData_TerrainTexture splats = new MMData_TerrainTexture();
            splats.isEnabled = splats.useMipmap = true;
            MMData_TerrainToMesh grid = new MMData_TerrainToMesh();
            grid.isEnabled = true;
            grid.vertexCountHorizontal = grid.vertexCountVertical = 5;

            // The second pass repeats the same bakes on the same objects and expects the same
            // reports, so the first pass must leave its inputs usable.
            for (int bake = 0; bake < 2; bake++)
            {
                Mesh mesh = Bake(gameObject, textures, displace, lightmap);

                Assert.Equal(new[] { Mesh_Texture_1_Has_No_Mipmaps, Mesh_Texture_2_Has_No_Mipmaps, Lightmap_Has_No_Mipmaps, Displace_Texture_Has_No_Mipmaps }, info);
                // The expected 0.25 equals gray 0.5 from texture 1 times gray 0.5 from texture 2,
                // with a white tint and a white lightmap.
                Assert.All(mesh.colors, _color => Same(new Color(0.25f, 0.25f, 0.25f, 1), _color));

                // A terrain bake returns a collection, and here it must hold exactly one mesh for
                // the single 5 x 5 grid.
                mesh = Assert.Single(Bake(terrain, grid, splats, lightmap));

                // Terrain_Splatmap_Has_No_Mipmaps is expected twice in a row, followed by one
                // lightmap entry.
                Assert.Equal(new[] { Terrain_Splatmap_Has_No_Mipmaps, Terrain_Splatmap_Has_No_Mipmaps, Lightmap_Has_No_Mipmaps }, info);
                Same(Color.red, mesh.colors[0]);
                Same(Color.gray, mesh.colors[4]);
            }
            // Unity objects compare equal to null once they are destroyed, so this checks that the
            // bakes did not destroy the caller's textures.
            Assert.True(texture != null && splat != null && lightmapData.lightmapColor != null);
        }
    }
}
