/*
 * Repeating scenery piece. At Start it records its position, statically batches its children and
 * starts each child Animator's Cheer state at a random point. Each physics step it leaps ahead
 * along z once the main camera has left it far enough behind. BatchSkinnedMeshRenderers merges the
 * child skinned meshes into one renderer on this object, joining their bones and weights and
 * packing their textures into one atlas that remaps each mesh's UVs.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class TerrainObject : MonoBehaviour
{
	/// <summary>
	/// Holds the x and y from Start; only z is rewritten on recycle.
	/// </summary>
	private ObscuredVector3 recyclePosition;
    private System.Random randomizer = new System.Random();

    void Start()
    {
        recyclePosition = transform.position;

        StaticBatchingUtility.Combine(gameObject);

        foreach (Animator animator in GetComponentsInChildren<Animator>())
        {
            // Starts at n/60 of the clip for n from 0 to 59; n = 30 starts halfway.
            animator.Play("Cheer", 0, 0.01666666666666666666666666666667f * randomizer.Next(0, 60));
        }
    }

    private void FixedUpdate()
    {
        // Example: at z 100 with the camera at 760 the gap is -660, so the piece moves to z 1558,
        // with x and y reset to their Start values.
        if (transform.position.z - Camera.main.transform.position.z < -650)
        {
            recyclePosition.z = transform.position.z + 1458;
            transform.position = recyclePosition;
        }
    }

    void BatchSkinnedMeshRenderers()
    {
        SkinnedMeshRenderer[] smrs = GetComponentsInChildren<SkinnedMeshRenderer>();

        List<Transform> bones = new List<Transform>();
        List<BoneWeight> combinedBoneWeights = new List<BoneWeight>();
        List<CombineInstance> combine = new List<CombineInstance>();
        List<Texture2D> textures = new List<Texture2D>();

        int subMeshCount = 0;
        foreach (SkinnedMeshRenderer smr in smrs)
        {
            subMeshCount += smr.sharedMesh.subMeshCount;
        }

        // Sized by total submesh count but filled once per renderer, indexed by renderer.
        int[] vertexCounts = new int[subMeshCount];
        int bonesQty = 0;
        for (int i = 0; i < smrs.Length; i++)
        {
            SkinnedMeshRenderer smr = smrs[i];

            BoneWeight[] meshBoneweight = smr.sharedMesh.boneWeights;
            foreach (BoneWeight boneWeight in meshBoneweight)
            {
                BoneWeight tempWeight = boneWeight;

                // Bones from every renderer end up in one list, so indexes shift by the bones
                // before them: with 20 earlier bones, index 3 becomes 23.
                tempWeight.boneIndex0 += bonesQty;
                tempWeight.boneIndex1 += bonesQty;
                tempWeight.boneIndex2 += bonesQty;
                tempWeight.boneIndex3 += bonesQty;

                combinedBoneWeights.Add(tempWeight);
            }

            bonesQty += smr.bones.Length;

            Transform[] meshBones = smr.bones;
            foreach (Transform bone in meshBones)
            {
                bones.Add(bone);
            }

            // Renderers without a main texture add a plain white rect, so every rect stays in step
            // with its mesh.
            if (smr.material.mainTexture != null)
            {
                textures.Add(smr.material.mainTexture as Texture2D);
            }
            else
            {
                textures.Add(Texture2D.whiteTexture);
            }

            CombineInstance combineInstance = new CombineInstance();
            combineInstance.mesh = smr.sharedMesh;
            vertexCounts[i] = combineInstance.mesh.vertexCount;
            combineInstance.transform = smr.transform.localToWorldMatrix;
            combine.Add(combineInstance);

            Destroy(smr.gameObject);
        }

        List<Matrix4x4> poses = new List<Matrix4x4>();
        for (int i = 0; i < bones.Count; i++)
        {
            // Bind poses come from each bone's current pose relative to this object.
            poses.Add(bones[i].worldToLocalMatrix * transform.localToWorldMatrix);
        }

        SkinnedMeshRenderer combinedRenderer = gameObject.AddComponent<SkinnedMeshRenderer>();
        combinedRenderer.sharedMesh = new Mesh();
        // Submeshes merge into one, and each mesh's vertices are transformed by its
        // localToWorldMatrix.
        combinedRenderer.sharedMesh.CombineMeshes(combine.ToArray(), true, true);

        Texture2D atlas = new Texture2D(128, 128);
        // PackTextures returns one rect per texture, in the order added, in 0–1 atlas coordinates.
        Rect[] rects = atlas.PackTextures(textures.ToArray(), 0);

        Vector2[] oldUV = combinedRenderer.sharedMesh.uv;
        Vector2[] newUV = new Vector2[oldUV.Length];

        int k = 0;
        int qtyPreviousMeshes = 0;
        // Rects are walked in the same order meshes were combined; k moves on after a mesh's last
        // vertex has been mapped.
        for (int i = 0; i < newUV.Length; i++)
        {
            newUV[i].x = Mathf.Lerp(rects[k].xMin, rects[k].xMax, oldUV[i].x);
            newUV[i].y = Mathf.Lerp(rects[k].yMin, rects[k].yMax, oldUV[i].y);
            // With vertex counts 100 and 50, vertices 0–99 use rects[0]; at i = 99 k steps to 1
            // for vertices 100–149.
            if (i + 1 >= vertexCounts[k] + qtyPreviousMeshes)
            {
                qtyPreviousMeshes += vertexCounts[k];
                k++;
            }
        }

        Material atlasMaterial = new Material(Shader.Find("Diffuse"));
        atlasMaterial.mainTexture = atlas;

        combinedRenderer.sharedMesh.uv = newUV;
        combinedRenderer.sharedMaterial = atlasMaterial;

        combinedRenderer.bones = bones.ToArray();
        combinedRenderer.sharedMesh.boneWeights = combinedBoneWeights.ToArray();
        combinedRenderer.sharedMesh.bindposes = poses.ToArray();
        
        combinedRenderer.sharedMesh.RecalculateBounds();
    }
}
