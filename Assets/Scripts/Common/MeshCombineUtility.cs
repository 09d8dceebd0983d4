/*
 * Builds one skinned mesh from many instances, so they can be drawn by a single
 * SkinnedMeshRenderer. Both public methods call Build with a matrix from root space to renderer
 * space, then set the renderer's bones and the mesh's bind poses to match the bone indices that
 * Build wrote. Combine skins every vertex to root, which keeps the whole result moving as one
 * piece. CombineSprites skins each instance to its own objectTransform, so each piece keeps
 * following its object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Common
{
    /// <summary>
    /// Merges meshes into one mesh for a SkinnedMeshRenderer: each instance's vertices are moved by
    /// its transform (given in root's local space) and bound with full weight to one bone.
    /// </summary>
    public static class MeshCombineUtility
    {
        /// <summary>
        /// transform maps the instance's mesh into root's local space; objectTransform is read only
        /// by CombineSprites.
        /// </summary>
        public struct MeshInstance
        {
            public Mesh mesh;
            public int subMeshIndex;
            public Matrix4x4 transform;
            public Transform objectTransform;
        }

        /// <summary>
        /// One static mesh with one submesh made of each instance's subMeshIndex; root is its only
        /// bone.
        /// </summary>
        public static Mesh Combine(MeshInstance[] combines, SkinnedMeshRenderer renderer, Transform root)
        {
            // Chaining root's local-to-world with the renderer's world-to-local takes root-space
            // points into the renderer's space, where the vertices are stored.
            Mesh mesh = Build(combines, renderer.transform.worldToLocalMatrix * root.localToWorldMatrix, false);
            renderer.bones = new[] { root };
            // The bind pose maps renderer space into root space, so skinning by root's current
            // matrix puts each vertex back where it was when the mesh was built.
            mesh.bindposes = new[] { root.worldToLocalMatrix * renderer.transform.localToWorldMatrix };
            return mesh;
        }

        /// <summary>
        /// Each instance's objectTransform is its bone, so every piece keeps moving with its own
        /// object; submesh i of every instance goes to submesh i.
        /// </summary>
        public static Mesh CombineSprites(MeshInstance[] combines, SkinnedMeshRenderer renderer, Transform root)
        {
            Mesh mesh = Build(combines, renderer.transform.worldToLocalMatrix * root.localToWorldMatrix, true);
            Transform[] bones = new Transform[combines.Length];
            Matrix4x4[] bindposes = new Matrix4x4[combines.Length];
            for (int i = 0; i < combines.Length; i++)
            {
                bones[i] = combines[i].objectTransform;
                // Index i here matches the boneIndex0 of i that Build gives instance i's vertices.
                bindposes[i] = bones[i].worldToLocalMatrix * renderer.transform.localToWorldMatrix;
            }
            renderer.bones = bones;
            mesh.bindposes = bindposes;
            return mesh;
        }

        /// <summary>
        /// Makes two passes: the first counts vertices and submeshes, the second fills the arrays
        /// and appends each instance's triangles shifted by its vertex offset.
        /// </summary>
        private static Mesh Build(MeshInstance[] combines, Matrix4x4 rootToRenderer, bool sprites)
        {
            int vertexCount = 0;
            // Starts at 1, so the non-sprite path always has a single submesh and an empty input
            // still gives one empty submesh.
            int subMeshCount = 1;
            foreach (MeshInstance combine in combines)
            {
                vertexCount += combine.mesh.vertices.Length;
                if (sprites)
                {
                    subMeshCount = Mathf.Max(subMeshCount, combine.mesh.subMeshCount);
                }
            }

            Vector3[] vertices = new Vector3[vertexCount];
            Vector2[] uv = new Vector2[vertexCount];
            Color[] colors = new Color[vertexCount];
            BoneWeight[] weights = new BoneWeight[vertexCount];
            List<int>[] triangles = new List<int>[subMeshCount];
            for (int s = 0; s < subMeshCount; s++)
            {
                triangles[s] = new List<int>();
            }

            int offset = 0;
            for (int i = 0; i < combines.Length; i++)
            {
                Mesh source = combines[i].mesh;
                Matrix4x4 matrix = rootToRenderer * combines[i].transform;
                Vector3[] sourceVertices = source.vertices;
                Vector2[] sourceUv = source.uv;
                Color[] sourceColors = source.colors;
                for (int v = 0; v < sourceVertices.Length; v++)
                {
                    vertices[offset + v] = matrix.MultiplyPoint(sourceVertices[v]);
                    // When a mesh has no UVs or a different count, its vertices get zero UVs;
                    // colors fall back to white in the same way.
                    uv[offset + v] = sourceUv.Length == sourceVertices.Length ? sourceUv[v] : Vector2.zero;
                    colors[offset + v] = sourceColors.Length == sourceVertices.Length ? sourceColors[v] : Color.white;
                    // Sprite vertices bind to bone i, the instance's own object, and the others
                    // bind to bone 0, the root.
                    weights[offset + v].boneIndex0 = sprites ? i : 0;
                    weights[offset + v].weight0 = 1;
                }
                if (sprites)
                {
                    for (int s = 0; s < source.subMeshCount; s++)
                    {
                        // Source submesh s goes to combined submesh s; subMeshCount was raised to
                        // the largest source count, so the list always exists.
                        AddTriangles(triangles[s], source.GetTriangles(s), offset);
                    }
                }
                else
                {
                    AddTriangles(triangles[0], source.GetTriangles(combines[i].subMeshIndex), offset);
                }
                // For example, after a 4-vertex mesh the next instance's index 0 becomes 4.
                offset += sourceVertices.Length;
            }

            Mesh mesh = new Mesh();
            mesh.name = "Combined Mesh";
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.colors = colors;
            mesh.boneWeights = weights;
            // The submesh count is set before SetTriangles, which writes into submeshes by index.
            mesh.subMeshCount = subMeshCount;
            for (int s = 0; s < subMeshCount; s++)
            {
                mesh.SetTriangles(triangles[s].ToArray(), s);
            }
            return mesh;
        }

        private static void AddTriangles(List<int> triangles, int[] source, int offset)
        {
            foreach (int index in source)
            {
                triangles.Add(index + offset);
            }
        }
    }
}
