using UnityEngine;


namespace VacuumShaders.MeshMaterializer
{
	/// <summary>
	/// Does generation of mesh data for MeshMaterializer
	/// </summary>
	public static partial class MMGenerator
	{
		//Converion info enum
		public enum CONVERTION_INFO
		{
			//Operation was succesfull
			Ok,
			/// <summary>
			/// The renderer given for conversion cannot be used. Ok is the only success value;
			/// every other value names one reason a conversion failed. The values are grouped by
			/// what they describe: mesh, materials, textures, lightmaps, cubemap, terrain,
			/// procedural textures, render support and shaders.
			/// </summary>
			Renderer_Is_Not_Valid,

			/// <summary>
			/// The mesh reference is null. The vertex-count, readability and UV values that follow
			/// describe a mesh that does exist.
			/// </summary>
			Mesh_Is_Null,
			//Mesh exceeded maximum vertex count of 21666
			Vertex_Count_Limit_21666_Exceeded,
			//To materialize this mehs, it must be readable (to read vertex data)
			Mesh_Is_Not_Readable,
			//In order to apply textures, mesh should have at least one uv
			Mesh_Has_No_UV,
			//Texture can't be applied to the mesh if UV data is not found
			Mesh_Has_No_UV1,
			//Texture can't be applied to the mesh if UV2 data is not found
			Mesh_Has_No_UV2,
			//Texture can't be applied to the mesh if UV3 data is not found
			Mesh_Has_No_UV3,
			
			//Material is null
			Material_Is_Null,
			//The issue may appear if multiple meshes are merged
			Difference_Between_Submesh_And_Material_Count,
			//One of the materials does not have variable color support
			Material_Has_No_Variable_Color,
			//One of the materials does not have variable texture support
			Material_Has_No_Variable_Texture,
			
			//Main Texture is null
			Mesh_Texture_1_Is_Null,
			//Main Texture should be readable (Read/Write Enabled)
			Mesh_Texture_1_Is_Not_Readable,
			//Main Texture should have Mipmaps created (not limited to dimensions)
			Mesh_Texture_1_Has_No_Mipmaps,
			
			//Second Texture is null
			Mesh_Texture_2_Is_Null,
			//Second Texture should be readable (Read/Write Enabled)
			Mesh_Texture_2_Is_Not_Readable,
			//Second Texture should have Mipmaps created (not limited to dimensions)
			Mesh_Texture_2_Has_No_Mipmaps,
			
			//Displace Texture is null
			Displace_Texture_Is_Null,
			//Displace Texture should be readable (Read/Write Enabled)
			Displace_Texture_Is_Not_Readable,
			//Displace Texture should have Mipmaps created (not limited to dimensions)
			Displace_Texture_Has_No_Mipmaps,
			
			//If meshes are merged and vertex color with color adjustment is used => the issue 
			//may appear as some meshes have vertex color and some don't
			Invalid_Vertex_Color,
			//One of the meshes being merged includes unsupported Lightmap Index
			Invalid_Lightmap_Index,
			//If the lightmap should be build in Vertex Color, lightmaps are not assigned correctly
			Lightmap_Texture_Is_Null,
			//Readable Lightmaps are required
			Lightmap_Is_Not_Readable,
			//Lightmap Texture should have Mipmaps created (not limited to dimensions)
			Lightmap_Has_No_Mipmaps,
			
			//Check vertex uv2 of the model - some of them are invalid, possibly because of the lightmaping
			Mesh_uv2_Has_Problems,
			
			//Cube Map for Reflect Camera No Texture mode was not found
			Invalid_Cubemap,
			//Readable Cube Map is required
			Cubemap_Is_Not_Readable,
			
			//Normals are needed for Mesh with No Texture mode
			Mesh_Has_No_Normals,
			
			//Dirt texture is not readable
			Dirt_Texture_Is_Not_Readable,
			//Dirt texture is null
			Dirt_Texture_Is_Null,
			
			//Terrain must have TerrainToMesh
			TerrainToMesh_Is_Not_Active,
			//Terrain is not valid
			Terrain_Is_Not_Valid,
			//Terrain needs at least one texture
			Terrain_Has_No_Textures,
			//Terrain Splatmap is null
			Terrain_Splatmap_Is_Null,
			//Terrain Splatmap is not readable
			Terrain_Splatmap_Is_Not_Readable,
			//Terrain Splatmap has no mipmaps
			Terrain_Splatmap_Has_No_Mipmaps,
			//Terrain Lightmap Index is invalid
			Terrain_Invalid_Lightmap_Index,
			//Terrain Lightmap is not readable
			Terrain_Lightmap_Is_Not_Readable,
			
			//To reference Procedural Texture in Shader it should be readable - 'Is Readable'
			Procedural_Material_Is_Not_Readable,
			//Procedural Texture has invalid internal texture format to reference it in Shader
			Procedural_Material_Has_Unsupported_Format,
			
			//This target device platform has no support of Render Textures
			Target_Device_Has_No_Support_Of_RenderTextures,
			
			//Ambient Occlusion Shader was not found
			Missing_Ambient_Occlusion_Shader,
			//Mesh Thickness Shader was not found
			Missing_Mesh_Thickness_Shader,
			//Blur Shader not found
			Missing_Blur_Shader,
		}
		
				
		
		/// <summary>
		/// Shows the progress (used in the inspector)
		/// </summary>
		public delegate void ProgressFunction(string _name, float _value);

	}
}
