using UnityEngine;

namespace VacuumShaders.MeshMaterializer
{
	/// <summary>
	/// Base of the settings handed to MMGenerator. Each kind is copied on the way in, so the
	/// generator can change its copy freely; a copy of null gives the defaults. Every kind
	/// starts switched off.
	/// </summary>
	[System.Serializable()]
	public abstract class MMData
	{
	}
	
	
	
	/// <summary>
	/// Unlike the other kinds, this one has no isEnabled flag.
	/// </summary>
	[System.Serializable()]
	public class MMData_SurfaceInfo : MMData
	{
		public SURFACE_TYPE surfaceType;				//Original keeps shared vertices, Flat gives every triangle corner its own
		public Color defaultColor;						//Vertex color when nothing is baked
		public bool forceOneSubMaterial;				//Merge all sub-meshes into one?
		
		public MMData_SurfaceInfo()
		{
			Reset();
		}
		
		/// <summary>
		/// Reset runs first, so a null _data leaves the defaults. A field added to any kind must be
		/// copied in its copy constructor and set in its Reset, or copies lose it.
		/// </summary>
		public MMData_SurfaceInfo(MMData_SurfaceInfo _data)
		{
			Reset();
			
			if(_data != null)
			{
				surfaceType = _data.surfaceType;
				defaultColor = _data.defaultColor;
				forceOneSubMaterial = _data.forceOneSubMaterial;
			}
		}
		
		/// <summary>
		/// Stored as an integer, so keep this order.
		/// </summary>
		public enum SURFACE_TYPE
		{
			/// <summary>
			/// Original is 0, the value a new field takes by default.
			/// </summary>
			Original,
			Flat
		}
		
		public void Reset()
		{
			surfaceType = SURFACE_TYPE.Original;
			defaultColor = Color.white;
			forceOneSubMaterial = false;
		}
	}
	
	
	
	[System.Serializable()]
	public class MMData_TerrainToMesh : MMData
	{
		public bool isEnabled;							//Is terrain conversion enabled?
		
		public int vertexCountHorizontal;				//Vertices along X per chunk				[2 - ]
		public int vertexCountVertical;					//Vertices along Z per chunk				[2 - ]
		public int chunkCountHorizontal;				//Chunks along X							[1 - ]
		public int chunkCountVertical;					//Chunks along Z							[1 - ]
		
		public MMData_TerrainToMesh()
		{
			Reset();
		}
		
		public MMData_TerrainToMesh(MMData_TerrainToMesh _data)
		{
			Reset();
			
			if(_data != null)
			{
				// isEnabled is copied too, so a copy of an enabled object starts enabled.
				isEnabled = _data.isEnabled;
				vertexCountHorizontal = _data.vertexCountHorizontal;
				vertexCountVertical = _data.vertexCountVertical;
				chunkCountHorizontal = _data.chunkCountHorizontal;
				chunkCountVertical = _data.chunkCountVertical;
			}
		}
		
		/// <summary>
		/// 2 x 2 chunks give 4.
		/// </summary>
		public int GetChunkCount()
		{
			return chunkCountHorizontal * chunkCountVertical;
		}
		
		/// <summary>
		/// A flat surface has three vertices per triangle. For example, 32 x 32 vertices give
		/// 1024 vertices, or 6 * 31 * 31 = 5766 when flat.
		/// </summary>
		public int GetVertexCountPerChunk(MMData_SurfaceInfo.SURFACE_TYPE _surfaceType)
		{
			if(_surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Flat)
			{
				// Each grid cell has two triangles of three corners each, and both counts must be
				// at least 2 for any cell to exist. 9 x 9 gives 6 * 8 * 8 = 384.
				return 6 * (vertexCountHorizontal - 1) * (vertexCountVertical - 1);
			}
			
			// 9 x 9 gives 81.
			return vertexCountHorizontal * vertexCountVertical;
		}
		
		public int GetTriangleCountPerChunk()
		{
			// The count is the same for either surface type: 9 x 9 gives 2 * 8 * 8 = 128, and 32 x
			// 32 gives 1922.
			return 2 * (vertexCountHorizontal - 1) * (vertexCountVertical - 1);
		}
		
