/*
 * Keeps a door open while its guard is neither chasing nor attacking, and closes it otherwise. It
 * polls the guard's state every frame and tweens the door joint's local rotation.
 */
using NPCs;
using PrimeTween;
using UnityEngine;

namespace Areas
{
    public class DungeonDoorController : MonoBehaviour
    {
        [SerializeField] private BasicGuardController guard;
        [SerializeField] private Transform doorJoint;
        [SerializeField] private float doorRotationDuration = 1f;

        /// <summary>
        /// Records which way the last tween was sent, so each state change starts one tween instead
        /// of a new one every frame.
        /// </summary>
        private bool isOpen;
        private PrimeTween.Tween currentTween;

        private void Update()
        {
            if (guard == null)
                return;

            var state = guard.GetCurrentState();

            bool shouldBeClosed = state == Npc.NpcState.Chase || state == Npc.NpcState.Attack;

            if (!shouldBeClosed && !isOpen)
            {
                OpenDoor();
            }
            else if (shouldBeClosed && isOpen)
            {
                CloseDoor();
            }
        }

        private void OpenDoor()
        {
            isOpen = true;
            // Stops the running tween first so an unfinished open and a close never drive the
            // joint at once.
            currentTween.Stop();
            // Open is 90 degrees around local Y; closed is zero rotation.
            currentTween = Tween.LocalRotation(doorJoint, new Vector3(0,90,0), doorRotationDuration);
        }

        private void CloseDoor()
        {
            isOpen = false;
            currentTween.Stop();
            currentTween = Tween.LocalRotation(doorJoint, Vector3.zero, doorRotationDuration);
        }
    }

}
