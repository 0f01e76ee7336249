using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Merges the skinned meshes under this object (body, armour, weapons of one model) into a single
/// skinned mesh on this object, to draw the model in one go, then announces it by ID.
/// </summary>
public class CombineSkinMesh : MonoBehaviour
{
    public delegate void CombineSkinMeshEventHandler(CombineSkinMesh sender);

    /// <summary>
    /// Raised once the model is combined; UI listeners tell models apart by ID.
    /// </summary>
    public static event CombineSkinMeshEventHandler DoneCombine;

    public int ID;

    IEnumerator Start()
    {
        // One frame lets parts added in their own Start take their place first.
        yield return null;

        _combine();

        if (DoneCombine != null)
            DoneCombine(this);
    }

    void _combine()
    {
        SkinnedMeshRenderer[] skins = GetComponentsInChildren<SkinnedMeshRenderer>();
        if (skins.Length == 0)
            return;

        List<CombineInstance> combineInstances = new List<CombineInstance>();
        List<Transform> bones = new List<Transform>();
        List<Matrix4x4> bindposes = new List<Matrix4x4>();
        List<BoneWeight> boneWeights = new List<BoneWeight>();
        List<Material> materials = new List<Material>();

        for (int i = 0; i < skins.Length; i++)
        {
            SkinnedMeshRenderer skin = skins[i];
            Mesh mesh = skin.sharedMesh;
            if (mesh == null)
                continue;

            // Each part's bone indices move up by the bones already taken from earlier parts.
            int boneOffset = bones.Count;
            BoneWeight[] weights = mesh.boneWeights;

            // Every sub-mesh brings the part's vertices along, so the weights follow each one.
            for (int s = 0; s < mesh.subMeshCount; s++)
            {
                CombineInstance ci = new CombineInstance();
                ci.mesh = mesh;
                ci.subMeshIndex = s;
                combineInstances.Add(ci);

                for (int w = 0; w < weights.Length; w++)
                {
                    BoneWeight weight = weights[w];
                    weight.boneIndex0 += boneOffset;
                    weight.boneIndex1 += boneOffset;
                    weight.boneIndex2 += boneOffset;
                    weight.boneIndex3 += boneOffset;
                    boneWeights.Add(weight);
                }
            }

            bones.AddRange(skin.bones);
            bindposes.AddRange(mesh.bindposes);
            materials.AddRange(skin.sharedMaterials);

            skin.enabled = false;
        }

        // Sub-meshes are kept apart so each keeps its own material.
        Mesh combined = new Mesh();
        combined.name = name + "_combined";
        combined.CombineMeshes(combineInstances.ToArray(), false, false);
        combined.boneWeights = boneWeights.ToArray();
        combined.bindposes = bindposes.ToArray();

        SkinnedMeshRenderer combinedSkin = gameObject.GetComponent<SkinnedMeshRenderer>();
        if (combinedSkin == null)
            combinedSkin = gameObject.AddComponent<SkinnedMeshRenderer>();

        combinedSkin.sharedMesh = combined;
        combinedSkin.bones = bones.ToArray();
        combinedSkin.sharedMaterials = materials.ToArray();
        combinedSkin.enabled = true;
    }
}
