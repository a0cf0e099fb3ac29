/*
 * Builds a textured, tinted cube, a floor-and-box group and a two-layer terrain through Scene,
 * then runs each MMGenerator conversion on them and prints the meshes and build messages that come
 * back. Each conversion is preceded by Start, which prints a heading and installs the progress
 * callback. The info and infoFull out arrays are reused by every call and read by Print straight
 * after it. FloorColor then reads vertex colours from the combined group mesh to compare the floor
 * beside the box with the floor far from it.
 */
using System;
using System.Linq;
using UnityEngine;
using VacuumShaders.MeshMaterializer;

namespace Example
{
    /// <summary>
    /// Does the Unity editor's part: builds a scene in the Unity stand-in and runs each
    /// conversion on it, printing what comes back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Bottom row red and green, top row blue and white, times a pink tint.
            Texture2D texture = Scene.Texture(2, new Color(1, 0, 0), new Color(0, 1, 0), new Color(0, 0, 1), Color.white);
            Material material = Scene.Material(texture, new Color(1, 0.5f, 0.5f));
            GameObject cube = Scene.MeshObject("Cube", Scene.Cube(Vector3.zero, 1), material);

            // Reset leaves every settings kind switched off, so isEnabled is set here for texture
            // and occlusion. The surface settings have no such switch; only surfaceType changes
            // them.
            MMData_MeshTextureAndColor textureAndColor = new MMData_MeshTextureAndColor();
            textureAndColor.isEnabled = true;
            MMData_AmbientOcclusion ambientOcclusion = new MMData_AmbientOcclusion();
            ambientOcclusion.isEnabled = true;
            MMData_SurfaceInfo flat = new MMData_SurfaceInfo();
            flat.surfaceType = MMData_SurfaceInfo.SURFACE_TYPE.Flat;

            MMGenerator.CONVERTION_INFO[] info;
            string[] infoFull;

            Start("MaterializeMesh, Original surface, texture and colour, ambient occlusion");
            Print(MMGenerator.MaterializeMesh(cube.GetComponent<MeshRenderer>(), out info, out infoFull, textureAndColor, ambientOcclusion), info, infoFull);

            Start("MaterializeMesh, Flat surface, texture and colour");
            // The same cube renderer is converted again, this time with Flat surface settings in
            // place of ambient occlusion.
            Print(MMGenerator.MaterializeMesh(cube.GetComponent<MeshRenderer>(), out info, out infoFull, textureAndColor, flat), info, infoFull);

            // A white floor of 6 x 6 quads, 3 units across, with a unit cube resting on its
            // middle.
            GameObject group = new GameObject("Group");
            // The floor's corner is at -1.5 and it has 6 quads of 0.5, so it spans -1.5 to 1.5 on
            // X and Z, centred under the box.
            GameObject floor = Scene.MeshObject("Floor", Scene.Floor(new Vector3(-1.5f, 0, -1.5f), 6, 0.5f), Scene.Material(Scene.Texture(1, Color.white), Color.white));
            GameObject box = Scene.MeshObject("Box", Scene.Cube(Vector3.zero, 1), material);
            floor.transform.parent = group.transform;
            box.transform.parent = group.transform;
            // Raising the unit cube by half its side puts its bottom face at y 0, resting on the
            // floor.
            box.transform.localPosition = new Vector3(0, 0.5f, 0);

            Start("CanBeCombined, MaterializeMeshGroup, ambient occlusion");
            Console.WriteLine("CanBeCombined: " + MMGenerator.CanBeCombined(group.transform));
            Mesh combined = MMGenerator.MaterializeMeshGroup(group.transform, out info, out infoFull, textureAndColor, ambientOcclusion);
            Print(combined, info, infoFull);
            // The cube spans -0.5 to 0.5, so (1, 0, 0) lies half a unit from its side, while (1.5,
            // 0, 1.5) is the floor's far corner.
            Console.WriteLine("floor next to the cube:  " + FloorColor(combined, new Vector3(1, 0, 0)));
            Console.WriteLine("floor far from the cube: " + FloorColor(combined, new Vector3(1.5f, 0, 1.5f)));

            // Green on the left fading into grey on the right.
            Terrain terrain = Scene.Terrain(16, 4, Scene.Texture(1, new Color(0.2f, 0.6f, 0.2f)), Scene.Texture(1, Color.gray));
            MMData_TerrainToMesh terrainToMesh = new MMData_TerrainToMesh();
            terrainToMesh.isEnabled = true;
            // With 9 x 9 vertices a chunk holds 81 vertices for an Original surface and 2 * 8 * 8
            // = 128 triangles.
            terrainToMesh.vertexCountHorizontal = terrainToMesh.vertexCountVertical = 9;
            MMData_TerrainTexture terrainTexture = new MMData_TerrainTexture();
            terrainTexture.isEnabled = true;

            Start("MaterializeTerrain, one chunk");
            foreach (Mesh chunk in MMGenerator.MaterializeTerrain(terrain, out info, out infoFull, terrainToMesh, terrainTexture))
            {
                Print(chunk, info, infoFull);
            }

            // Two chunks each way make GetChunkCount 4; the loop prints one block per mesh
            // returned.
            terrainToMesh.chunkCountHorizontal = terrainToMesh.chunkCountVertical = 2;
            Start("MaterializeTerrain, 2 x 2 chunks");
            foreach (Mesh chunk in MMGenerator.MaterializeTerrain(terrain, out info, out infoFull, terrainToMesh, terrainTexture))
            {
                Print(chunk, info, infoFull);
            }
        }

        /// <summary>
        /// The editor sets the progress callback before every conversion; each conversion
        /// clears it when it ends.
        /// </summary>
        static void Start(string _title)
        {
            Console.WriteLine();
            Console.WriteLine("== " + _title);
            // The name and the percentage are joined with no space between them; "P0" shows a
            // value of 0.5 as 50 percent with no decimals.
            MMGenerator.callback = (_name, _value) => Console.WriteLine("   progress: " + _name + _value.ToString("P0"));
        }

        static void Print(Mesh _mesh, MMGenerator.CONVERTION_INFO[] _info, string[] _infoFull)
        {
            Console.WriteLine("build info: " + string.Join(", ", _info));
            foreach (string message in _infoFull)
            {
                Console.WriteLine("   " + message);
            }
            // Each triangle takes three indices, so the index count is divided by 3; the input
            // cube gives 24 vertices and 12 triangles.
            Console.WriteLine("mesh '" + _mesh.name + "': " + _mesh.vertexCount + " vertices, " + _mesh.triangles.Length / 3 + " triangles");
            // At most four colours are printed, and nothing is printed when the mesh has no
            // colours.
            Console.WriteLine("first colours: " + string.Join(" ", _mesh.colors.Take(4)));
        }

        /// <summary>
        /// The colour of the floor vertex nearest _point.
        /// </summary>
        static Color FloorColor(Mesh _mesh, Vector3 _point)
        {
            Vector3[] vertices = _mesh.vertices;
            // Only vertices at exactly y 0 are candidates. If there are none, First throws
            // InvalidOperationException.
            int nearest = Enumerable.Range(0, vertices.Length).Where(_i => vertices[_i].y == 0).OrderBy(_i => Vector3.Distance(vertices[_i], _point)).First();
            // Colours line up with vertices by index, so the nearest vertex's index selects its
            // colour.
            return _mesh.colors[nearest];
        }
    }
}
