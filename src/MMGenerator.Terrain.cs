/*
 * Turns a Unity terrain into a grid mesh and bakes optional per-vertex colour data into it.
 * GenerateTerrain samples terrain heights on a regular grid and builds two triangles per tile.
 * When colours are kept, it fills per-vertex arrays for splat textures, lightmap, indirect
 * lighting and ambient occlusion, can re-expand them per triangle corner for a flat-shaded copy,
 * and combines them through GetShaderColor. Occlusion is first written into the shared
 * terrainAmbientOcclussionTexture by a texture builder and only then read back per vertex, so that
 * builder has to run before the sampling loop. Shared settings such as mmIndirectLighting and
 * mmAmbientOcclusion are switched off by some steps when a prerequisite is missing, and channels
 * the optimise settings drop are emptied at the very end.
 */
namespace VacuumShaders.MeshMaterializer
{
    using UnityEngine;
    using System.Collections.Generic;

    public static partial class MMGenerator
    {
        #region Standard Terrain

        /// <summary>
        /// Reads the shared terrain and mm* settings fields and returns a new mesh. The colour bake
        /// depends on arrays built earlier in the method, so the order of the steps below matters.
        /// </summary>
        static Mesh GenerateTerrain()
        {
            TerrainData terrainData = terrain.terrainData;

            // A grid of N vertices along an axis has N - 1 tiles, so 33 vertices give 32 tiles.
            // Each configured vertex count needs to be at least 2 for any tile to exist.
            int tileCountZ = mmTerrainToMesh.vertexCountVertical - 1;
            int tileCountX = mmTerrainToMesh.vertexCountHorizontal - 1;

            // Tile size is measured in terrain units. For example, a 1000-unit-wide terrain with
            // 32 tiles gives 31.25 per tile, which puts the last column exactly on the far edge.
            float tileSizeX = terrainData.size.x / tileCountX;
            float tileSizeZ = terrainData.size.z / tileCountZ;

            // Vertex rows and columns are one more than the tile counts, so they equal the
            // configured vertex counts.
            int quadRowCount = tileCountZ + 1;
            int quadColumnCount = tileCountX + 1;

            // Each channel is kept unless optimisation is on and that channel's save flag is off.
            // The flags take effect only at the end, because UVs, normals and tangents are still
            // read while colours are baked.
            bool isUV = true;
            if (mmOptimize.isEnabled && !mmOptimize.saveUV)
            {
                isUV = false;
            }

            bool isUV2 = true;
            if (mmOptimize.isEnabled && !mmOptimize.saveUV2)
            {
                isUV2 = false;
            }

            bool isNormal = true;
            if (mmOptimize.isEnabled && !mmOptimize.saveNormal)
            {
                isNormal = false;
            }

            bool isTangent = true;
            if (mmOptimize.isEnabled && !mmOptimize.saveTangent)
            {
                isTangent = false;
            }

            bool isColor = true;
            if(mmOptimize.isEnabled && !mmOptimize.saveColor)
            {
                isColor = false;
            }

            // Vertices and UVs are stored row by row, so vertex (x, z) sits at index z *
            // quadColumnCount + x.
            Vector3[] vertices = new Vector3[quadRowCount * quadColumnCount];
            // Each tile has six indices, two triangles of three corners each. A grid of 32 by 32
            // tiles therefore gives 6144 indices.
            int[] triangles = new int[(tileCountZ * tileCountX) * (2 * 3)];
            Vector2[] uv = new Vector2[quadRowCount * quadColumnCount];
            // Starts at -1 because every write pre-increments it before use.
            int currentIndex = -1;

            for (int z = 0; z < quadRowCount; z++)
            {
                for (int x = 0; x < quadColumnCount; x++)
                {
                    // The x and z coordinates come from the grid position, and y is taken from
                    // terrain.SampleHeight at that point.
                    Vector3 vertexPosition = new Vector3(x * tileSizeX, 0, z * tileSizeZ);
                    vertexPosition.y = terrain.SampleHeight(vertexPosition);

                    vertices[++currentIndex] = vertexPosition;
                    // The UV is the position's fraction of the terrain size, clamped to 0..1 so
                    // that float rounding at the far edge stays in range. Every texture lookup
                    // later in the method uses this UV as its coordinate.
                    uv[currentIndex] = new Vector2(Mathf.Clamp01(vertexPosition.x / terrainData.size.x), Mathf.Clamp01(vertexPosition.z / terrainData.size.z));
                }
            }

            // index1 and index2 hold the first vertex index of the current row and the next row.
            int index1 = 0;
            int index2 = 0;
            currentIndex = -1;


            for (int z = 0; z < tileCountZ; z++)
            {
                // index1 is row z. index2 ends up at row z + 1 only because it starts at 0 and
                // gains one row per outer iteration, so it must not be reset inside the loop.
                index1 = z * quadColumnCount;
                index2 += quadColumnCount;

                for (int x = 0; x < tileCountX; x++)
                {
                    // Both triangles of a tile use the same winding. With 3 vertices per row, tile
                    // (0,0) gives triangles 0,3,4 and 1,0,4, which together cover vertices 0, 1, 3
                    // and 4.
                    triangles[++currentIndex] = index1 + x;
                    triangles[++currentIndex] = index2 + x;
                    triangles[++currentIndex] = index2 + x + 1;

                    triangles[++currentIndex] = index1 + x + 1;
                    triangles[++currentIndex] = index1 + x;
                    triangles[++currentIndex] = index2 + x + 1;
                }
            }

            Mesh m = new Mesh();
            m.name = CorrectName(terrain.gameObject.name);
            // HideAndDontSave keeps the mesh out of the hierarchy and out of saved scenes.
            m.hideFlags = HideFlags.HideAndDontSave;

            m.vertices = vertices;
            m.triangles = triangles;
            // uv2 receives the same 0..1 terrain coordinates as uv.
            m.uv = uv;
            m.uv2 = uv;
            // Normals are computed even if they will be dropped later, because tangents and
            // indirect lighting below read m.normals.
            m.RecalculateBounds();
            m.RecalculateNormals();

            if (isTangent)
            {
                Vector4[] tangents;
                // GenerateTangents reads positions, triangles, normals and UVs, so it has to come
                // after RecalculateNormals and the uv assignment.
                GenerateTangents(m.vertices, m.triangles, m.normals, m.uv, out tangents);
                m.tangents = tangents;
            }

            // The whole colour bake, including building the occlusion texture, runs only when
            // colours are kept.
            if (isColor)
            {
                // These arrays hold one entry per grid vertex, indexed like vertices. The lightmap
                // array is empty unless lightmaps are enabled.
                Color[] terrainTexturesTexcoord = new Color[quadRowCount * quadColumnCount];
                Color[] lightmapTexcoord = new Color[mmLightmap.isEnabled ? quadRowCount * quadColumnCount : 0];
                Color[] indirectLightingTexcoord = null;
                Color[] terrainAmbientOcclussionTexcoord = null;

                if (mmIndirectLighting.isEnabled)
                {
                    // Indirect lighting needs exactly one normal per vertex. Without that, the
                    // shared setting is switched off, which also removes it from the colour
                    // combination below and from any later use of the same settings.
                    if(m.normals == null || m.normals.Length != m.vertexCount)
                    {
                        mmIndirectLighting.isEnabled = false;
                    }
                    else
                    {
                        indirectLightingTexcoord = GenerateIndirectLighting(m.vertices, m.normals, terrain.transform, mmIndirectLighting);
                    }
                }

                if (mmAmbientOcclusion.isEnabled)
                {
                    // Fills terrainAmbientOcclussionTexture with one texel per vertex before the
                    // loop below reads it.
                    GenerateTerrainAmbientOcclusionTexture_ForSingleMesh(m);

                    terrainAmbientOcclussionTexcoord = new Color[m.vertexCount];
                    for (int i = 0; i < terrainAmbientOcclussionTexcoord.Length; i++)
                    {
                        // Multiplying the UV by the texture size picks this vertex's texel; with
                        // 33 columns, uv.x 0.5 gives column 16. The red value is raised to power,
                        // so a power above 1 lowers the value and deepens the occlusion.
                        float colorValue = Mathf.Pow(terrainAmbientOcclussionTexture.GetPixel((int)(uv[i].x * terrainAmbientOcclussionTexture.width), (int)(uv[i].y * terrainAmbientOcclussionTexture.height)).r, mmAmbientOcclusion.power);

                        // Dirt is sampled with the UV multiplied by dirtTextureUVScale, so a scale
                        // of 4 spans four texture lengths across the terrain. Without a bakeable
                        // dirt texture, the dirt colour is white.
                        Color dirtColor = aoDirtTextureCanBeBaked ? mmAmbientOcclusion.dirtTexture.GetPixelBilinear(uv[i].x * mmAmbientOcclusion.dirtTextureUVScale, uv[i].y * mmAmbientOcclusion.dirtTextureUVScale) : Color.white;
                        if (aoDirtTextureCanBeBaked&& mmAmbientOcclusion.dirtTextureMaskWithAlpha)
                        {
                            // Dirt alpha blends the occlusion toward none. With colorValue 0.4 and
                            // alpha 0.5 the result is 1 + (-0.6 * 0.5) = 0.7, while alpha 0 gives
                            // 1, meaning no occlusion.
                            colorValue = 1 + (colorValue - 1) * dirtColor.a;
                        }

                        // In RGB mode, colorValue 1 gives white and 0 gives the shadow colour
                        // (tinted by dirt when present); alpha is forced to 1.
                        if (mmAmbientOcclusion.saveChannel == MMData_AmbientOcclusion.SAVE_CHANNEL.RGB)
                        {
                            //comes from dirt?
                            if (aoDirtTextureCanBeBaked)
                            {
                                terrainAmbientOcclussionTexcoord[i] = Color.Lerp(mmAmbientOcclusion.shadowColor * dirtColor* (1 - colorValue), Color.white, colorValue);
                            }
                            else
                            {
                                terrainAmbientOcclussionTexcoord[i] = Color.Lerp(mmAmbientOcclusion.shadowColor * (1 - colorValue), Color.white, colorValue);
                            }
                            terrainAmbientOcclussionTexcoord[i].a = 1;
                        }
                        else
                        {
                            // In alpha mode, RGB stays white and occlusion goes into alpha. With
                            // dirt, the alpha is the greyscale of the tinted lerp instead of
                            // colorValue alone.
                            if (aoDirtTextureCanBeBaked)
                            {
                                terrainAmbientOcclussionTexcoord[i] = new Color(1, 1, 1, Color.Lerp(dirtColor * mmAmbientOcclusion.shadowColor, Color.white, colorValue).grayscale);
                            }
                            else
                            {
                                terrainAmbientOcclussionTexcoord[i] = new Color(1, 1, 1, colorValue);
                            }
                        }
                    }
                }

                if (mmTerrainTexture.isEnabled)
                {
                    // Walks the vertices in the same z-then-x order as above, so currentIndex
                    // matches the vertex index.
                    currentIndex = -1;
                    for (int z = 0; z < quadRowCount; z++)
                    {
                        for (int x = 0; x < quadColumnCount; x++)
                        {
                            // Scaling by 0.999 keeps the far edge inside the alphamap. With 512
                            // texels, uv 1 gives round(511.488) = 511, and the clamp below guards
                            // any remaining case.
                            Vector2 normTexcoord = uv[++currentIndex] * 0.999f;

                            int xCoord = Mathf.Clamp(Mathf.RoundToInt(normTexcoord.x * terrainData.alphamapWidth), 0, terrainData.alphamapWidth - 1);
                            int yCoord = Mathf.Clamp(Mathf.RoundToInt(normTexcoord.y * terrainData.alphamapHeight), 0, terrainData.alphamapHeight - 1);

                            // Reads a single alphamap texel; the third index of the result selects
                            // a layer's weight.
                            float[,,] splatAlpha = terrainData.GetAlphamaps(xCoord, yCoord, 1, 1);
                            Color splatResult = Color.clear;

                            // splatmaps, splatmapSize and splatmapOffset are parallel arrays with
                            // one entry per layer, and the alphamap must have at least as many
                            // layers as splatmaps has entries.
                            for (int i = 0; i < splatmaps.Length; i++)
                            {
                                float value = splatAlpha[0, 0, i];

                                Vector2 correctUVNew = new Vector2(normTexcoord.x, normTexcoord.y);
                                // Converts the 0..1 coordinate into tiles of this layer, then adds
                                // the offset in tile units. On a 1000-unit terrain with tile size
                                // 10, uv 0.5 becomes 50. Each layer's colour is weighted by its
                                // alpha and summed.
                                correctUVNew.x = correctUVNew.x * terrainData.size.x / splatmapSize[i].x;
                                correctUVNew.y = correctUVNew.y * terrainData.size.z / splatmapSize[i].y;

                                correctUVNew.x += splatmapOffset[i].x / splatmapSize[i].x;
                                correctUVNew.y += splatmapOffset[i].y / splatmapSize[i].y;

                                splatResult += splatmaps[i].GetPixelBilinear(correctUVNew.x, correctUVNew.y) * value;
                            }

                            // Any alpha mode other than the three handled here keeps the blended
                            // texture alpha.
                            if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.TextureAlphaInvert)
                            {
                                splatResult.a = 1 - splatResult.a;
                            }
                            else
                            {
                                if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.One)
                                {
                                    splatResult.a = 1;
                                }
                                else
                                {
                                    if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.Zero)
                                    {
                                        splatResult.a = 0;
                                    }
                                }
                            }

                            terrainTexturesTexcoord[currentIndex] = splatResult;
                        }
                    }
                }

