/*
 * Runs a stationary guard as a per-frame state machine. The guard idles at its post, salutes a
 * nearby player or the patrolling guard, waits, chases intruders in its hostile area, attacks when
 * in range and walks back to where it started. Update first cancels a correct salute if the player
 * is detected in any skin other than Player, then dispatches on the current state. Only Idle,
 * Salute and Waiting also poll for a salute from the player. The flags playerSalutedCorrectly,
 * hasSaluted and hasRespondedToCurrentSalute are shared across the handlers, and all three are
 * cleared only when the guard gets back to its starting spot in Return.
 */
using UnityEngine;

namespace NPCs
{
    public class BasicGuardController : Npc
    {
        [Header("Hostile Area")]
        [SerializeField] private HostileArea hostileArea;
        
        [Header("Patrol Guard Reference")]
        [SerializeField] private PatrollingGuardController patrollingGuard;
        
        private Player.MimicSkinsController playerMimicController;

        /// <summary>
        /// Set once this guard finishes saluting the player. Idle clears it when the player is no
        /// longer detected, so a later approach gets a new salute.
        /// </summary>
        private bool hasSaluted;
        /// <summary>
        /// True while the salute is aimed at the patrolling guard rather than the player. It stops
        /// a second patrol salute from starting and picks the branch in HandleSaluteState.
        /// </summary>
        private bool isSalutingBack;
        private float chaseTimer;

        private Vector3 startingPosition;
        private Quaternion startingRotation;

        /// <summary>
        /// Set by a salute made in the Player skin. While it is true, the hostile area doesn't
        /// start a chase from Idle or Waiting.
        /// </summary>
        private bool playerSalutedCorrectly = false;
        /// <summary>
        /// Each patrol token value is answered at most once. The starting value is -1, so any other
        /// first token gets a reply.
        /// </summary>
        private int lastAcknowledgedToken = -1;
        /// <summary>
        /// Makes the guard answer each salute animation once rather than on every frame it plays.
        /// </summary>
        private bool hasRespondedToCurrentSalute = false;

        protected override void Start()
        {
            base.Start();

            // Recorded before any movement, because Return walks back to this position and
            // restores this rotation.
            startingPosition = transform.position;
            startingRotation = transform.rotation;

            GameObject player = GameObject.FindGameObjectWithTag("Player");
            playerMimicController = player.GetComponent<Player.MimicSkinsController>();
            playerAnimationController = player.GetComponent<MimicAnimationController>();

            ToIdle();
        }

        protected override void Update()
        {
            base.Update();

            if (playerSalutedCorrectly && playerMimicController != null)
            {
                // Being detected while disguised cancels the earlier correct salute, so the
                // hostile area can trigger a chase again.
                if (CheckPlayerDetection() && playerMimicController.ActiveSkin != Player.SkinType.Player)
                {
                    playerSalutedCorrectly = false;
                }
            }

            switch (GetCurrentState())
            {
                case NpcState.Idle:
                    HandleIdleState();
                    CheckPlayerSalute();
                    break;

                case NpcState.Salute:
                    HandleSaluteState();
                    CheckPlayerSalute();
                    break;

                case NpcState.Waiting:
                    HandleWaitingState();
                    CheckPlayerSalute();
                    break;

                case NpcState.Chase:
                    HandleChaseState();
                    break;

                case NpcState.Attack:
                    HandleAttackState();
                    break;

                case NpcState.Return:
                    HandleReturnState();
                    break;
            }
        }

        private void HandleIdleState()
        {
            if (!CheckPlayerDetection())
            {
                hasSaluted = false;
            }

            // Answering the patrolling guard comes before the player checks, and the early return
            // skips those checks for this frame.
            if (patrollingGuard != null && !isSalutingBack)
            {
                int currentToken = patrollingGuard.CurrentPatrolToken;
                
                if (patrollingGuard.GetCurrentState() == NpcState.Salute && lastAcknowledgedToken != currentToken)
                {
                    isSalutingBack = true;
                    lastAcknowledgedToken = currentToken;
                    ToSalute();
                    return;
                }
            }

            if (!playerSalutedCorrectly && hostileArea != null && hostileArea.PlayerInside)
            {
                // The Racoon skin lets the player stand in the hostile area unchallenged. The
                // return also skips the salute branch below.
                if (playerMimicController != null && playerMimicController.ActiveSkin == Player.SkinType.Racoon)
                {
                    return;
                }

                ToChase();
            }
            else if (!hasSaluted && CheckPlayerDetection())
            {
                ToSalute();
            }
        }

