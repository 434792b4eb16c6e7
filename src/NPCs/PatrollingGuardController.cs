/*
 * Drives a guard around a fixed loop. It walks to the salute point and salutes toward the linked
 * basic guard, then walks to the exit door and on to the idle point. It then idles pinned at its
 * starting pose and begins the loop again. While the basic guard is chasing or attacking, the loop
 * is suspended and this guard copies that Chase or Attack state, so the base Update does the
 * chasing or sword checks. When the basic guard switches to Return, this guard walks home and
 * re-enters the loop.
 */
using UnityEngine;

namespace NPCs {
    public class PatrollingGuardController : Npc {
        private enum PatrolState {
            WalkingToSalute,
            SalutingAtPoint,
            WalkingToExitDoor,
            WalkingToIdle,
            IdlingAtPoint
        }

        [Header("Patrol Settings")]
        [SerializeField] private Transform salutePoint;
        [SerializeField] private Transform exitDoorPoint;
        [SerializeField] private Transform idlePoint;
        /// <summary>
        /// Extra seconds spent at the salute point, counted only after the salute animation has
        /// finished; the default 0 means it leaves on the first frame after that.
        /// </summary>
        [SerializeField] private float saluteWaitTime;
        [SerializeField] private float idleWaitTime = 5f;

        [Header("Basic Guard Reference")]
        [SerializeField] private BasicGuardController basicGuard;

        private PatrolState currentPatrolState;
        private float waitTimer;
        private Vector3 startingPosition;
        private Quaternion startingRotation;
        /// <summary>
        /// While true, the patrol switch is bypassed and HandleInterruptedState follows the basic
        /// guard instead.
        /// </summary>
        private bool isInterrupted;
        private PatrolState stateBeforeInterruption;

        /// <summary>
        /// Incremented by every StartPatrol call, so each lap has its own number that readers can
        /// compare to notice a restart.
        /// </summary>
        public int CurrentPatrolToken => currentPatrolToken;
        private int currentPatrolToken = 0;

        protected override void Start() {
            base.Start();
            // The start pose must be captured before StartPatrol moves the agent, because idling
            // and resuming both return to it.
            startingPosition = transform.position;
            startingRotation = transform.rotation;
            StartPatrol();
        }

        protected override void Update() {
            base.Update();

            if (basicGuard != null) {
                var basicGuardState = basicGuard.GetCurrentState();

                if (!isInterrupted) {
                    if (basicGuardState == NpcState.Chase || basicGuardState == NpcState.Attack) {
                        // WalkingToIdle is excluded, and that state also covers the walk home
                        // after ResumePatrol, so a guard heading back cannot be pulled into a new
                        // chase on the way.
                        if (currentPatrolState != PatrolState.WalkingToIdle) {
                            InterruptPatrol();
                        }
                    }
                }

                // This runs after the interrupt check, and only while interrupted, so a basic
                // guard that stays in Return resumes this guard once.
                if (isInterrupted && basicGuardState == NpcState.Return) {
                    ResumePatrol();
                }
            }

            if (!isInterrupted) {
                HandlePatrolLogic();
            }
            else {
                HandleInterruptedState();
            }
        }

        private void StartPatrol() {
            currentPatrolToken++;
            
            currentPatrolState = PatrolState.WalkingToSalute;
            if (salutePoint != null) {
                ToWalk();
                // Speed is set after ToWalk because ToWalk only releases the agent and chooses the
                // animation.
                agent.speed = walkSpeed;
                agent.SetDestination(salutePoint.position);
            }
        }

