/*
 * Builds terrain chunk meshes in two stages that share the static settings objects, the terrain
 * and the progress callback. GenerateTerrainChunkGrid splits the terrain into a grid of chunk
 * meshes. Each chunk is sampled from terrain heights with one extra ring of vertices past its
 * edges, and gets normals and, depending on the optimize settings, tangents.
 * GenerateTerrainFinalChunks then takes one such mesh and, when colors are kept, bakes vertex
 * colors from splat textures, lightmap, indirect lighting and ambient occlusion; for a Flat
 * surface it also swaps in a flat copy. It then strips the border ring's triangles and vertices
 * and renumbers what is left, relying on the exact vertex and triangle layout the first stage
 * produces.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VacuumShaders
{
	namespace MeshMaterializer
	{
		public static partial class MMGenerator
		{
			/// <summary>
			/// Replaces the array behind _terrainMeshes with
			/// chunkCountHorizontal*chunkCountVertical new meshes. The horizontal index is the
			/// outer loop, so chunk (h, v) lands at h*chunkCountVertical + v; with 2x3 chunks,
			/// chunk (1, 2) sits in slot 5.
			/// </summary>
			static void GenerateTerrainChunkGrid(ref Mesh[] _terrainMeshes)
			{
			    _terrainMeshes = new Mesh[mmTerrainToMesh.chunkCountHorizontal * mmTerrainToMesh.chunkCountVertical];
			    TerrainData terrainData = terrain.terrainData;
			    
			    // Quad counts per chunk edge come from the requested vertex counts. The clamp
			    // keeps at least one quad, so the step divisions below never divide by zero and
			    // the grid is never empty.
			    int _quadCountVertical = mmTerrainToMesh.vertexCountVertical - 1;
			    int _quadCountHorizontal = mmTerrainToMesh.vertexCountHorizontal - 1;
			    
			    if (_quadCountVertical < 1)
			    {
			        _quadCountVertical = 1;
			    }
			    
			    if (_quadCountHorizontal < 1)
			    {
			        _quadCountHorizontal = 1;
			    }
			    
			    // Starts at -1 because it is pre-incremented when the mesh is stored, so during
			    // progress reporting it still holds the previous slot.
			    int meshIndex = -1;
			    
			    for (int chunkIndex_H = 0; chunkIndex_H < mmTerrainToMesh.chunkCountHorizontal; chunkIndex_H++)
			    {
			        for (int chunkIndex_V = 0; chunkIndex_V < mmTerrainToMesh.chunkCountVertical; chunkIndex_V++)
			        {
			            // Every chunk spans an equal share of the terrain's X size, and
			            // _H_StartOffset is its near edge measured from the terrain's size. With
			            // size.x 1000 and 4 chunks, chunk 2 starts at 500 and is 250 wide; Z is
			            // split the same way below.
			            float _chunkH_Width = terrain.terrainData.size.x / mmTerrainToMesh.chunkCountHorizontal;
			            float _H_StartOffset = chunkIndex_H * _chunkH_Width;
			            
			            float _chunkV_Length = terrain.terrainData.size.z / mmTerrainToMesh.chunkCountVertical;
			            float _V_StartOffset = chunkIndex_V * _chunkV_Length;
			            
			            // Progress is reported before the chunk is built, so the fraction runs 0,
			            // 1/N, ... (N-1)/N and the text counts from 0.
			            if (callback != null)
			            {
			                callback("Generating chunk [" + (meshIndex+1) + " of " + _terrainMeshes.Length + "]  ", (1.0f+meshIndex)/(mmTerrainToMesh.chunkCountHorizontal * mmTerrainToMesh.chunkCountVertical));
			            }
			            
			            // Spacing between neighbouring vertices: a 250-wide chunk with 5
			            // horizontal vertices (4 quads) gives a step of 62.5.
			            float _vertexStepHorizontal = _chunkH_Width / _quadCountHorizontal;
			            float _vertexStepVertical = _chunkV_Length / _quadCountVertical;
			            
			            
			            // Two extra rows and columns add a vertex ring outside the chunk on every
			            // side. RecalculateNormals below then includes the faces beyond the chunk
			            // edge, so edge normals take neighbouring terrain into account.
			            // GenerateTerrainFinalChunks removes this ring purely by index, so this
			            // layout must stay in step with its delete lists.
			            int _rowCount = _quadCountVertical + 1 + 2;
			            int _columnCount = _quadCountHorizontal + 1 + 2;
			            
			            // Capacities match the final sizes: one entry per grid vertex, and six
			            // indices for each of the (quads+2) by (quads+2) quads.
			            List<Vector3> _vertices = new List<Vector3>(_columnCount * _rowCount);
			            List<int> _triangleIndex = new List<int>( (_quadCountVertical + 2) * (_quadCountHorizontal + 2) * 2 * 3 );
			            Vector2[] _uvs = new Vector2[_columnCount * _rowCount];
			            
			            // Vertices are laid out with Z rows outer and X columns inner, so row i,
			            // column j is index i*_columnCount + j. The triangle loop and the
			            // final-chunk delete lists depend on this order.
			            int index = -1;
			            for (int i = 0; i < _rowCount; i++)
			            {
			                for ( int j = 0; j < _columnCount; j++)
			                {
			                    // Shifting back one step makes column 0 and row 0 the outer ring;
			                    // for the first chunk that ring lies at negative coordinates.
			                    // Height comes from terrain.SampleHeight at this point.
			                    Vector3 vertexPosition = new Vector3((_H_StartOffset + j*_vertexStepHorizontal)- (_vertexStepHorizontal), 0, (_V_StartOffset + i * _vertexStepVertical) - (_vertexStepVertical));
			                    vertexPosition.y = terrain.SampleHeight(vertexPosition);
			                    
			                    index++;
			                    _vertices.Add(vertexPosition);
			                    // UVs span the whole terrain, not the chunk, and are clamped to
			                    // 0..1 so ring vertices beyond the terrain get the edge UV. The
			                    // final-chunk pass samples splat, lightmap and AO textures with
			                    // these UVs.
			                    _uvs[index] = new Vector2(Mathf.Clamp01(vertexPosition.x / terrainData.size.x), Mathf.Clamp01(vertexPosition.z/terrainData.size.z));
			                }
			            }
			            
			            // Each quad between row i and row i+1 uses corners low+j, low+j+1, high+j
			            // and high+j+1. With 5 vertices per edge _columnCount is 7, so quad (0,0)
			            // yields triangles 0,7,8 and 1,0,8.
			            int lowIndex = 0;
			            int highIndex = 0;
			            
			            // Quads are emitted row by row over (quads+2) by (quads+2) cells, so quad
			            // q owns triangles 2q and 2q+1 and index entries 6q to 6q+5.
			            // GenerateTerrainFinalChunks picks border triangles by these numbers.
			            for (int i=0;i < _quadCountVertical + 2; i ++)
			            {
			                // Row stride is quads+3 vertices, the same as _columnCount. highIndex gains
			                // one stride before first use, so it always holds the start of the
			                // next row.
			                lowIndex =  i * (_quadCountHorizontal + 2 + 1);
			                highIndex += _quadCountHorizontal + 2 + 1;
			                for (int j = 0; j < _quadCountHorizontal + 2; j++)
			                {
			                    // Keep this corner order. The Original relink in
			                    // GenerateTerrainFinalChunks rebuilds triangles in exactly this
			                    // pattern, and normals follow the winding.
			                    _triangleIndex.Add(lowIndex + j);
			                    _triangleIndex.Add(highIndex + j);
			                    _triangleIndex.Add(highIndex + j + 1);
			                    
			                    _triangleIndex.Add(lowIndex +  j + 1);
			                    _triangleIndex.Add(lowIndex +  j);
			                    _triangleIndex.Add(highIndex +  j + 1);
			                }
			            }
			            
			            // Pre-increment fills slots 0, 1, 2 and so on in loop order; the name
			            // carries the chunk's horizontal and vertical index so each chunk mesh is
			            // distinct.
			            _terrainMeshes[++meshIndex] = new Mesh();
			            _terrainMeshes[meshIndex].name = CorrectName( terrain.gameObject.name ) + string.Format("_x{0}_y{1}", chunkIndex_H, chunkIndex_V);
			            // Vertices go in before triangles because Unity checks triangle indices
			            // against the current vertex count.
			            _terrainMeshes[meshIndex].vertices = _vertices.ToArray();
			            _terrainMeshes[meshIndex].triangles = _triangleIndex.ToArray();
			            _terrainMeshes[meshIndex].uv = _uvs;
			            // Normals must exist before tangents are built from them below, so this
			            // order has to hold.
			            _terrainMeshes[meshIndex].RecalculateBounds();
			            _terrainMeshes[meshIndex].RecalculateNormals();
			            
			            // Tangents are built when optimization is off or tangents are requested;
			            // otherwise the mesh carries none.
			            if ( (mmOptimize.isEnabled == false) ||
			                (mmOptimize.isEnabled == true && mmOptimize.saveTangent == true) )
					    {
					    	Vector4[] _newTangents = null;
					    
				            GenerateTangents(_terrainMeshes[meshIndex].vertices,
				            				_terrainMeshes[meshIndex].triangles,
				            				_terrainMeshes[meshIndex].normals,
				            				_terrainMeshes[meshIndex].uv,
				            				out _newTangents);
				            
				            _terrainMeshes[meshIndex].tangents = _newTangents;
			            }
			        }
			    }
			}

			/// <summary>
			/// Bakes per-vertex colors into one chunk mesh made by GenerateTerrainChunkGrid, then
			/// strips its outer vertex ring and the triangles touching it. Because _orgMesh is
			/// passed by ref, the flat copy made on the Flat path replaces the caller's mesh as
			/// well.
			/// </summary>
			static void GenerateTerrainFinalChunks(ref Mesh _orgMesh,
												   int _meshIndex,
												   float _chunkH_Width,
												   float _chunkH_StartOffset,
												   float _chunkV_Length,
												   float _chunkV_StartOffset)
			{
			    TerrainData terrainData = terrain.terrainData;
			    // Grid size including the ring: 5 requested vertices give 7 per row. The Original
			    // delete lists and the Smooth texture loop assume exactly this many vertices per
			    // row and column.
			    int _vertexCountVertical = mmTerrainToMesh.vertexCountVertical + 2;
			    int _vertexCountHorizontal = mmTerrainToMesh.vertexCountHorizontal + 2;
			    
			    //Set optimization bool
			    bool _keepUV =  true;
			    if (mmOptimize.isEnabled && mmOptimize.saveUV == false)
			    {
			        _keepUV = false;
			    }
			    
			    bool _keepUV2 = true;
			    if (mmOptimize.isEnabled && mmOptimize.saveUV2 == false)
			    {
			        _keepUV2 = false;
			    }
			    
			    
			    
			    bool _keepNormal = true;
			    if (mmOptimize.isEnabled && mmOptimize.saveNormal == false)
			    {
			        _keepNormal = false;
			    }
			    
			    bool _keepTangent = true;
			    if (mmOptimize.isEnabled && mmOptimize.saveTangent == false)
			    {
			        _keepTangent = false;
			    }
			    
			    bool _keepColor = true;
			    if (mmOptimize.isEnabled && mmOptimize.saveColor == false)
			    {
			        _keepColor = false;
			    }
			
			
			    // All baking happens only while colors are kept. The result is written to
			    // _orgMesh.colors, which the border removal below then trims.
			    if (_keepColor == true)
			    {
			        
			        
			        
			        
			        //Get texture info for terrain
			        Vector2[] orgMeshUVs = _orgMesh.uv;
			        
			        // The texture array is allocated at grid size but filled only when terrain
			        // texture baking is on. The lightmap array has zero length when the lightmap
			        // is off, so it may only be indexed when the lightmap is enabled.
			        Color[] _textureColors = new Color[_vertexCountHorizontal * _vertexCountVertical];
			        Color[] _lightMapColors = new Color[mmLightmap.isEnabled == true ? _vertexCountHorizontal * _vertexCountVertical : 0];
			        
			        Color[] _indirectColors = null;
			        Color[] _aoColors = null;
			        
			        if (mmIndirectLighting.isEnabled)
			        {
			            // The shared static callback is cleared while GenerateIndirectLighting
			            // runs, so any progress reported through it during that call is
			            // suppressed, and restored afterwards. If the call throws, callback stays
			            // null.
			            ProgressFunction callbackOriginal = callback;
			            callback = null;
			        
			            // The chunk counter shown is _meshIndex out of all chunks, with _meshIndex
			            // / maxCount as the fraction.
			            int maxCount = mmTerrainToMesh.chunkCountHorizontal * mmTerrainToMesh.chunkCountVertical;
			            if (callbackOriginal != null)
			                callbackOriginal("Generating Indirect Lighting [chunk " + _meshIndex + " of " + maxCount + "] ", _meshIndex / (float) maxCount);
			        
			            // Indirect colors are per vertex of the mesh as it stands, ring included,
			            // so they line up with the other per-vertex arrays.
			            _indirectColors = GenerateIndirectLighting(_orgMesh.vertices, _orgMesh.normals, terrain.transform, mmIndirectLighting);
			        
			            callback = callbackOriginal;
			            
			        }
			        
			        if (mmAmbientOcclusion.isEnabled)
			        {
			            // AO per vertex is the AO texture's red channel at the vertex UV, raised
			            // to power. Blur samples bilinearly; otherwise it point-samples at UV
			            // times texture size, truncated to int.
			            _aoColors = new Color[_orgMesh.vertexCount];
			        
			            for (int i = 0; i < _aoColors.Length; i++)
			            {
			                float _ao = 0.0f;
			            
			                if (mmAmbientOcclusion.useBlur == true)
			                {
			                    _ao = Mathf.Pow(terrainAmbientOcclussionTexture.GetPixelBilinear (orgMeshUVs[i].x, orgMeshUVs[i].y ).r, mmAmbientOcclusion.power);
			                }
			                else
			                {
			                    _ao = Mathf.Pow(terrainAmbientOcclussionTexture.GetPixel ((int)(orgMeshUVs[i].x * terrainAmbientOcclussionTexture.width), (int)(orgMeshUVs[i].y * terrainAmbientOcclussionTexture.height) ).r, mmAmbientOcclusion.power);
			                }
			            
			                // The dirt texture tiles by dirtTextureUVScale; when it can't be
			                // baked, white keeps the later products neutral.
			                Color _aoDirtTexturePixelColor = aoDirtTextureCanBeBaked? mmAmbientOcclusion.dirtTexture.GetPixelBilinear (orgMeshUVs[i].x * mmAmbientOcclusion.dirtTextureUVScale, orgMeshUVs[i].y * mmAmbientOcclusion.dirtTextureUVScale) : Color.white;
			            
			                // Dirt alpha scales the amount of occlusion: _ao 0.4 with alpha 0.5
			                // gives 1 - 0.6*0.5 = 0.7, so there is less darkening where alpha is
			                // low.
			                if (aoDirtTextureCanBeBaked == true && mmAmbientOcclusion.dirtTextureMaskWithAlpha == true)
			                {
			                    _ao = 1.0f - ((1.0f - _ao) *  _aoDirtTexturePixelColor.a);
			                }
			            
			                // RGB mode fades from shadow color times dirt, scaled by 1-_ao,
			                // towards white as _ao rises; _ao 1 gives pure white. Alpha is then
			                // forced to 1.
			                if (mmAmbientOcclusion.saveChannel == MMData_AmbientOcclusion.SAVE_CHANNEL.RGB)
			                {
			                    if (aoDirtTextureCanBeBaked == true)
			                    {
			                        _aoColors[i] = Color.Lerp (mmAmbientOcclusion.shadowColor * _aoDirtTexturePixelColor * (1.0f- _ao), Color.white, _ao);
			                    }
			                    else
			                    {
			                        _aoColors[i] = Color.Lerp (mmAmbientOcclusion.shadowColor * _aoDirtTexturePixelColor * (1.0f- _ao), Color.white, _ao);
			                    }
			                
			                    _aoColors[i].a = 1.0f;
			                }
			                else //save to alpha
			                {
			                    // Alpha mode keeps RGB white and stores occlusion in alpha: with
			                    // dirt, alpha is the grayscale of the shadow-to-white blend;
			                    // without dirt, it is the raw _ao.
			                    if (aoDirtTextureCanBeBaked == true)
			                    {
			                        _aoColors[i] = new Color (1, 1, 1, Color.Lerp (mmAmbientOcclusion.shadowColor * _aoDirtTexturePixelColor, Color.white, _ao).grayscale);
			                    }
			                    else
			                    {
			                        _aoColors[i] = new Color (1, 1, 1,_ao);
			                    }
			                }
			            }
			        }
			        
			        int index = -1;
			        
			        // Loops mirror the grid layout, rows outer and columns inner, so index walks
			        // vertices 0 to count-1 in order and lines up with orgMeshUVs.
			        if (mmTerrainTexture.isEnabled)
			        {
			            index = -1;
			            for (int i=0; i< _vertexCountVertical; i ++)
			            {
			                for (int j = 0; j < _vertexCountHorizontal; j++)
			                {
			                    // Scaling by 0.999 keeps UV 1.0 from rounding one past the last
			                    // alphamap texel, and the Clamp bounds the rest. For a 512-wide
			                    // alphamap, UV 1.0 gives round(511.488) = 511.
			                    Vector2 pointUV = orgMeshUVs[++index] * 0.999f;
			                    int terrainAlphaMapX = Mathf.Clamp(Mathf.RoundToInt (pointUV.x * terrainData.alphamapWidth), 0, terrainData.alphamapWidth - 1);
			                    int terrainAlphaMapY = Mathf.Clamp(Mathf.RoundToInt (pointUV.y * terrainData.alphamapHeight), 0,  terrainData.alphamapHeight - 1);
			                    // A 1x1 read returns the splat weights at that texel, indexed [0,
			                    // 0, layer]; the loop reads one weight per entry in splatmaps.
			                    float[,,] splatmapData = terrainData.GetAlphamaps(terrainAlphaMapX, terrainAlphaMapY, 1, 1) ;
			                
			                    Color _lerpColor = Color.clear;
			                    for (int k = 0; k < splatmaps.Length; k++)
			                    {
			                        float _lerpValue = splatmapData[0, 0, k];
			                        Vector2 newUVpoint = new Vector2(pointUV.x, pointUV.y);
			                        // Converts terrain UV to tile UV: terrain size over tile size
			                        // is the repeat count, plus offset over tile size. A 1000-unit
			                        // terrain, a 10-unit tile and UV 0.5 sample at 50. Each
			                        // layer's color is weighted by its splat weight and summed.
			                        newUVpoint.x = newUVpoint.x * terrainData.size.x / splatmapSize[k].x;
			                        newUVpoint.y = newUVpoint.y * terrainData.size.z / splatmapSize[k].y;
			                    
			                        newUVpoint.x += splatmapOffset[k].x / splatmapSize[k].x;
			                        newUVpoint.y += splatmapOffset[k].y / splatmapSize[k].y;
			                    
			                        _lerpColor += splatmaps[k].GetPixelBilinear(newUVpoint.x, newUVpoint.y) * _lerpValue;
			                    }
			                
			                    // Alpha modes invert, force to 1 or force to 0 the blended alpha;
			                    // any other mode keeps the weighted sum.
			                    if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.TextureAlphaInvert)
			                    {
			                        _lerpColor.a = 1.0f - _lerpColor.a;
			                    }
			                    else if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.One)
			                    {
			                        _lerpColor.a = 1.0f;
			                    }
			                    else if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.Zero)
			                    {
			                        _lerpColor.a = 0.0f;
			                    }
			                    
			                    _textureColors[index] = _lerpColor;
			                }
			            }
			        }
			        
			        // Lightmap colors are sampled bilinearly at each vertex UV and passed through
			        // DecodeLightmap.
			        if (mmLightmap.isEnabled)
			        {
			            for (int i = 0; i < _orgMesh.vertexCount; i++)
			            {
			                Color _lightmapPixelColor = lightMapTexture.GetPixelBilinear (orgMeshUVs[i].x, orgMeshUVs[i].y);
			                _lightMapColors[i] = DecodeLightmap(_lightmapPixelColor);
			            
			            }
			        }
			        
			        
			        
			        //handle FlatSurface data sampling
			        if (mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Flat)
			        {
			            // Flat mode turns every per-vertex array into a per-corner array of
			            // triangles.Length entries in triangle order. The colors loop further down
			            // indexes these by vertex of the mesh returned from CopyMeshAsFlat, so
			            // that mesh must have one vertex per triangle corner in this same order.
			            int[] orgTriangles = _orgMesh.triangles;
			            Vector2[] orgUvs = _orgMesh.uv;
			            //Get relative color data
			            if (mmTerrainTexture.isEnabled == true)
			            {
			                Color[] _facedTriangleColors = null;
			                
			                if (mmTerrainTexture.samplingType == MMData_TerrainTexture.SAMPLING_TYPE.FlatHard ||
			                    mmTerrainTexture.samplingType == MMData_TerrainTexture.SAMPLING_TYPE.FlatSmoother)
			                {
			                    // FlatHard and FlatSmoother need one texture sample per triangle,
			                    // taken at the centroid of its three UVs. For example, x UVs of 0,
			                    // 0.3 and 0.6 give 0.9*0.999/3 = 0.2997.
			                    _facedTriangleColors = new Color[_orgMesh.triangles.Length / 3];
			                    
			                    index = -1;
			                    for (int i = 0; i < orgTriangles.Length; i += 3)
			                    {
			                        int k = orgTriangles[i];
			                        int kk = orgTriangles[i + 1];
			                        int kkk = orgTriangles[i + 2];
			                        
			                        Vector2 pointUV = orgUvs[k] * 0.999f + orgUvs[kk] * 0.999f + orgUvs[kkk] * 0.999f;
			                        pointUV /= 3.0f;
			                        
			                        int terrainAlphaMapX = Mathf.Clamp(Mathf.RoundToInt (pointUV.x * terrainData.alphamapWidth), 0, terrainData.alphamapWidth - 1);
			                        int terrainAlphaMapY = Mathf.Clamp(Mathf.RoundToInt (pointUV.y * terrainData.alphamapHeight), 0,  terrainData.alphamapHeight - 1);
			                        float[,,] splatmapData = terrainData.GetAlphamaps(terrainAlphaMapX, terrainAlphaMapY, 1, 1) ;
			                        
			                        Color _lerpColor = Color.clear;
			                        for (int j = 0; j < splatmaps.Length; j++)
			                        {
			                            float _lerpValue = splatmapData[0, 0, j];
			                            Vector2 newUVpoint = new Vector2(pointUV.x, pointUV.y);
			                            newUVpoint.x = newUVpoint.x * terrainData.size.x / splatmapSize[j].x;
			                            newUVpoint.y = newUVpoint.y * terrainData.size.z / splatmapSize[j].y;
			                        
			                            newUVpoint.x += splatmapOffset[j].x / splatmapSize[j].x;
			                            newUVpoint.y += splatmapOffset[j].y / splatmapSize[j].y;
			                        
			                            _lerpColor += splatmaps[j].GetPixelBilinear(newUVpoint.x, newUVpoint.y) * _lerpValue;
			                        }
			                        
			                        if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.TextureAlphaInvert)
			                        {
			                            _lerpColor.a = 1.0f - _lerpColor.a;
			                        }
			                        else if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.One)
			                        {
			                            _lerpColor.a = 1.0f;
			                        }
			                        else if (mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.Zero)
			                        {
			                            _lerpColor.a = 0.0f;
			                        }
			                    
			                        _facedTriangleColors[++index] = _lerpColor;
			                    }
			                }
			            
			                // Expands to three entries per triangle. Smooth keeps each corner's
			                // own color, FlatHard uses the centroid sample, FlatSmooth averages
			                // the three corner colors, and FlatSmoother averages those three plus
			                // the centroid sample. A sampling type not listed leaves the corners
			                // white.
			                Color[] _trianglesColor = new Color[_orgMesh.triangles.Length];
			                
			                index = -1;
			                for (int i = 0; i < orgTriangles.Length; i+=3)
			                {
			                    int k = orgTriangles[i];
			                    int kk = orgTriangles[i + 1];
			                    int kkk = orgTriangles[i + 2];
			                    
			                    Color kC = Color.white;
			                    Color kkC = Color.white;
			                    Color kkkC = Color.white;
			                    
			                    switch (mmTerrainTexture.samplingType)
			                    {
			                        case MMData_TerrainTexture.SAMPLING_TYPE.Smooth:
			                            kC = _textureColors[k];
			                            kkC = _textureColors[kk];
			                            kkkC = _textureColors[kkk];
			                            break;
			                        case MMData_TerrainTexture.SAMPLING_TYPE.FlatHard:
			                            Color COL = _facedTriangleColors[i / 3];
			                            kkkC = COL;
			                            kkC = COL;
			                            kC = COL;
			                            break;
			                        case MMData_TerrainTexture.SAMPLING_TYPE.FlatSmooth:
			                            Color COL2 = (_textureColors[k] + _textureColors[kk] + _textureColors[kkk])/3.0f;
			                            kkkC = COL2;
			                            kkC = COL2;
			                            kC = COL2;
			                            break;
			                        case MMData_TerrainTexture.SAMPLING_TYPE.FlatSmoother:
			                            Color COL3 = (_textureColors[k] + _textureColors[kk] + _textureColors[kkk] + _facedTriangleColors[i / 3])/4.0f;
			                            kkkC = COL3;
			                            kkC = COL3;
			                            kC = COL3;
			                            break;
			                    }
			                    
			                    _trianglesColor[++index] = kC;
			                    _trianglesColor[++index] = kkC;
			                    _trianglesColor[++index] = kkkC;
			                }
			                
			                // From here on _textureColors is indexed by triangle corner, not by
			                // grid vertex.
			                _textureColors = _trianglesColor;
			            }
			            //Get lightMap sampling
			            if (mmLightmap.isEnabled == true)
			            {
			                Color[] _facedTriangleColors = null;
			                // Same centroid sampling as for the texture, but the lightmap sample
			                // at the averaged UV is decoded through DecodeLightmap.
			                if (mmLightmap.samplingType == MMData_Lightmap.SAMPLING_TYPE.FlatHard ||
			                    mmLightmap.samplingType == MMData_Lightmap.SAMPLING_TYPE.FlatSmoother)
			                {
			                    _facedTriangleColors = new Color[_orgMesh.triangles.Length / 3];
			                    
			                    index = -1;
			                    for (int i = 0; i < orgTriangles.Length; i += 3)
			                    {
			                        int k = orgTriangles[i];
			                        int kk = orgTriangles[i + 1];
			                        int kkk = orgTriangles[i + 2];
			                        
			                        Color _lightmapPixelColor = lightMapTexture.GetPixelBilinear ((orgUvs[k].x + orgUvs[kk].x + orgUvs[kkk].x) / 3.0f, (orgUvs[k].y + orgUvs[kk].y + orgUvs[kkk].y) / 3.0f);
			                        _facedTriangleColors[++index] = DecodeLightmap(_lightmapPixelColor);
			                    }
			                }
			            
			                // Same corner expansion and sampling modes as the texture pass above,
			                // reading decoded lightmap colors.
			                Color[] _trianglesColor = new Color[_orgMesh.triangles.Length];
			                
			                index = -1;
			                for (int i = 0; i < orgTriangles.Length; i+=3)
			                {
			                    int k = orgTriangles[i];
			                    int kk = orgTriangles[i + 1];
			                    int kkk = orgTriangles[i + 2];
			                    
			                    Color kC = Color.white;
			                    Color kkC = Color.white;
			                    Color kkkC = Color.white;
			                    
			                    switch (mmLightmap.samplingType)
			                    {
			                        case MMData_Lightmap.SAMPLING_TYPE.Smooth:
			                            kC = _lightMapColors[k];
			                            kkC = _lightMapColors[kk];
			                            kkkC = _lightMapColors[kkk];
			                            break;
			                        case MMData_Lightmap.SAMPLING_TYPE.FlatHard:
			                            Color COL = _facedTriangleColors[i / 3];
			                            kkkC = COL;
			                            kkC = COL;
			                            kC = COL;
			                            break;
			                        case MMData_Lightmap.SAMPLING_TYPE.FlatSmooth:
			                            Color COL2 = (_lightMapColors[k] + _lightMapColors[kk] + _lightMapColors[kkk])/3.0f;
			                            kkkC = COL2;
			                            kkC = COL2;
			                            kC = COL2;
			                            break;
			                        case MMData_Lightmap.SAMPLING_TYPE.FlatSmoother:
			                            Color COL3 = (_lightMapColors[k] + _lightMapColors[kk] + _lightMapColors[kkk] + _facedTriangleColors[i / 3])/4.0f;
			                            kkkC = COL3;
			                            kkC = COL3;
			                            kC = COL3;
			                            break;
			                    }
			                    
			                    _trianglesColor[++index] = kC;
			                    _trianglesColor[++index] = kkC;
			                    _trianglesColor[++index] = kkkC;
			                }
			                
			                _lightMapColors = _trianglesColor;
			            }
			            //Get indirect texture sampling
			            if (mmIndirectLighting.isEnabled == true)
			            {
			                // Indirect lighting has two modes: Smooth copies each corner's vertex
			                // value, while Flat gives all three corners their average.
			                Color[] _trianglesColor = new Color[_orgMesh.triangles.Length];
			                
			                index = -1;
			                for (int i = 0; i < orgTriangles.Length; i+=3)
			                {
			                    int k = orgTriangles[i];
			                    int kk = orgTriangles[i + 1];
			                    int kkk = orgTriangles[i + 2];
			                    
			                    Color kC = Color.white;
			                    Color kkC = Color.white;
			                    Color kkkC = Color.white;
			                    
			                    switch (mmIndirectLighting.samplingType)
			                    {
			                        case MMData_IndirectLighting.SAMPLING_TYPE.Smooth:
			                            kC = _indirectColors[k];
			                            kkC = _indirectColors[kk];
			                            kkkC = _indirectColors[kkk];
			                            break;
			                        case MMData_IndirectLighting.SAMPLING_TYPE.Flat:
			                            Color COL2 = (_indirectColors[k] + _indirectColors[kk] + _indirectColors[kkk])/3.0f;
			                            kkkC = COL2;
			                            kkC = COL2;
			                            kC = COL2;
			                            break;
			                    }
			                    
			                    _trianglesColor[++index] = kC;
			                    _trianglesColor[++index] = kkC;
			                    _trianglesColor[++index] = kkkC;
			                }
			                
			                _indirectColors = _trianglesColor;
			            }
			            //Generate ambient occlusion
			            if (mmAmbientOcclusion.isEnabled == true)
			            {
			                // AO uses the same Smooth and Flat expansion as indirect lighting.
			                Color[] _trianglesColor = new Color[_orgMesh.triangles.Length];
			                
			                index = -1;
			                for (int i = 0; i < orgTriangles.Length; i+=3)
			                {
			                    int k = orgTriangles[i];
			                    int kk = orgTriangles[i + 1];
			                    int kkk = orgTriangles[i + 2];
			                    
			                    Color kC = Color.white;
			                    Color kkC = Color.white;
			                    Color kkkC = Color.white;
			                    
			                    switch (mmAmbientOcclusion.samplingType)
			                    {
			                        case MMData_AmbientOcclusion.SAMPLING_TYPE.Smooth:
			                            kC = _aoColors[k];
			                            kkC = _aoColors[kk];
			                            kkkC = _aoColors[kkk];
			                            break;
			                        case MMData_AmbientOcclusion.SAMPLING_TYPE.Flat:
			                            Color COL2 = (_aoColors[k] + _aoColors[kk] + _aoColors[kkk])/3.0f;
			                            kkkC = COL2;
			                            kkC = COL2;
			                            kC = COL2;
			                            break;
			                    }
			                    
			                    _trianglesColor[++index] = kC;
			                    _trianglesColor[++index] = kkC;
			                    _trianglesColor[++index] = kkkC;
			                }
			                
			                _aoColors = _trianglesColor;
			            }
			            
			            
			            //Apply surface changes
			            string _orgName = _orgMesh.name;
			            // The flat copy replaces _orgMesh, and through the ref also the caller's
			            // mesh; the saved name is reapplied through CorrectName.
			            _orgMesh = CopyMeshAsFlat(ref _orgMesh);
			            _orgMesh.name = CorrectName(_orgName);
			            
			            
			        }
			        
			        
			        //Get the color
			        Color[] colors = new Color[_orgMesh.vertexCount];
			        
			        // With no color source enabled, every vertex gets defaultColor. Otherwise each
			        // disabled source contributes white and GetShaderColor combines the five
			        // layers, with direct lighting fixed at white.
			        if (mmTerrainTexture.isEnabled == false && mmAmbientOcclusion.isEnabled == false && mmIndirectLighting.isEnabled == false && mmLightmap.isEnabled == false)
			        {
			            for (int i = 0; i < _orgMesh.vertexCount; i++)
			            {
			                colors[i] = mmSurfaceInfo.defaultColor;
			            }
			        }
			        else
			        {
			            for (int i = 0; i < _orgMesh.vertexCount; i++)
			            {
			                Color _terrain = mmTerrainTexture.isEnabled? _textureColors[i] : Color.white;
			                Color _ao = mmAmbientOcclusion.isEnabled? _aoColors[i] : Color.white;
			                Color _direct = Color.white;
			                Color _indirect = mmIndirectLighting.isEnabled? _indirectColors[i] : Color.white;
			                Color _lightmap = mmLightmap.isEnabled? _lightMapColors[i] : Color.white;
			            
			                colors[i] = GetShaderColor(ref _terrain, ref _lightmap, ref _indirect, ref _ao, ref _direct);
			            }
			        }
			        
			        // In Linear color space the baked colors are converted from gamma to linear
			        // before assignment.
			        if (QualitySettings.activeColorSpace == ColorSpace.Linear)
					{
						for (int i = 0; i < colors.Length; ++i)
							colors[i] = colors[i].linear;
					}
			        
			        
			        //Assign vertexColors
			        _orgMesh.colors = colors;
			    }
			    
			    
			    // Working copies: entries are removed from these lists and then written back. They
			    // reflect the mesh after any flat conversion above.
			    List<int> _newTriangles = new List<int>(_orgMesh.triangles);
			    List<Vector3> _newVertices = new List<Vector3>(_orgMesh.vertices);
			
			    int[] vertexDeleteList = null;
			    int[] triangleDeleteList = null;
			    
			    // The Original branch computes border vertex indices from the grid layout; the
			    // other branch reads them from the border quads' entries in the triangle list.
			    if (mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Original)
			    {
			        // Original path. This list holds vertex indices of the border ring, in ascending
			        // order: the whole first row (H+2), the first and last vertex of each of the
			        // Vv middle rows, then the whole last row. Total 2H+2Vv+4. For H=Vv=4 that is
			        // 20 of 36 vertices, leaving a 4x4 grid.
			        vertexDeleteList = new int[ 2 * mmTerrainToMesh.vertexCountHorizontal +
			                                      2 * mmTerrainToMesh.vertexCountVertical + 4];
			        int index = 0;
			        for (int i = 0; i < mmTerrainToMesh.vertexCountHorizontal + 2; i++)
			        {
			            vertexDeleteList[index++] = i;
			        }
			        // startIndex begins one before the first vertex of row 1. Each pass steps onto
			        // that row's first vertex, then H+1 further to its last: with H=4, row 1 gives
			        // 6 and 11.
			        int startIndex = mmTerrainToMesh.vertexCountHorizontal + 1;
			        for (int i = 0; i < mmTerrainToMesh.vertexCountVertical; i++)
			        {
			            startIndex++;
			            vertexDeleteList[index++] = startIndex;
			            startIndex = startIndex + mmTerrainToMesh.vertexCountHorizontal + 1;
			            vertexDeleteList[index++] = startIndex;
			        }
			        // After the loop startIndex is the last vertex of the final middle row, so
			        // offsets 1 to H+2 cover the whole last row.
			        for (int i = 1; i < mmTerrainToMesh.vertexCountHorizontal + 3; i++)
			        {
			            vertexDeleteList[index++] = startIndex + i;
			        }
			        
			        
			        // Lists the border quads' triangle numbers in ascending order: the first and
			        // last quad rows in full, plus the first and last quad of each middle row. The
			        // chunk has (H+1) by (V+1) quads, so this is 4H+4V triangles; H=V=4 removes 32
			        // of 50.
			        triangleDeleteList = new int[ 4 * (mmTerrainToMesh.vertexCountHorizontal - 1) +
			                                    4 * (mmTerrainToMesh.vertexCountVertical - 1) + 8 ];
			        index = 0;
			        startIndex = 0;
			        for (int i = 0; i < mmTerrainToMesh.vertexCountHorizontal + 1; i++)
			        {
			            triangleDeleteList[index++] = startIndex++;
			            triangleDeleteList[index++] = startIndex++;
			        }
			        
			        // Each middle row takes its first quad's two triangles, skips the 2(H-1)
			        // triangles of its interior quads, then takes its last quad's two.
			        for (int i = 0; i < mmTerrainToMesh.vertexCountVertical - 1; i++)
			        {
			            triangleDeleteList[index++] = startIndex++;
			            triangleDeleteList[index++] = startIndex++;
			            
			            startIndex += 2 * (mmTerrainToMesh.vertexCountHorizontal - 1);
			            
			            triangleDeleteList[index++] = startIndex++;
			            triangleDeleteList[index++] = startIndex++;
			        }
			        
			        for (int i = 0; i < mmTerrainToMesh.vertexCountHorizontal + 1; i++)
			        {
			            triangleDeleteList[index++] = startIndex++;
			            triangleDeleteList[index++] = startIndex++;
			        }
			    }
			    else
			    {
			        // Collects border vertices by reading the border quads' corners from the
			        // triangle list, 6 entries per quad. The reverse RemoveAt loops below stay
			        // correct only if these indices ascend without duplicates. The size works out
			        // to 12(H+1)+12(V-1), e.g. 96 for H=V=4.
			        vertexDeleteList = new int[ 12 * (mmTerrainToMesh.vertexCountHorizontal-1) +
			                                      12 * (mmTerrainToMesh.vertexCountVertical-1) +
			                                      24];
			        
			        int index = 0;
			        
			        // One quad row holds H+1 quads, which is 6(H+1) triangle-list entries; the
			        // first row is copied whole.
			        int rowEntryCount = 6 * (mmTerrainToMesh.vertexCountHorizontal + 1);
			        for (int i = 0; i < rowEntryCount; i++)
			        {
			            vertexDeleteList[index++] = _newTriangles[i];
			        }
			        
			        // Points at the last entry already consumed, so each pre-increment reads the
			        // next one.
			        int indexForVertexDeleteList = rowEntryCount - 1;
			        for (int i = 0; i < mmTerrainToMesh.vertexCountVertical - 1 ; i++)
			        {
			            for (int j = 0; j < 6; j++)
			            {
			                indexForVertexDeleteList++;
			                 vertexDeleteList[index++] = _newTriangles[indexForVertexDeleteList];
			            }
			            // Skips the interior quads of the row, 6*(H-1) = rowEntryCount-12 entries,
			            // landing just before the row's last quad.
			            indexForVertexDeleteList += rowEntryCount - 6 * 2;
			            
			            for (int j = 0; j < 6; j++)
			            {
			                indexForVertexDeleteList++;
			                vertexDeleteList[index++] = _newTriangles[indexForVertexDeleteList];
			            }
			        }
			        
			        // After the middle rows the cursor sits on the last entry of the last middle
			        // row, so offsets 1 to rowEntryCount cover the final quad row.
			        for (int i = 1; i < rowEntryCount + 1; i++)
			        {
			            vertexDeleteList[index++] = _newTriangles[indexForVertexDeleteList + i];
			        }
			        
			        
			        // Triangle numbers are picked with the same first-row, row-edges, last-row
			        // pattern as the Original branch.
			        triangleDeleteList = new int[ 4 * (mmTerrainToMesh.vertexCountHorizontal - 1) +
			                                    4 * (mmTerrainToMesh.vertexCountVertical - 1) + 8 ];
			        
			        index = 0;
			        int triangleNumber = 0;
			        
			        for (int i = 0; i < mmTerrainToMesh.vertexCountHorizontal+1; i++)
			        {
			            triangleDeleteList[index++] = triangleNumber++;
			            triangleDeleteList[index++] = triangleNumber++;
			        }
			        
			        for (int i = 0; i < mmTerrainToMesh.vertexCountVertical - 1; i++)
			        {
			            triangleDeleteList[index++] = triangleNumber++;
			            triangleDeleteList[index++] = triangleNumber++;
			            
			            triangleNumber += 2 * (mmTerrainToMesh.vertexCountHorizontal - 1);
			            
			            triangleDeleteList[index++] = triangleNumber++;
			            triangleDeleteList[index++] = triangleNumber++;
			        }
			        
			        for (int i = 0; i < mmTerrainToMesh.vertexCountHorizontal+1; i++)
			        {
			            triangleDeleteList[index++] = triangleNumber++;
			            triangleDeleteList[index++] = triangleNumber++;
			        }
			    }
			    
			    
			    
			    //Triangle Cleanup of edges
			    for (int i = triangleDeleteList.Length - 1; i >= 0; i--)
			    {
			        // The ascending list is walked backwards so removing a triangle never shifts
			        // ones still to be removed; the three entries go last to first for the same
			        // reason. Triangle t occupies entries 3t to 3t+2.
			        int triangleToRemove = triangleDeleteList[i];
			        
			        _newTriangles.RemoveAt(triangleToRemove * 3 + 2);
			        _newTriangles.RemoveAt(triangleToRemove * 3 + 1);
			        _newTriangles.RemoveAt(triangleToRemove * 3);
			    }
			    
			    //Triangle/Vertex index relink
			    if (mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Original)
			    {
			        // What remains is the (H-1) by (V-1) interior quads in row order, still
			        // indexed into the ringed grid. Interior quad (i, j) has old low corner
			        // (i+1)(H+2)+j+1 and, with the ring gone, new low corner i*H+j, a difference
			        // of H+3+2i. With H=4, the first low corner 7 becomes 0.
			        int addVariable = mmTerrainToMesh.vertexCountHorizontal+3;
			        int index = -1;
			        for (int i = 0; i<mmTerrainToMesh.vertexCountVertical - 1; i++)
			        {
			            for (int j = 0; j < mmTerrainToMesh.vertexCountHorizontal - 1; j++)
			            {
			                // Only the first index is shifted; the other five are rebuilt from it
			                // using the new row stride H and the corner pattern from
			                // GenerateTerrainChunkGrid.
			                _newTriangles[++index] -= addVariable;
			            
			                int newValue = _newTriangles[index];
			                _newTriangles[++index] = newValue + mmTerrainToMesh.vertexCountHorizontal;
			                _newTriangles[++index] = newValue + mmTerrainToMesh.vertexCountHorizontal + 1;
			                _newTriangles[++index] = newValue + 1;
			                
			                _newTriangles[++index] = newValue;
			                _newTriangles[++index] = newValue + mmTerrainToMesh.vertexCountHorizontal + 1;
			            }
			            // Each further row has two more ring vertices before it: the last one of
			            // the previous row and the first one of this row.
			            addVariable += 2;
			        }
			    }
			    else //if typeFlat
			    {
			        // Every index drops by the number of vertices deleted before its quad: the
			        // whole first quad row, 6(H+1), plus this row's first quad, 6, which gives 36
			        // for H=4. Each later row adds 12, for the previous row's last quad and this
			        // row's first.
			        int addVariable = (mmTerrainToMesh.vertexCountHorizontal + 1) * 2 * 3 + 6;
			        int index = -1;
			        for (int i = 0; i < mmTerrainToMesh.vertexCountVertical - 1; i++)
			        {
			            for (int j = 0; j < mmTerrainToMesh.vertexCountHorizontal - 1; j++)
			            {
			                _newTriangles[++index] -= addVariable;
			                _newTriangles[++index] -= addVariable;
			                _newTriangles[++index] -= addVariable;
			                
			                _newTriangles[++index] -= addVariable;
			                _newTriangles[++index] -= addVariable;
			                _newTriangles[++index] -= addVariable;
			            }
			            addVariable += 6 * 2;
			        }
			    }
			    
			    //Vertex Cleanup of vertices
			    for (int i = vertexDeleteList.Length - 1; i >= 0; i--)
			    {
			        // Vertices are removed from the highest listed index down, so the indices
			        // still to be removed keep pointing at the right entries.
			        int vertexToRemove = vertexDeleteList[i];
			        
			        _newVertices.RemoveAt(vertexToRemove);
			    }
			    
			    
			    
			    //Others cleanup
			    List<Vector2> _newUVs = new List<Vector2>( (_keepUV || _keepUV2) ? _orgMesh.uv : new Vector2[0]);
			    List<Vector3> _newNormals = new List<Vector3>(_keepNormal ? _orgMesh.normals : new Vector3[0]);
			    List<Vector4> _newTangents = new List<Vector4>(_keepTangent ? _orgMesh.tangents : new Vector4[0]);
			    // When _keepColor is true, these are the colors baked above.
			    List<Color> _newColors = new List<Color>(_keepColor ? _orgMesh.colors : new Color[0]);
			    
				if (_keepUV || _keepUV2)
				{
				    for (int i = vertexDeleteList.Length - 1; i >= 0; i--)
				    {
				        int vertexToRemove = vertexDeleteList[i];
				        _newUVs.RemoveAt(vertexToRemove);
				    }
				}
			    
			    if (_keepNormal)
			    {
			        for (int i = vertexDeleteList.Length - 1; i >= 0; i--)
			        {
			            int vertexToRemove = vertexDeleteList[i];
			            _newNormals.RemoveAt(vertexToRemove);
			        }
			    }
			    if (_keepTangent)
			    {
			        for (int i = vertexDeleteList.Length - 1; i >= 0; i--)
			        {
			            int vertexToRemove = vertexDeleteList[i];
			            _newTangents.RemoveAt(vertexToRemove);
			        }
			    }
			    
			    if (_keepColor)
			    {
			        for (int i = vertexDeleteList.Length - 1; i >= 0; i--)
			        {
			            int vertexToRemove = vertexDeleteList[i];
			            _newColors.RemoveAt(vertexToRemove);
			        }
			    }
			    
			    
			    //Asign the cleanuped data
			    _orgMesh.Clear();
			    // Clear runs first so the old, larger triangle list is not checked against the
			    // shrunken vertex array; vertices then go in before triangles for the same reason.
			    _orgMesh.vertices = _newVertices.ToArray();
			    _orgMesh.triangles = _newTriangles.ToArray();
			    
			    // Dropped channels get empty arrays, and when uv2 is kept it is filled from the
			    // same trimmed primary UVs.
			    if (_keepUV)
			    {
			        _orgMesh.uv = _newUVs.ToArray();
			    }
			    else
			    {
			        _orgMesh.uv = new Vector2[0];
			    }
			    
			    if (_keepUV2)
			    {
			        _orgMesh.uv2 = _newUVs.ToArray();
			    }
			    else
			    {
			        _orgMesh.uv2 = new Vector2[0];
			    }
			    
			    // Normals, tangents and colors are the trimmed lists, or empty when not kept.
			    _orgMesh.normals = _newNormals.ToArray();
			    _orgMesh.tangents = _newTangents.ToArray();
			    _orgMesh.colors = _newColors.ToArray();
			}
		}
		
	}
}
