/*
 * Entry points that turn a single Renderer, every renderer under a parent Transform, or a Terrain
 * into newly generated Mesh objects, driven by a variable list of MMData settings objects. All
 * working state lives in static fields of this partial class, so two calls running at once would
 * share it. Each single-object path follows the same order: reset the settings objects to
 * defaults, replace them with copies of any matching MMData passed in, run an error check, copy
 * the collected build info out, stop on fatal codes, then generate. The group path reuses the
 * single-renderer path per child, combines the results, and then applies ambient occlusion,
 * thickness and channel stripping to the combined mesh. The terrain path moves the terrain to the
 * origin while it works and puts it back afterwards.
 */
using UnityEngine;

using System;
using System.Collections.Generic;


namespace VacuumShaders.MeshMaterializer
{
    public static partial class MMGenerator
    {
        /// <summary>
        /// Progress hook called with a label and a fraction from 0 to 1; the group path sets it to
        /// null around each inner MaterializeMesh call so that only the outer per-renderer progress
        /// is reported.
        /// </summary>
        public static ProgressFunction callback;
        
        /// <summary>
        /// The object currently being processed; MaterializeMesh and MaterializeTerrain assign
        /// these, and the group path points renderer at its first child renderer before running
        /// occlusion and thickness on the combined mesh.
        /// </summary>
        static Renderer         renderer;
        static Terrain          terrain;
        static GameObject       occlusionGO;
        static Mesh             origMesh;

        static Color[] tintColors;

        static Texture2D[]   mainTextures;
        static Vector2[]     mainTextures_Scale;
        static Vector2[]     mainTextures_Offset;
        static int[]         mainTexturesIDs;

        static Texture2D[]   secondTextures;
        static Vector2[]     secondTextures_Scale;
        static Vector2[]     secondTextures_Offset;
        static int[]         secondTexturesIDs;

        static Texture2D[]   displaceTextures;
        static Vector2[]     displaceTextures_Scale;
        static Vector2[]     displaceTextures_Offset;
        static int[]         displaceTexturesIDs;

        static Texture2D        lightMapTexture;
        static Vector4          lightMapTextureOffset;

        static Cubemap          indirectLightingMipmapCube;

        static PerSubMeshData[]  perSubMeshData;

        static bool aoDirtTextureCanBeBaked;

        public  static Texture2D terrainAmbientOcclussionTexture;
        /// <summary>
        /// Transform of a temporary GameObject created by MaterializeTerrain that only stores the
        /// terrain's position, rotation and local scale from before the call, so they can be
        /// restored on every exit path.
        /// </summary>
        static Transform         terrainOriginalTransform;
        
        static List<Texture2D>   proceduralTextures;
        static Texture2D[]       splatmaps;
        static Vector2[]         splatmapSize;
        static Vector2[]         splatmapOffset;


        //DataStructures
        static MMData_SurfaceInfo   mmSurfaceInfo;
        /// <summary>
        /// Settings objects are rebuilt at the start of each Materialize call, so values from an
        /// earlier call never carry over; the two terrain settings are only initialised in the
        /// terrain path.
        /// </summary>
        static MMData_TerrainToMesh mmTerrainToMesh;
        static MMData_TerrainTexture mmTerrainTexture;
        static MMData_MeshTextureAndColor mmMeshMainTexture;
        static MMData_MeshDisplace mmMeshDisplace;
        static MMData_AmbientOcclusion mmAmbientOcclusion;
        static MMData_MeshThickness mmMeshThickness;
        static MMData_IndirectLighting mmIndirectLighting;
        static MMData_Lightmap mmLightmap;
        static MMData_Optimize mmOptimize;


        /// <summary>
        /// Build messages shared with the error checks; callers receive them through ToArray copies
        /// rather than the lists themselves.
        /// </summary>
        static List<string> buildInfoFull;
        static List<CONVERTION_INFO> buildInfo;


