/*
 * Builds a new mesh whose vertex colors bake in texture samples, tint, lightmap, indirect
 * lighting, ambient occlusion, thickness and displacement, each controlled by settings in the
 * class's shared static fields. GenerateOriginal first precomputes per-vertex arrays for
 * displacement, indirect lighting, ambient occlusion and thickness. It then picks UV channels,
 * turning off texture or lightmap use when the chosen channel is missing. Next it walks each
 * triangle index of each submesh, composes a color for that vertex and hands the factors to
 * GetShaderColor. Last, it multiplies in displacement, converts colors to linear when needed,
 * optionally merges submeshes and strips channels, and calls Cleanup.
 */
using System;
using UnityEngine;


namespace VacuumShaders.MeshMaterializer
{
	public static partial class MMGenerator
	{
		#region Generate

		/// <summary>
		/// Reads per-submesh flags, textures, tints and settings from static fields that must be
		/// filled before the call; returns a new mesh and ends by calling Cleanup.
		/// </summary>
		private static Mesh GenerateOriginal(ref Mesh _originalMesh)
		{
			Mesh newMesh = CopyMeshAsOriginal(ref _originalMesh);
			newMesh.name = CorrectName(_originalMesh.name);

			#region Create Colors
			// Sized to every vertex, so a vertex no triangle references keeps default(Color), all
			// components zero, unless a later step writes it.
			Color[] meshVertexColors = new Color[newMesh.vertexCount];
			Color[] meshIndirectLightingColors = null;
			Color[] meshAmbientOcclusionColors = null;
			Color[] meshThicknessMapColors = null;
			#endregion Create Colors


			#region Displace Map
			// Filled by GenerateDisplace only when displacement is enabled, and read in Final
			// Operations only under the same flag.
			float[] vertexDisplaceArray = null;
			float maxDisplaceValue = 0;

			if (mmMeshDisplace.isEnabled)
			{
				GenerateDisplace(newMesh, ref vertexDisplaceArray, ref maxDisplaceValue);
			}
			#endregion Displace Map

			#region Indirect Lighting
			if (mmIndirectLighting.isEnabled)
			{
				// Missing or mismatched normals are recalculated just for the lighting pass, then
				// cleared again so the output does not gain normals the source lacked.
				bool recalculateNormals = false;

				if (newMesh.normals == null || newMesh.normals.Length != newMesh.vertices.Length)
				{
					recalculateNormals = true;
					newMesh.RecalculateNormals();
				}

				meshIndirectLightingColors = GenerateIndirectLighting(newMesh.vertices, newMesh.normals, renderer.transform, mmIndirectLighting);

				if (recalculateNormals)
				{
					newMesh.normals = null;
				}
			}
			#endregion Indirect Lighting


			#region Ambient Occlusion
			if (mmAmbientOcclusion.isEnabled)
			{
				meshAmbientOcclusionColors = GenerateMeshAmbientOcclusion(newMesh, renderer.transform, mmAmbientOcclusion);
			}
			#endregion Ambient Occlusion


			#region Mesh Thickness
			if (mmMeshThickness.isEnabled)
			{
				meshThicknessMapColors = GenerateMeshThickness(newMesh, renderer.transform, mmMeshThickness);
			}
			#endregion Mesh Thickness


			#region UV & Color Map

			// Defaults: both texture slots sample uv and the lightmap samples uv2; the branches
			// below may swap these arrays.
			Vector2[] uv_MainTexture = newMesh.uv;
			Vector2[] uv_SecondTexture = newMesh.uv;
			Vector2[] uv_Lightmap = newMesh.uv2;
			Color[] meshColors = newMesh.colors;
			// A mesh without vertex colors reads as white, so the vertex alpha modes see alpha 1.
			if (meshColors == null || meshColors.Length != newMesh.vertexCount)
			{
				meshColors = new Color[newMesh.vertexCount];
				Array.Fill(meshColors, Color.white);
			}

			// UV1, UV2 and UV3 read uv2, uv3 and uv4. If that channel is null or has the wrong
			// length, the main texture is turned off for every submesh, so the loop never indexes
			// a bad array. Any other UV set keeps uv.
			if (mmMeshMainTexture.isEnabled && !String.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name))
			{
				if(mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
				{
					if(newMesh.uv2 == null || newMesh.uv2.Length != newMesh.vertexCount)
					{
						for (int s = 0; s < perSubMeshData.Length; s++)
						{
							perSubMeshData[s].mainTexture = false;
						}

					}else
					{
						uv_MainTexture = newMesh.uv2;				
					}
				}
				else if (mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
				{
					if (newMesh.uv3 == null || newMesh.uv3.Length != newMesh.vertexCount)
					{
						for (int s = 0; s < perSubMeshData.Length; s++)
						{
							perSubMeshData[s].mainTexture = false;
						}

					}
					else
					{
						uv_MainTexture = newMesh.uv3;
					}
				}else if(mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
				{
					if (newMesh.uv4 == null || newMesh.uv4.Length != newMesh.vertexCount)
					{
						for (int s = 0; s < perSubMeshData.Length; s++)
						{
							perSubMeshData[s].mainTexture = false;
						}

					}
					else
					{
						uv_MainTexture = newMesh.uv4;
					}
				}


				// Same channel mapping for the second texture; a missing channel clears
				// secondTexture on every submesh.
				if(!String.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name))
				{
					if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
					{
						if (newMesh.uv2 == null || newMesh.uv2.Length != newMesh.vertexCount)
						{
							for (int s = 0; s < perSubMeshData.Length; s++)
							{
								perSubMeshData[s].secondTexture = false;
							}

						}
						else
						{
							uv_SecondTexture = newMesh.uv2;
						}
					}
					else if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
					{
						if (newMesh.uv3 == null || newMesh.uv3.Length != newMesh.vertexCount)
						{
							for (int s = 0; s < perSubMeshData.Length; s++)
							{
								perSubMeshData[s].secondTexture = false;
							}

						}
						else
						{
							uv_SecondTexture = newMesh.uv3;
						}
					}
					else if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
					{
						if (newMesh.uv4 == null || newMesh.uv4.Length != newMesh.vertexCount)
						{
							for (int s = 0; s < perSubMeshData.Length; s++)
							{
								perSubMeshData[s].secondTexture = false;
							}

						}
						else
						{
							uv_SecondTexture = newMesh.uv4;
						}
					}
				}
			}


			// Without a valid uv2, the lightmap falls back to uv only when readLightmapUsingUV1 is
			// set and uv is valid; otherwise the shared setting mmLightmap.isEnabled is switched
			// off, which the per-vertex loop then sees.
			if(mmLightmap.isEnabled)
			{
				if(newMesh.uv2 == null || newMesh.uv2.Length != newMesh.vertexCount)
				{
					if(mmLightmap.readLightmapUsingUV1)
					{
						if(newMesh.uv == null || newMesh.uv.Length != newMesh.vertexCount)
						{
							mmLightmap.isEnabled = false;
						}else
						{
							uv_Lightmap = newMesh.uv;
						}

					}else
					{
						mmLightmap.isEnabled = false;
					}
				}
			}

			// A vertex shared by several triangles is recomputed each time it appears, and the
			// last write stays.
			for (int subMeshIndex = 0; subMeshIndex < newMesh.subMeshCount; subMeshIndex++)
			{
				int[] indices = newMesh.GetTriangles(subMeshIndex);

				for (int j = 0; j < indices.Length; j++)
				{
					int index = indices[j];



					#region Fast Color
					// Fast path: with no tint, main texture, vertex color, displacement saved to
					// color for this submesh, ambient occlusion, thickness, indirect lighting or
					// lightmap, nothing varies per vertex, so it gets defaultColor and skips
					// GetShaderColor.
					if (!perSubMeshData[subMeshIndex].tintColor &&
						!perSubMeshData[subMeshIndex].mainTexture &&
						!mmMeshMainTexture.includeVertexColor)
					{
						if (!perSubMeshData[subMeshIndex].displace ||
							(mmMeshDisplace.saveType != MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor &&
							mmMeshDisplace.saveType != MMData_MeshDisplace.SAVE_TYPE.SaveToColor))
						{
							if (!mmAmbientOcclusion.isEnabled &&
								!mmMeshThickness.isEnabled &&
								!mmIndirectLighting.isEnabled &&
								!mmLightmap.isEnabled)
							{
								meshVertexColors[index] = mmSurfaceInfo.defaultColor;
								continue;
							}
						}
					}
					#endregion Fast Color



					// Each factor starts white and stays white when its feature is off.
					Color finalColor = Color.white;
					Color lightmapColor = Color.white;
					Color indirectColor = Color.white;
					Color ambientOcclusionColor = Color.white;
					Color thicknessMapColor = Color.white;

					#region MeshMainTextureAndColor
					if (mmMeshMainTexture.isEnabled)
					{
						if (mmMeshMainTexture.includeVertexColor)
						{
							Color vertexColor = meshColors[index];
							// Alpha is forced to 1 so the vertex color only tints RGB; the alpha
							// mode below decides the final alpha.
							vertexColor.a = 1;
							finalColor *= vertexColor;
						}

						if (!String.IsNullOrEmpty(mmMeshMainTexture.colorName) && perSubMeshData[subMeshIndex].tintColor)
						{
							finalColor *= tintColors[subMeshIndex];
						}




						if (perSubMeshData[subMeshIndex].mainTexture)
						{
							// UV is scale times uv plus offset for this submesh's texture: scale
							// (2,2), uv (0.3,0.4) and offset (0.1,0) give (0.7,0.8).
							Vector2 currentUV = Vector2.Scale(mainTextures_Scale[mainTexturesIDs[subMeshIndex]], uv_MainTexture[index]) + mainTextures_Offset[mainTexturesIDs[subMeshIndex]];

							Color mainTextureColor = mainTextures[mainTexturesIDs[subMeshIndex]].GetPixelBilinear(currentUV.x, currentUV.y);
							// Raw alpha is kept before blending, because blend cases overwrite
							// mainTextureColor.a and the alpha modes need the unblended value.
							float mainTextureAlpha = mainTextureColor.a;

					
							Color secondTextureColor = Color.clear;
							float secondTextureAlpha = 0;

							if (!String.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[subMeshIndex].secondTexture)
							{
								//Second Texture

								currentUV = Vector2.Scale(secondTextures_Scale[secondTexturesIDs[subMeshIndex]], uv_SecondTexture[index]) + secondTextures_Offset[secondTexturesIDs[subMeshIndex]];
								secondTextureColor = secondTextures[secondTexturesIDs[subMeshIndex]].GetPixelBilinear(currentUV.x, currentUV.y);
								secondTextureAlpha = secondTextureColor.a;


								// Detail multiplies by twice the second color, so a second color
								// of 0.5 leaves main unchanged. Decal, SecondTextureAlpha and
								// VertexColorAlpha lerp toward the second color by an alpha. The
								// Invert and MainTextureAlpha cases swap the lerp ends.
								switch (mmMeshMainTexture.texture_2_blendType)
								{
									case MMData_MeshTextureAndColor.BLEND_TYPE.Add:
										mainTextureColor += secondTextureColor;
										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.Multiply:
										mainTextureColor *= secondTextureColor;
										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.Decal:
										mainTextureColor = Color.Lerp(mainTextureColor, secondTextureColor, secondTextureColor.a);
										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.Detail:
										mainTextureColor *= secondTextureColor * 2;
										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.MainTextureAlpha:
										mainTextureColor = Color.Lerp(secondTextureColor, mainTextureColor, mainTextureAlpha);
										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.MainTextureAlphaInvert:
										mainTextureColor = Color.Lerp(mainTextureColor, secondTextureColor, mainTextureAlpha);
										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.SecondTextureAlpha:
										mainTextureColor = Color.Lerp(mainTextureColor, secondTextureColor, secondTextureAlpha);
										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.SecondTextureAlphaInvert:
										mainTextureColor = Color.Lerp(secondTextureColor, mainTextureColor, secondTextureAlpha);
										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.VertexColorAlpha:
										mainTextureColor = Color.Lerp(mainTextureColor, secondTextureColor, meshColors[index].a);
										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.VertexColorAlphaInvert:
										mainTextureColor = Color.Lerp(secondTextureColor, mainTextureColor, meshColors[index].a);
										break;
								}
							}

							// The alpha mode replaces whatever alpha blending produced. Without a
							// usable second texture, the second-alpha modes give 0, BlendMultiply
							// uses 1 and BlendDecal keeps the blended alpha. BlendAdd is not
							// clamped: 0.6 plus 0.7 gives 1.3.
							switch (mmMeshMainTexture.alpha)
							{
								case MMData_MeshTextureAndColor.ALPHA.One:
									mainTextureColor.a = 1;
									break;

								case MMData_MeshTextureAndColor.ALPHA.Zero:
									mainTextureColor.a = 0;
									break;

								case MMData_MeshTextureAndColor.ALPHA.MainTextureAlpha:
									mainTextureColor.a = mainTextureAlpha;
									break;

								case MMData_MeshTextureAndColor.ALPHA.MainTextureAlphaInvert:
									mainTextureColor.a = 1 - mainTextureAlpha;
									break;

								case MMData_MeshTextureAndColor.ALPHA.SeconTextureAlpha:
									mainTextureColor.a = (!String.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[subMeshIndex].secondTexture) ? secondTextureAlpha : 0;
									break;

								case MMData_MeshTextureAndColor.ALPHA.SeconTextureAlphaInvert:
									mainTextureColor.a = (!String.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[subMeshIndex].secondTexture) ? (1 - secondTextureAlpha) : 0;
									break;

								case MMData_MeshTextureAndColor.ALPHA.BlendAdd:
									mainTextureColor.a = mainTextureAlpha + ((!String.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[subMeshIndex].secondTexture) ? secondTextureAlpha : 0);
									break;

								case MMData_MeshTextureAndColor.ALPHA.BlendMultiply:
									mainTextureColor.a = mainTextureAlpha * ((!String.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[subMeshIndex].secondTexture) ? secondTextureAlpha : 1);
									break;

								case MMData_MeshTextureAndColor.ALPHA.BlendDecal:
									if (!String.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[subMeshIndex].secondTexture)
									{
										mainTextureColor.a = Mathf.Lerp(mainTextureAlpha, secondTextureAlpha, secondTextureAlpha);
									}
									break;

								case MMData_MeshTextureAndColor.ALPHA.VertexAlpha:
									mainTextureColor.a = meshColors[index].a;
									break;

								case MMData_MeshTextureAndColor.ALPHA.VertexAlphaInvert:
									mainTextureColor.a = 1 - meshColors[index].a;
									break;
							}



							// Multiplies alpha as well as RGB into the running color.
							finalColor *= mainTextureColor;
						}
					}
					#endregion MeshMainTextureAndColor

					#region Lightmap
					if(mmLightmap.isEnabled)
					{
						// lightMapTextureOffset holds scale in x and y and offset in z and w:
						// scale (0.5,0.5), offset (0.25,0) and uv (0.4,0.8) sample at (0.45,0.4).
						Color lightmapSample = lightMapTexture.GetPixelBilinear(lightMapTextureOffset.x * uv_Lightmap[index].x + lightMapTextureOffset.z,
														lightMapTextureOffset.y * uv_Lightmap[index].y + lightMapTextureOffset.w);
						lightmapColor = DecodeLightmap(lightmapSample);
					}
					#endregion Lightmap

					#region Indirect Lighting
					if (mmIndirectLighting.isEnabled)
					{
						// The precomputed arrays are indexed by vertex, matching the index read
						// from the triangle list.
						indirectColor = meshIndirectLightingColors[index];
					}
					#endregion Indirect Lighting

					#region AmbientOcclusion
					if (mmAmbientOcclusion.isEnabled)
					{
						ambientOcclusionColor = meshAmbientOcclusionColors[index];
					}
					#endregion AmbientOcclusion

					#region MeshThickness
					if (mmMeshThickness.isEnabled)
					{
						thicknessMapColor = meshThicknessMapColors[index];
					}
					#endregion MeshThickness

					#region Set Color
					// All five factors go in together; GetShaderColor's result is stored as this
					// vertex's color.
					meshVertexColors[index] = GetShaderColor(ref finalColor, ref lightmapColor, ref indirectColor,ref ambientOcclusionColor, ref thicknessMapColor);
					#endregion Set Color


				}
			}
			#endregion UV & Color Map


			#region Final Operations
			if (mmMeshDisplace.isEnabled)
			{
				if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.SaveToColor ||
					mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
				{
					// Marks vertices already scaled, so a vertex shared by many triangles is
					// multiplied once; without it, a displace value of 0.5 applied twice would
					// compound to 0.25.
					int[] indexColorHasBeenSet = new int[newMesh.vertexCount];

					for (int subMesh = 0; subMesh < newMesh.subMeshCount; subMesh++)
					{
						int[] indices = newMesh.GetTriangles(subMesh);

						if (perSubMeshData[subMesh].displace)
						{
							for (int j = 0; j < indices.Length; j++)
							{
								int index = indices[j];

								if (indexColorHasBeenSet[index] == 0)
								{
									float displaceValue = vertexDisplaceArray[index];
									// Red scales RGB by the displace value and leaves alpha; any
									// other channel scales only alpha.
									if (mmMeshDisplace.saveChannel == MMData_MeshDisplace.SAVE_CHANNEL.Red)
									{
										meshVertexColors[index] *= new Color(displaceValue, displaceValue, displaceValue, 1);
									}
									else
									{
										meshVertexColors[index] *= new Color(1, 1, 1, displaceValue);
									}

									indexColorHasBeenSet[index] = 1;
								}

							}

						}
					}
				}
			}

			// Runs after all compositing and displacement, converting each final color from gamma
			// to linear when the project uses linear color space.
			if (QualitySettings.activeColorSpace == ColorSpace.Linear)
			{
				for (int j = 0; j < meshVertexColors.Length; j++)
				{
					meshVertexColors[j] = meshVertexColors[j].linear;
				}
			}
			// Assigned before RemoveSubMeshes so the merged mesh carries the computed colors.
			newMesh.colors = meshVertexColors;

			if (mmSurfaceInfo.forceOneSubMaterial && newMesh.subMeshCount > 1)
			{
				RemoveSubMeshes(ref newMesh);
			}
			#endregion Final Operations

			#region Optimize
			// A null mmOptimize is skipped; otherwise unchecked save flags null the matching
			// channels. Clearing colors here drops the colors just computed.
			if (mmOptimize != null && mmOptimize.isEnabled)
			{
				if (!mmOptimize.saveUV)
				{
					newMesh.uv = null;
				}

				if (!mmOptimize.saveUV2)
				{
					newMesh.uv2 = null;
				}

				if (!mmOptimize.saveNormal)
				{
					newMesh.normals = null;
				}

				if (!mmOptimize.saveTangent)
				{
					newMesh.tangents = null;
				}

				if (!mmOptimize.saveColor)
				{
					newMesh.colors = null;
				}

				if (!mmOptimize.saveSkin)
				{
					// Skinning data is removed as a pair, bind poses together with bone weights.
					newMesh.bindposes = null;
					newMesh.boneWeights = null;
				}

			}
			#endregion Optimize

			// Runs before returning; the static state prepared for this generation is not read
			// again here.
			Cleanup();

			return newMesh;
		}


		#endregion Generate

	}
}
