/*
 * Converts a test terrain to meshes with MaterializeTerrain and checks vertex positions against
 * the heightmap, colours against the splat layers, and chunk names, sizes and bounds. Grid sets
 * the vertex counts per chunk and the chunk count on each axis, and Splat enables splat colouring.
 * Chunks come back named and ordered by x and then y. Other tests cover ambient occlusion on a
 * changed heightmap, a run without a progress callback, and bakes that report why they could not
 * colour. The last test checks the splat weights and per-layer tiling extracted from the terrain.
 */
using System.Linq;
using Example;
using UnityEngine;
using VacuumShaders.MeshMaterializer;
using Xunit;

namespace MMGeneratorTests
{
    public class MaterializeTerrainTests : BakeTest
    {
        /// <summary>
        /// The left layer's colour is shared with its 1×1 texture. The tests compare against it and
        /// check that the extracted diffuse array holds this very texture object.
        /// </summary>
        static readonly Color left = new Color(0.2f, 0.6f, 0.2f, 1);
        static readonly Texture2D leftTexture = Scene.Texture(1, left);

        /// <summary>
        /// 16 x 16, with a hill 4 high in the middle; the left layer fades into the grey right
        /// one across x.
        /// </summary>
        static Terrain Hill() => Scene.Terrain(16, 4, leftTexture, Scene.Texture(1, Color.gray));

        /// <summary>
        /// Vertex counts apply to each chunk, so Grid(5, 5, 2) gives four chunks of 5×5 vertices.
        /// </summary>
        static MMData_TerrainToMesh Grid(int _verticesHorizontal, int _verticesVertical, int _chunks)
        {
            MMData_TerrainToMesh data = new MMData_TerrainToMesh();
            data.isEnabled = true;
            data.vertexCountHorizontal = _verticesHorizontal;
            data.vertexCountVertical = _verticesVertical;
            data.chunkCountHorizontal = data.chunkCountVertical = _chunks;
            return data;
        }

        static MMData_TerrainTexture Splat()
        {
            MMData_TerrainTexture data = new MMData_TerrainTexture();
            data.isEnabled = true;
            return data;
        }

        [Fact]
        public void OneChunk_FollowsTheHeightmapAndBlendsTheSplatTexturesByTheAlphamap()
        {
            // Splat colouring is requested without surface info, so the mesh is smooth with shared
            // vertices.
            Mesh mesh = Assert.Single(Bake(Hill(), Grid(5, 5, 1), Splat()));

            Assert.Equal(new[] { MMGenerator.CONVERTION_INFO.Ok }, info);
            Assert.Equal("Terrain", mesh.name);
            Assert.Equal(25, mesh.vertexCount);
            // 5×5 vertices span 4×4 quads, which gives 32 triangles.
            Assert.Equal(32, mesh.triangles.Length / 3);
            Vector3[] vertices = mesh.vertices;
            // The spacing is 16 / 4 = 4. Vertex 12 is row 2, column 2 at the hill top (8, 4, 8),
            // and vertex 6 is row 1, column 1 at (4, 2, 4).
            Assert.True(Vector3.Distance(new Vector3(8, 4, 8), vertices[12]) < 1e-4f);
            Assert.True(Vector3.Distance(new Vector3(4, 2, 4), vertices[6]) < 1e-4f);
            Assert.Equal(0, vertices[0].y);

            // Columns x = 0, 8 and 16 read alphamap columns 0, 4 and 7 of 8.
            Same(left, mesh.colors[0]);
            Same(Color.Lerp(left, Color.gray, 4 / 7f), mesh.colors[2]);
            Same(Color.gray, mesh.colors[4]);
        }