        private void HandlePatrolLogic() {
            switch (currentPatrolState) {
                case PatrolState.WalkingToSalute:
                    // Checking pathPending first stops a path that is still being computed from
                    // being taken for an arrival.
                    if (agent != null && agent.isOnNavMesh && !agent.pathPending && agent.remainingDistance <= agent.stoppingDistance) {
                        ToSalute();
                        currentPatrolState = PatrolState.SalutingAtPoint;
                        waitTimer = 0f;
                    }
                    break;

                case PatrolState.SalutingAtPoint:
                    if (basicGuard != null) {
                        FaceTarget(basicGuard.transform.position);
                    }

                    // The wait timer only starts once the Salute clip on layer 0 has played
                    // through, so saluteWaitTime is added after the animation rather than included
                    // in it.
                    if (IsSaluteAnimationComplete()) {
                        waitTimer += Time.deltaTime;
                        if (waitTimer >= saluteWaitTime) {
                            currentPatrolState = PatrolState.WalkingToExitDoor;
                            if (exitDoorPoint != null) {
                                ToWalk();
                                agent.speed = walkSpeed;
                                agent.SetDestination(exitDoorPoint.position);
                            }
                        }
                    }
                    break;

                case PatrolState.WalkingToExitDoor:
                    if (agent != null && agent.isOnNavMesh && !agent.pathPending && agent.remainingDistance <= agent.stoppingDistance) {
                        currentPatrolState = PatrolState.WalkingToIdle;
                        if (idlePoint != null) {
                            ToWalk();
                            agent.speed = walkSpeed;
                            agent.SetDestination(idlePoint.position);
                        }
                    }
                    break;

                case PatrolState.WalkingToIdle:
                    if (agent != null && agent.isOnNavMesh && !agent.pathPending && agent.remainingDistance <= agent.stoppingDistance) {
                        ToIdle();
                        currentPatrolState = PatrolState.IdlingAtPoint;
                        waitTimer = 0f;
                    }
                    break;

                case PatrolState.IdlingAtPoint:
                    // The guard is warped back to its starting position and rotation on every idle
                    // frame. With idleWaitTime at 5, it stands there for 5 seconds before
                    // StartPatrol begins a new lap.
                    waitTimer += Time.deltaTime;

                    if (agent != null && agent.isOnNavMesh) {
                        agent.Warp(startingPosition);
                        transform.rotation = startingRotation;
                    }

                    if (waitTimer >= idleWaitTime) {
                        StartPatrol();
                    }
                    break;
            }
        }

        /// <summary>
        /// The guard enters the same state the basic guard is in at that moment. The previous
        /// patrol state is kept in stateBeforeInterruption.
        /// </summary>
        private void InterruptPatrol() {
            isInterrupted = true;
            stateBeforeInterruption = currentPatrolState;

            if (basicGuard != null) {
                var basicGuardState = basicGuard.GetCurrentState();

                if (basicGuardState == NpcState.Chase) {
                    ToChase();
                }
                else if (basicGuardState == NpcState.Attack) {
                    ToAttack();
                }
            }
        }

        /// <summary>
        /// A transition happens only when the basic guard's state differs from this guard's, so the
        /// chase line and animation fire once per change. Any other basic guard state leaves this
        /// guard where it is.
        /// </summary>
        private void HandleInterruptedState() {
            if (basicGuard != null) {
                var basicGuardState = basicGuard.GetCurrentState();

                if (basicGuardState == NpcState.Chase && GetCurrentState() != NpcState.Chase) {
                    ToChase();
                }
                else if (basicGuardState == NpcState.Attack && GetCurrentState() != NpcState.Attack) {
                    ToAttack();
                }
            }
        }

        private void ResumePatrol() {
            isInterrupted = false;
            // If the agent is off the NavMesh, the interruption is cleared but the patrol state
            // stays whatever it was before, and HandlePatrolLogic continues from there.
            if (agent != null && agent.isOnNavMesh) {
                ToReturn();
                agent.speed = walkSpeed;
                agent.SetDestination(startingPosition);
                // The walk back ends as the walk to the idle point does: it idles at the start,
                // then starts the next loop; within 0.5 units of the start it restarts at once.
                currentPatrolState = PatrolState.WalkingToIdle;
                if (Vector3.Distance(transform.position, startingPosition) <= 0.5f) {
                    transform.rotation = startingRotation;
                    StartPatrol();
                }
            }
        }
    }
}