		public void Reset()
		{
			// Neither Reset nor the default constructor turns a kind on, so callers set isEnabled
			// themselves.
			isEnabled = false;
			
			vertexCountHorizontal = 32;
			vertexCountVertical = 32;
			chunkCountHorizontal = 1;
			chunkCountVertical = 1;
		}
	}
	
	
	
	[System.Serializable()]
	public class MMData_TerrainTexture : MMData
	{
		public bool isEnabled;							//Is terrain texture baking enabled?
		
		public ALPHA alpha;								//Where the baked alpha comes from
		public SAMPLING_TYPE samplingType;				//How a flat triangle samples the texture
		
		public bool useMipmap;							//Sample a smaller mipmap?
		public float mipmapBias;						//Which mipmap, from the largest to the smallest	[0 - 1]
		public bool useBlur;							//Blur the textures first?
		public int blurAmount;							//Blur iterations							[1 - 64]
		public int blurDownSample;						//Blur downsample							[0 - 5]
		
		public MMData_TerrainTexture()
		{
			Reset();
		}
		
		public MMData_TerrainTexture(MMData_TerrainTexture _data)
		{
			Reset();
			
			if(_data != null)
			{
				isEnabled = _data.isEnabled;
				alpha = _data.alpha;
				samplingType = _data.samplingType;
				useMipmap = _data.useMipmap;
				mipmapBias = _data.mipmapBias;
				useBlur = _data.useBlur;
				blurAmount = _data.blurAmount;
				blurDownSample = _data.blurDownSample;
			}
		}
		
		/// <summary>
		/// TextureAlpha is 0 here, while One is 0 in MMData_MeshTextureAndColor.ALPHA, so the two
		/// enums do not line up by number.
		/// </summary>
		public enum ALPHA
		{
			TextureAlpha,
			TextureAlphaInvert,
			One,
			Zero
		}
		
		/// <summary>
		/// Smooth comes first: MMGenerator compares these values as integers with the other
		/// classes' sampling types.
		/// </summary>
		public enum SAMPLING_TYPE
		{
			/// <summary>
			/// Smooth is 0, so a new object and a Reset both select it.
			/// </summary>
			Smooth,
			FlatHard,
			FlatSmooth,
			FlatSmoother
		}
		
		public void Reset()
		{
			isEnabled = false;
			
			alpha = ALPHA.TextureAlpha;
			samplingType = SAMPLING_TYPE.Smooth;
			
			useMipmap = false;
			mipmapBias = 0;
			useBlur = false;
			// blurAmount starts at 1, the bottom of its range, and blurDownSample starts at 0.
			blurAmount = 1;
			blurDownSample = 0;
		}
	}
	
	
	
	[System.Serializable()]
	public class MMData_MeshTextureAndColor : MMData
	{
		public bool isEnabled;							//Is texture and color baking enabled?
		
		public string colorName;						//Material tint color property
		public bool includeVertexColor;					//Multiply by the mesh vertex color?
		public ALPHA alpha;								//Where the baked alpha comes from
		public SAMPLING_TYPE samplingType;				//How a flat triangle samples the textures
		
		public string texture_1_Name;					//Main texture property
		public UV_SET texture_1_UVSet;					//Main texture UV set
		public bool texture_1_useMipmap;				//Sample a smaller mipmap?
		public float texture_1_mipmapBias;				//Which mipmap, from the largest to the smallest	[0 - 1]
		public bool texture_1_useBlur;					//Blur the texture first?
		public int texture_1_blurAmount;				//Blur iterations							[1 - 64]
		public int texture_1_blurDownSample;			//Blur downsample							[0 - 5]
		
		public string texture_2_Name;					//Second texture property, empty for none
		public UV_SET texture_2_UVSet;					//Second texture UV set
		public BLEND_TYPE texture_2_blendType;			//How the second texture blends with the main one
		public bool texture_2_useMipmap;				//Sample a smaller mipmap?
		public float texture_2_mipmapBias;				//Which mipmap, from the largest to the smallest	[0 - 1]
		public bool texture_2_useBlur;					//Blur the texture first?
		public int texture_2_blurAmount;				//Blur iterations							[1 - 64]
		public int texture_2_blurDownSample;			//Blur downsample							[0 - 5]
		
