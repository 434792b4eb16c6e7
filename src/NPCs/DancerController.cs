/*
 * Keeps a looping dance going and turns to face the player every frame. When the player comes
 * within awareness range with a clear line of sight, it shows one invitation per visit. If the
 * player's dance animation is seen during that visit it thanks them; if the player leaves without
 * dancing, it sends every assigned waiting guard after them. The per-visit flags reset each time
 * the player comes back into range.
 */
using Player;
using UnityEngine;

namespace NPCs {
    public class DancerController : Npc {
        [Header("Guard Call")]
        [SerializeField] private WaitingGuardController[] waitingGuards;

        [Header("Dance Settings")]
        [SerializeField] private float danceInviteDuration = 30f;

        private bool playerInAwareness;
        private bool hasAskedToDance;
        private bool playerDanced;
        private float inviteTimer;

        protected override void Start() {
            base.Start();
            // forceReplay is required here: the base class starts with Idle as its last animated
            // state, so a plain Idle request would be skipped and Dance would never start.
            PlayAnimationForState(NpcState.Idle, "Dance", true);
        }

        protected override void Update() {
            base.Update();
            
            if (FindTarget() && target != null) {
                FaceTarget(target.position);
            }

            bool playerNowInRange = CheckPlayerDetection();
            
            // Rising edge of detection: clearing the flags gives each new approach a fresh invite
            // and a fresh chance to dance.
            if (playerNowInRange && !playerInAwareness) {
                playerInAwareness = true;
                hasAskedToDance = false;
                playerDanced = false;
                inviteTimer = 0f;
            }

            if (!playerNowInRange && playerInAwareness) {
                playerInAwareness = false;
                // Falling edge of detection: guards are called once per exit, and only when an
                // invite was shown and no dance was seen during that visit.
                if (!playerDanced && hasAskedToDance) {
                    CallGuards();
                }
            }

            if (playerInAwareness) {
                if (!hasAskedToDance) {
                    hasAskedToDance = true;
                    ShowRandomDanceInvite();
                }
                
                // Checked every frame while in range; the playerDanced test makes the thank-you
                // appear only once per visit.
                if (playerAnimationController != null && !playerDanced && playerAnimationController.IsPlayingDance) {
                    playerDanced = true;
                    ShowRandomDanceThankYou();
                }
                
                if (!playerDanced) {
                    inviteTimer += Time.deltaTime;
                }
            }
        }

        private void ShowRandomDanceInvite() {
            string[] danceInvites = {
                "Dance with me!",
                "Come, let's dance!",
                "Care for a dance?"
            };
            int index = Random.Range(0, danceInvites.Length);
            ShowText(danceInvites[index]);
        }

        private void ShowRandomDanceThankYou() {
            string[] danceThanks = {
                "Beautiful! Thank you!",
                "Wonderful moves!",
                "You dance divinely!"
            };
            int index = Random.Range(0, danceThanks.Length);
            ShowText(danceThanks[index]);
        }

        /// <summary>
        /// Every non-null guard gets the cached player transform as its target; a null array or
        /// null slots are simply skipped.
        /// </summary>
        private void CallGuards() {
            ShowText("Guards! This person refuses to dance!");
            if (waitingGuards != null) {
                foreach (var guard in waitingGuards) {
                    if (guard != null) {
                        guard.CallToAction(target);
                    }
                }
            }
        }
    }
}
