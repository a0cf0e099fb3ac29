/*
 * Turns a mesh into a flat-shaded copy in which every triangle corner is its own vertex, and bakes
 * a color into each corner from the enabled channels: vertex color, tint color, one or two
 * textures, lightmap, indirect lighting, ambient occlusion, mesh thickness and displace values.
 * GenerateFlat reads its settings and textures from shared static state of MMGenerator. It
 * computes the welded-mesh channels on a full copy made by CopyMeshAsOriginal and spreads them to
 * one entry per triangle corner, in the same order CopyMeshAsFlat later lays out the new vertices.
 * It then builds the flat mesh and blends every channel corner by corner into a color list whose
 * index equals the flat vertex index. Finally it writes the colors, optionally merges sub-meshes
 * with RemoveSubMeshes, strips unwanted channels and calls Cleanup before returning.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VacuumShaders.MeshMaterializer
{
	public static partial class MMGenerator
	{
		#region Generate Flat

		/// <summary>
		/// Returns a new flat mesh built from _originalMesh and relies on the shared settings (the
		/// mm* blocks, perSubMeshData, texture arrays with their IDs, scales and offsets, and
		/// renderer). The texture flags in perSubMeshData and mmLightmap.isEnabled can be switched
		/// off here when their UV set is missing, and those changes stay in the shared state after
		/// the call.
		/// </summary>
		private static Mesh GenerateFlat(ref Mesh _originalMesh)
		{
			// Stays null when none of displace, indirect lighting, ambient occlusion or thickness
			// is enabled; the flat mesh is then built straight from _originalMesh.
			Mesh  originalMesh = null;

			Color[] colors_ambientOcclusion = null;
			Color[] colors_MeshThicknessColor = null;
			Color[] colors_IndirectLighting = null;

			// Per-vertex displace values from GenerateDisplace, plus the divisor used to scale
			// them when they are saved into the colors.
			float[] channelValues_Displace = null; float finalValue_Displace = 0f;

			#region Create Original Mesh

			// The channels below run on this copy, and CopyMeshAsFlat later reads the copy, so any
			// change GenerateDisplace makes to it carries into the flat mesh while the caller's
			// mesh is left as it was.
			if(mmMeshDisplace.isEnabled || mmIndirectLighting.isEnabled || mmAmbientOcclusion.isEnabled || mmMeshThickness.isEnabled)originalMesh = CopyMeshAsOriginal(ref _originalMesh);

			#endregion
	
			#region Displace

			if(mmMeshDisplace.isEnabled)
			{
				GenerateDisplace(originalMesh, ref channelValues_Displace, ref finalValue_Displace);

				if(mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.SaveToColor || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
				{
					List<float> chlValues_Displace = new List<float>();

					// Re-indexes the per-vertex values into one entry per triangle corner,
					// sub-mesh by sub-mesh, which is the vertex order CopyMeshAsFlat gives the
					// flat mesh, so entry k belongs to flat vertex k. For example, a triangle (5,
					// 2, 7) that follows two earlier triangles fills entries 6, 7 and 8 with the
					// values of vertices 5, 2 and 7.
					for(int a = 0; a < _originalMesh.subMeshCount; a++)
					{
						int[] originalTriangles = _originalMesh.GetTriangles(a);
						for(int i = 0; i < originalTriangles.Length; i += 3)
						{
							chlValues_Displace.Add(channelValues_Displace[originalTriangles[i]]);
							chlValues_Displace.Add(channelValues_Displace[originalTriangles[i+1]]);
							chlValues_Displace.Add(channelValues_Displace[originalTriangles[i+2]]);
						}
					}

					channelValues_Displace = chlValues_Displace.ToArray();
				}
			}

			#endregion

			#region Ambient Occlusion

			if(mmIndirectLighting.isEnabled)
			{
				// Indirect lighting needs one normal per vertex. When the copy has none, or a
				// mismatched count, normals are recalculated only for this call and cleared
				// afterwards, so the copy reaches CopyMeshAsFlat without normals, as it came in.
				bool resetNormals = false;

				if(originalMesh.normals == null || originalMesh.normals.Length != originalMesh.vertices.Length)
				{
					resetNormals = true;
					originalMesh.RecalculateNormals();
				}

				colors_IndirectLighting = GenerateIndirectLighting(originalMesh.vertices, originalMesh.normals, renderer.transform, mmIndirectLighting);

				if(resetNormals)originalMesh.normals = null;
				

				List<Color> colorsList = new List<Color>();

				// Same per-corner expansion as for displace, so colors_IndirectLighting ends up
				// indexed by flat vertex.
				for(int a = 0; a < _originalMesh.subMeshCount; a++)
				{
					int[] originalTriangles = _originalMesh.GetTriangles(a);
					for(int i = 0; i < originalTriangles.Length; i += 3)
					{
						if(mmIndirectLighting.samplingType == MMData_IndirectLighting.SAMPLING_TYPE.Smooth)
						{
							colorsList.Add(colors_IndirectLighting[originalTriangles[i]]);
							colorsList.Add(colors_IndirectLighting[originalTriangles[i+1]]);
							colorsList.Add(colors_IndirectLighting[originalTriangles[i+2]]);
						}
						else
						{
							// With any sampling type other than Smooth, the three corners
							// share their average. For example, red values 0.3, 0.6 and 0.9 give
							// 0.6 on each corner.
							Color col_Temp = colors_IndirectLighting[originalTriangles[i]] + colors_IndirectLighting[originalTriangles[i+1]] + colors_IndirectLighting[originalTriangles[i+2]];
							col_Temp /= 3;

							colorsList.Add(col_Temp);
							colorsList.Add(col_Temp);
							colorsList.Add(col_Temp);
						}
					}
				}

				colors_IndirectLighting = colorsList.ToArray();
			}

			if(mmAmbientOcclusion.isEnabled)
			{
				colors_ambientOcclusion = GenerateMeshAmbientOcclusion(originalMesh, renderer.transform, mmAmbientOcclusion);

				// Expanded per corner like the other channels; the ambient occlusion sampling type
				// is applied later, in the color loop, through GetSampledColor.
				List<Color> colorsList = new List<Color>();

				for(int a = 0; a < _originalMesh.subMeshCount; a++)
				{
					int[] originalTriangles = _originalMesh.GetTriangles(a);
					for(int i = 0; i < originalTriangles.Length; i += 3)
					{
						colorsList.Add(colors_ambientOcclusion[originalTriangles[i]]);
						colorsList.Add(colors_ambientOcclusion[originalTriangles[i+1]]);
						colorsList.Add(colors_ambientOcclusion[originalTriangles[i+2]]);
					}
				}

				colors_ambientOcclusion = colorsList.ToArray();
			}

			if(mmMeshThickness.isEnabled)
			{
				colors_MeshThicknessColor = GenerateMeshThickness(originalMesh, renderer.transform, mmMeshThickness);

				// Thickness colors get the same per-corner expansion, so they too are indexed by
				// flat vertex.
				List<Color> colorsList = new List<Color>();

				for(int a = 0; a < _originalMesh.subMeshCount; a++)
				{
					int[] originalTriangles = _originalMesh.GetTriangles(a);
					for(int i = 0; i < originalTriangles.Length; i += 3)
					{
						colorsList.Add(colors_MeshThicknessColor[originalTriangles[i]]);
						colorsList.Add(colors_MeshThicknessColor[originalTriangles[i+1]]);
						colorsList.Add(colors_MeshThicknessColor[originalTriangles[i+2]]);
					}
				}

				colors_MeshThicknessColor = colorsList.ToArray();
			}

			#endregion
				
			#region Flat Mesh

			// Keeps a handle on the full copy so it can be destroyed after flattening; it is null
			// when no copy was made.
			Mesh fullCopy = originalMesh;
			// When a copy exists it is the one flattened. Its triangles were set from
			// _originalMesh sub-mesh by sub-mesh, so the flat vertices follow the same order the
			// expansions above used.
			if(mmMeshDisplace.isEnabled || mmIndirectLighting.isEnabled || mmAmbientOcclusion.isEnabled || mmMeshThickness.isEnabled)originalMesh = CopyMeshAsFlat(ref originalMesh);
			else                                                                                                                           originalMesh = CopyMeshAsFlat(ref _originalMesh);

			// The full copy is no longer needed once the flat mesh is built from it.
			if(fullCopy != null) GameObject.DestroyImmediate(fullCopy);
			// CorrectName gets the source mesh's name, because CopyMeshAsFlat gives the new mesh
			// no name.
			originalMesh.name = CorrectName(_originalMesh.name);

			#endregion

			#region UV

			// Original
			Vector2[] copyUV_Main = originalMesh.uv;
			// Both texture UV sets start on the first UV channel and are switched below only when
			// the chosen set exists with one entry per vertex.
			Vector2[] copyUV_Second = originalMesh.uv;

			// Lightmap coordinates start on uv2; the lightmap checks further down handle the
			// fallback.
			Vector2[] copyUV_Light = originalMesh.uv2;

			Color[] vertexColors = originalMesh.colors;
			// A mesh without vertex colors reads as white, so the vertex alpha modes see alpha 1.
			if(vertexColors == null || vertexColors.Length != originalMesh.vertexCount)
			{
				vertexColors = new Color[originalMesh.vertexCount];
				System.Array.Fill(vertexColors, Color.white);
			}

			if(mmMeshMainTexture.isEnabled && !string.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name))
			{
				// UV_SET.UV1, UV2 and UV3 read the mesh's uv2, uv3 and uv4 channels. When the
				// chosen channel is missing or its length differs from vertexCount, the main
				// texture is turned off for every sub-mesh, so none of them samples it.
				if(mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
				{
					if(originalMesh.uv2 == null || originalMesh.uv2.Length != originalMesh.vertexCount)
					{
						for(int i = 0; i < perSubMeshData.Length; i++) perSubMeshData[i].mainTexture = false;
					}
					else copyUV_Main = originalMesh.uv2;
				}
			
				else if(mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
				{
					if(originalMesh.uv3 == null || originalMesh.uv3.Length != originalMesh.vertexCount)
					{
						for(int i = 0; i < perSubMeshData.Length; i++) perSubMeshData[i].mainTexture = false;
					}
					else copyUV_Main = originalMesh.uv3;
				}
			
				else if(mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
				{
					if(originalMesh.uv4 == null || originalMesh.uv4.Length != originalMesh.vertexCount)
					{
						for(int i = 0; i < perSubMeshData.Length; i++) perSubMeshData[i].mainTexture = false;
					}
					else copyUV_Main = originalMesh.uv4;
				}

				// The second texture uses the same mapping but only clears the secondTexture
				// flags, so the main texture stays usable when its own set exists. It is only
				// looked at while the main texture is enabled and named.
				if(!string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name))
				{
					if(mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
					{
						if(originalMesh.uv2 == null || originalMesh.uv2.Length != originalMesh.vertexCount)
						{
							for(int i = 0; i < perSubMeshData.Length; i++) perSubMeshData[i].secondTexture = false;
						}
						else copyUV_Second = originalMesh.uv2;
					}
			
					else if(mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
					{
						if(originalMesh.uv3 == null || originalMesh.uv3.Length != originalMesh.vertexCount)
						{
							for(int i = 0; i < perSubMeshData.Length; i++) perSubMeshData[i].secondTexture = false;
						}
						else copyUV_Second = originalMesh.uv3;
					}
			
					else if(mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
					{
						if(originalMesh.uv4 == null || originalMesh.uv4.Length != originalMesh.vertexCount)
						{
							for(int i = 0; i < perSubMeshData.Length; i++) perSubMeshData[i].secondTexture = false;
						}
						else copyUV_Second = originalMesh.uv4;
					}
				}
			}

			
			

			// If uv2 is unusable, readLightmapUsingUV1 allows a fall back to uv; otherwise the
			// lightmap is switched off, and that change stays in the shared setting.
			if(mmLightmap.isEnabled)
			{
				if(originalMesh.uv2 == null || originalMesh.uv2.Length != originalMesh.vertexCount)
				{
					if(mmLightmap.readLightmapUsingUV1)
					{
						if(originalMesh.uv == null || originalMesh.uv.Length != originalMesh.vertexCount) mmLightmap.isEnabled = false;
						else copyUV_Light = originalMesh.uv;
					}
					else mmLightmap.isEnabled = false;
				}
			}

			#endregion


			#region Final Color

			// Both branches below add exactly three entries per triangle in flat-vertex order, so
			// finalColors[k] is the color of flat vertex k. The displace step relies on this when
			// it indexes finalColors by vertex.
			List<Color> finalColors = new List<Color>();
		
			for(int a = 0; a < originalMesh.subMeshCount; a++)
			{
				int[] tris = originalMesh.GetTriangles(a);

				for(int i = 0; i < tris.Length; i += 3)
				{ 

					// In the flat mesh these are consecutive indices, such as 0, 1, 2 for the
					// first triangle. They index the flat UVs and vertex colors as well as the
					// channel arrays expanded above.
					int tr1 = tris[i];
					int tr2 = tris[i+1];
					int tr3 = tris[i+2];

					// Basic color if no surface channel has been enabled
					if(!perSubMeshData[a].tintColor && 
					   !perSubMeshData[a].mainTexture && 
					   !mmMeshMainTexture.includeVertexColor && 
					   (!perSubMeshData[a].displace || (mmMeshDisplace.saveType != MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor && mmMeshDisplace.saveType != MMData_MeshDisplace.SAVE_TYPE.SaveToColor)) &&
					   !mmAmbientOcclusion.isEnabled && 
					   !mmMeshThickness.isEnabled && 
					   !mmIndirectLighting.isEnabled && 
					   !mmLightmap.isEnabled)
					{
						// The test reads perSubMeshData[a], so one sub-mesh can get the default
						// color while another one is shaded.
						finalColors.Add(mmSurfaceInfo.defaultColor);
						finalColors.Add(mmSurfaceInfo.defaultColor);
						finalColors.Add(mmSurfaceInfo.defaultColor);
						continue;
					}


					// Each channel starts as white for all three corners and only enabled channels
					// overwrite theirs. tintColor is built by multiplication, so white is its
					// neutral start.
					Color[] tintColor = new Color[3] {Color.white, Color.white, Color.white};
					Color[] ao_Colors = new Color[3] {Color.white, Color.white, Color.white};
					Color[] meshThick_Colors = new Color[3] {Color.white, Color.white, Color.white};
					Color[] indDif_Colors = new Color[3] {Color.white, Color.white, Color.white};
					Color[] lightmapColor = new Color[3] {Color.white, Color.white, Color.white};

					#region Tint Color

					if(mmMeshMainTexture.isEnabled)
					{
						if(mmMeshMainTexture.includeVertexColor)
						{
							Color v1_Col, v2_Col, v3_Col;
						
							GetSampledColor((int)mmMeshMainTexture.samplingType, vertexColors[tr1], vertexColors[tr2], vertexColors[tr3], out v1_Col, out v2_Col, out v3_Col);
							// Vertex color alpha is forced to 1 so it does not scale the tint
							// alpha. Vertex alpha reaches the result only through the
							// VertexColorAlpha blends and VertexAlpha modes, which read
							// vertexColors directly.
							v1_Col.a = v2_Col.a = v3_Col.a = 1f;

							tintColor[0] *= v1_Col;
							tintColor[1] *= v2_Col;
							tintColor[2] *= v3_Col;
						}
					
						// tintColors[a] is applied only when a color property name is set and this
						// sub-mesh has a tint color.
						if(!string.IsNullOrEmpty(mmMeshMainTexture.colorName) && perSubMeshData[a].tintColor)
						{ 
							tintColor[0] *= tintColors[a];
							tintColor[1] *= tintColors[a];
							tintColor[2] *= tintColors[a];
						}
					
						if(perSubMeshData[a].mainTexture)
						{
							#region Get Textures

							float m_a_01 = 0f, 
							m_a_02 = 0f, 
							m_a_03 = 0f;

							Color m_col_01, 
							m_col_02, 
							m_col_03;
						
							// Coordinates use the scale and offset of the texture chosen for this
							// sub-mesh by mainTexturesIDs[a]. For example, scale (2, 2), offset
							// (0.5, 0) and UV (0.25, 0.1) give (1, 0.2).
							Vector2 UV_01 = Vector2.Scale(mainTextures_Scale[mainTexturesIDs[a]], copyUV_Main[tr1]) + mainTextures_Offset[mainTexturesIDs[a]];
							Vector2 UV_02 = Vector2.Scale(mainTextures_Scale[mainTexturesIDs[a]], copyUV_Main[tr2]) + mainTextures_Offset[mainTexturesIDs[a]];
							Vector2 UV_03 = Vector2.Scale(mainTextures_Scale[mainTexturesIDs[a]], copyUV_Main[tr3]) + mainTextures_Offset[mainTexturesIDs[a]];

							GetSampledTexture((int)mmMeshMainTexture.samplingType, mainTextures[mainTexturesIDs[a]], UV_01, UV_02, UV_03, out m_col_01, out m_col_02, out m_col_03);

							// The main alphas are saved before blending, because the blend and
							// alpha modes below need the unblended values.
							m_a_01 = m_col_01.a;
							m_a_02 = m_col_02.a;
							m_a_03 = m_col_03.a;
						
							// Stay clear, with zero alpha, when the second texture is not used for
							// this sub-mesh.
							Color s_col_01 = Color.clear, 
							s_col_02 = Color.clear, 
							s_col_03 = Color.clear;
						
							float sec_a_01 = 0f,
							sec_a_02 = 0f,
							sec_a_03 = 0f;
						
							if(!string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[a].secondTexture)
							{
								UV_01 = Vector2.Scale(secondTextures_Scale[secondTexturesIDs[a]], copyUV_Second[tr1]) + secondTextures_Offset[secondTexturesIDs[a]];
								UV_02 = Vector2.Scale(secondTextures_Scale[secondTexturesIDs[a]], copyUV_Second[tr2]) + secondTextures_Offset[secondTexturesIDs[a]];
								UV_03 = Vector2.Scale(secondTextures_Scale[secondTexturesIDs[a]], copyUV_Second[tr3]) + secondTextures_Offset[secondTexturesIDs[a]];

								GetSampledTexture((int)mmMeshMainTexture.samplingType, secondTextures[secondTexturesIDs[a]], UV_01, UV_02, UV_03, out s_col_01, out s_col_02, out s_col_03);
							
								sec_a_01 = s_col_01.a;
								sec_a_02 = s_col_02.a;
								sec_a_03 = s_col_03.a;

								// Blends the second texture into the main color per corner. Detail
								// doubles the second color, so a value of 0.5 leaves the main
								// color unchanged and 1 doubles it, turning a main 0.4 into 0.8.
								// MainTextureAlpha lerps by the saved main alpha: 1 keeps the main
								// color and 0 gives the second, while the Invert form swaps the
								// ends.
								switch(mmMeshMainTexture.texture_2_blendType)
								{
									case MMData_MeshTextureAndColor.BLEND_TYPE.Add:               
									m_col_01 =     m_col_01	+   s_col_01; 
									m_col_02 =     m_col_02	+   s_col_02; 
									m_col_03 =     m_col_03	+   s_col_03; 
									break;
								
									case MMData_MeshTextureAndColor.BLEND_TYPE.Multiply:          
									m_col_01 =     m_col_01	*   s_col_01; 
									m_col_02 =     m_col_02	*   s_col_02; 
									m_col_03 =     m_col_03	*   s_col_03; 
									break;
								
									case MMData_MeshTextureAndColor.BLEND_TYPE.Decal:             
									m_col_01 =  Color.Lerp(m_col_01, s_col_01, s_col_01.a); 
									m_col_02 =  Color.Lerp(m_col_02, s_col_02, s_col_02.a); 
									m_col_03 =  Color.Lerp(m_col_03, s_col_03, s_col_03.a); 
									break;
								
									case MMData_MeshTextureAndColor.BLEND_TYPE.Detail:            
									m_col_01 =     m_col_01	*  (s_col_01  * 2f); 
									m_col_02 =     m_col_02	*  (s_col_02  * 2f); 
									m_col_03 =     m_col_03	*  (s_col_03  * 2f); 
									break;
								
									case MMData_MeshTextureAndColor.BLEND_TYPE.MainTextureAlpha:         
									m_col_01 =  Color.Lerp(s_col_01, m_col_01, m_a_01); 
									m_col_02 =  Color.Lerp(s_col_02, m_col_02, m_a_02); 
									m_col_03 =  Color.Lerp(s_col_03, m_col_03, m_a_03); 
									break;
								
									case MMData_MeshTextureAndColor.BLEND_TYPE.MainTextureAlphaInvert:  
									m_col_01 =  Color.Lerp(m_col_01, s_col_01, m_a_01); 
									m_col_02 =  Color.Lerp(m_col_02, s_col_02, m_a_02); 
									m_col_03 =  Color.Lerp(m_col_03, s_col_03, m_a_03); 
									break;
								
									case MMData_MeshTextureAndColor.BLEND_TYPE.SecondTextureAlpha:        
									m_col_01 =  Color.Lerp(m_col_01, s_col_01, sec_a_01); 
									m_col_02 =  Color.Lerp(m_col_02, s_col_02, sec_a_02); 
									m_col_03 =  Color.Lerp(m_col_03, s_col_03, sec_a_03); 
									break;
								
									case MMData_MeshTextureAndColor.BLEND_TYPE.SecondTextureAlphaInvert: 
									m_col_01 =  Color.Lerp(s_col_01, m_col_01, sec_a_01); 
									m_col_02 =  Color.Lerp(s_col_02, m_col_02, sec_a_02); 
									m_col_03 =  Color.Lerp(s_col_03, m_col_03, sec_a_03); 
									break;
								
									// vertexColors are white when the mesh has none, so with alpha
									// 1 VertexColorAlpha then shows the second texture fully and
									// its Invert form shows the main one.
									case MMData_MeshTextureAndColor.BLEND_TYPE.VertexColorAlpha:     
									m_col_01 =  Color.Lerp(m_col_01, s_col_01, vertexColors[tr1].a); 
									m_col_02 =  Color.Lerp(m_col_02, s_col_02, vertexColors[tr2].a); 
									m_col_03 =  Color.Lerp(m_col_03, s_col_03, vertexColors[tr3].a); 
									break;
								
									case MMData_MeshTextureAndColor.BLEND_TYPE.VertexColorAlphaInvert:   
									m_col_01 =  Color.Lerp(s_col_01, m_col_01, vertexColors[tr1].a); 
									m_col_02 =  Color.Lerp(s_col_02, m_col_02, vertexColors[tr2].a); 
									m_col_03 =  Color.Lerp(s_col_03, m_col_03, vertexColors[tr3].a); 
									break;
								}
							}

							// bothTex only says a second texture name is set. The alpha modes also
							// require perSubMeshData[a].secondTexture and fall back to 0, or to a
							// factor of 1 in BlendMultiply, when it is off.
							bool bothTex = !string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name);


							// Every listed mode replaces the alpha produced by the color blend.
							// The one exception is BlendDecal without a second texture, where no
							// blend ran and the main alpha stays.
							switch(mmMeshMainTexture.alpha)
							{
								case MMData_MeshTextureAndColor.ALPHA.One:
								m_col_01.a = 1f;
								m_col_02.a = 1f;
								m_col_03.a = 1f;
							
								break;
							
								case MMData_MeshTextureAndColor.ALPHA.Zero:
								m_col_01.a = 0f;
								m_col_02.a = 0f;
								m_col_03.a = 0f;
								break;
							
								case MMData_MeshTextureAndColor.ALPHA.MainTextureAlpha:
								m_col_01.a = m_a_01;
								m_col_02.a = m_a_02;
								m_col_03.a = m_a_03;
								break;
							
								case MMData_MeshTextureAndColor.ALPHA.MainTextureAlphaInvert:
								m_col_01.a = 1f - m_a_01;
								m_col_02.a = 1f - m_a_02;
								m_col_03.a = 1f - m_a_03;
								break;
							
								case MMData_MeshTextureAndColor.ALPHA.SeconTextureAlpha:
								m_col_01.a = (bothTex && perSubMeshData[a].secondTexture) ? sec_a_01 : 0;
								m_col_02.a = (bothTex && perSubMeshData[a].secondTexture) ? sec_a_02 : 0;
								m_col_03.a = (bothTex && perSubMeshData[a].secondTexture) ? sec_a_03 : 0;
								break;
							
								case MMData_MeshTextureAndColor.ALPHA.SeconTextureAlphaInvert:
								m_col_01.a = (bothTex && perSubMeshData[a].secondTexture) ? 1f - sec_a_01 : 0; 
								m_col_02.a = (bothTex && perSubMeshData[a].secondTexture) ? 1f - sec_a_02 : 0;
								m_col_03.a = (bothTex && perSubMeshData[a].secondTexture) ? 1f - sec_a_03 : 0;
								break;
							
								case MMData_MeshTextureAndColor.ALPHA.BlendAdd:
								// BlendAdd and BlendMultiply start from the main alpha m_a_*, not
								// from the alpha left by the colour blend above. For example,
								// alphas 0.5 and 0.25 give 0.75 with any blend type.
								m_col_01.a = m_a_01 + ((bothTex && perSubMeshData[a].secondTexture) ? sec_a_01 : 0);
								m_col_02.a = m_a_02 + ((bothTex && perSubMeshData[a].secondTexture) ? sec_a_02 : 0);
								m_col_03.a = m_a_03 + ((bothTex && perSubMeshData[a].secondTexture) ? sec_a_03 : 0);
								break;
							
								case MMData_MeshTextureAndColor.ALPHA.BlendMultiply:
								m_col_01.a = m_a_01 * ((bothTex && perSubMeshData[a].secondTexture) ? sec_a_01 : 1);
								m_col_02.a = m_a_02 * ((bothTex && perSubMeshData[a].secondTexture) ? sec_a_02 : 1);
								m_col_03.a = m_a_03 * ((bothTex && perSubMeshData[a].secondTexture) ? sec_a_03 : 1);
								break;
							
								case MMData_MeshTextureAndColor.ALPHA.BlendDecal:
								if(bothTex && perSubMeshData[a].secondTexture) 
								{
									// Lerps from the main alpha toward the second alpha by the
									// second alpha. Main 0.2 and second 0.5 give 0.2 + (0.5 − 0.2)
									// × 0.5 = 0.35.
									m_col_01.a = Mathf.Lerp(m_a_01, sec_a_01, sec_a_01);
									m_col_02.a = Mathf.Lerp(m_a_02, sec_a_02, sec_a_02);
									m_col_03.a = Mathf.Lerp(m_a_03, sec_a_03, sec_a_03);
								}
								break;
							
								case MMData_MeshTextureAndColor.ALPHA.VertexAlpha:
								m_col_01.a = vertexColors[tr1].a;
								m_col_02.a = vertexColors[tr2].a;
								m_col_03.a = vertexColors[tr3].a;
								break;
							
								case MMData_MeshTextureAndColor.ALPHA.VertexAlphaInvert:
								m_col_01.a = 1- vertexColors[tr1].a;
								m_col_02.a = 1- vertexColors[tr2].a;
								m_col_03.a = 1- vertexColors[tr3].a;
								break;
							}

							// The texture color, alpha included, multiplies into the tint, so tint
							// alpha and texture alpha combine. For example, 0.5 and 0.6 give 0.3.
							tintColor[0] *= m_col_01; 
							tintColor[1] *= m_col_02; 
							tintColor[2] *= m_col_03;
							#endregion
						}

					}

					#endregion


					#region Get Lightmap

					if(mmLightmap.isEnabled)
					{
						Color col_01 = Color.white,
						col_02 = Color.white,
						col_03 = Color.red;

						// lightMapTextureOffset holds the scale in x and y and the offset in z and
						// w. For example, (0.5, 0.5, 0.25, 0) turns UV (0.2, 0.4) into (0.35,
						// 0.2).
						Vector2 UV_01 = new Vector2(lightMapTextureOffset.x * copyUV_Light[tr1].x + lightMapTextureOffset.z, lightMapTextureOffset.y * copyUV_Light[tr1].y + lightMapTextureOffset.w);
						Vector2 UV_02 = new Vector2(lightMapTextureOffset.x * copyUV_Light[tr2].x + lightMapTextureOffset.z, lightMapTextureOffset.y * copyUV_Light[tr2].y + lightMapTextureOffset.w);
						Vector2 UV_03 = new Vector2(lightMapTextureOffset.x * copyUV_Light[tr3].x + lightMapTextureOffset.z, lightMapTextureOffset.y * copyUV_Light[tr3].y + lightMapTextureOffset.w);

						// The lightmap texture is sampled with the lightmap's own sampling type,
						// which is separate from the one used for the surface textures.
						GetSampledTexture((int)mmLightmap.samplingType, lightMapTexture, UV_01, UV_02, UV_03, out col_01, out col_02, out col_03);

						lightmapColor[0] = DecodeLightmap(col_01);
						lightmapColor[1] = DecodeLightmap(col_02);
						lightmapColor[2] = DecodeLightmap(col_03);
					}

					#endregion

					#region Get IndirectDiffuse

					if(mmIndirectLighting.isEnabled)
					{
						// These arrays were expanded per corner earlier, so tr1 to tr3 index them
						// directly. For indirect lighting, the non-Smooth types were already
						// averaged during the expansion, and GetSampledColor applies the sampling
						// type again here.
						GetSampledColor((int)mmIndirectLighting.samplingType, colors_IndirectLighting[tr1], colors_IndirectLighting[tr2], colors_IndirectLighting[tr3], out indDif_Colors[0], out indDif_Colors[1], out indDif_Colors[2]);
					}

					#endregion

					#region Get AmbientOcclusion

					if(mmAmbientOcclusion.isEnabled)
					{
						GetSampledColor((int)mmAmbientOcclusion.samplingType, colors_ambientOcclusion[tr1], colors_ambientOcclusion[tr2], colors_ambientOcclusion[tr3], out ao_Colors[0], out ao_Colors[1], out ao_Colors[2]);
					}

					#endregion

					#region Get Mesh Thickness
				
					if(mmMeshThickness.isEnabled)
					{
						GetSampledColor((int)mmMeshThickness.samplingType, colors_MeshThicknessColor[tr1], colors_MeshThicknessColor[tr2], colors_MeshThicknessColor[tr3], out meshThick_Colors[0], out meshThick_Colors[1], out meshThick_Colors[2]);
					}

					#endregion
					
				
					// Combines the five channels for each corner; these three adds keep
					// finalColors aligned with the flat vertex indices.
					finalColors.Add(GetShaderColor(ref tintColor[0], ref lightmapColor[0], ref indDif_Colors[0], ref ao_Colors[0], ref meshThick_Colors[0]));
					finalColors.Add(GetShaderColor(ref tintColor[1], ref lightmapColor[1], ref indDif_Colors[1], ref ao_Colors[1], ref meshThick_Colors[1]));
					finalColors.Add(GetShaderColor(ref tintColor[2], ref lightmapColor[2], ref indDif_Colors[2], ref ao_Colors[2], ref meshThick_Colors[2]));
				}
			}
			 
			#endregion

			#region Displace

			if(mmMeshDisplace.isEnabled)
			{
				// This is the same condition under which channelValues_Displace was expanded per
				// corner, so tr indexes that array correctly here.
				if(mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.SaveToColor || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
				{
					// Reference if color has been colored
					int[] indexColorHasBeenSet = new int[originalMesh.vertexCount];
					
					// Set chanel value
					for(int a = 0; a < originalMesh.subMeshCount; a++)
					{
						int[] flatTriangles = originalMesh.GetTriangles(a);
						
						if(perSubMeshData[a].displace)
						{
							for(int i = 0; i < flatTriangles.Length; i++)
							{
								int tr = flatTriangles[i];
								
								// Marks each vertex so its color is scaled once. chV is the vertex
								// value divided by finalValue_Displace: 0.3 over 0.6 gives 0.5.
								// With the Red channel, a color (0.8, 0.6, 0.4, 1) then becomes
								// (0.4, 0.3, 0.2, 1); with any other channel only the alpha is
								// halved.
								if(indexColorHasBeenSet[tr] == 0)
								{
									float chV = channelValues_Displace[tr] / finalValue_Displace;
									
									if(mmMeshDisplace.saveChannel == MMData_MeshDisplace.SAVE_CHANNEL.Red)finalColors[tr] *= new Color(chV, chV, chV, 1);
									else                                                                    finalColors[tr] *= new Color(    1,     1,     1, chV);
									
									indexColorHasBeenSet[tr] = 1;
								}
							}
							
						}
					}
				}
			}

			#endregion

			#region Linear Color Space

			// Color.linear converts only RGB. A displace value saved to the Red channel is
			// therefore converted too, while one saved to alpha keeps its value.
			if(QualitySettings.activeColorSpace == ColorSpace.Linear)
				for(int i = 0; i < finalColors.Count; i++)finalColors[i] = finalColors[i].linear;

			#endregion

			#region Final Mesh Setup


			// Colors are written before the sub-mesh merge and the optional strip, so having
			// saveColor off removes them again at the end.
			originalMesh.colors = finalColors.ToArray();

			if(mmSurfaceInfo.forceOneSubMaterial && originalMesh.subMeshCount > 1)
			{
				// The merge leaves vertex indices unchanged, so each color stays on its vertex.
				RemoveSubMeshes(ref originalMesh);
			}
		
		
			// Each save flag that is off removes its channel from the result. Skin data goes as a
			// pair, bind poses together with bone weights.
			if(mmOptimize != null && mmOptimize.isEnabled)
			{
				if(!mmOptimize.saveUV)      originalMesh.uv = null;
				if(!mmOptimize.saveUV2)     originalMesh.uv2 = null;
				if(!mmOptimize.saveNormal)  originalMesh.normals = null;
				if(!mmOptimize.saveTangent) originalMesh.tangents = null;
				if(!mmOptimize.saveColor)   originalMesh.colors = null;
			
				if(!mmOptimize.saveSkin)
				{
					originalMesh.bindposes = null;
					originalMesh.boneWeights = null;
				}		
			}

			#endregion

			// Called only after the last read of the shared settings and textures above.
			Cleanup();

			return originalMesh;
		}
		
		
		#endregion

		#region Helper Methods


		/// <summary>
		/// Clones the source with Instantiate and restores the name, which Instantiate suffixes
		/// with "(Clone)". It then sets each sub-mesh's triangles from the source, so the copy's
		/// triangle order matches the one the per-corner expansions in GenerateFlat walk on
		/// _origMesh. GenerateFlat destroys this clone after flattening it.
		/// </summary>
		private static Mesh CopyMeshAsOriginal(ref Mesh _origMesh)
		{
			Mesh meshCopy = GameObject.Instantiate(_origMesh);
			meshCopy.name = _origMesh.name;

			for(int i = 0; i < _origMesh.subMeshCount; i++)
			{
				meshCopy.SetTriangles(_origMesh.GetTriangles(i), i);
			}

			return meshCopy;
		}

		/// <summary>
		/// Unwelds a mesh so that every triangle corner becomes a new vertex, numbered in order
		/// across sub-meshes. The t-th triangle overall therefore uses vertices 3t, 3t+1 and 3t+2,
		/// and the result has three vertices per triangle. Each per-vertex channel is copied only
		/// when the source has one entry per vertex; a missing or mismatched channel is left out of
		/// the result.
		/// </summary>
		private static Mesh CopyMeshAsFlat(ref Mesh _mesh)
		{
			#region Get Original Data

			// Main Data
			Vector3[] origVertices = _mesh.vertices;
			Vector3[] origNormals = _mesh.normals;
			Vector4[] origTangents = _mesh.tangents;

			// UVs are read as Vector4 lists so channels with more than two components keep them.
			// Whether a channel is copied is still decided by the Vector2 array checks below.
			List<Vector4> origUV1 = new List<Vector4>(); _mesh.GetUVs(0, origUV1);
			List<Vector4> origUV2 = new List<Vector4>(); _mesh.GetUVs(1, origUV2);
			List<Vector4> origUV3 = new List<Vector4>(); _mesh.GetUVs(2, origUV3);
			List<Vector4> origUV4 = new List<Vector4>(); _mesh.GetUVs(3, origUV4);
			Color[] origVertexColor = _mesh.colors;

			BoneWeight[] origBoneWeights = _mesh.boneWeights;
			#endregion

			#region Get Copy Data Ready

			List<Vector3> flatVertices = new List<Vector3>();
			List<List<int>> flatTriangles = new List<List<int>>();

			List<Vector4> flatUV1 = new List<Vector4>();
			List<Vector4> flatUV2 = new List<Vector4>();
			List<Vector4> flatUV3 = new List<Vector4>();
			List<Vector4> flatUV4 = new List<Vector4>();

			List<Vector3> flatNormals = new List<Vector3>();
			List<Vector4> flatTangents = new List<Vector4>();
			List<Color> flatVertexColor = new List<Color>();

			List<BoneWeight> flatBoneWeights = new List<BoneWeight>();

			bool uv_1 = true;
			bool uv_2 = true;
			bool uv_3 = true;
			bool uv_4 = true;
			bool normals = true;
			bool tangents = true;
			bool vertexColor = true;
			bool boneWeight = true;

			if(_mesh.uv == null  || _mesh.uv.Length != _mesh.vertexCount)   uv_1 = false;
			if(_mesh.uv2 == null || _mesh.uv2.Length != _mesh.vertexCount)  uv_2 = false;
			if(_mesh.uv3 == null || _mesh.uv3.Length != _mesh.vertexCount)  uv_3 = false;
			if(_mesh.uv4 == null || _mesh.uv4.Length != _mesh.vertexCount)  uv_4 = false;
			if(_mesh.normals == null || _mesh.normals.Length != _mesh.vertexCount) normals = false;
			if(_mesh.tangents == null || _mesh.tangents.Length != _mesh.vertexCount) tangents = false;
			if(_mesh.colors == null || _mesh.colors.Length != _mesh.vertexCount) vertexColor = false;
			if(_mesh.boneWeights == null || _mesh.boneWeights.Length != _mesh.vertexCount) boneWeight = false;
			#endregion

			#region Triangles

			// currIndex never restarts between sub-meshes, which is what makes flat vertex k the
			// k-th corner in sub-mesh order.
			int currIndex = 0;

			for(int s = 0; s < _mesh.subMeshCount; s++)
			{
				int[] tris = _mesh.GetTriangles(s);
				flatTriangles.Add(new List<int>());

				for(int i = 0; i < tris.Length; i += 3)
				{
					// Original Indexes
					int tri_01 = tris[i];
					int tri_02 = tris[i+1];
					int tri_03 = tris[i+2];

					// Copy Indexes
					flatTriangles[flatTriangles.Count - 1].Add(currIndex++);
					flatTriangles[flatTriangles.Count - 1].Add(currIndex++);
					flatTriangles[flatTriangles.Count - 1].Add(currIndex++);

					// Vertices
					flatVertices.Add(origVertices[tri_01]);
					flatVertices.Add(origVertices[tri_02]);
					flatVertices.Add(origVertices[tri_03]);

					// UV
					if(uv_1)
					{
						flatUV1.Add(origUV1[tri_01]);
						flatUV1.Add(origUV1[tri_02]);
						flatUV1.Add(origUV1[tri_03]);
					}

					if(uv_2)
					{
						flatUV2.Add(origUV2[tri_01]);
						flatUV2.Add(origUV2[tri_02]);
						flatUV2.Add(origUV2[tri_03]);
					}

					if(uv_3)
					{
						flatUV3.Add(origUV3[tri_01]);
						flatUV3.Add(origUV3[tri_02]);
						flatUV3.Add(origUV3[tri_03]);
					}

					if(uv_4)
					{
						flatUV4.Add(origUV4[tri_01]);
						flatUV4.Add(origUV4[tri_02]);
						flatUV4.Add(origUV4[tri_03]);
					}

					// Normal
					if(normals)
					{
						// Every corner gets the normalized average of the three source normals.
						// For example, (1,0,0), (0,1,0) and (0,0,1) average to (1/3, 1/3, 1/3) and
						// normalize to about (0.577, 0.577, 0.577). Tangents below are copied per
						// corner without averaging.
						Vector3 norm = (origNormals[tri_01] + origNormals[tri_02] + origNormals[tri_03])/3f;

						norm = norm.normalized;
						flatNormals.Add(norm);
						flatNormals.Add(norm);
						flatNormals.Add(norm);
					}

					// Tangents
					if(tangents)
					{
						flatTangents.Add(origTangents[tri_01]);
						flatTangents.Add(origTangents[tri_02]);
						flatTangents.Add(origTangents[tri_03]);
					}

					// Vertex Color
					if(vertexColor)
					{
						flatVertexColor.Add(origVertexColor[tri_01]);
						flatVertexColor.Add(origVertexColor[tri_02]);
						flatVertexColor.Add(origVertexColor[tri_03]);
					}

					// Bone Weights
					if(boneWeight)
					{
						flatBoneWeights.Add(origBoneWeights[tri_01]);
						flatBoneWeights.Add(origBoneWeights[tri_02]);
						flatBoneWeights.Add(origBoneWeights[tri_03]);
					}
				}
			}
			#endregion

			#region Set Copy Data

			Mesh flatMesh = new Mesh();

			flatMesh.subMeshCount = _mesh.subMeshCount;

			// HideAndDontSave keeps the mesh out of the hierarchy and out of saved scenes.
			flatMesh.hideFlags = HideFlags.HideAndDontSave;

			// Vertices are assigned before triangles because Unity checks triangle indices against
			// the current vertex count. subMeshCount is set earlier so SetTriangles can address
			// every sub-mesh index.
			flatMesh.vertices = flatVertices.ToArray();
			for(int i = 0; i < flatTriangles.Count; i++)flatMesh.SetTriangles(flatTriangles[i].ToArray(), i);

			if(uv_1)flatMesh.SetUVs(0, flatUV1);
			if(uv_2)flatMesh.SetUVs(1, flatUV2);
			if(uv_3)flatMesh.SetUVs(2, flatUV3);
			if(uv_4)flatMesh.SetUVs(3, flatUV4);
			
			if(normals)     flatMesh.normals = flatNormals.ToArray();
			if(tangents)    flatMesh.tangents = flatTangents.ToArray();
			if(vertexColor) flatMesh.colors = flatVertexColor.ToArray();
			if(boneWeight)
			{
				flatMesh.boneWeights = flatBoneWeights.ToArray();
				// Bind poses are copied only together with bone weights, which refer to bones by
				// index.
				flatMesh.bindposes = _mesh.bindposes;
			}

			#endregion
			
			return flatMesh;
		}

		/// <summary>
		/// Concatenates the triangles of all sub-meshes in sub-mesh order, then sets subMeshCount
		/// to 1 before assigning them as the only triangle list. Vertices are untouched, so
		/// per-vertex data such as the baked colors keeps its meaning.
		/// </summary>
		private static void RemoveSubMeshes(ref Mesh _mesh)
		{
			List<int> totalTriangles = new List<int>();
			
			for(int i = 0; i < _mesh.subMeshCount; i++)
			{
				totalTriangles.AddRange(_mesh.GetTriangles(i));
			}
			
			_mesh.subMeshCount = 1;
			_mesh.triangles = totalTriangles.ToArray();
		}
		#endregion
	}
}
