/*
 * Checks that the current renderer has a readable mesh and usable materials, then prepares
 * per-submesh material and texture data for the enabled bake features. It reads the shared static
 * state of the partial class, mainly renderer and the mm* settings objects, so these must be set
 * before the call. It also changes that state: it turns features off, clears texture names,
 * switches solvers and replaces textures with mip or blurred copies. The material list is resized
 * to one entry per submesh before any per-feature pass, and each pass then fills parallel arrays
 * indexed by submesh. Fatal problems return an error code at once; every other problem is recorded
 * in buildInfo and buildInfoFull while the checks go on.
 */
namespace VacuumShaders.MeshMaterializer
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public static partial class MMGenerator
    {
        /// <summary>
        /// Returns a specific error code only from the early exits before the materials step:
        /// missing renderer, missing mesh components, missing mesh, unreadable mesh, or a flat mesh
        /// over the size limit. Every problem found after that becomes a warning, the affected
        /// feature is turned off or downgraded, and the result is still Ok. A caller that needs to
        /// know what was dropped must read buildInfo and buildInfoFull, not just the return value.
        /// </summary>
        static CONVERTION_INFO CheckForMeshErrors()
        {
            // Both lists are recreated on every call, so nothing from an earlier conversion
            // carries over. Every exit path, including each early return, leaves at least one
            // entry in each list: the early exits add one code and one message, and the end of the
            // method adds defaults.
            buildInfo = new List<CONVERTION_INFO>();
            buildInfoFull = new List<String>();

           
            // The null check on renderer comes first because every message after it concatenates
            // renderer.name.
            if (renderer == null)
            {
                buildInfo.Add(CONVERTION_INFO.Renderer_Is_Not_Valid);
                buildInfoFull.Add("Renderer is null.");
                return CONVERTION_INFO.Renderer_Is_Not_Valid;
            }

            // All three components are looked up once up front. meshRenderer is used again to
            // choose where the materials come from, and smr is used both for its mesh and for its
            // materials.
            MeshFilter meshFilter = renderer.GetComponent<MeshFilter>();
            MeshRenderer meshRenderer = renderer.GetComponent<MeshRenderer>();
            SkinnedMeshRenderer smr = renderer.GetComponent<SkinnedMeshRenderer>();

            // A MeshFilter or a SkinnedMeshRenderer must be present. A renderer with neither
            // component fails here, because no component of either kind can supply a mesh.
            if (meshFilter == null && smr == null)
            {
                buildInfo.Add(CONVERTION_INFO.Renderer_Is_Not_Valid);
                buildInfoFull.Add("(" + renderer.name + ") has no component for mesh rendering.");
                return CONVERTION_INFO.Renderer_Is_Not_Valid;
            }


            // When a GameObject carries both a MeshFilter and a SkinnedMeshRenderer, this branch
            // wins and the skinned mesh is never read.
            if (meshFilter != null)
            {
                origMesh = meshFilter.sharedMesh;

                if (origMesh == null)
                {
                    buildInfo.Add(CONVERTION_INFO.Mesh_Is_Null);
                    buildInfoFull.Add("(" + renderer.name + ") has no mesh.");
                    return CONVERTION_INFO.Mesh_Is_Null;
                }

                // A MeshFilter mesh also needs a MeshRenderer, because the materials are taken
                // from it below. The skinned branch has no matching check because the
                // SkinnedMeshRenderer supplies its own sharedMaterials.
                if (meshRenderer == null)
                {
                    buildInfo.Add(CONVERTION_INFO.Renderer_Is_Not_Valid);
                    buildInfoFull.Add("(" + renderer.name + ") has no MeshRenderer component");
                    return CONVERTION_INFO.Renderer_Is_Not_Valid;
                }
            }
            else if (smr != null)
            {
                origMesh = smr.sharedMesh;

                if (origMesh == null)
                { 
                    buildInfo.Add(CONVERTION_INFO.Mesh_Is_Null);
                    buildInfoFull.Add("(" + renderer.name + ") has no mesh");
                    return CONVERTION_INFO.Mesh_Is_Null;
                } 
            }
             

            if (!origMesh.isReadable)
            {
                buildInfo.Add(CONVERTION_INFO.Mesh_Is_Not_Readable);
                buildInfoFull.Add("(" + renderer.name + ") mesh is not readable.");
                return CONVERTION_INFO.Mesh_Is_Not_Readable; 
            }

            // For Flat surfaces the index count (triangles.Length) is compared with maxVertexCount
            // instead of vertexCount, matching the message, which treats it as the vertex count
            // after flattening. Example: a mesh with 1,000 triangles has 3,000 indices, whatever
            // its vertexCount.
            if (mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Flat)
            {
                //check vertex count
                if (origMesh.triangles.Length > maxVertexCount)
                {
                    buildInfo.Add(CONVERTION_INFO.Vertex_Count_Limit_21666_Exceeded);
                    buildInfoFull.Add("(" + renderer.name + ") mesh can not be flattened bacause its vertex count will be more than 65,000");
                    return CONVERTION_INFO.Vertex_Count_Limit_21666_Exceeded;
                }
            }


            // meshRenderer is checked before smr, so a GameObject with both takes its materials
            // from the MeshRenderer.
            Material[] materials = null;
            if (meshRenderer != null)
            {
                materials = meshRenderer.sharedMaterials;
            }
            else if(smr != null)
            {
                materials = smr.sharedMaterials;
            }


            // The null case records Material_Is_Null but does not return, so the conversion
            // continues without any material-based feature and still ends with Ok.
            if (materials == null)
            {
                buildInfo.Add(CONVERTION_INFO.Material_Is_Null);
                buildInfoFull.Add("(" + renderer.name + ") has no materials");

                // All six features are switched off here. Every block below that indexes
                // materials, perSubMeshData or tintColors sits behind one of these flags, so none
                // of them can run with a null materials array.
                mmMeshMainTexture.isEnabled = false;
                mmAmbientOcclusion.isEnabled = false;
                mmMeshThickness.isEnabled = false;
                mmMeshDisplace.isEnabled = false;
                mmIndirectLighting.isEnabled = false;
                mmLightmap.isEnabled = false;
            }
            else
            {
                // Extra materials are dropped from the end. Example: 3 materials on 2 submeshes
                // become [m0, m1]. Only a message is added, not a code, so buildInfo can still end
                // as Ok while buildInfoFull holds this note.
                if (materials.Length > origMesh.subMeshCount)
                {
                    buildInfoFull.Add("(" + renderer.name + ") has more materials (" + materials.Length + ") than subsets (" + origMesh.subMeshCount + "). Shrinked material array will be used.");

                    Material[] newMaterials = new Material[origMesh.subMeshCount];

                    for (Int32 i = 0; i < origMesh.subMeshCount; i++)
                    {
                        newMaterials[i] = materials[i];
                    }

                     materials = newMaterials;
                }
                else if (origMesh.subMeshCount > materials.Length)
                {
                    // Missing materials are filled with the last one, or with null when there is
                    // none. For example, 2 materials on 4 submeshes become [m0, m1, m1, m1]. This
                    // is a note only.
                    buildInfoFull.Add("(" + renderer.name + ") has more submeshes (" + origMesh.subMeshCount + ") than shared materials (" + materials.Length + ").");

                    Material[] newMaterials = new Material[origMesh.subMeshCount];
                    materials.CopyTo(newMaterials, 0);

                    // When materials is empty, materials.Length - 1 is never read because the
                    // conditional yields null. Each submesh then takes the null-material path in
                    // every feature pass below.
                    for (Int32 i = materials.Length; i < origMesh.subMeshCount; i++)
                    {
                        newMaterials[i] = materials.Length > 0 ? materials[materials.Length - 1] : null;
                    }

                    materials = newMaterials;
                }

                // After the resize above, materials.Length always equals origMesh.subMeshCount.
                // perSubMeshData therefore holds one entry per submesh, indexed the same way as
                // materials and as the ID arrays sized by subMeshCount further down. DisableAll is
                // called on every entry before any feature pass sets flags.
                perSubMeshData = new PerSubMeshData[materials.Length];
                for (Int32 i = 0; i < materials.Length; i++)
                {
                  
                    perSubMeshData[i] = new PerSubMeshData();
                    perSubMeshData[i].DisableAll();
                }
            }



            // Shader.Find returns null when the shader is not included, so the lookup happens only
            // once. Each blur step below tests blurShader before calling BlurTexture and turns its
            // own blur flag off when the shader is missing.
            Shader blurShader = Shader.Find(shaderNameBlur);

            // With Optimize on and saveColor off, the five color-producing features are switched
            // off together, while Mesh Displace keeps its flag. This runs after the null-materials
            // step, so either step can turn these features off.
            if (mmOptimize.isEnabled && !mmOptimize.saveColor)
            {
                mmMeshMainTexture.isEnabled = mmIndirectLighting.isEnabled = mmLightmap.isEnabled = mmAmbientOcclusion.isEnabled = mmMeshThickness.isEnabled = false;
            }
            
            //MainTexture
            if (mmMeshMainTexture.isEnabled)
            {
                // tintColors has one slot per submesh. Slots for a null material or a material
                // without the color property keep the default Color (all components zero), and the
                // tintColor flag in perSubMeshData tells which slots were filled. The
                // null-material branch does not touch that flag.
                if (!String.IsNullOrEmpty(mmMeshMainTexture.colorName))
                {
                    tintColors = new Color[materials.Length];
                    for (Int32 i = 0; i < tintColors.Length; i++)
                    {
                        if (materials[i] == null)
                        {
                            buildInfo.Add(CONVERTION_INFO.Material_Is_Null);
                            buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] is null. Tint color will not be baked.");
                        }
                        else if (materials[i].HasProperty(mmMeshMainTexture.colorName))
                        {
                            perSubMeshData[i].tintColor = true;
                            tintColors[i] = materials[i].GetColor(mmMeshMainTexture.colorName);
                        }
                        else
                        {
                            perSubMeshData[i].tintColor = false;
                            buildInfo.Add(CONVERTION_INFO.Material_Has_No_Variable_Color);
                            buildInfoFull.Add("(" + renderer.name + ") material (" + materials[i].name + ") has no color parameter with name \"" + mmMeshMainTexture.colorName + "\". Tint color will not be baked");
                        }
                    }
                }

                // UV sets map to mesh arrays as follows: UV0 is mesh.uv, UV1 is uv2, UV2 is uv3
                // and UV3 is uv4. An array whose length differs from vertexCount is rejected just
                // like a missing one. Clearing texture_1_Name writes into the settings object, so
                // the gather step at 230 and the second-texture rule at 393 both see the main
                // texture as off.
                if (!String.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name))
                {
                    if (mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV0)
                    {
                        if (origMesh.uv == null || origMesh.uv.Length != origMesh.vertexCount)
                        {
                            buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV);
                            buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV. Main texture will not be baked.");

                            mmMeshMainTexture.texture_1_Name = String.Empty;
                        }
                    }
                    else if (mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
                    {
                        if (origMesh.uv2 == null || origMesh.uv2.Length != origMesh.vertexCount)
                        {
                            buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV1);
                            buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV1. Main texture will not be baked.");

                            mmMeshMainTexture.texture_1_Name = String.Empty;
                        }
                    }
                    else if (mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
                    {
                        if (origMesh.uv3 == null || origMesh.uv3.Length != origMesh.vertexCount)
                        {
                            buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV2);
                            buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV2. Main texture will not be baked.");

                            mmMeshMainTexture.texture_1_Name = String.Empty;
                        }
                    }
                    else if (mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
                    {
                        if (origMesh.uv4 == null || origMesh.uv4.Length != origMesh.vertexCount)
                        {
                            buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV3);
                            buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV3. Main texture will not be baked.");

                            mmMeshMainTexture.texture_1_Name = String.Empty;
                        }
                    }  
                }
                 
                // Every path through the loop appends exactly one entry to each of the three
                // lists, so a list index is also a submesh index. Example: materials [A, B, A]
                // give textures [A, B, null], and mainTexturesIDs [0, 1, 0] points submesh 2 back
                // at slot 0.
                if (!String.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name))
                {
                    List<Texture2D> newTextures_1 = new List<Texture2D>();
                    List<Vector2> newTextures_1_Scale = new List<Vector2>();
                    List<Vector2> newTextures_1_Offset = new List<Vector2>();
                    // The array is sized by subMeshCount, which equals materials.Length at this
                    // point, so the loop can write every index.
                    mainTexturesIDs = new Int32[origMesh.subMeshCount];
                     
                    for (Int32 i = 0; i < materials.Length; i++)
                    {
                        // Null entries are added on this path only to keep the three lists aligned
                        // with the submesh indices. The perSubMeshData flag is left as it is.
                        if (materials[i] == null)
                        {
                            buildInfo.Add(CONVERTION_INFO.Material_Is_Null);
                            buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] is null. Main texture will not be baked.");
                            newTextures_1.Add(null);
                            newTextures_1_Scale.Add(Vector2.zero);
                            newTextures_1_Offset.Add(Vector2.zero);
                        }
                        else if (!materials[i].HasProperty(mmMeshMainTexture.texture_1_Name))
                        {
                            perSubMeshData[i].mainTexture = false;
                            buildInfo.Add(CONVERTION_INFO.Material_Has_No_Variable_Texture);
                            buildInfoFull.Add("(" + renderer.name + ") material (" + materials[i].name + ") has no texture parameter with name \"" + mmMeshMainTexture.texture_1_Name + "\". Main texture will not be baked.");
                            newTextures_1.Add(null);
                            newTextures_1_Scale.Add(Vector2.zero);
                            newTextures_1_Offset.Add(Vector2.zero);
                        }
                        else
                        {
                            Texture2D mainTexture = null;

                            try
                            {
                                // The explicit cast sits inside the try because a texture that is
                                // not a Texture2D makes the cast throw InvalidCastException. The
                                // exception is swallowed and mainTexture stays null, so the
                                // procedural fallback below still gets a chance.
                                mainTexture = (Texture2D)materials[i].GetTexture(mmMeshMainTexture.texture_1_Name);
                            }
                            catch
                            { }

                            if (mainTexture == null)
                            {
                                // TryProceduralMaterial receives the material and the property
                                // name and fills mainTexture by reference when it can. When it
                                // leaves the texture null, the next check reports the property as
                                // empty.
                                TryProceduralMaterial(materials[i], mmMeshMainTexture.texture_1_Name, ref mainTexture);
                            }

                            if (mainTexture == null)
                            {
                                perSubMeshData[i].mainTexture = false;
                                buildInfo.Add(CONVERTION_INFO.Mesh_Texture_1_Is_Null);
                                buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshMainTexture.texture_1_Name + ") is empty. Main texture will not be baked.");

                                newTextures_1.Add(null);
                                newTextures_1_Scale.Add(Vector2.zero);
                                newTextures_1_Offset.Add(Vector2.zero);
                            }
                            else if (!IsTextureReadable(mainTexture))
                            {
                                perSubMeshData[i].mainTexture = false;
                                buildInfo.Add(CONVERTION_INFO.Mesh_Texture_1_Is_Not_Readable);
                                buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshMainTexture.texture_1_Name + ") is not readable. Main texture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

                                newTextures_1.Add(null);
                                newTextures_1_Scale.Add(Vector2.zero);
                                newTextures_1_Offset.Add(Vector2.zero);
                            }
                            else
                            {
                                try
                                {
                                    // A texture that passes IsTextureReadable can still throw when
                                    // its pixels are read, so one pixel is read as a probe. After
                                    // the placeholders are added, continue skips both the flag and
                                    // the deduplication below for this submesh.
                                    mainTexture.GetPixel(0, 0);
                                }
                                catch
                                {
                                    perSubMeshData[i].mainTexture = false;
                                    buildInfo.Add(CONVERTION_INFO.Mesh_Texture_1_Is_Not_Readable);
                                    buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshMainTexture.texture_1_Name + ") is not readable. Main texture will not be baked.");

                                    newTextures_1.Add(null);
                                    newTextures_1_Scale.Add(Vector2.zero);
                                    newTextures_1_Offset.Add(Vector2.zero);
                                    continue;
                                }
                                
                                // The flag is set only after both readability checks pass. The
                                // second-texture pass later skips any submesh whose flag is false.
                                perSubMeshData[i].mainTexture = true;

                                // Contains compares references, so a texture shared by several
                                // materials is stored once, in the slot of the first submesh that
                                // uses it. Later users get a null slot and an ID pointing at that
                                // slot. Their own scale and offset are not recorded, so the shared
                                // slot keeps the first material's tiling.
                                if (!newTextures_1.Contains(mainTexture))
                                {
                                    newTextures_1.Add(mainTexture);
                                    newTextures_1_Scale.Add(materials[i].GetTextureScale(mmMeshMainTexture.texture_1_Name));
                                    newTextures_1_Offset.Add(materials[i].GetTextureOffset(mmMeshMainTexture.texture_1_Name));

                                    mainTexturesIDs[i] = i;
                                }
                                else
                                {
                                    mainTexturesIDs[i] = newTextures_1.IndexOf(mainTexture);

                                    newTextures_1.Add(null);
                                    newTextures_1_Scale.Add(Vector2.zero);
                                    newTextures_1_Offset.Add(Vector2.zero);
                                }
                            }
                        }
                    }

                    // Only non-null slots are processed, so each distinct texture is mipped and
                    // blurred exactly once. Because slots line up with submeshes, the i in the
                    // messages is the submesh of the first material that used the texture.
                    for (Int32 i = 0; i < newTextures_1.Count; i++)
                    {
                        if (newTextures_1[i] != null)
                        {  
                            if (mmMeshMainTexture.texture_1_useMipmap)
                            {
                                // A mipmapCount of 1 means only the base level exists, so a
                                // full-size copy is used and only a warning is recorded. Cleanup
                                // destroys that copy as it does a mip texture.
                                if (newTextures_1[i].mipmapCount == 1)
                                {
                                    buildInfo.Add(CONVERTION_INFO.Mesh_Texture_1_Has_No_Mipmaps);
                                    buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshMainTexture.texture_1_Name + ") has no mipmaps. Main texture will be baked without mipmaps.");
                                    // A copy is made even though no mip level is taken. The blur
                                    // step below can then call Resize on a texture owned by this
                                    // conversion instead of on the material's asset.
                                    newTextures_1[i] = UnityEngine.Object.Instantiate(newTextures_1[i]);
                                }
                                else
                                {
                                    // Mathf.Lerp clamps the bias to the range 0 to 1, and the cast
                                    // truncates the result. Example with mipmapCount 10: bias 0.5
                                    // gives Lerp(1, 9, 0.5) = 5, bias 0 gives level 1, and bias 1
                                    // gives level 9. With mipmapCount 2 the level is always 1, and
                                    // level 0 is never chosen on this path.
                                    Int32 mipmap = (Int32)(Mathf.Lerp(1, newTextures_1[i].mipmapCount - 1, mmMeshMainTexture.texture_1_mipmapBias));
                                    // From here on, this slot holds the result of
                                    // GetTextureByMipmap, not the material's own texture. That is
                                    // why the blur step below may resize it in place.
                                    newTextures_1[i] = GetTextureByMipmap(newTextures_1[i], mipmap);
                                }
                            }

                            // The flag is cleared while the first texture is processed, so this
                            // warning is added at most once per conversion. The change stays in
                            // the settings object after the call.
                            if (mmMeshMainTexture.texture_1_useBlur && blurShader == null)
                            {
                                buildInfo.Add(CONVERTION_INFO.Missing_Blur_Shader);
                                buildInfoFull.Add("Shader '" + shaderNameBlur + "' is missing. Blur will be disabled");
                                mmMeshMainTexture.texture_1_useBlur = false;
                            }

                            if (mmMeshMainTexture.texture_1_useBlur)
                            {
                                Texture2D blurTexture = null;
                                // BlurTexture returns its output by reference. Its size, read on
                                // the next lines, is used for the target and may differ from the
                                // source when blurDownSample is set.
                                BlurTexture(newTextures_1[i], mmMeshMainTexture.texture_1_blurAmount, mmMeshMainTexture.texture_1_blurDownSample, ref blurTexture);
                                
                                // Without useMipmap the entry still references the material's own
                                // texture, so the blurred pixels go into a new texture instead of
                                // resizing it. With useMipmap the entry is this conversion's own
                                // copy and is resized in place.
                                if (!mmMeshMainTexture.texture_1_useMipmap)
                                {
                                    newTextures_1[i] = new Texture2D(blurTexture.width, blurTexture.height);
                                }
                                else
                                {
                                    newTextures_1[i].Resize(blurTexture.width, blurTexture.height);
                                }

                                // The pixels are copied and Apply uploads them, and the wrap mode
                                // is then forced to Repeat whichever path created or resized the
                                // target.
                                newTextures_1[i].SetPixels(blurTexture.GetPixels());
                                newTextures_1[i].Apply();
                                newTextures_1[i].wrapMode = TextureWrapMode.Repeat;

                                // The blur output is temporary and is destroyed immediately once
                                // its pixels have been copied into the slot texture.
                                UnityEngine.Object.DestroyImmediate(blurTexture);
                            }
                        } 
                    }
                    // The three arrays are parallel and have one entry per submesh. A null slot
                    // means either no usable texture or a duplicate, which is resolved through
                    // mainTexturesIDs.
                    mainTextures = newTextures_1.ToArray();
                    mainTextures_Scale = newTextures_1_Scale.ToArray();
                    mainTextures_Offset = newTextures_1_Offset.ToArray();
                }


                // The second texture depends on the main texture, so when the main texture name
                // was cleared by a UV check, or never set, the second one is dropped with a
                // message but no code.
                if (String.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name) && !String.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name))
                {
                    buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") Main texture is not valid, Second texture will not be baked.");

                    mmMeshMainTexture.texture_2_Name = String.Empty;
                }


                // This step clears the second name silently whenever the main name is empty, so
                // the second texture can never be processed without the main one.
                if(!mmMeshMainTexture.isEnabled || String.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name))
                {
                    mmMeshMainTexture.texture_2_Name = String.Empty;
                }


                // The second texture is validated against its own UV set, with the same mapping as
                // the main texture (UV0 is mesh.uv, UV1 is uv2, UV2 is uv3, UV3 is uv4).
                if (!String.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name))
                {
                    if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV0)
                    {
                        if (origMesh.uv == null || origMesh.uv.Length != origMesh.vertexCount)
                        {
                            buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV);
                            buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV. Second texture will not be baked.");

                            mmMeshMainTexture.texture_2_Name = String.Empty;
                        }
                    }
                    else if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
                    {
                        if (origMesh.uv2 == null || origMesh.uv2.Length != origMesh.vertexCount)
                        {
                            buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV1);
                            buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV1. Second texture will not be baked.");

                            mmMeshMainTexture.texture_2_Name = String.Empty;
                        }
                    }
                    else if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
                    {
                        if (origMesh.uv3 == null || origMesh.uv3.Length != origMesh.vertexCount)
                        {
                            buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV2);
                            buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV2. Second texture will not be baked.");

                            mmMeshMainTexture.texture_2_Name = String.Empty;
                        }
                    }
                    else if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
                    {
                        if (origMesh.uv4 == null || origMesh.uv4.Length != origMesh.vertexCount)
                        {
                            buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV3);
                            buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV3. Second texture will not be baked.");

                            mmMeshMainTexture.texture_2_Name = String.Empty;
                        }
                    } 
                }
                 
                if (!String.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name))
                {
                    List<Texture2D> newTextures_2 = new List<Texture2D>();
                    List<Vector2> newTextures_2_Scale = new List<Vector2>();
                    List<Vector2> newTextures_2_Offset = new List<Vector2>();
                    // secondTexturesIDs follows the same one-slot-per-submesh scheme as
                    // mainTexturesIDs, in its own list, so the IDs of the two lists are
                    // independent.
                    secondTexturesIDs = new Int32[origMesh.subMeshCount];

                    for (Int32 i = 0; i < materials.Length; i++)
                    {
                        // A submesh whose main texture was not accepted gets only placeholders
                        // here and no message. The null-material branch below is tested after this
                        // check.
                        if (!perSubMeshData[i].mainTexture)
                        {
                            perSubMeshData[i].secondTexture = false;

                            newTextures_2.Add(null);
                            newTextures_2_Scale.Add(Vector2.zero);
                            newTextures_2_Offset.Add(Vector2.zero);
                        }
                        else if (materials[i] == null)
                        {
                            buildInfo.Add(CONVERTION_INFO.Material_Is_Null);
                            buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] is null. Second texture will not be baked.");
                            newTextures_2.Add(null);
                            newTextures_2_Scale.Add(Vector2.zero);
                            newTextures_2_Offset.Add(Vector2.zero);
                        }
                        else if (!materials[i].HasProperty(mmMeshMainTexture.texture_2_Name))
                        {
                            perSubMeshData[i].secondTexture = false;
                            buildInfo.Add(CONVERTION_INFO.Material_Has_No_Variable_Texture);
                            buildInfoFull.Add("(" + renderer.name + ") material (" + materials[i].name + ") has no texture parameter with name \"" + mmMeshMainTexture.texture_2_Name + "\". Second texture will not be baked.");
                            newTextures_2.Add(null);
                            newTextures_2_Scale.Add(Vector2.zero);
                            newTextures_2_Offset.Add(Vector2.zero);
                        }
                        else
                        {
                            Texture2D secondTexture = null;

                            try
                            {
                                // The cast is wrapped in a try for the same reason as for the main
                                // texture: a non-Texture2D value throws, the exception is
                                // swallowed, and secondTexture stays null for the procedural
                                // fallback.
                                secondTexture = (Texture2D)materials[i].GetTexture(mmMeshMainTexture.texture_2_Name);
                            }
                            catch
                            { }

                            if (secondTexture == null)
                            {
                                TryProceduralMaterial(materials[i], mmMeshMainTexture.texture_2_Name, ref secondTexture);
                            }

                            if (secondTexture == null)
                            {
                                perSubMeshData[i].secondTexture = false;
                                buildInfo.Add(CONVERTION_INFO.Mesh_Texture_2_Is_Null);
                                buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshMainTexture.texture_2_Name + ") is empty. Second texture will not be baked.");

                                newTextures_2.Add(null);
                                newTextures_2_Scale.Add(Vector2.zero);
                                newTextures_2_Offset.Add(Vector2.zero);
                            }
                            else if (!IsTextureReadable(secondTexture))
                            {
                                perSubMeshData[i].secondTexture = false;
                                buildInfo.Add(CONVERTION_INFO.Mesh_Texture_2_Is_Not_Readable);
                                buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshMainTexture.texture_2_Name + ") is not readable. Second texture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

                                newTextures_2.Add(null);
                                newTextures_2_Scale.Add(Vector2.zero);
                                newTextures_2_Offset.Add(Vector2.zero);
                            }
                            else
                            {
                                try
                                {
                                    // This is the same one-pixel probe as for the main texture.
                                    // continue skips the flag and the deduplication below after
                                    // the placeholders are added.
                                    secondTexture.GetPixel(0, 0);
                                }
                                catch
                                {
                                    perSubMeshData[i].secondTexture = false;
                                    buildInfo.Add(CONVERTION_INFO.Mesh_Texture_2_Is_Not_Readable);
                                    buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshMainTexture.texture_2_Name + ") is not readable. Second texture will not be baked.");

                                    newTextures_2.Add(null);
                                    newTextures_2_Scale.Add(Vector2.zero);
                                    newTextures_2_Offset.Add(Vector2.zero);
                                    continue;
                                }

                                perSubMeshData[i].secondTexture = true;

                                // Deduplication works only within the second-texture list. A
                                // texture used as both main and second texture therefore appears
                                // in both lists and is mipped and blurred separately for each.
                                if (!newTextures_2.Contains(secondTexture))
                                {
                                    newTextures_2.Add(secondTexture);
                                    newTextures_2_Scale.Add(materials[i].GetTextureScale(mmMeshMainTexture.texture_2_Name));
                                    newTextures_2_Offset.Add(materials[i].GetTextureOffset(mmMeshMainTexture.texture_2_Name));

                                    secondTexturesIDs[i] = i;
                                }
                                else
                                {
                                    secondTexturesIDs[i] = newTextures_2.IndexOf(secondTexture);

                                    newTextures_2.Add(null);
                                    newTextures_2_Scale.Add(Vector2.zero);
                                    newTextures_2_Offset.Add(Vector2.zero);
                                }
                            }
                        }
                    }

                    // Post-processing uses the texture_2 mip and blur settings. As with the main
                    // texture, only the first slot of a shared texture is processed.
                    for (Int32 i = 0; i < newTextures_2.Count; i++)
                    { 
                        if (newTextures_2[i] != null)
                        {
                            // This uses the same copy-or-mip rule as the main texture. The
                            // Instantiate copy makes the in-place Resize in the blur step safe for
                            // the asset.
                            if (mmMeshMainTexture.texture_2_useMipmap)
                            {
                                if (newTextures_2[i].mipmapCount == 1)
                                {
                                    buildInfo.Add(CONVERTION_INFO.Mesh_Texture_2_Has_No_Mipmaps);
                                    buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshMainTexture.texture_2_Name + ") has no mipmaps. Second texture will be baked without mipmaps.");
                                    newTextures_2[i] = UnityEngine.Object.Instantiate(newTextures_2[i]);
                                }
                                else
                                {
                                    // This uses the same level formula: for example, mipmapCount 6
                                    // with bias 0.3 gives Lerp(1, 5, 0.3) = 2.2, which truncates
                                    // to level 2.
                                    Int32 mipmap = (Int32)(Mathf.Lerp(1, newTextures_2[i].mipmapCount - 1, mmMeshMainTexture.texture_2_mipmapBias));
                                    newTextures_2[i] = GetTextureByMipmap(newTextures_2[i], mipmap);
                                }
                            }

                            if (mmMeshMainTexture.texture_2_useBlur && blurShader == null)
                            {
                                buildInfo.Add(CONVERTION_INFO.Missing_Blur_Shader);
                                buildInfoFull.Add("Shader '" + shaderNameBlur + " ' is missing. Blur will be disabled");
                                mmMeshMainTexture.texture_2_useBlur = false;
                            }

                            if (mmMeshMainTexture.texture_2_useBlur)
                            {
                                Texture2D blurTexture = null;
                                BlurTexture(newTextures_2[i], mmMeshMainTexture.texture_2_blurAmount, mmMeshMainTexture.texture_2_blurDownSample, ref blurTexture);

                                // Without mipmaps the slot still references the material's
                                // texture, so the blurred pixels go into a new Texture2D and the
                                // asset keeps its size.
                                if (!mmMeshMainTexture.texture_2_useMipmap)
                                {
                                    newTextures_2[i] = new Texture2D(blurTexture.width, blurTexture.height);
                                }
                                else
                                {
                                    newTextures_2[i].Resize(blurTexture.width, blurTexture.height);
                                }
                                newTextures_2[i].SetPixels(blurTexture.GetPixels());
                                newTextures_2[i].Apply();
                                newTextures_2[i].wrapMode = TextureWrapMode.Repeat;

                                UnityEngine.Object.DestroyImmediate(blurTexture);
                            }
                        }
                    }
                    // These are parallel arrays with one entry per submesh; a null entry is either
                    // missing or resolved through secondTexturesIDs.
                    secondTextures = newTextures_2.ToArray();
                    secondTextures_Scale = newTextures_2_Scale.ToArray();
                    secondTextures_Offset = newTextures_2_Offset.ToArray();
                }


                // Vertex colors need one entry per vertex. When they are missing, alpha modes that
                // read vertex alpha are replaced: VertexAlpha becomes One and VertexAlphaInvert
                // becomes Zero. Other alpha modes are left unchanged.
                if (mmMeshMainTexture.includeVertexColor)
                {
                    if (origMesh.colors == null || origMesh.colors.Length != origMesh.vertexCount)
                    {
                        buildInfo.Add(CONVERTION_INFO.Invalid_Vertex_Color);
                        buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no vertex color. Vertex color will not be baked.");

                        mmMeshMainTexture.includeVertexColor = false;
                        if(mmMeshMainTexture.alpha == MMData_MeshTextureAndColor.ALPHA.VertexAlpha)
                        {
                            mmMeshMainTexture.alpha = MMData_MeshTextureAndColor.ALPHA.One;
                        }
                        else if (mmMeshMainTexture.alpha == MMData_MeshTextureAndColor.ALPHA.VertexAlphaInvert)
                        {
                            mmMeshMainTexture.alpha = MMData_MeshTextureAndColor.ALPHA.Zero;
                        }
                    }
                }  
            }


            //Indirect Lighting 
            if (mmIndirectLighting.isEnabled)
            {
                // Missing normals produce only a warning here, and indirect lighting stays
                // enabled.
                if (origMesh.normals == null || origMesh.normals.Length != origMesh.vertexCount)
                {
                    buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_Normals);
                    buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no normals. MeshMaterializer will try to recalculate normals for IBL backing.");
                }


                // The cube map has three fallbacks. A null cube map or one that fails
                // IsTextureReadable switches the solver to SolidColor and leaves IBL enabled. A
                // cube map that passes the flag but throws when read turns IBL off completely.
                if (mmIndirectLighting.solver == MMData_IndirectLighting.SOLVER.CubeMap)
                {
                    if (mmIndirectLighting.cubeMap == null)
                    {
                        buildInfo.Add(CONVERTION_INFO.Invalid_Cubemap);
                        buildInfoFull.Add("IBL cube map is null. IBL will not be baked.");

                        mmIndirectLighting.solver = MMData_IndirectLighting.SOLVER.SolidColor;
                    }
                    else if (IsTextureReadable(mmIndirectLighting.cubeMap))
                    {
                        try
                        {
                            // Reading one face serves as the readability probe; the pixels are
                            // discarded.
                            mmIndirectLighting.cubeMap.GetPixels(CubemapFace.NegativeX);
                        }
                        catch
                        {
                            buildInfo.Add(CONVERTION_INFO.Cubemap_Is_Not_Readable);
                            buildInfoFull.Add("IBL cube map (" + mmIndirectLighting.cubeMap.name + ") texture is not readable. IBL will not be baked.");

                            mmIndirectLighting.isEnabled = false;
                        }

                        // A mip copy is taken only when IBL survived the probe and the cube has
                        // more than one level. With a single level the original cube is used, and
                        // unlike the 2D textures no warning is recorded.
                        if (mmIndirectLighting.isEnabled && mmIndirectLighting.useMipMps && mmIndirectLighting.cubeMap.mipmapCount > 1)
                        {
                             Int32 mipmap = (Int32)(Mathf.Lerp(1, mmIndirectLighting.cubeMap.mipmapCount - 1, mmIndirectLighting.mipmapBias));
                            // The derived cube is kept in indirectLightingMipmapCube and is also
                            // written back into the settings, so after this call
                            // mmIndirectLighting.cubeMap references the copy, not the asset.
                            indirectLightingMipmapCube = GetTextureByMipmap(mmIndirectLighting.cubeMap, mipmap);
                            mmIndirectLighting.cubeMap = indirectLightingMipmapCube;
                        }
                    }
                    else
                    {
                        buildInfo.Add(CONVERTION_INFO.Cubemap_Is_Not_Readable);
                        buildInfoFull.Add("IBL cube map (" + mmIndirectLighting.cubeMap.name + ") texture is not readable. IBL will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

                        mmIndirectLighting.solver = MMData_IndirectLighting.SOLVER.SolidColor;
                    }
                }
            }
             


            if (mmAmbientOcclusion.isEnabled)
            {
                // OcclusionRender is always replaced here by Raycast with rayCount 64 and range
                // 1f, and the user's values for those fields are overwritten.
                if (mmAmbientOcclusion.solver == MMData_AmbientOcclusion.SOLVER.OcclusionRender)
                {
                    buildInfo.Add(CONVERTION_INFO.Missing_Ambient_Occlusion_Shader);
                    buildInfoFull.Add("Ambient Occlusion solver 'Occlusion Render' requires 'Hidden/VacuumShaders/Per-Vertex Ambient Occlusion' shader.\nAmbient Occlusion will be calculated using 'Raycast' solver.");

                    mmAmbientOcclusion.solver = MMData_AmbientOcclusion.SOLVER.Raycast;
                    mmAmbientOcclusion.rayCount = 64;
                    mmAmbientOcclusion.range = 1f;
                }

                // Missing normals produce only a warning, and ambient occlusion stays enabled.
                if (origMesh.normals == null || origMesh.normals.Length != origMesh.vertexCount)
                {
                    buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_Normals);
                    buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no normals. MeshMaterializer will try to recalculate normals for AO backing.");
                }


                aoDirtTextureCanBeBaked = mmAmbientOcclusion.useDirtTexture;

                if (aoDirtTextureCanBeBaked && (origMesh.uv == null || origMesh.uv.Length != origMesh.vertexCount))
                {
                    buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV);
                    buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV. AO DirtTexture will not be baked.");
                    aoDirtTextureCanBeBaked = false;
                }

                if (aoDirtTextureCanBeBaked && mmAmbientOcclusion.dirtTexture == null)
                {
                    buildInfo.Add(CONVERTION_INFO.Dirt_Texture_Is_Null);
                    buildInfoFull.Add("AO DirtTexture is null. AO DirtTexture will not be baked.");
                    aoDirtTextureCanBeBaked = false;
                }

                if (aoDirtTextureCanBeBaked && !IsTextureReadable(mmAmbientOcclusion.dirtTexture))
                {
                    buildInfo.Add(CONVERTION_INFO.Dirt_Texture_Is_Not_Readable);
                    buildInfoFull.Add("AO DirtTexture (" + mmAmbientOcclusion.dirtTexture.name + ") is not readable. DirtTexture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");
                    aoDirtTextureCanBeBaked = false;
                }

                // A scale other than 1 with Clamp wrap adds a message only. The dirt texture is
                // still baked and no code is recorded.
                if (aoDirtTextureCanBeBaked && mmAmbientOcclusion.dirtTextureUVScale != 1 && mmAmbientOcclusion.dirtTexture.wrapMode == TextureWrapMode.Clamp)
                {
                    buildInfoFull.Add("AO DirtTexture (" + mmAmbientOcclusion.dirtTexture.name + ") WrapMode == Clamp, uv scale will have wrong effect.");
                }
            }
             
            if(mmMeshThickness.isEnabled)
            {
                // This follows the same forced fallback as ambient occlusion: Raycast, rayCount 64
                // and rayLength 1f, replacing the user's values.
                if (mmMeshThickness.solver == MMData_MeshThickness.SOLVER.OcclusionRender)
                {
                    buildInfo.Add(CONVERTION_INFO.Missing_Mesh_Thickness_Shader);
                    buildInfoFull.Add("Mesh Thickness solver 'Occlusion Render' requires 'Hidden/VacuumShaders/Mesh Thickness Baker' shader.\nMesh Thickness will be calculated using 'Raycast' solver.");

                    mmMeshThickness.solver = MMData_MeshThickness.SOLVER.Raycast;
                    mmMeshThickness.rayCount = 64;
                    mmMeshThickness.rayLength = 1f;
                }

                // Missing normals produce only a warning for mesh thickness as well.
                if (origMesh.normals == null || origMesh.normals.Length != origMesh.vertexCount)
                {
                    buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_Normals);
                    buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no normals. MeshMaterializer will try to recalculate normals for Mesh Thickness backing.");
                }
            }


            //Lightmap
            if(mmLightmap.isEnabled)
            {
                // The lightmap normally needs uv2. When uv2 is missing or has the wrong length,
                // readLightmapUsingUV1 lets mesh.uv stand in, and mesh.uv is then checked instead.
                // When uv2 is valid, mesh.uv is not checked at all.
                if(origMesh.uv2 == null || origMesh.uv2.Length != origMesh.vertexCount)
                {
                    if(mmLightmap.readLightmapUsingUV1)
                    {
                        if (origMesh.uv == null || origMesh.uv.Length != origMesh.vertexCount)
                        {
                            buildInfo.Add(CONVERTION_INFO.Mesh_uv2_Has_Problems);
                            buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV1/UV2. Lightmap will not be baked.");

                            mmLightmap.isEnabled = false;
                        }
                    }
                    else
                    {
                        buildInfo.Add(CONVERTION_INFO.Mesh_uv2_Has_Problems);
                        buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV2. Lightmap will not be baked.");

                        mmLightmap.isEnabled = false;
                    }
                }
            }


            if (mmLightmap.isEnabled)
            {
                LightmapData lightMapData = null;

                try
                {
                    // An index outside the lightmaps array throws and is caught, which turns the
                    // lightmap off. This covers a renderer with no lightmap assigned and a scene
                    // with no lightmaps.
                    lightMapData = LightmapSettings.lightmaps[renderer.lightmapIndex];
                }
                catch
                {
                    buildInfo.Add(CONVERTION_INFO.Invalid_Lightmap_Index);
                    buildInfoFull.Add("(" + renderer.name + ") is not lightmapped. Lightmap will not be baked.");

                    mmLightmap.isEnabled = false;
                }

                // lightMapData is only assigned when the lookup did not throw, and in that case
                // isEnabled is still true, so the order of the two tests protects the dereference.
                if (mmLightmap.isEnabled && lightMapData.lightmapColor == null)
                {
                    buildInfo.Add(CONVERTION_INFO.Lightmap_Texture_Is_Null);
                    buildInfoFull.Add("(" + renderer.name + ") lightmap texture is null. Lightmap will not be baked.");

                    mmLightmap.isEnabled = false;
                }

                if (mmLightmap.isEnabled)
                {
                    // This is the same two-step readability test as for the other textures: the
                    // import flag first, then a one-pixel probe.
                    if(IsTextureReadable(lightMapData.lightmapColor))
                    {
                        try
                        {
                            lightMapData.lightmapColor.GetPixel(0, 0);
                        }
                        catch
                        {
                            buildInfo.Add(CONVERTION_INFO.Lightmap_Is_Not_Readable);
                            buildInfoFull.Add("(" + renderer.name + ") lightmap texture is not readable. Lightmap will not be baked.");

                            mmLightmap.isEnabled = false;
                        }
                    }
                    else
                    {
                        buildInfo.Add(CONVERTION_INFO.Lightmap_Is_Not_Readable);
                        buildInfoFull.Add("(" + renderer.name + ") lightmap texture is not readable. Lightmap will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

                        mmLightmap.isEnabled = false;
                    }  
                }


                if(mmLightmap.isEnabled && lightMapData != null && lightMapData.lightmapColor != null)
                {
                    // lightMapTexture starts as a reference to the scene's lightmap.
                    // lightMapTextureOffset stores renderer.lightmapScaleOffset, whose xy
                    // components are the scale and whose zw components are the offset into the
                    // lightmap.
                    lightMapTexture = lightMapData.lightmapColor;
                    lightMapTextureOffset = renderer.lightmapScaleOffset;
                    if(mmLightmap.useMipmap)
                    { 
                        if(lightMapTexture.mipmapCount == 1)
                        {
                            buildInfo.Add(CONVERTION_INFO.Lightmap_Has_No_Mipmaps);
                            buildInfoFull.Add("(" + renderer.name + ") lightmap texture has no mipmaps. Lightmap will be baked without mipmaps.");
                            // This copy makes the in-place Resize in the blur step below act on a
                            // texture owned by this conversion instead of the scene lightmap.
                            lightMapTexture = UnityEngine.Object.Instantiate(lightMapTexture);
                        }
                        else
                        {
                            // This is the same truncated level formula as for the mesh textures;
                            // for example, mipmapCount 8 with bias 1 gives level 7.
                            Int32 mipmap = (Int32)(Mathf.Lerp(1, lightMapTexture.mipmapCount - 1, mmLightmap.mipmapBias));
                            lightMapTexture = GetTextureByMipmap(lightMapTexture, mipmap);
                            lightMapTexture.wrapMode = TextureWrapMode.Repeat;
                        }
                    } 

                    
                    if (mmLightmap.useBlur && blurShader == null)
                    {
                        buildInfo.Add(CONVERTION_INFO.Missing_Blur_Shader);
                        buildInfoFull.Add("Shader '" + shaderNameBlur + "' is missing. Blur will be disabled");
                        mmLightmap.useBlur = false;
                    }

                    if (mmLightmap.useBlur)
                    {
                        Texture2D blurTexture = null;
                        BlurTexture(lightMapTexture, mmLightmap.blurAmount, mmLightmap.blurDownSample, ref blurTexture);

                        // Without mipmaps lightMapTexture is still the scene lightmap, so a new
                        // texture takes the blurred pixels and the scene lightmap keeps its size
                        // and contents.
                        if (!mmLightmap.useMipmap)
                        {
                            lightMapTexture = new Texture2D(blurTexture.width, blurTexture.height);
                        }
                        else
                        {
                            lightMapTexture.Resize(blurTexture.width, blurTexture.height);
                        }

                        lightMapTexture.SetPixels(blurTexture.GetPixels());
                        lightMapTexture.Apply();
                        lightMapTexture.wrapMode = TextureWrapMode.Repeat;

                        UnityEngine.Object.DestroyImmediate(blurTexture);
                    }
                }
                else
                {
                    // Every failure above leads here, so the lightmap stays off and
                    // lightMapTexture is not assigned in this call.
                    mmLightmap.isEnabled = false;
                }
            }


            

            if (mmMeshDisplace.isEnabled )
            {
                // Displacement uses its own UV set with the same mapping (UV0 is mesh.uv, UV1 is
                // uv2, UV2 is uv3, UV3 is uv4), and a failed check turns the whole feature off.
                if (mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV0)
                {
                    if (origMesh.uv == null || origMesh.uv.Length != origMesh.vertexCount)
                    {
                        buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV);
                        buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV. Displace will not be baked.");

                        mmMeshDisplace.isEnabled = false;
                    }
                }
                else if (mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV1)
                {
                    if (origMesh.uv2 == null || origMesh.uv2.Length != origMesh.vertexCount)
                    {
                        buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV1);
                        buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV1. Displace will not be baked.");

                        mmMeshDisplace.isEnabled = false;
                    }
                }
                else if (mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV2)
                {
                    if (origMesh.uv3 == null || origMesh.uv3.Length != origMesh.vertexCount)
                    {
                        buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV2);
                        buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV2. Displace will not be baked.");

                        mmMeshDisplace.isEnabled = false;
                    }
                }
                else if (mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV3)
                {
                    if (origMesh.uv4 == null || origMesh.uv4.Length != origMesh.vertexCount)
                    {
                        buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_UV3);
                        buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no UV3. Displace will not be baked.");

                        mmMeshDisplace.isEnabled = false;
                    }
                }
            }


            if(mmMeshDisplace.isEnabled)
            {
                // Normals matter only for the save types that move vertices. The other save types
                // skip this warning.
                if(mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertex || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
                {
                    if (origMesh.normals == null || origMesh.normals.Length != origMesh.vertexCount)
                    {
                        buildInfo.Add(CONVERTION_INFO.Mesh_Has_No_Normals);
                        buildInfoFull.Add("(" + renderer.name + ") mesh (" + origMesh.name + ") has no normals. MeshMaterializer will try to recalculate normals for displace backing.");
                    }
                }
            }
             


            // materials is non-null inside this block, because the null-materials step turned
            // displacement off. The textures are gathered per submesh with the same
            // one-entry-per-iteration, deduplicated scheme as the main texture, with
            // displaceTexturesIDs mapping each submesh to its slot.
            if (mmMeshDisplace.isEnabled)
            {

                //Displace texture
                List<Texture2D> newDisplaceTextures = new List<Texture2D>();
                List<Vector2> newDisplaceTextures_Scale = new List<Vector2>();
                List<Vector2> newDisplaceTextures_Offset = new List<Vector2>();

                displaceTexturesIDs = new Int32[origMesh.subMeshCount];

                for (Int32 i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null)
                    {
                        buildInfo.Add(CONVERTION_INFO.Material_Is_Null);
                        buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] is null. Vertex displace will not be baked.");
                        newDisplaceTextures.Add(null);
                        newDisplaceTextures_Scale.Add(Vector2.zero);
                        newDisplaceTextures_Offset.Add(Vector2.zero);
                    }
                    else if (!materials[i].HasProperty(mmMeshDisplace.textureName))
                    {
                        // This records the missing property per submesh. The null-material branch
                        // above leaves the displace flag as it is.
                        perSubMeshData[i].displace = false;

                        buildInfo.Add(CONVERTION_INFO.Material_Has_No_Variable_Texture);
                        buildInfoFull.Add("(" + renderer.name + ") material (" + materials[i].name + ") has no texture parameter with name \"" + mmMeshDisplace.textureName +"\". Vertex displace will not be baked.");
                        newDisplaceTextures.Add(null);
                        newDisplaceTextures_Scale.Add(Vector2.zero);
                        newDisplaceTextures_Offset.Add(Vector2.zero);
                    }
                    else
                    {
                        Texture2D displaceTexture = null;

                        try
                        {
                            // The cast is guarded for the same reason as for the main texture: a
                            // non-Texture2D value throws, and the null result falls through to the
                            // procedural fallback.
                            displaceTexture = (Texture2D)materials[i].GetTexture(mmMeshDisplace.textureName);
                        }
                        catch
                        { }

                        if (displaceTexture == null)
                        {
                            TryProceduralMaterial(materials[i], mmMeshDisplace.textureName, ref displaceTexture);
                        }

                        if (displaceTexture == null)
                        {
                            perSubMeshData[i].displace = false;
                             buildInfo.Add(CONVERTION_INFO.Displace_Texture_Is_Null);
                            buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshDisplace.textureName + ") is empty. Vertex displace will not be baked.");

                            newDisplaceTextures.Add(null);
                            newDisplaceTextures_Scale.Add(Vector2.zero);
                            newDisplaceTextures_Offset.Add(Vector2.zero);
                        }
                        else if (!IsTextureReadable(displaceTexture))
                        {
                            perSubMeshData[i].displace = false;
                            buildInfo.Add(CONVERTION_INFO.Displace_Texture_Is_Not_Readable);
                            buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshDisplace.textureName + ") is not readable. Vertex displace texture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

                            newDisplaceTextures.Add(null);
                            newDisplaceTextures_Scale.Add(Vector2.zero);
                            newDisplaceTextures_Offset.Add(Vector2.zero);
                        }
                        else
                        {
                            try
                            {
                                // The one-pixel probe catches textures that pass the import flag
                                // check but still throw on reading; continue then skips the flag
                                // and the deduplication.
                                displaceTexture.GetPixel(0, 0);
                            }
                            catch
                            {
                                perSubMeshData[i].displace = false;
                                buildInfo.Add(CONVERTION_INFO.Displace_Texture_Is_Not_Readable);
                                buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshDisplace.textureName + ") is not readable. Vertex displace will not be baked.");

                                newDisplaceTextures.Add(null);
                                newDisplaceTextures_Scale.Add(Vector2.zero);
                                newDisplaceTextures_Offset.Add(Vector2.zero);
                                continue;
                            }

                            perSubMeshData[i].displace = true;

                            // Deduplication by reference: the first submesh that uses a texture
                            // owns its slot, scale and offset, and later users get a null slot
                            // with an ID pointing at that slot.
                            if (!newDisplaceTextures.Contains(displaceTexture))
                            {
                                newDisplaceTextures.Add(displaceTexture);
                                newDisplaceTextures_Scale.Add(materials[i].GetTextureScale(mmMeshDisplace.textureName));
                                newDisplaceTextures_Offset.Add(materials[i].GetTextureOffset(mmMeshDisplace.textureName));

                                displaceTexturesIDs[i] = i;
                            }
                            else
                            {
                                displaceTexturesIDs[i] = newDisplaceTextures.IndexOf(displaceTexture);

                                newDisplaceTextures.Add(null);
                                newDisplaceTextures_Scale.Add(Vector2.zero);
                                newDisplaceTextures_Offset.Add(Vector2.zero);
                            }
                        }
                    }
                }

                // Only owned slots are processed, so each distinct displacement texture is mipped
                // and blurred once with the mmMeshDisplace settings.
                for (Int32 i = 0; i < newDisplaceTextures.Count; i++)
                {
                    if (newDisplaceTextures[i] != null)
                    {
                        if (mmMeshDisplace.useMipmap)
                        {
                            if (newDisplaceTextures[i].mipmapCount == 1)
                            {
                                buildInfo.Add(CONVERTION_INFO.Displace_Texture_Has_No_Mipmaps);
                                buildInfoFull.Add("(" + renderer.name + ") materials[" + i + "] texture parameter (" + mmMeshDisplace.textureName + ") has no mipmaps. Vertex displace will be baked without mipmaps.");
                                newDisplaceTextures[i] = UnityEngine.Object.Instantiate(newDisplaceTextures[i]);
                            }
                            else
                            {
                                Int32 mipmap = (Int32)(Mathf.Lerp(1, newDisplaceTextures[i].mipmapCount - 1, mmMeshDisplace.mipmapBias));
                                newDisplaceTextures[i] = GetTextureByMipmap(newDisplaceTextures[i], mipmap);
                            }
                        }

                        if (mmMeshDisplace.useBlur && blurShader == null)
                        {
                            buildInfo.Add(CONVERTION_INFO.Missing_Blur_Shader);
                            buildInfoFull.Add("Shader '" + shaderNameBlur + "' is missing. Blur will be disabled");
                            mmMeshDisplace.useBlur = false;
                        }

                        if (mmMeshDisplace.useBlur)
                        {
                            Texture2D blurTexture = null;
                            BlurTexture(newDisplaceTextures[i], mmMeshDisplace.blurAmount, mmMeshDisplace.blurDownSample, ref blurTexture);

                            // Without mipmaps the slot still references the material's texture, so
                            // a new Texture2D takes the blurred pixels and the asset is never
                            // resized.
                            if (!mmMeshDisplace.useMipmap)
                            {
                                newDisplaceTextures[i] = new Texture2D(blurTexture.width, blurTexture.height);
                            }
                            else
                            {
                                newDisplaceTextures[i].Resize(blurTexture.width, blurTexture.height);
                            }
                            newDisplaceTextures[i].SetPixels(blurTexture.GetPixels());
                            newDisplaceTextures[i].Apply();
                            newDisplaceTextures[i].wrapMode = TextureWrapMode.Repeat;

                            UnityEngine.Object.DestroyImmediate(blurTexture);
                        }
                    }
                }
                // These are parallel arrays with one entry per submesh. Null entries are either
                // unusable or duplicates resolved through displaceTexturesIDs.
                displaceTextures = newDisplaceTextures.ToArray();
                displaceTextures_Scale = newDisplaceTextures_Scale.ToArray();
                displaceTextures_Offset = newDisplaceTextures_Offset.ToArray();
            }




             

            // Ok is added only when no code was recorded. Notes that add a message but no code,
            // such as a material count mismatch or the dirt texture wrap note, leave buildInfo
            // reading Ok.
            if (buildInfo.Count == 0)
            {
                buildInfo.Add(CONVERTION_INFO.Ok);
            }

            // The success message is added only when no message at all was recorded, so any note
            // or warning replaces it.
            if(buildInfoFull.Count == 0)
            {
                buildInfoFull.Add("(" + renderer.name + ") successful conversation");
            }

            // Reaching this line always returns Ok, whatever features were turned off or
            // downgraded above, so only the early returns report failure through the return value.
            return CONVERTION_INFO.Ok;
        }
    }
}
