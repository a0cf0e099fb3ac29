using UnityEngine;

namespace VacuumShaders.MeshMaterializer.Internal
{
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class OcclusionRenderCamera : MonoBehaviour
	{
		[HideInInspector]
		public bool isRendering = false;
		
		
		[HideInInspector]
		public Color vertexAOValue = Color.clear;					//Resulting vertex ao color from this camera render
		
		
		
		
		
		
		/// <summary>
		/// This runs after the camera renders and reads whatever RenderTexture.active holds, so the
		/// camera must be rendering into a render texture.
		/// </summary>
		void OnPostRender()
		{
			Texture2D t2d = new Texture2D(RenderTexture.active.width, RenderTexture.active.height, TextureFormat.RGB24, true);	
			
			t2d.ReadPixels(new Rect(0,0,RenderTexture.active.width, RenderTexture.active.height), 0, 0, true);
			
			// The last mip level of a full chain is 1x1, so its single pixel is the average of the
			// whole frame.
			vertexAOValue = t2d.GetPixels(t2d.mipmapCount-1)[0]; //Get last MipMap of texture to merge pixels
			
			// The temporary texture is destroyed on every render so textures do not pile up.
			Object.DestroyImmediate(t2d);
			
			// Clearing this flag signals that vertexAOValue holds this render's result.
			isRendering = false;	
		}
	}
}
