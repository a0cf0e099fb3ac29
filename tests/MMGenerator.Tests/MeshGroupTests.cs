/*
 * Checks how the generator merges a parent's child meshes. CanBeCombined is expected to give one
 * COMBINE_INFO at a time, as the children are changed step by step. MaterializeMeshGroup merges
 * the children into a single mesh expressed in the parent's local space. Ambient occlusion is
 * baked across all the children, and the parent's transform is the same after the call as before
 * it.
 */
using System.Linq;
using Example;
using UnityEngine;
using VacuumShaders.MeshMaterializer;
using Xunit;

namespace MMGeneratorTests
{
    public class MeshGroupTests : BakeTest
    {
        /// <summary>
        /// Sets the parent relationship and returns the child, so a call can both create and attach
        /// a child.
        /// </summary>
        static GameObject Child(GameObject _parent, GameObject _child)
        {
            _child.transform.parent = _parent.transform;
            return _child;
        }

        [Fact]
        public void CanBeCombined_NamesTheFirstProblemOrOK()
        {
            Material material = Scene.Material(Scene.Texture(1, Color.white), Color.white);
            GameObject parent = new GameObject("Parent");

            // Checks run in order: null parent first, then a parent with no mesh children.
            Assert.Equal(MMGenerator.COMBINE_INFO.ParentIsNull, MMGenerator.CanBeCombined(null));
            Assert.Equal(MMGenerator.COMBINE_INFO.NoMeshData, MMGenerator.CanBeCombined(parent.transform));

            // The child has a MeshFilter with a null mesh, which gives a different answer from
            // having no mesh children.
            GameObject empty = Child(parent, Scene.MeshObject("Empty", null, material));
            Assert.Equal(MMGenerator.COMBINE_INFO.SomeMeshesAreNull, MMGenerator.CanBeCombined(parent.transform));

            Mesh large = new Mesh();
            // 65001 vertices is enough for CanBeCombined to report that the vertex limit is
            // exceeded.
            large.vertices = new Vector3[65001];
            empty.GetComponent<MeshFilter>().sharedMesh = large;
            Assert.Equal(MMGenerator.COMBINE_INFO.VertexCountLimitExceeded, MMGenerator.CanBeCombined(parent.transform));

            empty.GetComponent<MeshFilter>().sharedMesh = Scene.Cube(Vector3.zero, 1);
            Assert.Equal(MMGenerator.COMBINE_INFO.OK, MMGenerator.CanBeCombined(parent.transform));

            // Adding one skinned child makes the whole group fail, even though the other child is
            // now valid.
            Child(parent, new GameObject("Skinned")).AddComponent<SkinnedMeshRenderer>();
            Assert.Equal(MMGenerator.COMBINE_INFO.SkinnedMeshesCannotCombine, MMGenerator.CanBeCombined(parent.transform));
        }

        [Fact]
        public void MaterializeMeshGroup_GivesOneMeshInTheParentsSpaceAndPutsTheParentBack()
        {
            Material white = Scene.Material(Scene.Texture(1, Color.white), Color.white);
            GameObject parent = new GameObject("Parent");
            GameObject floor = Child(parent, Scene.MeshObject("Floor", Scene.Floor(new Vector3(-1.5f, 0, -1.5f), 6, 0.5f), white));
            GameObject box = Child(parent, Scene.MeshObject("Box", Scene.Cube(Vector3.zero, 1), white));
            box.transform.localPosition = new Vector3(0, 0.5f, 0);
            parent.transform.position = new Vector3(5, 1, 0);
            parent.transform.rotation = Quaternion.Euler(0, 90, 0);
            parent.transform.localScale = new Vector3(2, 2, 2);
            MMData_AmbientOcclusion ambientOcclusion = new MMData_AmbientOcclusion();
            ambientOcclusion.isEnabled = true;
            // A no-op callback is installed before the group bake, so any progress reports from
            // the generator go nowhere.
            MMGenerator.callback = (_name, _value) => { };

            Mesh mesh = MMGenerator.MaterializeMeshGroup(parent.transform, out info, out infoFull, TextureAndColor(), ambientOcclusion);

            // There is one Ok entry for each of the two children.
            Assert.Equal(new[] { MMGenerator.CONVERTION_INFO.Ok, MMGenerator.CONVERTION_INFO.Ok }, info);
            Assert.Equal("Floor", mesh.name);
            Assert.Equal(1, mesh.subMeshCount);
            // The expected vertices are the children's local vertices, with the box offset by its
            // local 0.5 in y, and none of the parent's position, rotation or scale.
            Vector3[] expected = floor.GetComponent<MeshFilter>().sharedMesh.vertices.Concat(Scene.Cube(new Vector3(0, 0.5f, 0), 1).vertices).ToArray();
            Assert.Equal(expected.Length, mesh.vertexCount);
            Assert.All(mesh.vertices.Zip(expected, (_actual, _expected) => Vector3.Distance(_actual, _expected)), _distance => Assert.True(_distance < 1e-4f));

            // Occlusion is baked across the children: the floor beside the box darkens.
            Assert.True(ColorAt(mesh, new Vector3(1, 0, 0)).r < 0.97f);
            // The far corner of the floor is expected to stay fully lit.
            Same(Color.white, ColorAt(mesh, new Vector3(1.5f, 0, 1.5f)));

            Assert.True(Vector3.Distance(new Vector3(5, 1, 0), parent.transform.position) < 1e-4f);
            // Rotating the x axis 90 degrees about y gives (0, 0, -1), so this checks that the
            // parent's rotation was restored.
            Assert.True(Vector3.Distance(new Vector3(0, 0, -1), parent.transform.rotation * new Vector3(1, 0, 0)) < 1e-4f);
            Assert.Equal(2, parent.transform.localScale.x);
        }
    }
}
