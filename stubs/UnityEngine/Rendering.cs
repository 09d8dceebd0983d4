// Stands in for Unity's rendering data: Camera (orthographic projection), Renderer and its kinds, MeshFilter, Mesh,
// Material, Shader and ParticleSystem. They hold plain data; EngineHost.Render prints what is visible.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Starts orthographic in this stub; a new Unity camera is perspective.
        /// </summary>
        public bool orthographic = true;
        public float orthographicSize = 5;

        private float aspect { get { return Screen.width / (float)Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // Unity's ScreenToWorldPoint uses the camera's pixel rect; this one always maps the
            // whole screen.
            return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            // A perspective camera throws in this stub, where Unity projects through its field of
            // view.
            if (!orthographic) throw new NotSupportedException("perspective camera");
            var local = new Vector3((v.x * 2 - 1) * orthographicSize * aspect, (v.y * 2 - 1) * orthographicSize, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            if (!orthographic) throw new NotSupportedException("perspective camera");
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((local.x / (orthographicSize * aspect) + 1) / 2 * Screen.width,
                               (local.y / orthographicSize + 1) / 2 * Screen.height, local.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public int sortingLayerID;
        public int sortingOrder;

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
        public Mesh sharedMesh;
        public SkinQuality quality;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component { }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            Shader s;
            // An unknown name makes a new shader here, where Unity's Shader.Find gives null.
            if (!shaders.TryGetValue(name, out s)) shaders.Add(name, s = new Shader { name = name });
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        private Material() { }
        public Material(Shader shader) { this.shader = shader; }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private Vector2[] uvs = new Vector2[0];
        private Color[] cols = new Color[0];
        private BoneWeight[] weights = new BoneWeight[0];
        private Matrix4x4[] poses = new Matrix4x4[0];
        private List<int[]> subMeshes = new List<int[]> { new int[0] };

        // Arrays go in and out as copies, as Unity's do.
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = Copy(value); } }
        public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = Copy(value); } }
        public BoneWeight[] boneWeights { get { return (BoneWeight[])weights.Clone(); } set { weights = Copy(value); } }
        public Matrix4x4[] bindposes { get { return (Matrix4x4[])poses.Clone(); } set { poses = Copy(value); } }

        public int[] triangles
        {
            get { return subMeshes.SelectMany(s => s).ToArray(); }
            set { subMeshes = new List<int[]> { Copy(value) }; }
        }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                while (subMeshes.Count > value) subMeshes.RemoveAt(subMeshes.Count - 1);
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
            }
        }

        public void SetTriangles(int[] triangles, int submesh) { subMeshes[submesh] = Copy(triangles); }
        public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }

        private static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
    }
}