        [Fact]
        public void AChunkGrid_GivesEachChunkItsOwnTrimmedMesh()
        {
            Terrain terrain = Hill();

            Mesh[] chunks = Bake(terrain, Grid(5, 5, 2), Splat());

            // Names and order go by x and then y, so chunks[2] is x1_y0.
            Assert.Equal(new[] { "Terrain_x0_y0", "Terrain_x0_y1", "Terrain_x1_y0", "Terrain_x1_y1" }, chunks.Select(_chunk => _chunk.name));
            foreach (Mesh chunk in chunks)
            {
                Assert.Equal(25, chunk.vertexCount);
                Assert.Equal(32, chunk.triangles.Length / 3);
                // Each chunk indexes only its own 25 vertices. The largest index is 24.
                Assert.Equal(24, chunk.triangles.Max());
                Assert.All(chunk.vertices, _vertex => Assert.Equal(terrain.SampleHeight(_vertex), _vertex.y, 4));
            }

            Vector3[] vertices = chunks[2].vertices;
            // Chunk x1_y0 covers x from 8 to 16 and z from 0 to 8.
            Assert.Equal(new[] { 8f, 16f, 0f, 8f }, new[] { vertices.Min(_v => _v.x), vertices.Max(_v => _v.x), vertices.Min(_v => _v.z), vertices.Max(_v => _v.z) });
            Same(left, chunks[0].colors[0]);
            // colors[4] is the chunk's vertex at x = 16, the grey edge.
            Same(Color.gray, chunks[2].colors[4]);
        }

        [Fact]
        public void AFlatTerrain_GivesEveryTriangleCornerItsOwnVertex_AlsoPerChunk()
        {
            MMData_SurfaceInfo flat = Surface(MMData_SurfaceInfo.SURFACE_TYPE.Flat);

            Mesh mesh = Assert.Single(Bake(Hill(), Grid(5, 5, 1), Splat(), flat));

            // 32 triangles times 3 corners give 96 vertices, indexed in order.
            Assert.Equal(96, mesh.vertexCount);
            Assert.Equal(Enumerable.Range(0, 96), mesh.triangles);
            Same(left, mesh.colors[0]);

            Mesh[] chunks = Bake(Hill(), Grid(5, 5, 2), Splat(), flat);

            Assert.All(chunks, _chunk => Assert.Equal(Enumerable.Range(0, 96), _chunk.triangles));
            Assert.All(chunks[2].vertices, _vertex => Assert.InRange(_vertex.x, 8, 16));
        }

        [Fact]
        public void AmbientOcclusion_DarkensTheGroundBesideAWall_OnANonSquareGridAndPerChunk()
        {
            Terrain terrain = Hill();
            // A 17×17 array written at (0, 0) sets every height to 0 except the last row. The hill
            // is gone, leaving a wall 4 high along z = 16.
            float[,] heights = new float[17, 17];
            for (int x = 0; x < 17; x++)
            {
                // SetHeights takes [y, x], so the first index 16 is the z = 16 row.
                heights[16, x] = 1;
            }
            terrain.terrainData.SetHeights(0, 0, heights);
            MMData_AmbientOcclusion ambientOcclusion = new MMData_AmbientOcclusion();
            ambientOcclusion.isEnabled = true;
            ambientOcclusion.range = 4;
            // Vertex spacing along z is 2. The vertex at z = 14 is within range 4 of the wall, and
            // z = 0 is out of reach.
            ambientOcclusion.rayCount = 32;

            // 3 x 9 vertices: z = 14 lies at the wall's foot, z = 16 on top of it.
            Mesh mesh = Assert.Single(Bake(terrain, Grid(3, 9, 1), ambientOcclusion));

            Assert.True(ColorAt(mesh, new Vector3(8, 0, 14)).r < 0.9f);
            Same(Color.white, ColorAt(mesh, new Vector3(8, 4, 16)));
            Same(Color.white, ColorAt(mesh, new Vector3(8, 0, 0)));

            // Chunk 1 is x0_y1, covering z from 8 to 16.
            Mesh far = Bake(terrain, Grid(5, 5, 2), ambientOcclusion)[1];

            Assert.True(ColorAt(far, new Vector3(8, 0, 14)).r < 0.9f);
            // This vertex is 8 from the wall, beyond range 4.
            Same(Color.white, ColorAt(far, new Vector3(8, 0, 8)));

            // Without a progress callback a grid bakes its occlusion and indirect light the same.
            MMData_IndirectLighting indirectLighting = new MMData_IndirectLighting();
            indirectLighting.isEnabled = true;
            // With the callback null, the bake must still run and must reproduce the earlier
            // chunk's colours exactly.
            MMGenerator.callback = null;
            Mesh[] chunks = MMGenerator.MaterializeTerrain(terrain, out info, out infoFull, Grid(5, 5, 2), ambientOcclusion, indirectLighting);

            Assert.Equal(new[] { "(Terrain) successful conversation" }, infoFull);
            Assert.Equal(far.colors, chunks[1].colors);
        }

