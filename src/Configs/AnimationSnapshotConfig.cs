using System;
using System.Collections.Generic;
using System.Linq;
using Animations;
using Player;
using UnityEngine;

namespace Configs
{
    [CreateAssetMenu(fileName = "AnimationSnapshotConfig", menuName = "Configs/AnimationSnapshotConfig")]
    public class AnimationSnapshotConfig : ScriptableObject
    {
        /// <summary>
        /// Raised once for each clip unlocked through UnlockAnimation.
        /// </summary>
        public Action<AnimationSnapshot> OnClipUnlocked; // invocato quando unlockare una clip
        public Action OnSkinUnlocked; // invocato quando unlockare una skin
        public List<AnimationSnapshot> Snapshots = new List<AnimationSnapshot>(); // lista delle snapshot

        // Verifica se una clip può essere unlockata senza modificare lo stato
        public bool CanUnlockClip(string clipName, out AnimationSnapshot snapshot)
        {
            // Only locked snapshots match, so a clip name already unlocked returns false even if
            // the name exists.
            snapshot = Snapshots.FirstOrDefault(s => s.AnimationStateName == clipName && !s.IsAnimationUnlocked);
            return snapshot != null && !snapshot.IsAnimationUnlocked;
        }

        // Unlocka la clip (modifica lo stato e invoca l'evento)
        public void UnlockAnimation(AnimationSnapshot snapshot)
        {
            snapshot.UnlockAnimation();
            OnClipUnlocked?.Invoke(snapshot); // invoca l'evento per una clip
        }

        // Unlocka una skin
        public void UnlockSkin(SkinType skin)
        {
            foreach (var snapshot in Snapshots.Where(s => s.Skin == skin && !s.IsSkinUnlocked))
            {
                snapshot.UnlockSkin();
                // Raised once per snapshot changed, so a skin shared by three locked snapshots
                // fires three times.
                OnSkinUnlocked?.Invoke(); // invoca l'evento per una skin
            }
        }

        // Ottieni una snapshot per skin
        public AnimationSnapshot GetSnapshot(SkinType skin)
        {
            // Returns the first snapshot with this skin, or null when none matches.
            return Snapshots.Find(s => s.Skin == skin);
        }

        // Ottieni una snapshot per animazione
        public AnimationSnapshot GetSnapshot(AnimationType anim)
        {
            // Matches on the enum name, so AnimationStateName must spell the enum member exactly.
            return Snapshots.Find(s => s.AnimationStateName == anim.ToString());
        }

        // Struttura della snapshot
        [System.Serializable]
        public class AnimationSnapshot
        {
            public GameObject Character; // Prefab del personaggio
            public SkinType Skin; // Tipo della skin
            public string AnimationStateName; // Nome dell'animazione
            public float SnapshotTimeInSeconds; // Tempo della posa

            /// <summary>
            /// Not serialized, so animation unlocks reset each session, while the skin flag is
            /// serialized and kept on the asset.
            /// </summary>
            [NonSerialized] private bool isAnimationUnlocked; // Flag per lo stato dell'animazione
            public bool isSkinUnlocked; // Flag per lo stato della skin

            // Metodo per unlockare l'animazione
            public void UnlockAnimation()
            {
                isAnimationUnlocked = true;
            }

            // Ottieni lo stato dell'animazione
            public bool IsAnimationUnlocked => isAnimationUnlocked;

            // Metodo per unlockare la skin
            public void UnlockSkin()
            {
                isSkinUnlocked = true;
            }

            // Ottieni lo stato della skin
            public bool IsSkinUnlocked => isSkinUnlocked;
        }
    }
}