		public MMData_MeshTextureAndColor()
		{
			Reset();
		}
		
		public MMData_MeshTextureAndColor(MMData_MeshTextureAndColor _data)
		{
			Reset();
			
			if(_data != null)
			{
				isEnabled = _data.isEnabled;
				colorName = _data.colorName;
				includeVertexColor = _data.includeVertexColor;
				alpha = _data.alpha;
				samplingType = _data.samplingType;
				
				texture_1_Name = _data.texture_1_Name;
				texture_1_UVSet = _data.texture_1_UVSet;
				texture_1_useMipmap = _data.texture_1_useMipmap;
				texture_1_mipmapBias = _data.texture_1_mipmapBias;
				texture_1_useBlur = _data.texture_1_useBlur;
				texture_1_blurAmount = _data.texture_1_blurAmount;
				texture_1_blurDownSample = _data.texture_1_blurDownSample;
				
				texture_2_Name = _data.texture_2_Name;
				texture_2_UVSet = _data.texture_2_UVSet;
				texture_2_blendType = _data.texture_2_blendType;
				texture_2_useMipmap = _data.texture_2_useMipmap;
				texture_2_mipmapBias = _data.texture_2_mipmapBias;
				texture_2_useBlur = _data.texture_2_useBlur;
				texture_2_blurAmount = _data.texture_2_blurAmount;
				texture_2_blurDownSample = _data.texture_2_blurDownSample;
			}
		}
		
		public enum ALPHA
		{
			One,
			Zero,
			MainTextureAlpha,
			MainTextureAlphaInvert,
			SeconTextureAlpha,
			SeconTextureAlphaInvert,
			BlendAdd,
			BlendMultiply,
			BlendDecal,
			VertexAlpha,
			VertexAlphaInvert
		}
		
		/// <summary>
		/// Smooth comes first: MMGenerator compares these values as integers with the other
		/// classes' sampling types.
		/// </summary>
		public enum SAMPLING_TYPE
		{
			Smooth,
			FlatHard,
			FlatSmooth,
			FlatSmoother
		}
		
		/// <summary>
		/// UV0 reads mesh.uv, UV1 uv2, UV2 uv3 and UV3 uv4.
		/// </summary>
		public enum UV_SET
		{
			UV0,
			UV1,
			UV2,
			UV3
		}
		
		public enum BLEND_TYPE
		{
			Add,
			Multiply,
			Decal,
			Detail,
			MainTextureAlpha,
			MainTextureAlphaInvert,
			SecondTextureAlpha,
			SecondTextureAlphaInvert,
			VertexColorAlpha,
			VertexColorAlphaInvert
		}
		
		public void Reset()
		{
			isEnabled = false;
			
			// "_Color" and "_MainTex" are the Standard shader's tint and main texture properties.
			colorName = "_Color";
			includeVertexColor = false;
			alpha = ALPHA.One;
			samplingType = SAMPLING_TYPE.Smooth;
			
			texture_1_Name = "_MainTex";
			texture_1_UVSet = UV_SET.UV0;
			texture_1_useMipmap = false;
			texture_1_mipmapBias = 0;
			texture_1_useBlur = false;
			texture_1_blurAmount = 1;
			texture_1_blurDownSample = 0;
			
			texture_2_Name = string.Empty;
			texture_2_UVSet = UV_SET.UV0;
			texture_2_blendType = BLEND_TYPE.Multiply;
			texture_2_useMipmap = false;
			texture_2_mipmapBias = 0;
			texture_2_useBlur = false;
			texture_2_blurAmount = 1;
			texture_2_blurDownSample = 0;
		}
	}
	
	
	
	[System.Serializable()]
	public class MMData_MeshDisplace : MMData
	{
		public bool isEnabled;							//Is displace enabled?
		
