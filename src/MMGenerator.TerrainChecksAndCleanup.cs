/*
 * Checks the static settings for a terrain-to-mesh conversion and prepares its working textures,
 * then releases them again in Cleanup. CheckForTerrainErrors records each problem twice, as a code
 * in buildInfo and as a readable message in buildInfoFull. It returns early only for fatal
 * problems; other problems switch off the optional feature they affect by changing flags on the
 * shared settings objects. Along the way it fills the static fields splatmaps, splatmapSize,
 * splatmapOffset, lightMapTexture and lightMapTextureOffset. Cleanup reads those same flags to
 * decide which textures are copies it may destroy, and only afterwards clears the settings.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VacuumShaders.MeshMaterializer
{
    public static partial class MMGenerator
    {
        #region Methods (Private)
        static CONVERTION_INFO CheckForTerrainErrors()
        {
            // Both lists are created fresh on every check, so entries from an earlier conversion
            // never carry over; Cleanup sets them back to null.
            buildInfo = new List<CONVERTION_INFO>();
            buildInfoFull = new List<string>();

            //terrain to mesh             
            if (mmTerrainToMesh == null || mmTerrainToMesh.isEnabled == false)
            {
                // Fatal case: the code and message are recorded and the method returns at once, so
                // no texture preparation below runs.
                buildInfo.Add(CONVERTION_INFO.TerrainToMesh_Is_Not_Active);
                buildInfoFull.Add("Terrain To Mesh converter is not active");

                return CONVERTION_INFO.TerrainToMesh_Is_Not_Active;
            }

            //no terrain selected 
            if (terrain == null)
            {
                // Every later block dereferences terrain, so a null terrain has to end the check
                // here.
                buildInfo.Add(CONVERTION_INFO.Terrain_Is_Not_Valid);
                buildInfoFull.Add("Terrain is null");
                
                return CONVERTION_INFO.Terrain_Is_Not_Valid;
            }

            //check if more vertices then 21666 is needed to flatten terrain
            if (mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Flat)
            {
                // The vertex limit is checked only for the Flat surface type; other surface types
                // skip it. triCount is read here but not used by the check.
                int vertexCount = mmTerrainToMesh.GetVertexCountPerChunk(mmSurfaceInfo.surfaceType);
                int triCount = mmTerrainToMesh.GetTriangleCountPerChunk();

                // Strictly greater than: a chunk whose vertex count equals maxVertexCount still
                // passes.
                if (vertexCount > maxVertexCount)
                {
                    buildInfo.Add(CONVERTION_INFO.Vertex_Count_Limit_21666_Exceeded);
                    buildInfoFull.Add("(" + terrain.name + ") mesh can not be flattened bacause generated mesh vertex count will be more than 65,000");
                                       
                    return CONVERTION_INFO.Vertex_Count_Limit_21666_Exceeded;
                }                
            }

            #region Suport textures
            // Looked up once and reused by the splat, AO and lightmap blur checks; a null result
            // turns off blur in each of them.
            Shader blurShader = Shader.Find(shaderNameBlur);
            #endregion

            #region Terrain Textures
            
            // An empty prototype array disables texture baking. The following block then sees
            // isEnabled false and skips the per-texture checks.
            if (mmTerrainTexture.isEnabled)
            {
                //no textures
                if (terrain.terrainData.splatPrototypes.Length == 0)
                {
                    buildInfo.Add(CONVERTION_INFO.Terrain_Has_No_Textures);
                    buildInfoFull.Add("(" + terrain.name + ") has no splat textures. Terrain texture will not be baked.");
                    // This writes to the shared settings object, so both later blocks and Cleanup
                    // see the feature as off for the rest of this run.
                    mmTerrainTexture.isEnabled = false;
                }                
            }

            if (mmTerrainTexture.isEnabled)
            {
                // Stops at the first failing prototype. With three prototypes where [1] is null,
                // only one entry is recorded and [2] is never examined.
                for (int i = 0; i < terrain.terrainData.splatPrototypes.Length; i++)
                {
                    if (terrain.terrainData.splatPrototypes[i].texture == null)
                    {
                        buildInfo.Add(CONVERTION_INFO.Terrain_Splatmap_Is_Null);
                        buildInfoFull.Add("(" + terrain.name + ") splat texture [" + i + "] is null. Terrain texture will not be baked.");
                        mmTerrainTexture.isEnabled = false;
                        break;
                    }

                    else
                    {
                        // not readable
                        if (!IsTextureReadable(terrain.terrainData.splatPrototypes[i].texture))
                        {
                            buildInfo.Add(CONVERTION_INFO.Terrain_Splatmap_Is_Not_Readable);
                            buildInfoFull.Add("(" + terrain.name + ") splat texture (" + terrain.terrainData.splatPrototypes[i].texture.name + ") is not readable. Terrain texture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");
                            mmTerrainTexture.isEnabled = false;
                            break;
                        }

                        else
                        {
                            try
                            {
                                // Second readability probe after IsTextureReadable: reading one
                                // pixel throws for a texture whose pixels cannot be read on the
                                // CPU, and any exception disables baking.
                                terrain.terrainData.splatPrototypes[i].texture.GetPixel(0, 0);
                            }
                            catch
                            {
                                buildInfo.Add(CONVERTION_INFO.Terrain_Splatmap_Is_Not_Readable);
                                buildInfoFull.Add("(" + terrain.name + ") splat texture (" + terrain.terrainData.splatPrototypes[i].texture.name + ") is not readalbe. Terrain texture will not be baked.");
                                mmTerrainTexture.isEnabled = false;
                                break;
                            }
                        }
                    }
                }
            }

            if (mmTerrainTexture.isEnabled)
            {
                //get source splatmaps
                splatmaps = new Texture2D[terrain.terrainData.splatPrototypes.Length];
                // These three arrays are parallel and share the prototype count, so index i in
                // each refers to the same splat layer.
                splatmapSize = new Vector2[terrain.terrainData.splatPrototypes.Length];
                splatmapOffset = new Vector2[terrain.terrainData.splatPrototypes.Length];

                for (int i = 0; i < splatmaps.Length; i++)
                {                    
                    // At this point the slot still holds the terrain's own texture, so setting
                    // wrapMode changes that texture object itself.
                    splatmaps[i] = terrain.terrainData.splatPrototypes[i].texture;
                    splatmaps[i].wrapMode = TextureWrapMode.Repeat;

                    splatmapSize[i] = terrain.terrainData.splatPrototypes[i].tileSize;
                    splatmapOffset[i] = terrain.terrainData.splatPrototypes[i].tileOffset;
                }

                #region Mipmaps and Blur
                // This is a second pass, so every slot already holds its source texture before any
                // of them is replaced by a copy.
                for (int i = 0; i < splatmaps.Length; i++)
                {
                    //mipmaps
                    if (mmTerrainTexture.useMipmap)
                    {
                        // A texture with a single mip level cannot be reduced. It is cloned
                        // instead, so a later blur can resize this conversion's copy and leave the
                        // terrain asset untouched.
                        if (splatmaps[i].mipmapCount == 1)
                        {
                            buildInfo.Add(CONVERTION_INFO.Terrain_Splatmap_Has_No_Mipmaps);
                            buildInfoFull.Add("(" + terrain.name + ") splat texture (" + terrain.terrainData.splatPrototypes[i].texture.name + ") has no mipmaps. Terrain texture will be baked without mipmaps.");
                            splatmaps[i] = UnityEngine.Object.Instantiate(splatmaps[i]);
                        }

                        else
                        {
                            // Mathf.Lerp clamps the bias to 0..1, and the int cast truncates
                            // toward zero. With mipmapCount 10 and a bias of 0.5, Lerp(1, 9, 0.5)
                            // gives 5, so mip 5 is used. A bias of 0 picks mip 1 and a bias of 1
                            // picks mip 9.
                            int mip = (int)Mathf.Lerp(1, splatmaps[i].mipmapCount - 1, mmTerrainTexture.mipmapBias);
                            splatmaps[i] = GetTextureByMipmap(splatmaps[i], mip);
                        }
                    }
                                      

                    //blur
                    if (mmTerrainTexture.useBlur && blurShader == null)
                    {
                        // This sits inside the loop, but useBlur is cleared on the first pass, so
                        // a missing shader produces only one entry however many splats there are.
                        buildInfo.Add(CONVERTION_INFO.Missing_Blur_Shader);
                        buildInfoFull.Add("Shader '" + shaderNameBlur + "' is missing. Blur will be disabled");
                        mmTerrainTexture.useBlur = false;
                    }


                    if (mmTerrainTexture.useBlur)
                    {
                        Texture2D src = null;
                        // BlurTexture fills src through the ref argument. src is read for its size
                        // and pixels and then destroyed.
                        BlurTexture(splatmaps[i], mmTerrainTexture.blurAmount, mmTerrainTexture.blurDownSample, ref src);


                        //set new texture
                        if (!mmTerrainTexture.useMipmap)
                        {
                            // Without useMipmap, splatmaps[i] still refers to the terrain's texture,
                            // so a new texture takes the blurred pixels instead of resizing it.
                            // With useMipmap, this conversion's own copy is resized in place.
                            splatmaps[i] = new Texture2D(src.width, src.height);
                        }

                        else
                        {                        
                            splatmaps[i].Resize(src.width, src.height);
                        }

                        // SetPixels followed by Apply uploads the blurred pixels. Wrap mode is set
                        // again because the texture may be a freshly created one.
                        splatmaps[i].SetPixels(src.GetPixels());
                        splatmaps[i].Apply();
                        splatmaps[i].wrapMode = TextureWrapMode.Repeat;
                        GameObject.DestroyImmediate(src);
                    }
                }
                #endregion
            }
            #endregion   

            #region Indirect Lighting
            // Only the CubeMap solver needs these checks. A null or unreadable cube map falls back
            // to the SolidColor solver rather than disabling indirect lighting.
            if (mmIndirectLighting.isEnabled && mmIndirectLighting.solver == MMData_IndirectLighting.SOLVER.CubeMap)
            {
                if (mmIndirectLighting.cubeMap == null)
                {
                    buildInfo.Add(CONVERTION_INFO.Invalid_Cubemap);
                    buildInfoFull.Add("IBL cube map is null. IBL will not be baked.");
                    mmIndirectLighting.solver = MMData_IndirectLighting.SOLVER.SolidColor;
                }

                else if (IsTextureReadable(mmIndirectLighting.cubeMap) == false)
                {
                    buildInfo.Add(CONVERTION_INFO.Cubemap_Is_Not_Readable);
                    buildInfoFull.Add("IBL cube map (" + mmIndirectLighting.cubeMap.name + ") texture is not readable. IBL will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");
                    mmIndirectLighting.solver = MMData_IndirectLighting.SOLVER.SolidColor;
                }

                else
                {
                    try
                    {
                        // Probe read of a single face; an exception switches off indirect lighting
                        // entirely.
                        mmIndirectLighting.cubeMap.GetPixels(CubemapFace.NegativeX);
                    }

                    catch
                    {
                        buildInfo.Add(CONVERTION_INFO.Cubemap_Is_Not_Readable);
                        buildInfoFull.Add("IBL cube map (" + mmIndirectLighting.cubeMap.name + ") texture is not readable. IBL will not be baked.");
                        mmIndirectLighting.isEnabled = false;
                    }
                }

            }
            #endregion

            #region Ambient Occlussion
            if (mmAmbientOcclusion.isEnabled)
            {
                // OcclusionRender is always replaced here, together with fixed values: Raycast
                // with 64 rays and a range of 1.
                if (mmAmbientOcclusion.solver == MMData_AmbientOcclusion.SOLVER.OcclusionRender)
                {
                    buildInfo.Add(CONVERTION_INFO.Missing_Ambient_Occlusion_Shader);
                    buildInfoFull.Add("Ambient Occlusion solver 'Occlusion Render' requires 'Hidden/VacuumShaders/Per-Vertex Ambient Occlusion' shader.\nAmbient Occlusion will be calculated using 'Raycast' solver.");
                    mmAmbientOcclusion.solver = MMData_AmbientOcclusion.SOLVER.Raycast;
                    mmAmbientOcclusion.rayCount = 64;
                    mmAmbientOcclusion.range = 1f;
                }

                //texture dirt
                aoDirtTextureCanBeBaked = mmAmbientOcclusion.useDirtTexture;

                if (aoDirtTextureCanBeBaked && mmAmbientOcclusion.dirtTexture == null)
                {
                    buildInfo.Add(CONVERTION_INFO.Dirt_Texture_Is_Null);
                    buildInfoFull.Add("AO DirtTexture is null. AO DirtTexture will not be baked.");
                    aoDirtTextureCanBeBaked = false;
                }

                if (aoDirtTextureCanBeBaked && IsTextureReadable(mmAmbientOcclusion.dirtTexture) == false)
                {
                    buildInfo.Add(CONVERTION_INFO.Dirt_Texture_Is_Not_Readable);
                    buildInfoFull.Add("AO DirtTexture (" + mmAmbientOcclusion.dirtTexture.name + ") is not readable. AO DirtTexture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

                    aoDirtTextureCanBeBaked = false;
                }

                if (aoDirtTextureCanBeBaked)
                {
                    try
                    {
                        // Probe read; an exception counts as unreadable.
                        mmAmbientOcclusion.dirtTexture.GetPixelBilinear(0, 0);
                    }

                    catch
                    {
                        buildInfo.Add(CONVERTION_INFO.Dirt_Texture_Is_Not_Readable);
                        buildInfoFull.Add("AO DirtTexture (" + mmAmbientOcclusion.dirtTexture.name + ") is not readable. AO DirtTexture will not be baked.");

                        aoDirtTextureCanBeBaked = false;
                    }
                }

                // This warning goes only to buildInfoFull. buildInfo can therefore still end with
                // Ok while buildInfoFull holds this message, in which case the success message is
                // not added.
                if (aoDirtTextureCanBeBaked && mmAmbientOcclusion.dirtTextureUVScale != 1 && mmAmbientOcclusion.dirtTexture.wrapMode == TextureWrapMode.Clamp)
                {                                                                
                    buildInfoFull.Add("AO DirtTexture (" + mmAmbientOcclusion.dirtTexture.name + ") WrapMode == Clamp, uv scale will have wrong effect.");
                }

                #region Blur
                // Blur availability for AO is checked only when results are exported.
                if (mmAmbientOcclusion.exportResults)
                {
                    if (mmAmbientOcclusion.useBlur && blurShader == null)
                    {
                        buildInfo.Add(CONVERTION_INFO.Missing_Blur_Shader);
                        buildInfoFull.Add("Shader '" + shaderNameBlur + "' is missing. Blur will be disabled");
                        mmAmbientOcclusion.useBlur = false;
                    }
                }
                #endregion
            }

            #endregion

            #region Lightmap
            if (mmLightmap.isEnabled)
            {
                // Copied before any validation, so it is set even if the lightmap checks below
                // fail.
                lightMapTextureOffset = terrain.lightmapScaleOffset;

                LightmapData lightMapData = null;

                try
                {
                    // An index outside LightmapSettings.lightmaps, such as a negative one, throws.
                    // The catch treats that as a terrain without a lightmap.
                    lightMapData = LightmapSettings.lightmaps[terrain.lightmapIndex];
                }

                catch
                {
                    buildInfo.Add(CONVERTION_INFO.Terrain_Invalid_Lightmap_Index);
                    buildInfoFull.Add("(" + terrain.name + ") is not lightmapped. Lightmap will not be baked.");
                    mmLightmap.isEnabled = false;
                }

                // When the lightmap is still enabled, lightMapData was assigned, because the catch
                // above clears isEnabled.
                if (mmLightmap.isEnabled && lightMapData.lightmapColor == null)
                {
                    buildInfo.Add(CONVERTION_INFO.Lightmap_Texture_Is_Null);
                    buildInfoFull.Add("(" + terrain.name + ") lightmap texture is null. Lightmap will not be baked.");
                    mmLightmap.isEnabled = false;
                }                                        

                if (mmLightmap.isEnabled)
                {
                    // Unreadable textures take the else branch. Readable ones still get a probe
                    // read, whose exception is caught the same way.
                    if (IsTextureReadable(lightMapData.lightmapColor))
                    {
                        try
                        {
                            lightMapData.lightmapColor.GetPixel(0, 0);
                        }
                        catch
                        {
                            buildInfo.Add(CONVERTION_INFO.Terrain_Lightmap_Is_Not_Readable);
                            buildInfoFull.Add("(" + terrain.name + ") lightmap texture is not readable. Lightmap will not be baked.");
                            mmLightmap.isEnabled = false;
                        }
                    }

                    else
                    {
                        // not readable
                        buildInfo.Add(CONVERTION_INFO.Terrain_Lightmap_Is_Not_Readable);
                        buildInfoFull.Add("(" + terrain.name + ") lightmap texture is not readable. Lightmap will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");
                        mmLightmap.isEnabled = false;
                    }
                }

                // This repeats the null checks so that lightMapTexture is assigned only from valid
                // data. Every other outcome leaves the lightmap disabled.
                if (mmLightmap.isEnabled && lightMapData != null && lightMapData.lightmapColor != null)
                {
                    // valid
                    lightMapTexture = lightMapData.lightmapColor;


                    #region Mipmaps
                    if (mmLightmap.useMipmap)
                    {
                        // As with splats, a lightmap with a single mip level is cloned, so a later
                        // in-place Resize changes a copy and not the scene lightmap.
                        if (lightMapTexture.mipmapCount == 1)
                        {
                            buildInfo.Add(CONVERTION_INFO.Lightmap_Has_No_Mipmaps);
                            buildInfoFull.Add("(" + terrain.name + ") lightmap texture has no mipmaps. Lightmap will be baked without mipmaps.");
                            lightMapTexture = UnityEngine.Object.Instantiate(lightMapTexture);
                        }

                        else
                        {
                            // The same clamped, truncated Lerp as for splats: a lightmap with 8
                            // mips and a bias of 0.25 gives (int)Lerp(1, 7, 0.25) = 2.
                            int mip = (int)Mathf.Lerp(1, lightMapTexture.mipmapCount - 1, mmLightmap.mipmapBias);
                            lightMapTexture = GetTextureByMipmap(lightMapTexture, mip);

                            lightMapTexture.wrapMode = TextureWrapMode.Repeat;
                        }
                    }
                    #endregion

                    #region Blur
                    // Checked here as well as in the splat block, because the splat block runs
                    // only when terrain texturing is enabled.
                    if (mmLightmap.useBlur && blurShader == null)
                    {
                        buildInfo.Add(CONVERTION_INFO.Missing_Blur_Shader);
                        buildInfoFull.Add("Shader '" + shaderNameBlur + "' is missing. Blur will be disabled");
                        mmLightmap.useBlur = false;
                    }


                    if (mmLightmap.useBlur)
                    {
                        Texture2D src = null;
                        // src receives the blurred result and is destroyed after its pixels are
                        // copied into lightMapTexture.
                        BlurTexture(lightMapTexture, mmLightmap.blurAmount, mmLightmap.blurDownSample, ref src);


                        //set new texture
                        if (!mmLightmap.useMipmap)
                        {
                            // Without useMipmap, lightMapTexture is still the scene lightmap, so a
                            // new texture takes the blurred pixels. With useMipmap, this
                            // conversion's own copy is resized in place.
                            lightMapTexture = new Texture2D(src.width, src.height);
                        }

                        else
                        {                            
                            lightMapTexture.Resize(src.width, src.height);
                        }

                        // SetPixels needs Apply for the data to take effect. Repeat is set again
                        // because the blurred target may be a new texture.
                        lightMapTexture.SetPixels(src.GetPixels());
                        lightMapTexture.Apply();
                        lightMapTexture.wrapMode = TextureWrapMode.Repeat;
                        GameObject.DestroyImmediate(src);
                    }
                    #endregion
                }

                else
                {
                    mmLightmap.isEnabled = false;
                }
            }
            #endregion

            #region END
            // Ok is added only when nothing else was recorded. The method still returns Ok after
            // non-fatal problems, because those problems only disabled features.
            if (buildInfo.Count == 0)
            {
                buildInfo.Add(CONVERTION_INFO.Ok);
            }

            if (buildInfoFull.Count == 0)
            {
                // Added only when no message at all was recorded.
                buildInfoFull.Add("(" + terrain.name + ") successful conversation");
            }
            #endregion

            return CONVERTION_INFO.Ok;
        }
             
               
        /// <summary>
        /// Releases this conversion's working objects and clears the shared static fields. It must
        /// read the mm* settings before clearing them, which is why those are set to null last.
        /// </summary>
        static void Cleanup()
        {
            // Cleared first so the callback reference is dropped whatever happens later in the
            // method.
            callback = null;
            
            #region Input Data
            renderer = null;
            terrain = null;
            origMesh = null;			

            #region Textures
            if (mainTextures != null)
            {
                // For each texture array, the option flags decide ownership. When mipmap or blur
                // is on, the entries are treated as generated copies and destroyed; otherwise they
                // refer to source assets and only the reference is dropped.
                for (int i = mainTextures.Length - 1; i >= 0; i--)
                {
                    if (mmMeshMainTexture != null && mmMeshMainTexture.isEnabled &&                        
                        (mmMeshMainTexture.texture_1_useMipmap || mmMeshMainTexture.texture_1_useBlur))
                    {
                        // The true argument allows DestroyImmediate to act on asset objects too.
                        GameObject.DestroyImmediate(mainTextures[i], true);
                    }

                    else
                    {
                        mainTextures[i] = null;
                    }
                }
            }


            if (secondTextures != null)
            {
                for (int i = secondTextures.Length - 1; i >= 0; i--)
                {
                    // The second texture counts as present when texture_2_Name is non-empty, not
                    // through an isEnabled flag.
                    if (mmMeshMainTexture != null && !string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) &&
                        (mmMeshMainTexture.texture_2_useMipmap ||
                         mmMeshMainTexture.texture_2_useBlur))
                    {
                        GameObject.DestroyImmediate(secondTextures[i], true);
                    }

                    else
                    {
                        secondTextures[i] = null;
                    }
                }
            }


            if (displaceTextures != null)
            {
                for (int i = displaceTextures.Length - 1; i >= 0; i--)
                {
                    // Same rule for displacement textures: destroy when mipmap or blur is on,
                    // otherwise just release the slot.
                    if (mmMeshDisplace != null && mmMeshDisplace.isEnabled &&                        
                        (mmMeshDisplace.useMipmap || mmMeshDisplace.useBlur))
                    {
                        GameObject.DestroyImmediate(displaceTextures[i], true);
                    }

                    else
                    {
                        displaceTextures[i] = null;
                    }
                }
            }
            #endregion
            
            #region Tint colors
            tintColors = null;
            #endregion
           
            #region Lightmap
            if (lightMapTexture != null)
            {
                // The lightmap uses the same rule. Because the check above clears
                // mmLightmap.isEnabled on failure, a lightmap that never passed validation is only
                // dereferenced.
                if (mmLightmap != null && mmLightmap.isEnabled &&
                   (mmLightmap.useMipmap || mmLightmap.useBlur))
                {
                    GameObject.DestroyImmediate(lightMapTexture, true);
                }
                else
                {
                    lightMapTexture = null;
                }
            }
			#endregion

			perSubMeshData = null;
                
            #region Terrain
            if (splatmaps != null)
            {
                for (int i = splatmaps.Length - 1; i >= 0; i--)
                {
                    if (mmTerrainTexture != null && mmTerrainTexture.isEnabled &&                        
                        (mmTerrainTexture.useMipmap || mmTerrainTexture.useBlur))
                    {
                        // Called without the asset flag, unlike the mesh texture arrays above.
                        GameObject.DestroyImmediate(splatmaps[i]);
                    }

                    else
                    {
                        splatmaps[i] = null;
                    }
                }
            }

            // The tiling arrays hold only values, so dropping the arrays is enough.
            splatmapSize = null;
            splatmapOffset = null;
            #endregion

            #region Proc Textures
            // Every procedural texture is destroyed without conditions. The list is set to null
            // only when it had items, so an empty list is left in place.
            if (proceduralTextures != null && proceduralTextures.Count > 0)
            {
                for (int i = proceduralTextures.Count - 1; i >= 0; i--)
                {
                    GameObject.DestroyImmediate(proceduralTextures[i]);
                }

                proceduralTextures = null;
            }

            if (indirectLightingMipmapCube != null)
            {
                // Destroyed whenever present; the field itself keeps its reference.
                GameObject.DestroyImmediate(indirectLightingMipmapCube);
            }
            #endregion

            #region AO
            if (terrainAmbientOcclussionTexture != null)
            {
                // The AO texture is kept only when AO is enabled and exportResults is on; in every
                // other case it is destroyed and the field cleared.
                if (mmAmbientOcclusion == null || mmAmbientOcclusion.isEnabled == false || mmAmbientOcclusion.exportResults == false)
                {
                    GameObject.DestroyImmediate(terrainAmbientOcclussionTexture);
                    terrainAmbientOcclussionTexture = null;
                }
            }
            #endregion

            #region Other stuff
            if (terrainOriginalTransform != null)
            {
                // The whole GameObject is destroyed, not just its Transform component.
                GameObject.DestroyImmediate(terrainOriginalTransform.gameObject);
            }

            if (occlusionGO != null)
            {
                GameObject.DestroyImmediate(occlusionGO);
            }
            #endregion
            #endregion

            
            #region Input Data - datas            

            #region Results
            // Results and settings are cleared only after every conditional block above has read
            // mmLightmap, mmTerrainTexture and the other settings.
            buildInfo = null;
            buildInfoFull = null;

            mmSurfaceInfo = null;            
            mmTerrainToMesh = null;
            
            mmMeshMainTexture = null;
            mmTerrainTexture = null;
            mmIndirectLighting = null;
            mmLightmap = null;
            mmAmbientOcclusion = null;
            mmMeshThickness = null;
            mmMeshDisplace = null;
            mmOptimize = null;
            #endregion
            #endregion
        }

        #endregion
    }
}