        //================================================================================================================
        // Can be combined
        //================================================================================================================
        public static COMBINE_INFO CanBeCombined(Transform _parent)
        {
            // Checks run in a fixed order and the first failure is returned: null parent, any
            // skinned mesh, no mesh filters, any filter without a mesh, and finally the summed
            // vertex count.
            if (_parent == null)
                return COMBINE_INFO.ParentIsNull;
            
            // Passing true includes inactive children, so a disabled SkinnedMeshRenderer anywhere
            // below the parent still blocks combining.
            if (_parent.GetComponentsInChildren<SkinnedMeshRenderer>(true).Length != 0)
                return COMBINE_INFO.SkinnedMeshesCannotCombine;

            var meshFilters = _parent.GetComponentsInChildren<MeshFilter>(true);
            if (meshFilters == null || meshFilters.Length == 0)
                return COMBINE_INFO.NoMeshData;

            for(int i = 0; i < meshFilters.Length; i ++)
            {
                if(meshFilters[i].sharedMesh == null)
                    return COMBINE_INFO.SomeMeshesAreNull;
            }

            // Counts are totalled over every filter, so a parent holding three meshes of 10000
            // vertices is compared as 30000 against maxVertexCount.
            int vertexCountSum = 0;

            for (int i = 0; i < meshFilters.Length; i++)
            {
                vertexCountSum += meshFilters[i].sharedMesh.vertexCount;
            }

            if (vertexCountSum > maxVertexCount)
                return COMBINE_INFO.VertexCountLimitExceeded;

            return COMBINE_INFO.OK;
        }

        //================================================================================================================
        // Renderer 
        //================================================================================================================
        public static Mesh MaterializeMesh(Renderer _renderer, out CONVERTION_INFO[] _buildInfo, out string[] _buildInfoFull, params MMData[] _data)
        {
            // Stored in the shared field because the error check and generators work from the
            // static state rather than from parameters.
            renderer = _renderer;

            //================================================================================================================
            //  Init Data Structures
            //================================================================================================================
            mmSurfaceInfo           = new MMData_SurfaceInfo();
            mmMeshMainTexture       = new MMData_MeshTextureAndColor();
            mmIndirectLighting      = new MMData_IndirectLighting();
            mmLightmap              = new MMData_Lightmap();
            mmAmbientOcclusion      = new MMData_AmbientOcclusion();
            mmMeshThickness         = new MMData_MeshThickness();
            mmMeshDisplace          = new MMData_MeshDisplace();
            mmOptimize              = new MMData_Optimize();
            

            // Each item is matched against the known settings types in turn and copied through its
            // copy constructor; if two items share a type the later one wins, and unknown types
            // are ignored.
            for (int i = 0; i < _data.Length; i++)
            {
                if (_data[i] is MMData_SurfaceInfo) mmSurfaceInfo = new MMData_SurfaceInfo((MMData_SurfaceInfo)_data[i]);
                else if (_data[i] is MMData_MeshTextureAndColor) mmMeshMainTexture = new MMData_MeshTextureAndColor((MMData_MeshTextureAndColor)_data[i]);
                else if (_data[i] is MMData_IndirectLighting) mmIndirectLighting = new MMData_IndirectLighting((MMData_IndirectLighting)_data[i]);
                else if (_data[i] is MMData_Lightmap) mmLightmap = new MMData_Lightmap((MMData_Lightmap)_data[i]);
                else if (_data[i] is MMData_AmbientOcclusion) mmAmbientOcclusion = new MMData_AmbientOcclusion((MMData_AmbientOcclusion)_data[i]);
                else if (_data[i] is MMData_MeshThickness) mmMeshThickness = new MMData_MeshThickness((MMData_MeshThickness)_data[i]);
                else if (_data[i] is MMData_MeshDisplace) mmMeshDisplace = new MMData_MeshDisplace((MMData_MeshDisplace)_data[i]);
                else if (_data[i] is MMData_Optimize) mmOptimize = new MMData_Optimize((MMData_Optimize)_data[i]);
            }

           CONVERTION_INFO cInfo = CheckForMeshErrors();

           // The build info is copied out before the abort check so the caller gets the messages
           // even when null is returned.
           _buildInfo = buildInfo.ToArray();
           _buildInfoFull = buildInfoFull.ToArray();



           // Only these four codes stop the conversion; any other code from the check still lets
           // generation go ahead.
           if (cInfo == CONVERTION_INFO.Renderer_Is_Not_Valid || cInfo == CONVERTION_INFO.Mesh_Is_Null || cInfo == CONVERTION_INFO.Vertex_Count_Limit_21666_Exceeded || cInfo == CONVERTION_INFO.Mesh_Is_Not_Readable)
           {
                Cleanup();
                return null;
           }

            // Only the Original and Flat surface types produce a mesh here; any other value falls
            // through to return null.
            switch(mmSurfaceInfo.surfaceType)
            {
                case MMData_SurfaceInfo.SURFACE_TYPE.Original:           return GenerateOriginal(ref origMesh);
                case MMData_SurfaceInfo.SURFACE_TYPE.Flat:               return GenerateFlat(ref origMesh);
            }

            return null;
        }

