/*
 * Keeps a guard idle and facing the player until CallToAction gives it a target and starts a
 * chase. After that it alternates between Chase, which runs until CheckPlayerInRange succeeds, and
 * Attack, which re-checks the range each time the slash animation finishes. Once called, any state
 * other than Chase or Attack gets no further handling here.
 */
using Player;
using UnityEngine;

namespace NPCs {
    public class WaitingGuardController : Npc {
        /// <summary>
        /// Only ever set true in this class, so once called the guard never goes back to idly
        /// watching.
        /// </summary>
        private bool isCalled;

        protected override void Start() {
            base.Start();
            // Because the base class already treats Idle as the last animated state, this sets the
            // state without explicitly playing an Idle clip.
            ToIdle();
        }

        protected override void Update() {
            base.Update();

            if (!isCalled && GetCurrentState() == NpcState.Idle) {
                if (FindTarget() && target != null) {
                    FaceTarget(target.position);
                }
            }

            if (isCalled) {
                var state = GetCurrentState();
                switch (state) {
                    case NpcState.Chase:
                        HandleChaseState();
                        break;

                    case NpcState.Attack:
                        HandleAttackState();
                        break;

                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// With a null target the guard is marked as called but stays idle, and it no longer turns
        /// toward the player.
        /// </summary>
        public void CallToAction(Transform newTarget) {
            isCalled = true;
            target = newTarget;

            if (target != null) {
                ToChase();
            }
        }

        /// <summary>
        /// Both this and the base Update steer toward the target while chasing; the switch to
        /// Attack needs attackRange, the player layer and a clear line of sight.
        /// </summary>
        private void HandleChaseState() {
            if (FindTarget()) {
                agent.speed = chaseSpeed;
                agent.SetDestination(target.position);
                
                if (CheckPlayerInRange()) {
                    ToAttack();
                }
            }
        }

        /// <summary>
        /// After each full slash, the guard attacks again if the player is still in range,
        /// otherwise it returns to the chase.
        /// </summary>
        private void HandleAttackState() {
            if (target != null) {
                FaceTarget(target.position);
            }

            if (IsAttackAnimationComplete()) {
                if (CheckPlayerInRange()) {
                    ToAttack();
                }
                else {
                    ToChase();
                }
            }
        }

        /// <summary>
        /// Same lookup as the base FindTarget; it hides that method for calls made from inside this
        /// class.
        /// </summary>
        private bool FindTarget() {
            if (target == null) {
                GameObject player = GameObject.FindGameObjectWithTag("Player");
                if (player != null) {
                    target = player.transform;
                }
            }

            return target != null;
        }
    }
}
