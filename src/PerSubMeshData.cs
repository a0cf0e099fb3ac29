using UnityEngine;

namespace VacuumShaders.MeshMaterializer
{
	/// <summary>
	/// Defines what and on which SubMesh will be applied
	/// </summary>
	internal class PerSubMeshData
	{
		/// <summary>
		/// Per-submesh switches for what gets applied. DisableAll clears all four in one statement.
		/// </summary>
		public bool tintColor;
		public bool mainTexture;
		public bool secondTexture;
		public bool displace;
		
		
		
		public void DisableAll()
		{
			tintColor = mainTexture = secondTexture = displace = false;
		}
	}

	
	
}