       //================================================================================================================
        // GROUP
        //================================================================================================================
        public static Mesh MaterializeMeshGroup(Transform _parent, out CONVERTION_INFO[] _buildInfo, out string[] _buildInfoFull, params MMData[] _data)
        {
            // Assigned up front so both out parameters are set even if the renderer loop never
            // runs.
            _buildInfo = null;
            _buildInfoFull = null;
            //================================================================================================================
            //  _parent World to local space setup 
            //================================================================================================================
            Vector3 parentPos = _parent.transform.position;
            // The parent's pose is saved and reset so each child's localToWorldMatrix, used for
            // combining, is measured with the parent at the origin, unrotated and at unit local
            // scale; the saved values are restored before returning.
            Quaternion parentRot = _parent.transform.rotation;
            Vector3 parentScale = _parent.transform.localScale;
            _parent.transform.position = Vector3.zero;
            _parent.transform.rotation = Quaternion.identity;
            _parent.transform.localScale = Vector3.one;




            // Without the includeInactive argument, inactive children are skipped here, unlike in
            // CanBeCombined.
            Renderer[] renderers            = _parent.GetComponentsInChildren<Renderer>();
            Mesh[] meshes                   = new Mesh[renderers.Length];


            //Get common data

            MMData_AmbientOcclusion commonAO        = null;
            MMData_MeshThickness    commonThickness = null;
            MMData_Optimize         commonOpt       = null;

            // Only occlusion, thickness and optimise settings are kept for the combined mesh;
            // plain if statements mean each type is checked independently and the last match of a
            // type wins.
            for (int i = 0; i < _data.Length; i ++)
            {
                if (_data[i] is MMData_AmbientOcclusion)        commonAO        = new MMData_AmbientOcclusion((MMData_AmbientOcclusion)_data[i]);
                if (_data[i] is MMData_MeshThickness)           commonThickness = new MMData_MeshThickness((MMData_MeshThickness)_data[i]);
                if (_data[i] is MMData_Optimize)                commonOpt       = new MMData_Optimize((MMData_Optimize)_data[i]);
            }




            List<CONVERTION_INFO> bInfo     = new List<CONVERTION_INFO>();
            List<string>          bInfoFull = new List<string>();

            float percent = 0;



            string materializedName = string.Empty;

            for (int i = 0; i < renderers.Length; i++)
            {
                // Progress is reported before each renderer, so with four renderers the fractions
                // are 0, 0.25, 0.5 and 0.75.
                percent = (float)i / renderers.Length;

                if (callback != null && renderers[i] != null)
                    callback(renderers[i].name + " ", percent);

                ProgressFunction callbackOriginal = callback;
                callback = null;

                // The full settings list, including occlusion, thickness and optimise, is also
                // passed to every child conversion.
                meshes[i] = MaterializeMesh(renderers[i], out _buildInfo, out _buildInfoFull, _data);

                callback = callbackOriginal;

                // Build info from a child is only appended when its mesh was produced; the out
                // arrays are overwritten on every iteration.
                if (meshes[i] != null)
                {
                    // These intermediate meshes are hidden and never saved. They are destroyed
                    // after the combine.
                    meshes[i].hideFlags = HideFlags.HideAndDontSave;

                    // The first successfully produced mesh supplies the name of the result; if
                    // none succeed the parent's name is used.
                    if (string.IsNullOrEmpty(materializedName))
                        materializedName = meshes[i].name;

                    RemoveSubMeshes(ref meshes[i]);

                    bInfo.AddRange(_buildInfo);
                    bInfoFull.AddRange(_buildInfoFull);
                }
                
            }

           

            Mesh  meshResult = new Mesh();

            meshResult.name = string.IsNullOrEmpty(materializedName) ? CorrectName(_parent.name) : CorrectName(materializedName);

            // Indexes match the renderers array, so combine[i] takes its transform from the
            // renderer that produced meshes[i].
            CombineInstance[] combine = new CombineInstance[meshes.Length];

            for(int i = 0; i < combine.Length; i++)
            {
                combine[i].mesh = meshes[i];
                combine[i].transform = renderers[i].transform.localToWorldMatrix;
            }

            // Both flags true: all submeshes are merged into one and each child's matrix is
            // applied to its vertices.
            meshResult.CombineMeshes(combine, true, true);


            // Occlusion is computed once on the combined mesh so geometry from neighbouring
            // children can affect each other's result.
            mmAmbientOcclusion = new MMData_AmbientOcclusion(commonAO);

            if (mmAmbientOcclusion.isEnabled)
            {
                renderer = renderers[0];
                // The first child's transform is passed as the reference transform for the whole
                // combined mesh.
                Color[] occ = GenerateMeshAmbientOcclusion(meshResult, renderer.transform, mmAmbientOcclusion);

                Color[] meshColors = meshResult.colors;
                // Vertex colours are multiplied channel by channel, so an occlusion value of 0.5
                // halves a white vertex to grey; if the mesh has no colours the loop does nothing.
                for (int i = 0; i < meshColors.Length; i++)
                    meshColors[i] *= occ[i];

                meshResult.colors = meshColors;
            }




            mmMeshThickness = new MMData_MeshThickness(commonThickness);

            if (mmMeshThickness.isEnabled)
            {
                renderer = renderers[0];
                // Thickness is applied after occlusion and multiplies the already darkened colours
                // in the same way.
                Color[] thic = GenerateMeshThickness(meshResult, renderer.transform, mmMeshThickness);

                Color[] meshColors = meshResult.colors;
                for (int i = 0; i < meshColors.Length; i++)
                    meshColors[i] *= thic[i];

                meshResult.colors = meshColors;
            }




            mmOptimize = new MMData_Optimize(commonOpt);

            // Unwanted channels are cleared only on the final combined mesh by assigning null.
            if (mmOptimize.isEnabled)
            {
                if (!mmOptimize.saveUV)
                    meshResult.uv = null;

                if (!mmOptimize.saveUV2)
                    meshResult.uv2 = null;

                if (!mmOptimize.saveNormal)
                    meshResult.normals = null;

                if (!mmOptimize.saveTangent)
                    meshResult.tangents = null;

                if (!mmOptimize.saveColor)
                    meshResult.colors = null;

                if (!mmOptimize.saveSkin)
                {
                    meshResult.bindposes = null;
                    meshResult.boneWeights = null;
                }
            }


            //================================================================================================================
            //  _parent World to local space setup 
            //================================================================================================================
            _parent.transform.position = parentPos;
            _parent.transform.rotation = parentRot;
            _parent.transform.localScale = parentScale;



            // The per-child meshes exist only to be combined; DestroyImmediate removes them right
            // away because the caller never receives them.
            for (int i = 0; i < meshes.Length; i++)
                if (meshes[i] != null)
                {
                    meshes[i].Clear();
                    UnityEngine.Object.DestroyImmediate(meshes[i]);
                    meshes[i] = null;
                }


            // The out arrays are replaced with everything gathered from the successful children
            // rather than only the last child's messages.
            _buildInfo = bInfo.ToArray();
            _buildInfoFull = bInfoFull.ToArray();

            return meshResult;
        }

