// Stand-in for the Unity engine (UnityEngine), which can't run here: objects, game objects,
// components, transforms, renderers, the mesh collider's ray cast and a camera that draws
// nothing, with only the members that the library, the example and the tests call; see
// README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;

        public virtual string name { get; set; } = string.Empty;
        public HideFlags hideFlags { get; set; }

        public static void DestroyImmediate(Object _obj)
        {
            DestroyImmediate(_obj, false);
        }

        /// <summary>
        /// Null and already destroyed objects are let through.
        /// </summary>
        public static void DestroyImmediate(Object _obj, bool _allowDestroyingAssets)
        {
            if (_obj == null)
            {
                return;
            }
            _obj.destroyed = true;
            _obj.OnDestroy();
        }

        /// <summary>
        /// Only meshes and 2D textures can be copied here; the copy is deep.
        /// </summary>
        public static T Instantiate<T>(T _original) where T : Object
        {
            T copy = (T)_original.Clone();
            copy.name = _original.name + "(Clone)";
            return copy;
        }

        internal virtual void OnDestroy()
        {
        }

        internal virtual Object Clone()
        {
            throw new NotSupportedException("The stand-in copies meshes and 2D textures only.");
        }

        /// <summary>
        /// A destroyed object equals null, as in the engine.
        /// </summary>
        public static bool operator ==(Object _x, Object _y)
        {
            bool xIsNull = ReferenceEquals(_x, null) || _x.destroyed;
            bool yIsNull = ReferenceEquals(_y, null) || _y.destroyed;

            if (xIsNull || yIsNull)
            {
                return xIsNull && yIsNull;
            }
            return ReferenceEquals(_x, _y);
        }

        public static bool operator !=(Object _x, Object _y) => !(_x == _y);
        public override bool Equals(object _other) => ReferenceEquals(this, _other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string _name)
        {
            name = _name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public int layer { get; set; }

        /// <summary>
        /// Engine components and the project's own MonoBehaviours alike.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// This object's components, then each child's, in hierarchy order.
        /// </summary>
        internal void CollectComponents<T>(List<T> _result)
        {
            _result.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.CollectComponents(_result);
            }
        }

        internal override void OnDestroy()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                DestroyImmediate(child.gameObject);
            }
            foreach (Component component in components.ToArray())
            {
                DestroyImmediate(component);
            }
            transform.parent = null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        /// <summary>
        /// Nothing is inactive here, so _includeInactive changes nothing.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool _includeInactive)
        {
            List<T> result = new List<T>();
            gameObject.CollectComponents(result);
            return result.ToArray();
        }

        internal override void OnDestroy()
        {
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>
    /// Local position, rotation and scale, composed through the parent chain.
    /// </summary>
    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        internal Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// Setting it keeps the local values, so the object moves with its new parent.
        /// </summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
            set => localPosition = parent == null ? value : parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parent == null ? local : parent.localToWorldMatrix * local;
            }
        }

        internal Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.InverseTRS(localPosition, localRotation, localScale);
                return parent == null ? local : local * parent.worldToLocalMatrix;
            }
        }

        public Vector3 TransformPoint(Vector3 _position) => localToWorldMatrix.MultiplyPoint3x4(_position);

        /// <summary>
        /// Rotation only; scale is left out.
        /// </summary>
        public Vector3 TransformDirection(Vector3 _direction) => rotation * _direction;

        public void LookAt(Vector3 _worldPosition)
        {
            rotation = Quaternion.LookRotation(_worldPosition - position, Vector3.up);
        }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public int lightmapIndex { get; set; } = -1;

        /// <summary>
        /// xy scale, zw offset.
        /// </summary>
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider : Component
    {
        public virtual bool Raycast(Ray _ray, out RaycastHit _hitInfo, float _maxDistance)
        {
            _hitInfo = new RaycastHit();
            return false;
        }
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// The nearest hit on this collider's mesh within _maxDistance, placed by this object's
        /// transform. A triangle is hit only from the side its normal Cross(b-a, c-a) faces.
        /// </summary>
        public override bool Raycast(Ray _ray, out RaycastHit _hitInfo, float _maxDistance)
        {
            _hitInfo = new RaycastHit();
            if (sharedMesh == null)
            {
                return false;
            }

            // In local space the ray keeps its parameter, so distances stay world distances.
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 origin = toLocal.MultiplyPoint3x4(_ray.origin);
            Vector3 direction = toLocal.MultiplyVector(_ray.direction);

            // Watertight test (Woop, Benthin and Wald): seen along the ray's largest axis, with
            // the triangle sheared so the ray runs straight down it, the three edges are tested
            // in 2D. Two triangles that share an edge get exactly opposite values for it, so a
            // ray through the edge hits one of them, and a near miss stays a miss.
            int kz = Math.Abs(direction.x) > Math.Abs(direction.y) ? (Math.Abs(direction.x) > Math.Abs(direction.z) ? 0 : 2) : (Math.Abs(direction.y) > Math.Abs(direction.z) ? 1 : 2);
            int kx = (kz + 1) % 3;
            int ky = (kx + 1) % 3;
            if (Axis(direction, kz) < 0)
            {
                int swap = kx;
                kx = ky;
                ky = swap;
            }
            float sx = Axis(direction, kx) / Axis(direction, kz);
            float sy = Axis(direction, ky) / Axis(direction, kz);
            float sz = 1 / Axis(direction, kz);

            Vector3[] vertices = sharedMesh.vertexData;
            bool found = false;
            float nearest = _maxDistance;

            foreach (int[] triangles in sharedMesh.subMeshes)
            {
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    Vector3 a = vertices[triangles[i]] - origin;
                    Vector3 b = vertices[triangles[i + 1]] - origin;
                    Vector3 c = vertices[triangles[i + 2]] - origin;
                    float ax = Axis(a, kx) - sx * Axis(a, kz);
                    float ay = Axis(a, ky) - sy * Axis(a, kz);
                    float bx = Axis(b, kx) - sx * Axis(b, kz);
                    float by = Axis(b, ky) - sy * Axis(b, kz);
                    float cx = Axis(c, kx) - sx * Axis(c, kz);
                    float cy = Axis(c, ky) - sy * Axis(c, kz);

                    // All three at or above zero: the ray meets the triangle from its front.
                    float u = cx * by - cy * bx;
                    float v = ax * cy - ay * cx;
                    float w = bx * ay - by * ax;
                    float determinant = u + v + w;
                    if (u < 0 || v < 0 || w < 0 || determinant == 0)
                    {
                        continue;
                    }

                    float distance = (u * Axis(a, kz) + v * Axis(b, kz) + w * Axis(c, kz)) * sz / determinant;
                    if (distance >= 0 && distance <= nearest)
                    {
                        nearest = distance;
                        found = true;
                    }
                }
            }

            _hitInfo.distance = nearest;
            return found;
        }

        static float Axis(Vector3 _vector, int _axis) => _axis == 0 ? _vector.x : (_axis == 1 ? _vector.y : _vector.z);
    }

    /// <summary>
    /// Draws nothing: Render clears the target to the background colour, then sends
    /// OnPostRender to the behaviours of its object.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; }
        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public RenderingPath renderingPath { get; set; }
        public float aspect { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect pixelRect { get; set; }

        public void Render()
        {
            RenderTexture previous = RenderTexture.active;
            for (int i = 0; i < targetTexture.pixels.Length; i++)
            {
                targetTexture.pixels[i] = backgroundColor;
            }
            RenderTexture.active = targetTexture;

            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo onPostRender = behaviour.GetType().GetMethod("OnPostRender", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                onPostRender?.Invoke(behaviour, null);
            }

            RenderTexture.active = previous;
        }

        /// <summary>
        /// There are no shaders to draw with.
        /// </summary>
        public void SetReplacementShader(Shader _shader, string _replacementTag)
        {
        }
    }
}
