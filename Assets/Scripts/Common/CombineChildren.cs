/*
 * On Start, merges the enabled child meshes into one skinned mesh per shared material. Each
 * child's matrix is converted into this object's local space, the children are grouped by
 * material, and their renderers are disabled. With a single material, the combined mesh goes on
 * this object's own SkinnedMeshRenderer; with several, each material gets a new child object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Common
{
    public class CombineChildren : MonoBehaviour
    {
        void Start()
        {
            Component[] filters = GetComponentsInChildren(typeof(MeshFilter));

            Matrix4x4 myTransform = transform.worldToLocalMatrix;
            Dictionary<Material, List<MeshCombineUtility.MeshInstance>> combines = new Dictionary<Material, List<MeshCombineUtility.MeshInstance>>();
            for (int i = 0; i < filters.Length; i++)
            {
                MeshFilter meshFilter = (MeshFilter)filters[i];
                Renderer meshRenderer = filters[i].renderer;

                MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance();
                instance.mesh = meshFilter.sharedMesh;
                // Skipped children keep their renderers enabled, since only the children included
                // here are disabled below.
                if (meshRenderer == null || !meshRenderer.enabled || instance.mesh == null)
                {
                    continue;
                }

                // Multiplying the child's local-to-world matrix by this object's world-to-local
                // matrix gives the child's placement relative to this object.
                instance.transform = myTransform * meshFilter.transform.localToWorldMatrix;
                instance.objectTransform = meshFilter.transform;
                Material[] materials = meshRenderer.sharedMaterials;
                for (int m = 0; m < materials.Length; m++)
                {
                    // Materials beyond the mesh's submesh count reuse the last submesh. With 2
                    // submeshes and 3 materials, material index 2 maps to submesh 1.
                    instance.subMeshIndex = Math.Min(m, instance.mesh.subMeshCount - 1);

                    List<MeshCombineUtility.MeshInstance> combineList;
                    if (!combines.TryGetValue(materials[m], out combineList)) {
                        combines.Add(materials[m], combineList = new List<MeshCombineUtility.MeshInstance>());
                    }
                    combineList.Add(instance);
                }

                meshRenderer.enabled = false;
            }

            foreach (KeyValuePair<Material, List<MeshCombineUtility.MeshInstance>> combine in combines)
            {
                MeshCombineUtility.MeshInstance[] combineInstances = combine.Value.ToArray();
                // A single material group means the whole result fits on this GameObject's own
                // renderer.
                if (combines.Count == 1)
                {
                    // Gotcha: MeshCombineUtility creates a mesh compatible with SkinnedMeshRenderer instead of MeshRenderer.
                    if (!GetComponent(typeof(SkinnedMeshRenderer)))
                    {
                        gameObject.AddComponent<SkinnedMeshRenderer>();
                    }

                    // Set parameters for better static mesh support.
                    SkinnedMeshRenderer skinnedMeshRenderer = (SkinnedMeshRenderer)renderer;
                    // Bone1 limits skinning to one bone per vertex, which is enough for a mesh
                    // that never deforms.
                    skinnedMeshRenderer.quality = SkinQuality.Bone1;
                    skinnedMeshRenderer.sharedMesh = MeshCombineUtility.Combine(combineInstances, skinnedMeshRenderer, transform);
                    skinnedMeshRenderer.sharedMaterial = combine.Key;
                    skinnedMeshRenderer.enabled = true;
                }
                else
                {
                    // Gotcha: MeshCombineUtility creates a mesh compatible with SkinnedMeshRenderer instead of MeshRenderer.
                    GameObject go = new GameObject("Combined Skinned Mesh");
                    go.transform.parent = transform;
                    SkinnedMeshRenderer skinnedMeshRenderer = go.AddComponent<SkinnedMeshRenderer>();

                    skinnedMeshRenderer.quality = SkinQuality.Bone1;
                    skinnedMeshRenderer.sharedMesh = MeshCombineUtility.Combine(combineInstances, skinnedMeshRenderer, transform);
                    skinnedMeshRenderer.sharedMaterial = combine.Key;
                    skinnedMeshRenderer.enabled = true;
                }
            }
        }
    }
}
