/*
 * Dresses each child named "Enemy" in an obstacle set when the set starts. It gives the enemy a
 * uniform of four textures and an animator override controller, both picked by the saved LEVEL
 * value when that level falls within the list and at random otherwise. It then restarts the
 * current animation at a random point, so enemies sharing a controller start out of step. It runs
 * through the ExtendedStart hook that ObstacleSet.Start calls last, so it happens once per
 * instance and not again when the pool reuses the set.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class Funnel : ObstacleSet
{
    [Serializable]
    public  class EnemyTextureSet
    {
        /// <summary>
        /// Textures are taken by position: index i goes to material slot i of the enemy's skinned
        /// mesh.
        /// </summary>
        [SerializeField] private List<Texture> Textures;

        /// <summary>
        /// An index past the end returns null. For example, a set of three textures gives null for
        /// index 3, which leaves that material with no texture.
        /// </summary>
        public Texture GetTexture(int index)
        {
            if (index < Textures.Count)
                return Textures[index];

            return null;
        }
    }

    public List<AnimatorOverrideController> randomAnimators;
    public List<EnemyTextureSet> randomUniforms;

    protected override void ExtendedStart()
    {
        Animator[] anims = GetComponentsInChildren<Animator>();
        foreach (Animator anim in anims)
        {
            if (anim.transform.name == "Enemy")
            {
                if (randomUniforms.Count > 0)
                {
                    // LEVEL defaults to 1, and level n maps to entry n-1. For example, level 2
                    // with three uniforms uses randomUniforms[1], while level 4 falls through to a
                    // random pick.
                    if (ObscuredPrefs.GetInt("LEVEL", 1) <= randomUniforms.Count)
                    {
                        anim.GetComponentInChildren<SkinnedMeshRenderer>().materials[0].mainTexture = randomUniforms[ObscuredPrefs.GetInt("LEVEL", 1) - 1].GetTexture(0);
                        anim.GetComponentInChildren<SkinnedMeshRenderer>().materials[1].mainTexture = randomUniforms[ObscuredPrefs.GetInt("LEVEL", 1) - 1].GetTexture(1);
                        anim.GetComponentInChildren<SkinnedMeshRenderer>().materials[2].mainTexture = randomUniforms[ObscuredPrefs.GetInt("LEVEL", 1) - 1].GetTexture(2);
                        anim.GetComponentInChildren<SkinnedMeshRenderer>().materials[3].mainTexture = randomUniforms[ObscuredPrefs.GetInt("LEVEL", 1) - 1].GetTexture(3);
                    }
                    else
                    {
                        int uniformIndex = UnityEngine.Random.Range(0, randomUniforms.Count);
                        anim.GetComponentInChildren<SkinnedMeshRenderer>().materials[0].mainTexture = randomUniforms[uniformIndex].GetTexture(0);
                        anim.GetComponentInChildren<SkinnedMeshRenderer>().materials[1].mainTexture = randomUniforms[uniformIndex].GetTexture(1);
                        anim.GetComponentInChildren<SkinnedMeshRenderer>().materials[2].mainTexture = randomUniforms[uniformIndex].GetTexture(2);
                        anim.GetComponentInChildren<SkinnedMeshRenderer>().materials[3].mainTexture = randomUniforms[uniformIndex].GetTexture(3);
                    }
                }

                if (randomAnimators.Count > 0)
                {
                    if (ObscuredPrefs.GetInt("LEVEL", 1) <= randomAnimators.Count)
                    {
                        anim.runtimeAnimatorController = randomAnimators[ObscuredPrefs.GetInt("LEVEL", 1) - 1];
                    }
                    else
                    {
                        int animatorIndex = UnityEngine.Random.Range(0, randomAnimators.Count);
                        anim.runtimeAnimatorController = randomAnimators[animatorIndex];
                    }
                }

                // Replays the current state of layer 0 from a random normalized time between 0 and
                // 1.
                anim.Play(anim.GetCurrentAnimatorStateInfo(0).fullPathHash, 0,  UnityEngine.Random.Range(0f, 1f));
            }
        }
    }

}
