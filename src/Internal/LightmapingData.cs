using UnityEngine;

namespace VacuumShaders.MeshMaterializer.Internal
{
	/// <summary>
	/// An empty menu path keeps this component out of the Add Component menu.
	/// </summary>
	[AddComponentMenu("")]
	public class LightmapingData : MonoBehaviour
	{
		[HideInInspector]
		public int lightmapIndex;				//Lightmap Index on which o which specific mesh is precomputated
		
		[HideInInspector]
		public Vector4 lightmapScaleOffset;		//Lightmap Scale Offset of the mesh
		
		
		/// <summary>
		/// Reads the lightmap data from MeshrRenderer/Terrain
		/// </summary>
		public void ReadLightmapData()
		{
			// A Renderer is checked first, and a Terrain is read only when no Renderer exists. If
			// neither is present, both fields keep their previous values.
			Renderer ren = GetComponent<Renderer>();
			
			if(ren != null)
			{
				lightmapIndex = ren.lightmapIndex;
				lightmapScaleOffset = ren.lightmapScaleOffset;
			}
			else
			{
				Terrain ter = GetComponent<Terrain>();
				if(ter != null)
				{
					lightmapIndex = ter.lightmapIndex;
					lightmapScaleOffset = ter.lightmapScaleOffset;
				}
			}
		}
		
		
		
		/// <summary>
		/// Writes the lightmap data to MeshrRenderer/Terrain
		/// </summary>
		public void WriteLightmapData()
		{
			// This uses the same Renderer-then-Terrain order as ReadLightmapData, so stored values
			// go back to the component they came from.
			Renderer ren = GetComponent<Renderer>();
			
			if(ren != null)
			{
				ren.lightmapIndex = lightmapIndex;
				ren.lightmapScaleOffset = lightmapScaleOffset;
			}
			else
			{
				Terrain ter = GetComponent<Terrain>();
				if(ter != null)
				{
					ter.lightmapIndex = lightmapIndex;
					ter.lightmapScaleOffset = lightmapScaleOffset;
				}
			}
		}
	}
}