		public string textureName;						//Displace texture property
		public UV_SET uvSet;							//Displace texture UV set
		public bool useMipmap;							//Sample a smaller mipmap?
		public float mipmapBias;						//Which mipmap, from the largest to the smallest	[0 - 1]
		public bool useBlur;							//Blur the texture first?
		public int blurAmount;							//Blur iterations							[1 - 64]
		public int blurDownSample;						//Blur downsample							[0 - 5]
		
		public READ_FROM readFrom;						//Texture channel that holds the displace value
		public float power;								//value^power
		public float strength;							//Displace distance for a value of 1
		public SAVE_TYPE saveType;						//Move the vertices, save the value to color, or both
		public SAVE_CHANNEL saveChannel;				//Red writes RGB, Alpha writes alpha
		public bool recalculateNormals;					//Recalculate normals after moving vertices?
		public bool recalculateTangents;				//Recalculate tangents after moving vertices?
		
		public MMData_MeshDisplace()
		{
			Reset();
		}
		
		public MMData_MeshDisplace(MMData_MeshDisplace _data)
		{
			Reset();
			
			if(_data != null)
			{
				isEnabled = _data.isEnabled;
				textureName = _data.textureName;
				uvSet = _data.uvSet;
				useMipmap = _data.useMipmap;
				mipmapBias = _data.mipmapBias;
				useBlur = _data.useBlur;
				blurAmount = _data.blurAmount;
				blurDownSample = _data.blurDownSample;
				readFrom = _data.readFrom;
				power = _data.power;
				strength = _data.strength;
				saveType = _data.saveType;
				saveChannel = _data.saveChannel;
				recalculateNormals = _data.recalculateNormals;
				recalculateTangents = _data.recalculateTangents;
			}
		}
		
		/// <summary>
		/// UV0 reads mesh.uv, UV1 uv2, UV2 uv3 and UV3 uv4.
		/// </summary>
		public enum UV_SET
		{
			/// <summary>
			/// This is a separate type from MMData_MeshTextureAndColor.UV_SET, with the same
			/// members; values pass between the two only by a cast.
			/// </summary>
			UV0,
			UV1,
			UV2,
			UV3
		}
		
		public enum READ_FROM
		{
			R,
			G,
			B,
			A,
			Grayscale
		}
		
		public enum SAVE_TYPE
		{
			DisplaceVertex,
			SaveToColor,
			DisplaceVertexAndSaveToColor
		}
		
		public enum SAVE_CHANNEL
		{
			Red,
			Alpha
		}
		
		public void Reset()
		{
			isEnabled = false;
			
			textureName = "_MainTex";
			uvSet = UV_SET.UV0;
			useMipmap = false;
			mipmapBias = 0;
			useBlur = false;
			blurAmount = 1;
			blurDownSample = 0;
			
			readFrom = READ_FROM.Grayscale;
			power = 1;
			strength = 1;
			saveType = SAVE_TYPE.DisplaceVertex;
			saveChannel = SAVE_CHANNEL.Red;
			recalculateNormals = true;
			recalculateTangents = true;
		}
	}
	
	
	
	[System.Serializable()]
	public class MMData_AmbientOcclusion : MMData
	{
		public bool isEnabled;							//Is ambient occlusion enabled?
		
		public SOLVER solver;							//Raycast, or OcclusionRender (replaced by Raycast)
		public int rayCount;							//Rays per vertex							[1 - ]
		public float range;								//Ray length; nearer hits occlude more
		public float intensity;							//Occlusion * intensity
		public float power;								//ao^power
		public Color shadowColor;						//Color of full occlusion
		public SAVE_CHANNEL saveChannel;				//RGB, or alpha only
		public SAMPLING_TYPE samplingType;				//Flat averages a triangle's corners
		
		public bool useDirtTexture;						//Tint the occlusion with a texture?
		public Texture2D dirtTexture;					//Dirt texture, read at uv
		public float dirtTextureUVScale;				//uv * scale
		public bool dirtTextureMaskWithAlpha;			//Dirt alpha masks the occlusion?
		
		public bool useSmooth;							//Average vertices that lie close together?
		public float smoothRadius;						//Distance for smoothing, in mesh units
		
