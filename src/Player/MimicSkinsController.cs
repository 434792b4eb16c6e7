/*
 * Swaps the player's visible body between skins and tracks which skins are unlocked. Each skin
 * type maps to one GameObject inside a parent rig, and that rig carries the avatar the shared
 * Animator must use. ChangeSkin starts an async sequence that waits for normal time scale and
 * hides every rig. It then waits half a second under a spawned effect and shows only the chosen
 * skin in its rig, with a scale pop and a camera shake. Unlocks are kept in a set and forwarded to
 * the snapshot config only the first time.
 */
using System;
using System.Collections.Generic;
using Configs;
using PrimeTween;
using Cysharp.Threading.Tasks;
using UI.Toaster;
using UnityEngine;
using TMPro;


namespace Player
{
    [Serializable]
    public class MimicSkinPair
    {
        public SkinType type;
        public GameObject obj;
    }

    [Serializable]
    public class MimicSkinParent
    {
        public Avatar avatar;
        public GameObject obj;
        public GameObject[] allSkins;
    }
    
    public class MimicSkinsController : MonoBehaviour
    {
        [SerializeField] private AnimationSnapshotConfig animationSnapshotConfig;
        [SerializeField] private Animator animator;

        [SerializeField] private List<MimicSkinParent> mimicSkinParents;
        [SerializeField] private List<MimicSkinPair> mimicSkins;
        [SerializeField] private GameObject _mimicEffectPref;
        
        public SkinType ActiveSkin => activeSkinType;
        
        private SkinType activeSkinType = SkinType.Player;
        private HashSet<SkinType> unlockedSkins = new HashSet<SkinType>();

        void Start()
        {
            // Player is the default skin and is marked unlocked from the start.
            unlockedSkins.Add(SkinType.Player);
            ChangeSkin(SkinType.Player);
        }
        
        public void UnlockSkin(SkinType skinType)
        {
            // Unlocking the same skin again does nothing, so the config hears about each skin
            // once.
            if (!unlockedSkins.Contains(skinType))
            {
                animationSnapshotConfig.UnlockSkin(skinType);
                unlockedSkins.Add(skinType);
                
                Debug.Log($"Unlocked skin: {skinType}");
            }
        }
        
        public bool IsSkinUnlocked(SkinType skinType)
        {
            return unlockedSkins.Contains(skinType);
        }
        
        public void ChangeSkin(SkinType skinType)
        {
            ChangeSkinAsync(skinType).Forget();
        }
        
        private async UniTaskVoid ChangeSkinAsync(SkinType skinType)
        {
            // A change requested while timeScale isn't 1, for example during a pause at 0, waits
            // until it is back to 1.
            await UniTask.WaitUntil(() => Mathf.Approximately(Time.timeScale, 1f));
            
            // ActiveSkin reports the new type from this point on, through the whole transition,
            // before the new body is shown.
            activeSkinType = skinType;

            var effect = Instantiate(_mimicEffectPref, transform);
            
            GameObject activeSkin = null;
            // The first pair whose type matches wins. The loop below then finds the rig whose
            // allSkins holds that object.
            foreach (var skin in mimicSkins)
            {
                if (skin.type == skinType)
                {
                    activeSkin = skin.obj;
                    break;
                }
            }

            MimicSkinParent activeParent = null;
            foreach (var parent in mimicSkinParents)
            {
                foreach (var child in parent.allSkins)
                {
                    if (child == activeSkin)
                    {
                        activeParent = parent;
                        break;
                    }
                }
            }

            // Both branches hide the rig, so every rig is hidden during the transition.
            // parentTarget only records which rig is the chosen one.
            MimicSkinParent parentTarget = null;
            foreach (var parent in mimicSkinParents)
            {
                if (parent == activeParent)
                {
                    parentTarget = parent;
                    parent.obj.SetActive(false);
                }
                else
                {
                    parent.obj.SetActive(false);
                }
            }
            
            await UniTask.Delay(TimeSpan.FromSeconds(.5f));
            // A later change made during the delay takes over: this one shows nothing.
            if (activeSkinType != skinType) { Destroy(effect); return; }

            Tween.ShakeCamera(Camera.main, 100f, 1f, 0.1f);
            
            foreach (var skin in parentTarget.allSkins)
            {
                skin.SetActive(skin == activeSkin);
            }

            parentTarget.obj.SetActive(true);
            
            // The Animator takes the chosen rig's avatar so that its animations drive that body.
            animator.avatar = activeParent?.avatar;

            await Tween.Scale(parentTarget.obj.transform, Vector3.zero, Vector3.one, 0.3f);
            await Tween.ShakeScale(parentTarget.obj.transform, new Vector3(0.3f, 0.3f, 0.3f), 0.3f, 10.0f);
            
            await UniTask.Delay(TimeSpan.FromSeconds(.5f));
            
            Destroy(effect);
        }
    }
}