        //================================================================================================================
        // Terrain
        //================================================================================================================
        public static Mesh[] MaterializeTerrain(Terrain _terrain, out CONVERTION_INFO[] _buildInfo, out string[] _buildInfoFull, params MMData[] _data)
        {
            // A new scene GameObject is used just to hold the terrain's original pose while the
            // terrain itself is moved to the origin.
            terrainOriginalTransform = new GameObject("terrainOriginalTransform").transform;
            terrainOriginalTransform.position = _terrain.transform.position;
            terrainOriginalTransform.rotation = _terrain.transform.rotation;
            terrainOriginalTransform.localScale = _terrain.transform.localScale;

            terrain = _terrain; 
            terrain.transform.position = Vector3.zero;
            terrain.transform.rotation = Quaternion.identity;
            terrain.transform.localScale = Vector3.one;


            //================================================================================================================
            //  Init Data Structures
            //================================================================================================================
            mmSurfaceInfo           = new MMData_SurfaceInfo();
            mmTerrainToMesh         = new MMData_TerrainToMesh();
            mmTerrainTexture        = new MMData_TerrainTexture();
            mmAmbientOcclusion      = new MMData_AmbientOcclusion();
            mmIndirectLighting      = new MMData_IndirectLighting();
            mmLightmap              = new MMData_Lightmap();
            mmOptimize              = new MMData_Optimize();
            

            // Same matching as the renderer path, but with the terrain settings types in place of
            // texture, thickness and displacement.
            for (int i = 0; i < _data.Length; i++)
            {
                if (_data[i] is MMData_SurfaceInfo)             mmSurfaceInfo       = new MMData_SurfaceInfo((MMData_SurfaceInfo)_data[i]);
                else if (_data[i] is MMData_TerrainToMesh)      mmTerrainToMesh     = new MMData_TerrainToMesh((MMData_TerrainToMesh)_data[i]);
                else if (_data[i] is MMData_TerrainTexture)     mmTerrainTexture    = new MMData_TerrainTexture((MMData_TerrainTexture)_data[i]);
                else if (_data[i] is MMData_AmbientOcclusion)   mmAmbientOcclusion  = new MMData_AmbientOcclusion((MMData_AmbientOcclusion)_data[i]);
                else if (_data[i] is MMData_IndirectLighting)   mmIndirectLighting  = new MMData_IndirectLighting((MMData_IndirectLighting)_data[i]);
                else if (_data[i] is MMData_Lightmap)           mmLightmap          = new MMData_Lightmap((MMData_Lightmap)_data[i]);
                else if (_data[i] is MMData_Optimize)           mmOptimize          = new MMData_Optimize((MMData_Optimize)_data[i]);
            }

            CONVERTION_INFO cInfo   = CheckForTerrainErrors();



            _buildInfo              = buildInfo.ToArray();
            _buildInfoFull          = buildInfoFull.ToArray();



           // Besides the four renderer codes, an inactive terrain-to-mesh setting also aborts; the
           // terrain pose is restored before Cleanup on this early exit.
           if (cInfo == CONVERTION_INFO.Renderer_Is_Not_Valid      ||
               cInfo == CONVERTION_INFO.Mesh_Is_Null               ||
               cInfo == CONVERTION_INFO.Vertex_Count_Limit_21666_Exceeded   || 
               cInfo == CONVERTION_INFO.Mesh_Is_Not_Readable       ||
               cInfo == CONVERTION_INFO.TerrainToMesh_Is_Not_Active)
           {
                _terrain.transform.position = terrainOriginalTransform.position;
                _terrain.transform.rotation = terrainOriginalTransform.rotation;
                _terrain.transform.localScale = terrainOriginalTransform.localScale;
                Cleanup();
                return null;
           }


           Mesh[] meshResult = null;

           try
           {
               // A single chunk is generated directly; any larger grid is first built as pieces
               // and then finished chunk by chunk.
               if (mmTerrainToMesh.GetChunkCount() == 1)
               {
                   meshResult = new Mesh[1] { GenerateTerrain() };
               }
               else
               {
                   GenerateTerrainChunkGrid(ref meshResult);

                   //AO
                   if (mmAmbientOcclusion.isEnabled)
                       GenerateTerrainAmbientOcclusionTexture_ForChunkGrid(meshResult);


                   //Generate Final meshes
                   int x = -1;

                   for (int h = 0; h < mmTerrainToMesh.chunkCountHorizontal; h++)
                       for (int v = 0; v < mmTerrainToMesh.chunkCountVertical; v++)
                       {
                           // Chunk size and origin along each axis; a terrain 1000 units wide
                           // split into 4 columns gives steps of 250, and column h = 2 starts at
                           // 500.
                           float chunkStepX =  terrain.terrainData.size.x / mmTerrainToMesh.chunkCountHorizontal;
                           float oX = h * chunkStepX;
                           float chunkStepZ = terrain.terrainData.size.z / mmTerrainToMesh.chunkCountVertical;
                           float oZ = v * chunkStepZ;


                           // Reported before x is advanced, so the first message reads 0 of the
                           // total with fraction 0.
                           if(callback != null)                          
                               callback("Generating chunk [" + (x + 1) + " of " + meshResult.Length + "]  ", (1 + x) / ((float)(mmTerrainToMesh.chunkCountHorizontal * mmTerrainToMesh.chunkCountVertical)));


                           x++;

                           GenerateTerrainFinalChunks(ref meshResult[x],   x, chunkStepX, oX, chunkStepZ, oZ);
                       }

               }
           }
           catch (Exception e)
           {
               _buildInfoFull = new string[1] { "MaterializeTerrain: " + e.Message };
           }


            //================================================================================================================
            //  Terrain Original position & rotation to local space setup 
            //================================================================================================================
            _terrain.transform.position = terrainOriginalTransform.position;
            _terrain.transform.rotation = terrainOriginalTransform.rotation;
            _terrain.transform.localScale = terrainOriginalTransform.localScale;

            Cleanup();

            return meshResult;
        }
    }
}