		public LayerMask layerMask;						//Layers the OcclusionRender solver sees
		public float occlusionDistance;					//Far plane of the OcclusionRender solver
		
		public bool useBlur;							//Blur the terrain occlusion texture?
		public int blurAmount;							//Blur iterations							[1 - 64]
		public int blurDownSample;						//Blur downsample							[0 - 5]
		public bool exportResults;						//Keep the terrain occlusion texture after conversion?
		
		public MMData_AmbientOcclusion()
		{
			Reset();
		}
		
		public MMData_AmbientOcclusion(MMData_AmbientOcclusion _data)
		{
			Reset();
			
			if(_data != null)
			{
				isEnabled = _data.isEnabled;
				solver = _data.solver;
				rayCount = _data.rayCount;
				range = _data.range;
				intensity = _data.intensity;
				power = _data.power;
				shadowColor = _data.shadowColor;
				saveChannel = _data.saveChannel;
				samplingType = _data.samplingType;
				useDirtTexture = _data.useDirtTexture;
				// Texture2D is a reference type, so the copy and the original share one texture
				// object.
				dirtTexture = _data.dirtTexture;
				dirtTextureUVScale = _data.dirtTextureUVScale;
				dirtTextureMaskWithAlpha = _data.dirtTextureMaskWithAlpha;
				useSmooth = _data.useSmooth;
				smoothRadius = _data.smoothRadius;
				// LayerMask is a struct, so it is copied by value.
				layerMask = _data.layerMask;
				occlusionDistance = _data.occlusionDistance;
				useBlur = _data.useBlur;
				blurAmount = _data.blurAmount;
				blurDownSample = _data.blurDownSample;
				exportResults = _data.exportResults;
			}
		}
		
		public enum SOLVER
		{
			Raycast,
			OcclusionRender
		}
		
		public enum SAVE_CHANNEL
		{
			RGB,
			Alpha
		}
		
		public enum SAMPLING_TYPE
		{
			/// <summary>
			/// There are only two values here; Flat is 1, the same number as FlatHard in the
			/// four-value sampling enums.
			/// </summary>
			Smooth,
			Flat
		}
		
		/// <summary>
		/// The shortest ray, and the nearest hit that counts.
		/// </summary>
		public static float GetMinRange()
		{
			// MMData_MeshThickness.GetMinRange returns the same 0.001.
			return 0.001f;
		}
		
		public void Reset()
		{
			isEnabled = false;
			
			solver = SOLVER.Raycast;
			rayCount = 64;
			range = 1;
			intensity = 1;
			power = 1;
			// Opaque black.
			shadowColor = new Color(0, 0, 0, 1);
			saveChannel = SAVE_CHANNEL.RGB;
			samplingType = SAMPLING_TYPE.Smooth;
			
			useDirtTexture = false;
			dirtTexture = null;
			dirtTextureUVScale = 1;
			dirtTextureMaskWithAlpha = false;
			
			useSmooth = false;
			smoothRadius = 0.1f;
			
			// An empty mask, which selects no layers.
			layerMask = new LayerMask();
			occlusionDistance = 1;
			
			useBlur = false;
			blurAmount = 1;
			blurDownSample = 0;
			exportResults = false;
		}
	}
	
	
	
	[System.Serializable()]
	public class MMData_MeshThickness : MMData
	{
		public bool isEnabled;							//Is mesh thickness enabled?
		
		public SOLVER solver;							//Raycast, or OcclusionRender (replaced by Raycast)
		public int rayCount;							//Rays per vertex							[1 - ]
		public float rayLength;							//Ray length
		public SAMPLING_TYPE samplingType;				//Flat averages a triangle's corners
		public bool invert;								//Invert the thickness?
		public float intensity;							//Thickness * intensity
		public float power;								//thickness^power
		public LIMITER limiter;							//Clamp to, or remap onto, limiterMin - limiterMax
		public float limiterMin;						//Lower limit								[0 - 1]
		public float limiterMax;						//Upper limit								[0 - 1]
		public SAVE_CHANNEL saveChannel;				//RGB, or alpha only
		public bool useSmooth;							//Average vertices that lie close together?
		public float smoothRadius;						//Distance for smoothing, in mesh units
		public LayerMask layerMask;						//Layers the OcclusionRender solver sees
		