        private void HandleSaluteState()
        {
            // A salute back to the patrolling guard ends in Idle. A salute to the player ends in
            // Waiting with hasSaluted set, so Idle won't repeat it.
            if (isSalutingBack && patrollingGuard != null)
            {
                FaceTarget(patrollingGuard.transform.position);

                if (IsSaluteAnimationComplete())
                {
                    isSalutingBack = false;
                    ToIdle();
                }
            }
            else
            {
                if (target != null)
                {
                    FaceTarget(target.position);
                }

                if (IsSaluteAnimationComplete())
                {
                    hasSaluted = true;
                    ToWaiting();
                }
            }
        }

        private void CheckPlayerSalute()
        {
            FindTarget();
            if (target == null)
            {
                return;
            }

            float distance = Vector3.Distance(transform.position, target.position);
            if (distance > awarenessRange)
            {
                return;
            }

            if (playerMimicController != null && playerAnimationController != null)
            {
                if (playerAnimationController.IsPlayingSalute)
                {
                    // Only the first frame of a salute animation gets a reply, and the flag is
                    // cleared once the animation stops. A missing target or one out of range
                    // returns early and leaves the flag unchanged.
                    if (!hasRespondedToCurrentSalute)
                    {
                        hasRespondedToCurrentSalute = true;
                        
                        // Only the Player skin earns credit for a salute. Any other skin gets a
                        // go-away line for that skin and no credit.
                        if (playerMimicController.ActiveSkin == Player.SkinType.Player)
                        {
                            ShowRandomSaluteText();
                            playerSalutedCorrectly = true;
                        }
                        else
                        {
                            ShowRandomGoAwayText(playerMimicController.ActiveSkin);
                        }
                    }
                }
                else
                {
                    hasRespondedToCurrentSalute = false;
                }
            }
        }

        private void HandleWaitingState()
        {
            if (!CheckPlayerDetection())
            {
                ToIdle();
                return;
            }

            if (playerSalutedCorrectly)
            {
                return;
            }

            if (playerMimicController != null && playerMimicController.ActiveSkin == Player.SkinType.Racoon)
            {
                return;
            }

            if (hostileArea != null && hostileArea.PlayerInside)
            {
                ToChase();
            }
        }

        private void HandleChaseState()
        {
            chaseTimer += Time.deltaTime;

            if (CheckPlayerInRange())
            {
                chaseTimer = 0f;
                ToAttack();
                return;
            }

            // A chaseDuration of zero or less means the chase never times out. With chaseDuration
            // 5, the guard gives up once 5 seconds build up without reaching attack range, since
            // reaching range resets the timer.
            if (chaseDuration > 0f && chaseTimer >= chaseDuration)
            {
                chaseTimer = 0f;
                ToReturn();
            }
        }

        private void HandleAttackState()
        {
            if (target != null)
            {
                FaceTarget(target.position);
            }

            if (IsAttackAnimationComplete())
            {
                // Another attack starts while the player stays in range. Otherwise the chase
                // restarts with a fresh timer.
                if (CheckPlayerInRange())
                {
                    ToAttack();
                }
                else
                {
                    chaseTimer = 0f;
                    ToChase();
                }
            }
        }

        private void HandleReturnState()
        {
            if (agent != null && agent.isOnNavMesh)
            {
                agent.speed = walkSpeed;
                agent.SetDestination(startingPosition);

                float distanceToStart = Vector3.Distance(transform.position, startingPosition);
                // Arrival means being within 0.5 units. On arrival the rotation snaps back and
                // every salute flag resets, so the next encounter needs a new salute.
                if (distanceToStart < 0.5f)
                {
                    transform.rotation = startingRotation;
                    hasSaluted = false;
                    playerSalutedCorrectly = false;
                    hasRespondedToCurrentSalute = false;
                    ToIdle();
                }
            }
        }
    }
}