                // lightMapTextureOffset holds the scale in x, y and the offset in z, w, which map
                // the terrain UV into its region of the lightmap. Each sampled texel goes through
                // DecodeLightmap before it is stored.
                if (mmLightmap.isEnabled)
                {
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        Color lightmapColor = lightMapTexture.GetPixelBilinear(lightMapTextureOffset.x * uv[i].x + lightMapTextureOffset.z, lightMapTextureOffset.y * uv[i].y + lightMapTextureOffset.w);
                        lightmapTexcoord[i] = DecodeLightmap(lightmapColor);
                    }
                }

                // For a flat surface, every array is re-expanded from one entry per vertex to one
                // per triangle corner, in triangle order. The mesh is then replaced by
                // CopyMeshAsFlat, and the final colour loop indexes these arrays by the new mesh's
                // vertex index, so the two must line up one to one.
                if (mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Flat)
                {
                    // Cached because each read of m.triangles or m.uv returns a fresh copy.
                    int[] currentTriangles = m.triangles;
                    Vector2[] currentUV = m.uv;

                    if (mmTerrainTexture.isEnabled)
                    {
                        Color[] flatTerrainTexturesTexcoord = null;
                        // Only FlatHard and FlatSmoother need an extra sample at each triangle's
                        // centre. Smooth and FlatSmooth work from the per-vertex values alone.
                        if (mmTerrainTexture.samplingType == MMData_TerrainTexture.SAMPLING_TYPE.FlatHard || mmTerrainTexture.samplingType == MMData_TerrainTexture.SAMPLING_TYPE.FlatSmoother)
                        {
                            flatTerrainTexturesTexcoord = new Color[m.triangles.Length / 3];
                            currentIndex = -1;

                            for (int i = 0; i < currentTriangles.Length; i += 3)
                            {
                                int t1 = currentTriangles[i];
                                int t2 = currentTriangles[i + 1];
                                int t3 = currentTriangles[i + 2];

                                // This is the centroid of the three corner UVs, again scaled by
                                // 0.999 to stay inside the alphamap.
                                Vector2 normTexcoord = currentUV[t1] * 0.999f + currentUV[t2] * 0.999f + currentUV[t3] * 0.999f;
                                normTexcoord /= 3;


                                int xCoord = Mathf.Clamp(Mathf.RoundToInt(normTexcoord.x * terrainData.alphamapWidth), 0, terrainData.alphamapWidth - 1);
                                int yCoord = Mathf.Clamp(Mathf.RoundToInt(normTexcoord.y * terrainData.alphamapHeight), 0, terrainData.alphamapHeight - 1);

                                // Applies the same layer blend as the per-vertex pass, but at the
                                // triangle centre.
                                float[,,] splatAlpha = terrainData.GetAlphamaps(xCoord, yCoord, 1, 1);
                                Color splatResult = Color.clear;

                                for (int j = 0; j < splatmaps.Length; j++)
                                {
                                    float value = splatAlpha[0, 0, j];

                                    Vector2 correctUVNew = new Vector2(normTexcoord.x, normTexcoord.y);
                                    correctUVNew.x = correctUVNew.x * terrainData.size.x / splatmapSize[j].x;
                                    correctUVNew.y = correctUVNew.y * terrainData.size.z / splatmapSize[j].y;

                                    correctUVNew.x += splatmapOffset[j].x / splatmapSize[j].x;
                                    correctUVNew.y += splatmapOffset[j].y / splatmapSize[j].y;

                                    splatResult += splatmaps[j].GetPixelBilinear(correctUVNew.x, correctUVNew.y) * value;
                                }

                                if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.TextureAlphaInvert)
                                {
                                    splatResult.a = 1 - splatResult.a;
                                }
                                else
                                {
                                    if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.One)
                                    {
                                        splatResult.a = 1;
                                    }
                                    else
                                    {
                                        if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.Zero)
                                        {
                                            splatResult.a = 0;
                                        }
                                    }
                                }

                                // Stores one entry per triangle, read back later as
                                // flatTerrainTexturesTexcoord[i / 3].
                                flatTerrainTexturesTexcoord[++currentIndex] = splatResult;
                            }
                        }

                        // Holds three entries per triangle. A sampling type that no case matches
                        // leaves the corners white.
                        Color[] terrainTexturesTexcoord_Flat = new Color[m.triangles.Length];
                        currentIndex = -1;

                        for (int i = 0; i < currentTriangles.Length; i += 3)
                        {
                            int t1 = currentTriangles[i];
                            int t2 = currentTriangles[i + 1];
                            int t3 = currentTriangles[i + 2];

                            Color c1 = Color.white;
                            Color c2 = Color.white;
                            Color c3 = Color.white;
                            // Smooth keeps each corner's own value, FlatHard uses the centre
                            // sample, FlatSmooth averages the three corners, and FlatSmoother
                            // averages the three corners with the centre sample. For example,
                            // corners 0.2, 0.4, 0.6 with centre 0.5 give 0.4 under FlatSmooth and
                            // 0.425 under FlatSmoother.
                            switch (mmTerrainTexture.samplingType)
                            {
                                case MMData_TerrainTexture.SAMPLING_TYPE.Smooth:
                                    c1 = terrainTexturesTexcoord[t1];
                                    c2 = terrainTexturesTexcoord[t2];
                                    c3 = terrainTexturesTexcoord[t3];
                                    break;

                                case MMData_TerrainTexture.SAMPLING_TYPE.FlatHard:
                                    Color cFH = flatTerrainTexturesTexcoord[i / 3];
                                    c3 = cFH;
                                    c2 = cFH;
                                    c1 = cFH;
                                    break;

                                case MMData_TerrainTexture.SAMPLING_TYPE.FlatSmooth:
                                    Color cFS = (terrainTexturesTexcoord[t1] + terrainTexturesTexcoord[t2] + terrainTexturesTexcoord[t3]) / 3;
                                    c3 = cFS;
                                    c2 = cFS;
                                    c1 = cFS;
                                    break;

                                case MMData_TerrainTexture.SAMPLING_TYPE.FlatSmoother:
                                    Color cFH2 = (terrainTexturesTexcoord[t1] + terrainTexturesTexcoord[t2] + terrainTexturesTexcoord[t3] + flatTerrainTexturesTexcoord[i / 3]) / 4;
                                    c3 = cFH2;
                                    c2 = cFH2;
                                    c1 = cFH2;
                                    break;
                            }

                            terrainTexturesTexcoord_Flat[++currentIndex] = c1;
                            terrainTexturesTexcoord_Flat[++currentIndex] = c2;
                            terrainTexturesTexcoord_Flat[++currentIndex] = c3;
                        }
                        // From here on, terrainTexturesTexcoord holds one entry per triangle
                        // corner instead of one per vertex.
                        terrainTexturesTexcoord = terrainTexturesTexcoord_Flat;
                    }


                    // Applies the same four sampling modes to the lightmap values.
                    if (mmLightmap.isEnabled)
                    {
                        Color[] flatLightmapTexcoord = null;
                        if (mmLightmap.samplingType == MMData_Lightmap.SAMPLING_TYPE.FlatHard || mmLightmap.samplingType == MMData_Lightmap.SAMPLING_TYPE.FlatSmoother)
                        {
                            flatLightmapTexcoord = new Color[m.triangles.Length / 3];
                            currentIndex = -1;

                            for (int i = 0; i < currentTriangles.Length; i += 3)
                            {
                                int t1 = currentTriangles[i];
                                int t2 = currentTriangles[i + 1];
                                int t3 = currentTriangles[i + 2];


                                // Each corner UV is mapped into the lightmap region before
                                // averaging. Because the mapping is linear, this gives the same
                                // point as mapping the averaged UV.
                                Vector2 uv1 = new Vector2(lightMapTextureOffset.x * currentUV[t1].x + lightMapTextureOffset.z, lightMapTextureOffset.y * currentUV[t1].y + lightMapTextureOffset.w);
                                Vector2 uv2 = new Vector2(lightMapTextureOffset.x * currentUV[t2].x + lightMapTextureOffset.z, lightMapTextureOffset.y * currentUV[t2].y + lightMapTextureOffset.w);
                                Vector2 uv3 = new Vector2(lightMapTextureOffset.x * currentUV[t3].x + lightMapTextureOffset.z, lightMapTextureOffset.y * currentUV[t3].y + lightMapTextureOffset.w);
                                Color lightmapColor = lightMapTexture.GetPixelBilinear((uv1.x + uv2.x + uv3.x) / 3, (uv1.y + uv2.y + uv3.y) / 3);

                                flatLightmapTexcoord[++currentIndex] = DecodeLightmap(lightmapColor);
                            }
                        }

                        Color[] lightmapTexcoord_Flat = new Color[m.triangles.Length];
                        currentIndex = -1;

                        for (int i = 0; i < currentTriangles.Length; i += 3)
                        {
                            int t1 = currentTriangles[i];
                            int t2 = currentTriangles[i + 1];
                            int t3 = currentTriangles[i + 2];

                            Color c1 = Color.white;
                            Color c2 = Color.white;
                            Color c3 = Color.white;
                            switch (mmLightmap.samplingType)
                            {
                                case MMData_Lightmap.SAMPLING_TYPE.Smooth:
                                    c1 = lightmapTexcoord[t1];
                                    c2 = lightmapTexcoord[t2];
                                    c3 = lightmapTexcoord[t3];
                                    break;

                                case MMData_Lightmap.SAMPLING_TYPE.FlatHard:
                                    Color cFH = flatLightmapTexcoord[i / 3];
                                    c3 = cFH;
                                    c2 = cFH;
                                    c1 = cFH;
                                    break;

                                case MMData_Lightmap.SAMPLING_TYPE.FlatSmooth:
                                    Color cFS = (lightmapTexcoord[t1] + lightmapTexcoord[t2] + lightmapTexcoord[t3]) / 3;
                                    c3 = cFS;
                                    c2 = cFS;
                                    c1 = cFS;
                                    break;

                                case MMData_Lightmap.SAMPLING_TYPE.FlatSmoother:
                                    Color cFH2 = (lightmapTexcoord[t1] + lightmapTexcoord[t2] + lightmapTexcoord[t3] + flatLightmapTexcoord[i / 3]) / 4;
                                    c3 = cFH2;
                                    c2 = cFH2;
                                    c1 = cFH2;
                                    break;
                            }

                            lightmapTexcoord_Flat[++currentIndex] = c1;
                            lightmapTexcoord_Flat[++currentIndex] = c2;
                            lightmapTexcoord_Flat[++currentIndex] = c3;
                        }
                        lightmapTexcoord = lightmapTexcoord_Flat;
                    }

                    // Indirect lighting has only Smooth and Flat; Flat gives all three corners
                    // their mean.
                    if (mmIndirectLighting.isEnabled)
                    {
                        Color[] indirectLightingTexcoord_Flat = new Color[m.triangles.Length];
                        currentIndex = -1;

                        for (int i = 0; i < currentTriangles.Length; i += 3)
                        {
                            int t1 = currentTriangles[i];
                            int t2 = currentTriangles[i + 1];
                            int t3 = currentTriangles[i + 2];

                            Color c1 = Color.white;
                            Color c2 = Color.white;
                            Color c3 = Color.white;
                            switch (mmIndirectLighting.samplingType)
                            {
                                case MMData_IndirectLighting.SAMPLING_TYPE.Smooth:
                                    c1 = indirectLightingTexcoord[t1];
                                    c2 = indirectLightingTexcoord[t2];
                                    c3 = indirectLightingTexcoord[t3];
                                    break;

                                case MMData_IndirectLighting.SAMPLING_TYPE.Flat:
                                    Color cFS = (indirectLightingTexcoord[t1] + indirectLightingTexcoord[t2] + indirectLightingTexcoord[t3]) / 3;
                                    c3 = cFS;
                                    c2 = cFS;
                                    c1 = cFS;
                                    break;
                            }

                            indirectLightingTexcoord_Flat[++currentIndex] = c1;
                            indirectLightingTexcoord_Flat[++currentIndex] = c2;
                            indirectLightingTexcoord_Flat[++currentIndex] = c3;
                        }
                        indirectLightingTexcoord = indirectLightingTexcoord_Flat;
                    }


                    // Occlusion uses the same two modes as indirect lighting.
                    if (mmAmbientOcclusion.isEnabled)
                    {
                        Color[] terrainAmbientOcclussionTexcoord_Flat = new Color[m.triangles.Length];
                        currentIndex = -1;

                        for (int i = 0; i < currentTriangles.Length; i += 3)
                        {
                            int t1 = currentTriangles[i];
                            int t2 = currentTriangles[i + 1];
                            int t3 = currentTriangles[i + 2];

                            Color c1 = Color.white;
                            Color c2 = Color.white;
                            Color c3 = Color.white;
                            switch (mmAmbientOcclusion.samplingType)
                            {
                                case MMData_AmbientOcclusion.SAMPLING_TYPE.Smooth:
                                    c1 = terrainAmbientOcclussionTexcoord[t1];
                                    c2 = terrainAmbientOcclussionTexcoord[t2];
                                    c3 = terrainAmbientOcclussionTexcoord[t3];
                                    break;

                                case MMData_AmbientOcclusion.SAMPLING_TYPE.Flat:
                                    Color cFS = (terrainAmbientOcclussionTexcoord[t1] + terrainAmbientOcclussionTexcoord[t2] + terrainAmbientOcclussionTexcoord[t3]) / 3;
                                    c3 = cFS;
                                    c2 = cFS;
                                    c1 = cFS;
                                    break;
                            }

                            terrainAmbientOcclussionTexcoord_Flat[++currentIndex] = c1;
                            terrainAmbientOcclussionTexcoord_Flat[++currentIndex] = c2;
                            terrainAmbientOcclussionTexcoord_Flat[++currentIndex] = c3;
                        }
                        terrainAmbientOcclussionTexcoord = terrainAmbientOcclussionTexcoord_Flat;
                    }


                    // CopyMeshAsFlat replaces m, so the name is saved first and applied again
                    // afterwards.
                    string meshName = m.name;
                    m = CopyMeshAsFlat(ref m);
                    m.name = CorrectName(meshName);
                }

                // Sized from m, which is the flat copy when the surface is flat, so it matches the
                // per-corner arrays built above.
                Color[] colors = new Color[m.vertexCount];

                // When no bake source is enabled, every vertex gets defaultColor.
                if (!mmTerrainTexture.isEnabled && !mmAmbientOcclusion.isEnabled && !mmIndirectLighting.isEnabled && !mmLightmap.isEnabled)
                {
                    for (int i = 0; i < m.vertexCount; i++)
                    {
                        colors[i] = mmSurfaceInfo.defaultColor;
                    }
                }
                else
                {
                    for (int i = 0; i < m.vertexCount; i++)
                    {
                        // Any disabled source contributes white to GetShaderColor.
                        Color terrainTextureColor = mmTerrainTexture.isEnabled ? terrainTexturesTexcoord[i] : Color.white;
                        Color ambientOcclusionColor = mmAmbientOcclusion.isEnabled ? terrainAmbientOcclussionTexcoord[i] : Color.white;
                        Color thicknessColor = Color.white;
                        Color indirectLightingColor = mmIndirectLighting.isEnabled ? indirectLightingTexcoord[i] : Color.white;
                        Color lightmapColor = mmLightmap.isEnabled ? lightmapTexcoord[i] : Color.white;

                        // A terrain bakes no thickness, so that term stays white.
                        colors[i] = GetShaderColor(ref terrainTextureColor, ref lightmapColor, ref indirectLightingColor, ref ambientOcclusionColor, ref thicknessColor);
                    }
                }


                //linear texture must be converted to linear vertex colors
                if (QualitySettings.activeColorSpace == ColorSpace.Linear)
                {
                    // For example, a gamma value of 0.5 becomes about 0.214 in linear space.
                    for (int i = 0; i < colors.Length; i++)
                    {
                        colors[i] = colors[i].linear;
                    }
                }

                m.colors = colors;
            }

            // Dropped channels are set to empty arrays, which clears them on the mesh. This has to
            // come last because tangents, indirect lighting and the colour passes read those
            // channels.
            if (!isUV)
            {
                m.uv = new Vector2[0];
            }

            if (!isUV2)
            {
                m.uv2 = new Vector2[0];
            }

            if(!isNormal)
            {
                m.normals = new Vector3[0];
            }

            if(!isTangent)
            {
                m.tangents = new Vector4[0];
            }

            if(!isColor)
            {
                m.colors = new Color[0];
            }

            return m;
        }

        /// <summary>
        /// Bakes the occlusion of one grid mesh into the shared terrainAmbientOcclussionTexture,
        /// one texel per vertex. SetPixels fills rows from the bottom, left to right, which matches
        /// the z-outer, x-inner vertex order, so vertex (x, z) lands on texel (x, z).
        /// GenerateTerrain relies on this when it samples with uv times size.
        /// </summary>
        static void GenerateTerrainAmbientOcclusionTexture_ForSingleMesh(Mesh _mesh)
        {
            Color[] ambientOcclusionColors = GenerateMeshAmbientOcclusion(_mesh, terrainOriginalTransform, mmAmbientOcclusion);
            if (terrainAmbientOcclussionTexture != null)
            {
                // SetPixels below needs ambientOcclusionColors to hold width * height colours, one
                // per vertex.
                terrainAmbientOcclussionTexture.Resize(mmTerrainToMesh.vertexCountHorizontal, mmTerrainToMesh.vertexCountVertical, TextureFormat.ARGB32, false);
            }
            else
            {
                terrainAmbientOcclussionTexture = new Texture2D(mmTerrainToMesh.vertexCountHorizontal, mmTerrainToMesh.vertexCountVertical, TextureFormat.ARGB32, false);
            }
            // Clamp keeps lookups at the borders from wrapping to the opposite edge.
            terrainAmbientOcclussionTexture.wrapMode = TextureWrapMode.Clamp;
            terrainAmbientOcclussionTexture.SetPixels(ambientOcclusionColors);
            terrainAmbientOcclussionTexture.Apply();

            // If the blur shader cannot be found, blurring is switched off in the shared settings
            // and the unblurred texture is kept.
            if (mmAmbientOcclusion.useBlur)
            {
                if (Shader.Find(shaderNameBlur) == null)
                {
                    mmAmbientOcclusion.useBlur = false;
                    return;
                }
                // BlurTexture receives the target by ref, so the wrap mode is set again on
                // whatever texture it holds afterwards.
                BlurTexture(terrainAmbientOcclussionTexture, mmAmbientOcclusion.blurAmount, mmAmbientOcclusion.blurDownSample, ref terrainAmbientOcclussionTexture);
                terrainAmbientOcclussionTexture.wrapMode = TextureWrapMode.Clamp;
            }
        }

        /// <summary>
        /// Builds one occlusion texture for a grid of chunk meshes. Each chunk covers
        /// vertexCountHorizontal by vertexCountVertical texels at its place in the chunk grid.
        /// </summary>
        static void GenerateTerrainAmbientOcclusionTexture_ForChunkGrid(Mesh[] _meshes)
        {
            // The shared progress callback is cleared while occlusion is generated, and chunk
            // progress goes through the saved copy instead. The callback is put back at the end.
            ProgressFunction callbackOriginal = callback;
            callback = null;

            if(terrainAmbientOcclussionTexture != null)
            {
                terrainAmbientOcclussionTexture.Resize(mmTerrainToMesh.vertexCountHorizontal * mmTerrainToMesh.chunkCountHorizontal, mmTerrainToMesh.vertexCountVertical * mmTerrainToMesh.chunkCountVertical, TextureFormat.ARGB32, false);
            }
            else
            {
                terrainAmbientOcclussionTexture = new Texture2D(mmTerrainToMesh.vertexCountHorizontal * mmTerrainToMesh.chunkCountHorizontal, mmTerrainToMesh.vertexCountVertical * mmTerrainToMesh.chunkCountVertical, TextureFormat.ARGB32, false);
            }
            terrainAmbientOcclussionTexture.wrapMode = TextureWrapMode.Clamp;

            List<Color[]> ambientOcclusionData = new List<Color[]>();

            for (int z = 0; z < _meshes.Length; z++)
            {
                if (callbackOriginal != null)
                    callbackOriginal("Generating Ambient Occlusion [chunk " + z + " of " + _meshes.Length + "] ", (float)z / _meshes.Length);
                ambientOcclusionData.Add(GenerateMeshAmbientOcclusion(_meshes[z], terrainOriginalTransform, mmAmbientOcclusion));
            }
            
            // Chunks are consumed with y as the inner loop, so _meshes must be ordered column by
            // column. With 2 by 2 chunks, meshes 0 and 1 fill column x = 0 at y = 0 and 1, and
            // meshes 2 and 3 fill x = 1.
            int i = -1;                    
            for (int x = 0; x < mmTerrainToMesh.chunkCountHorizontal; x++)
            {
                for (int y = 0; y < mmTerrainToMesh.chunkCountVertical; y++)
                {
                    // Each chunk's occlusion data has to hold (vertexCountHorizontal + 2) *
                    // (vertexCountVertical + 2) colours, a grid with a one-vertex border. Only the
                    // inner block starting at texel (1,1) is copied into the chunk's slot.
                    Texture2D textureWithEdges = new Texture2D(mmTerrainToMesh.vertexCountHorizontal + 2, mmTerrainToMesh.vertexCountVertical + 2, TextureFormat.ARGB32, false);
                    textureWithEdges.SetPixels(ambientOcclusionData[++i]);
                    textureWithEdges.Apply();

                    terrainAmbientOcclussionTexture.SetPixels(mmTerrainToMesh.vertexCountHorizontal * x, mmTerrainToMesh.vertexCountVertical * y, mmTerrainToMesh.vertexCountHorizontal, mmTerrainToMesh.vertexCountVertical, textureWithEdges.GetPixels(1, 1, mmTerrainToMesh.vertexCountHorizontal, mmTerrainToMesh.vertexCountVertical));

                    // The temporary texture is destroyed on every iteration so that per-chunk
                    // textures do not pile up.
                    Object.DestroyImmediate(textureWithEdges);
                }
            }

            terrainAmbientOcclussionTexture.Apply();

            if (mmAmbientOcclusion.useBlur)
            {
                if (Shader.Find(shaderNameBlur) == null)
                {
                    mmAmbientOcclusion.useBlur = false;
                }
                else
                {
                    BlurTexture(terrainAmbientOcclussionTexture, mmAmbientOcclusion.blurAmount, mmAmbientOcclusion.blurDownSample, ref terrainAmbientOcclussionTexture);
                    terrainAmbientOcclussionTexture.wrapMode = TextureWrapMode.Clamp;
                }
            }

            // Restores the callback that was cleared at the start.
            callback = callbackOriginal;
        }

        /// <summary>
        /// Samples a texture at a triangle's three corner UVs according to a mode given as the int
        /// value of MMData_TerrainTexture.SAMPLING_TYPE, and outputs one colour per corner. Any
        /// value that is not matched, including Smooth, samples each corner on its own.
        /// </summary>
        static void GetSampledTexture(int _samplingType, Texture2D _texture, Vector2 _uv1, Vector2 _uv2, Vector2 _uv3, out Color _color1, out Color _color2, out Color _color3)
        {
            switch (_samplingType)
            {
                case (int)MMData_TerrainTexture.SAMPLING_TYPE.FlatHard:
                    {
                        // FlatHard takes one bilinear sample at the UV centroid and shares it
                        // across all three corners.
                        Vector2 uv = (_uv1 + _uv2 + _uv3) / 3;
                        _color1 = _texture.GetPixelBilinear(uv.x, uv.y);
                        _color2 = _color1;
                        _color3 = _color1;
                        break;
                    }
                case (int)MMData_TerrainTexture.SAMPLING_TYPE.FlatSmooth:
                    {
                        // FlatSmooth averages the three separate corner samples.
                        Color c = _texture.GetPixelBilinear(_uv1.x, _uv1.y);
                        c += _texture.GetPixelBilinear(_uv2.x, _uv2.y);
                        c += _texture.GetPixelBilinear(_uv3.x, _uv3.y);
                        c /= 3;

                        _color1 = c;
                        _color2 = c;
                        _color3 = c;

                        break;
                    }
                case (int)MMData_TerrainTexture.SAMPLING_TYPE.FlatSmoother:
                    {
                        // FlatSmoother averages four samples: the centroid plus the three corners.
                        Vector2 uv = (_uv1 + _uv2 + _uv3) / 3;
                        Color c = _texture.GetPixelBilinear(uv.x, uv.y);
                        c += _texture.GetPixelBilinear(_uv1.x, _uv1.y);
                        c += _texture.GetPixelBilinear(_uv2.x, _uv2.y);
                        c += _texture.GetPixelBilinear(_uv3.x, _uv3.y);
                        c /= 4;

                        _color1 = c;
                        _color2 = c;
                        _color3 = c;

                        break;
                    }
                case (int)MMData_TerrainTexture.SAMPLING_TYPE.Smooth:
                default:
                    {
                        _color1 = _texture.GetPixelBilinear(_uv1.x, _uv1.y);
                        _color2 = _texture.GetPixelBilinear(_uv2.x, _uv2.y);
                        _color3 = _texture.GetPixelBilinear(_uv3.x, _uv3.y);
                        break;
                    }
            }
        }

        /// <summary>
        /// Works like GetSampledTexture, but on colours already sampled, with the int compared
        /// against MMData_IndirectLighting.SAMPLING_TYPE. Flat gives every corner the mean, so 0.3,
        /// 0.6, 0.9 give 0.6; any other value passes the colours through.
        /// </summary>
        static void GetSampledColor(int _samplingType, Color _c1, Color _c2, Color _c3, out Color _color1, out Color _color2, out Color _color3)
        {
            switch (_samplingType)
            {
                case (int)MMData_IndirectLighting.SAMPLING_TYPE.Flat:
                    {
                        Color c = (_c1 + _c2 + _c3) / 3 ;

                        _color1 = c;
                        _color2 = c;
                        _color3 = c;

                        break;
                    }
                case (int)MMData_IndirectLighting.SAMPLING_TYPE.Smooth:
                default:
                    {
                        _color1 = _c1;
                        _color2 = _c2;
                        _color3 = _c3;
                        break;
                    }
            }
        }

        /// <summary>
        /// Tries to produce a readable Texture2D copy of a procedural material's generated texture
        /// for the given property. _texture is set to null first, so every early return leaves the
        /// caller holding null.
        /// </summary>
        static void TryProceduralMaterial(Material _mat, string _textureProperty, ref Texture2D _texture)
        {
            _texture = null;
            // Returns when procedural materials are unsupported, the material or property name is
            // missing, or the material lacks the property.
            if (!ProceduralMaterial.isSupported || _mat == null || string.IsNullOrEmpty(_textureProperty) || !_mat.HasProperty(_textureProperty))
            {
                return;
            }

            ProceduralTexture procTexture = null;

            // A material that is not procedural fails the cast and returns here.
            ProceduralMaterial procMaterial = _mat as ProceduralMaterial;

            if (procMaterial == null)
            {
                return;
            }

            // Requests readable textures and rebuilds them immediately so that their pixels can be
            // read below.
            procMaterial.isReadable = true;
            procMaterial.RebuildTexturesImmediately();

            try
            {
                // Looks up the generated texture by the name of the texture assigned to the
                // property. Any exception is swallowed and leaves procTexture null, including the
                // null reference raised when no texture is assigned.
                procTexture = procMaterial.GetGeneratedTexture(_mat.GetTexture(_textureProperty).name);
            }
            catch
            {
            }

            if (procTexture != null)
            {
                // Copies the pixels into a new Texture2D of the same size and records it in the
                // shared proceduralTextures list, which is created on first use.
                _texture = new Texture2D(procTexture.width, procTexture.height);
                _texture.SetPixels32(procTexture.GetPixels32(0, 0, procTexture.width, procTexture.height));
                _texture.Apply();

                if (proceduralTextures == null)
                {
                    proceduralTextures = new List<Texture2D>();
                }

                proceduralTextures.Add(_texture);
            }
        }
        #endregion
    }
}