		public MMData_MeshThickness()
		{
			Reset();
		}
		
		public MMData_MeshThickness(MMData_MeshThickness _data)
		{
			Reset();
			
			if(_data != null)
			{
				isEnabled = _data.isEnabled;
				solver = _data.solver;
				rayCount = _data.rayCount;
				rayLength = _data.rayLength;
				samplingType = _data.samplingType;
				invert = _data.invert;
				intensity = _data.intensity;
				power = _data.power;
				limiter = _data.limiter;
				limiterMin = _data.limiterMin;
				limiterMax = _data.limiterMax;
				saveChannel = _data.saveChannel;
				useSmooth = _data.useSmooth;
				smoothRadius = _data.smoothRadius;
				layerMask = _data.layerMask;
			}
		}
		
		public enum SOLVER
		{
			Raycast,
			OcclusionRender
		}
		
		public enum SAMPLING_TYPE
		{
			Smooth,
			Flat
		}
		
		public enum LIMITER
		{
			Clamp,
			Remap
		}
		
		public enum SAVE_CHANNEL
		{
			RGB,
			Alpha
		}
		
		/// <summary>
		/// The shortest ray, and the nearest hit that counts.
		/// </summary>
		public static float GetMinRange()
		{
			return 0.001f;
		}
		
		public void Reset()
		{
			isEnabled = false;
			
			solver = SOLVER.Raycast;
			rayCount = 64;
			rayLength = 1;
			samplingType = SAMPLING_TYPE.Smooth;
			invert = false;
			intensity = 1;
			power = 1;
			limiter = LIMITER.Clamp;
			limiterMin = 0;
			limiterMax = 1;
			saveChannel = SAVE_CHANNEL.RGB;
			useSmooth = false;
			smoothRadius = 0.1f;
			
			// An empty mask, which selects no layers.
			layerMask = new LayerMask();
		}
	}
	
	
	
	[System.Serializable()]
	public class MMData_IndirectLighting : MMData
	{
		public bool isEnabled;							//Is indirect lighting enabled?
		
		public SOLVER solver;							//Sky color, cube map or scene skybox
		public Cubemap cubeMap;							//Cube map for the CubeMap solver
		public bool useMipMps;							//Sample a smaller cube map mipmap?
		public float mipmapBias;						//Which mipmap, from the largest to the smallest	[0 - 1]
		public SAMPLING_TYPE samplingType;				//Flat averages a triangle's corners
		public Color skyColor;							//Sky color, and the cube map tint
		public float contrast;							//Cube map contrast around mid grey
		public float intensity;							//Cube map * intensity
		public float lightStrength;						//White light added to the indirect light
		
		public MMData_IndirectLighting()
		{
			Reset();
		}
		
		public MMData_IndirectLighting(MMData_IndirectLighting _data)
		{
			Reset();
			
			if(_data != null)
			{
				isEnabled = _data.isEnabled;
				solver = _data.solver;
				// The copy and the original share one Cubemap, since it is a reference type.
				cubeMap = _data.cubeMap;
				useMipMps = _data.useMipMps;
				mipmapBias = _data.mipmapBias;
				samplingType = _data.samplingType;
				skyColor = _data.skyColor;
				contrast = _data.contrast;
				intensity = _data.intensity;
				lightStrength = _data.lightStrength;
			}
		}
		
		public enum SOLVER
		{
			SolidColor,
			CubeMap,
			SceneSkybox
		}
		
		/// <summary>
		/// Smooth comes first: MMGenerator compares these values as integers with the other
		/// classes' sampling types.
		/// </summary>
		public enum SAMPLING_TYPE
		{
			Smooth,
			Flat
		}
		
		public void Reset()
		{
			isEnabled = false;
			
			solver = SOLVER.SolidColor;
			cubeMap = null;
			useMipMps = false;
			mipmapBias = 0;
			samplingType = SAMPLING_TYPE.Smooth;
			skyColor = Color.white;
			contrast = 1;
			intensity = 1;
			lightStrength = 0;
		}
	}
	
	
	