        [Fact]
        public void Optimize_OnAChunkGrid_DropsTheUvAndKeepsTheColours()
        {
            MMData_Optimize optimize = new MMData_Optimize();
            optimize.isEnabled = true;
            optimize.saveUV = false;

            Mesh[] chunks = Bake(Hill(), Grid(5, 5, 2), Splat(), optimize);

            // Dropping the uv still leaves one colour per vertex in every chunk.
            Assert.All(chunks, _chunk => Assert.Empty(_chunk.uv));
            Assert.All(chunks, _chunk => Assert.Equal(25, _chunk.colors.Length));
        }

        [Fact]
        public void ATerrainAfterAMeshWithASecondTexture_Converts()
        {
            Material material = Scene.Material(leftTexture, Color.white);
            material.SetTexture("_Detail", leftTexture);
            MMData_MeshTextureAndColor textureAndColor = TextureAndColor();
            textureAndColor.texture_2_Name = "_Detail";
            // The mesh bake with a second texture runs first. The terrain bake after it must still
            // return one mesh, so state from that conversion must not break the next.
            Bake(Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), material), textureAndColor);

            Assert.Single(Bake(Hill(), Grid(3, 3, 1)));
        }

        [Fact]
        public void ATerrainThatCannotBeBaked_SaysWhy()
        {
            Terrain hill = Hill();
            hill.transform.position = new Vector3(5, 0, 5);
            // A new MMData_TerrainToMesh is not enabled, so the bake returns null.
            Assert.Null(Bake(hill, new MMData_TerrainToMesh(), Splat()));
            Assert.Equal(new[] { MMGenerator.CONVERTION_INFO.TerrainToMesh_Is_Not_Active }, info);
            // The terrain was moved to (5, 0, 5). It is still there after the failed bake.
            Assert.Equal(new Vector3(5, 0, 5), hill.transform.position);

            Terrain bare = Hill();
            // With no splat layers, the bake still returns a mesh, reports Terrain_Has_No_Textures
            // and leaves the colours white.
            bare.terrainData.splatPrototypes = new SplatPrototype[0];
            Mesh mesh = Assert.Single(Bake(bare, Grid(3, 3, 1), Splat()));

            Assert.Equal(new[] { MMGenerator.CONVERTION_INFO.Terrain_Has_No_Textures }, info);
            Assert.All(mesh.colors, _color => Same(Color.white, _color));
        }

        [Fact]
        public void ExtractTerrainSplatmapsAndTexturesInfo_GiveTheWeightsAndEachLayersTiling()
        {
            Terrain terrain = Hill();
            terrain.terrainData.splatPrototypes[1].tileSize = new Vector2(4, 8);
            terrain.terrainData.splatPrototypes[1].tileOffset = new Vector2(2, 2);

            // The two layers fit into the channels of one splatmap. Column 0 is all first layer,
            // and column 7 of 8 is all second.
            Texture2D splatmap = Assert.Single(MMGenerator.ExtractTerrainSplatmaps(terrain));
            Same(new Color(1, 0, 0, 0), splatmap.GetPixel(0, 0));
            Same(new Color(0, 1, 0, 0), splatmap.GetPixel(7, 0));

            Texture2D[] diffuse;
            Texture2D[] normal;
            Vector2[] uvScale;
            Vector2[] uvOffset;
            // The return value is the layer count. normal stays null, since no layer has a normal
            // map.
            Assert.Equal(2, MMGenerator.ExtractTerrainTexturesInfo(terrain, out diffuse, out normal, out uvScale, out uvOffset));
            Assert.Same(leftTexture, diffuse[0]);
            Assert.Null(normal);
            // A tile size of (4, 8) on the 16-unit terrain gives a scale of 16 / 4 = 4 and 16 / 8
            // = 2.
            Assert.Equal(new[] { 1f, 1f, 4f, 2f }, new[] { uvScale[0].x, uvScale[0].y, uvScale[1].x, uvScale[1].y });
            // An offset of 2 over tile sizes 4 and 8 gives 2 / 4 = 0.5 and 2 / 8 = 0.25.
            Assert.Equal(new[] { 0f, 0f, 0.5f, 0.25f }, new[] { uvOffset[0].x, uvOffset[0].y, uvOffset[1].x, uvOffset[1].y });
        }
    }
}
