/*
 * Lets a wandering animal unlock and then escort the player. The first time the player comes
 * within unlockDetectionRange, it shows a toaster once and unlocks the Racoon skin. After that,
 * whenever the player's active skin is Racoon, it disables the wander script and follows the
 * player with its NavMeshAgent, halting within followStopDistance. When the skin changes, it hands
 * movement back to the wander script. Animator bools switch between walking and idling to match.
 */
using UnityEngine;
using Polyperfect.PrehistoricAnimals;
using Player;
using UnityEngine.AI;
using Radial;

namespace NPCs {
    public class RacoonController : MonoBehaviour {
        [Header("Detection Settings")]
        [SerializeField] private float unlockDetectionRange = 5f;
        [SerializeField] private float followStopDistance = 2f;
        [SerializeField] private float followSpeed = 3f;

        private Transform playerTransform;
        private MimicSkinsController playerMimicController;
        private PrehistoricAnimals_WanderScript wanderScript;
        private Animator animator;
        private NavMeshAgent agent;
        private bool hasUnlockedSkin;
        private bool isFollowingPlayer;

        /// <summary>
        /// Any missing component is tolerated, because each later use is null-checked. Without a
        /// Player-tagged object, Update returns straight away.
        /// </summary>
        private void Start() {
            animator = GetComponent<Animator>();
            agent = GetComponent<NavMeshAgent>();
            wanderScript = GetComponent<PrehistoricAnimals_WanderScript>();

            GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
            if (playerObject != null) {
                playerTransform = playerObject.transform;
                playerMimicController = playerObject.GetComponent<MimicSkinsController>();
            }
        }

        private void Update() {
            if (playerTransform == null || playerMimicController == null) {
                return;
            }

            float distanceToPlayer = Vector3.Distance(transform.position, playerTransform.position);

            if (!hasUnlockedSkin && distanceToPlayer <= unlockDetectionRange) {
                hasUnlockedSkin = true;
                // CanvasManager.Instance is used without a null check, so a canvas manager must be
                // present when the player first comes near.
                CanvasManager.Instance.ShowToaster("You are the racoons' master", false);
                playerMimicController.UnlockSkin(SkinType.Racoon);
            }

            bool isRacoonSkinActive = playerMimicController.ActiveSkin == SkinType.Racoon;

            // Acting only on changes means the wander script is enabled or disabled once per skin
            // change, not every frame.
            if (isRacoonSkinActive && !isFollowingPlayer) {
                StartFollowing();
            }
            else if (!isRacoonSkinActive && isFollowingPlayer) {
                StopFollowing();
            }

            if (isFollowingPlayer) {
                FollowPlayer();
            }
        }

        /// <summary>
        /// The wander script is disabled so it does not compete for the agent. FollowPlayer runs in
        /// the same frame and gives the agent its first destination.
        /// </summary>
        private void StartFollowing() {
            isFollowingPlayer = true;

            if (wanderScript != null) {
                wanderScript.enabled = false;
            }

            if (animator != null) {
                animator.SetBool("isIdling", false);
                animator.SetBool("isWalking", true);
                animator.SetBool("isRunning", false);
                animator.SetBool("isAttacking", false);
            }
        }

        /// <summary>
        /// isRunning and isAttacking are left alone; only the walk/idle pair is switched back.
        /// </summary>
        private void StopFollowing() {
            isFollowingPlayer = false;

            if (wanderScript != null) {
                wanderScript.enabled = true;
            }

            if (agent != null && agent.isOnNavMesh) {
                agent.isStopped = true;
            }

            if (animator != null) {
                animator.SetBool("isWalking", false);
                animator.SetBool("isIdling", true);
            }
        }

        /// <summary>
        /// Beyond followStopDistance the agent is released and sent to the player's current
        /// position every frame; within it, the agent stops and shows idle. In both cases the
        /// animal keeps turning toward the player.
        /// </summary>
        private void FollowPlayer() {
            if (playerTransform == null) {
                return;
            }

            float distanceToPlayer = Vector3.Distance(transform.position, playerTransform.position);

            if (distanceToPlayer > followStopDistance) {
                if (agent != null && agent.isOnNavMesh) {
                    agent.isStopped = false;
                    agent.speed = followSpeed;
                    agent.SetDestination(playerTransform.position);
                }

                if (animator != null) {
                    animator.SetBool("isWalking", true);
                    animator.SetBool("isIdling", false);
                }

                // The direction is normalized before its height is zeroed, so its length can drop
                // below 1. A squared length of 0.001 or less, as when the player is almost
                // straight above, skips the turn.
                Vector3 lookDirection = (playerTransform.position - transform.position).normalized;
                lookDirection.y = 0f;
                if (lookDirection.sqrMagnitude > 0.001f) {
                    // Slerp by deltaTime * 5 eases the turn: at 60 frames per second the factor is
                    // about 0.083, so each frame covers roughly 8% of the remaining angle.
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(lookDirection),
                        Time.deltaTime * 5f);
                }
            }
            else {
                if (agent != null && agent.isOnNavMesh) {
                    agent.isStopped = true;
                }

                if (animator != null) {
                    animator.SetBool("isWalking", false);
                    animator.SetBool("isIdling", true);
                }

                Vector3 lookDirection = (playerTransform.position - transform.position).normalized;
                lookDirection.y = 0f;
                if (lookDirection.sqrMagnitude > 0.001f) {
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(lookDirection),
                        Time.deltaTime * 5f);
                }
            }
        }
    }
}