	[System.Serializable()]
	public class MMData_Lightmap : MMData
	{
		public bool isEnabled;							//Is lightmap baking enabled?
		
		public bool readLightmapUsingUV1;				//Read the lightmap at uv when uv2 is missing?
		public bool useMipmap;							//Sample a smaller mipmap?
		public float mipmapBias;						//Which mipmap, from the largest to the smallest	[0 - 1]
		public bool useBlur;							//Blur the lightmap first?
		public int blurAmount;							//Blur iterations							[1 - 64]
		public int blurDownSample;						//Blur downsample							[0 - 5]
		public SAMPLING_TYPE samplingType;				//How a flat triangle samples the lightmap
		public float gamma;								//Lightmap alpha^gamma
		public float lightmapHDR;						//HDR range of the encoded lightmap
		public float intensity;							//Lerp from white to the lightmap
		public SAVE_CHANNEL saveChannel;				//RGB, or alpha only
		public bool grayscale;							//Bake the lightmap as grey?
		
		public MMData_Lightmap()
		{
			Reset();
		}
		
		public MMData_Lightmap(MMData_Lightmap _data)
		{
			Reset();
			
			if(_data != null)
			{
				isEnabled = _data.isEnabled;
				readLightmapUsingUV1 = _data.readLightmapUsingUV1;
				useMipmap = _data.useMipmap;
				mipmapBias = _data.mipmapBias;
				useBlur = _data.useBlur;
				blurAmount = _data.blurAmount;
				blurDownSample = _data.blurDownSample;
				samplingType = _data.samplingType;
				gamma = _data.gamma;
				lightmapHDR = _data.lightmapHDR;
				intensity = _data.intensity;
				saveChannel = _data.saveChannel;
				grayscale = _data.grayscale;
			}
		}
		
		/// <summary>
		/// Smooth comes first: MMGenerator compares these values as integers with the other
		/// classes' sampling types.
		/// </summary>
		public enum SAMPLING_TYPE
		{
			Smooth,
			FlatHard,
			FlatSmooth,
			FlatSmoother
		}
		
		public enum SAVE_CHANNEL
		{
			RGB,
			Alpha
		}
		
		public void Reset()
		{
			isEnabled = false;
			
			readLightmapUsingUV1 = false;
			useMipmap = false;
			mipmapBias = 0;
			useBlur = false;
			blurAmount = 1;
			blurDownSample = 0;
			samplingType = SAMPLING_TYPE.Smooth;
			gamma = 1;
			lightmapHDR = 8;
			intensity = 1;
			saveChannel = SAVE_CHANNEL.RGB;
			grayscale = false;
		}
	}
	
	
	
	[System.Serializable()]
	public class MMData_Optimize : MMData
	{
		public bool isEnabled;							//Is optimize enabled? Channels not saved come back empty
		
		public bool saveUV;								//Keep uv?
		public bool saveUV2;							//Keep uv2?
		public bool saveNormal;							//Keep normals?
		public bool saveTangent;						//Keep tangents?
		public bool saveColor;							//Keep vertex colors?
		public bool saveSkin;							//Keep bone weights and bind poses?
		
		public MMData_Optimize()
		{
			Reset();
		}
		
		public MMData_Optimize(MMData_Optimize _data)
		{
			Reset();
			
			if(_data != null)
			{
				isEnabled = _data.isEnabled;
				saveUV = _data.saveUV;
				saveUV2 = _data.saveUV2;
				saveNormal = _data.saveNormal;
				saveTangent = _data.saveTangent;
				saveColor = _data.saveColor;
				saveSkin = _data.saveSkin;
			}
		}
		
		public void Reset()
		{
			isEnabled = false;
			
			// Every save flag starts true, so a caller clears only the channels to drop.
			saveUV = true;
			saveUV2 = true;
			saveNormal = true;
			saveTangent = true;
			saveColor = true;
			saveSkin = true;
		}
	}
}
