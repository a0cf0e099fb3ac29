/*
 * Covers three helpers: the name cleaning in CorrectName, the readability check on 2D textures and
 * cube maps, and the LightmapingData component. The component must restore a renderer's or a
 * terrain's lightmap index and scale-offset after they have been overwritten.
 */
using Example;
using UnityEngine;
using VacuumShaders.MeshMaterializer;
using VacuumShaders.MeshMaterializer.Internal;
using Xunit;

namespace MMGeneratorTests
{
    public class HelperTests
    {
        [Fact]
        public void CorrectName_DropsPunctuationAndKeepsSpacesHyphensUnderscoresAndParentheses()
        {
            // Traced: "." is dropped in "Rock.01", "_", "-", spaces and "( )" are kept, and
            // "[LOD]?" loses its brackets and question mark.
            Assert.Equal("Rock01_big-side (2) LOD", MMGenerator.CorrectName("Rock.01_big-side (2) [LOD]?"));
        }

        [Fact]
        public void IsTextureReadable_IsFalseForAnUnreadableOrMissingTexture()
        {
            Texture2D texture = Scene.Texture(1, Color.white);
            Cubemap cubeMap = new Cubemap(1, TextureFormat.ARGB32, false);

            Assert.True(MMGenerator.IsTextureReadable(texture));
            Assert.True(MMGenerator.IsTextureReadable(cubeMap));

            // The second argument of Texture2D.Apply makes the texture no longer readable from
            // script. The same holds for the cube map below.
            texture.Apply(false, true);
            cubeMap.Apply(false, true);

            Assert.False(MMGenerator.IsTextureReadable(texture));
            Assert.False(MMGenerator.IsTextureReadable(cubeMap));
            // The cast selects the Texture2D overload for null.
            Assert.False(MMGenerator.IsTextureReadable((Texture2D)null));
        }

        [Fact]
        public void LightmapingData_WritesBackWhatItRead_ToARendererAndToATerrain()
        {
            MeshRenderer renderer = new GameObject("Lit").AddComponent<MeshRenderer>();
            renderer.lightmapIndex = 2;
            renderer.lightmapScaleOffset = new Vector4(0.5f, 0.5f, 0.25f, 0);
            Terrain terrain = new GameObject("Ground").AddComponent<Terrain>();
            terrain.lightmapIndex = 3;
            terrain.lightmapScaleOffset = new Vector4(0.25f, 0.25f, 0, 0.75f);

            LightmapingData rendererData = renderer.gameObject.AddComponent<LightmapingData>();
            LightmapingData terrainData = terrain.gameObject.AddComponent<LightmapingData>();

            rendererData.ReadLightmapData();
            terrainData.ReadLightmapData();
            // Both objects are set to Unity's unlit values, index -1 and an identity scale-offset.
            // The asserts can then pass only if WriteLightmapData puts back what ReadLightmapData
            // stored.
            renderer.lightmapIndex = terrain.lightmapIndex = -1;
            renderer.lightmapScaleOffset = terrain.lightmapScaleOffset = new Vector4(1, 1, 0, 0);
            rendererData.WriteLightmapData();
            terrainData.WriteLightmapData();

            Assert.Equal(2, renderer.lightmapIndex);
            Assert.Equal(0.25f, renderer.lightmapScaleOffset.z);
            Assert.Equal(3, terrain.lightmapIndex);
            Assert.Equal(0.75f, terrain.lightmapScaleOffset.w);
        }
    }
}
