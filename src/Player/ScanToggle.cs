/*
 * Toggles a scan overlay and, while it is shown, lets the player copy the animation an aimed NPC
 * is playing. Start subscribes to the input manager's scan and copy events and hides the overlay.
 * ToggleScan fades the overlay in or out and flips the state only when the fade completes. Each
 * frame while active, a ray from the screen centre picks the Npc under the crosshair and lights
 * its Outline, keeping at most one outline lit. A copy press asks the snapshot config whether that
 * NPC's current clip can be unlocked and, if so, unlocks it and shows a toast.
 */
using NPCs;
using PrimeTween;
using Configs;
using Managers;
using Radial;
using TMPro;
using UnityEngine;

using UI.Toaster;

namespace Player
{
    public class ScanToggle : MonoBehaviour
    {
        [SerializeField] private AnimationSnapshotConfig animationSnapshotConfig;
        [SerializeField] private GameObject scanView;
        [SerializeField] private float raycastDistance = 50f;

        private Camera _playerCamera;
        private CanvasGroup _canvasGroup;
        private bool _isScanActive;
        private CursorLockMode _previousCursorLockState;
        private bool _previousCursorVisibility;
        private bool _isSubscribed;

        /// <summary>
        /// Kept between frames: a raycast that hits nothing leaves the last aim in place.
        /// </summary>
        private Npc aimedNpc;
        private Outline aimedNpcOutline;
        
        private void Start()
        {
            _playerCamera = Camera.main;
            _canvasGroup = scanView.GetComponent<CanvasGroup>();

            InputManager.Instance.OnScanPressed += ToggleScan;
            InputManager.Instance.OnCopyAnimationPressed += OnCopyAnimation;
            _isSubscribed = true;
            
            // The object stays active, while the overlay starts fully transparent, non-interactive
            // and letting UI raycasts pass through.
            gameObject.SetActive(true);
            _canvasGroup.alpha = 0f;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
        }

        private void Update()
        {
            if (_isScanActive)
            {
                UpdateCharacterAimed();

                if (aimedNpcOutline != null)
                {
                    aimedNpcOutline.enabled = true;
                }
            }
        }

        private void OnCopyAnimation()
        {
            if (_isScanActive && aimedNpc != null)
            {
                Debug.Log("[Scan] Looking at Character: " + aimedNpc.gameObject.name);
                var currentClip = aimedNpc.currentClipName;
                Debug.Log("[Scan] Current clip: " + currentClip);
                
                // Nothing happens for a null clip or for one the config refuses. CanUnlockClip
                // hands back the matching snapshot entry to unlock.
                if (currentClip != null && animationSnapshotConfig.CanUnlockClip(currentClip, out var cfg))
                {
                    Debug.Log("[Scan] Copying animation: " + currentClip);
                    animationSnapshotConfig.UnlockAnimation(cfg);

                    CanvasManager.Instance.ShowToaster("Animation Copied: " + currentClip, false);
                }
            }
        }

        private void UpdateCharacterAimed()
        {
            var center = _playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

            if (Physics.Raycast(center, out var hit, raycastDistance))
            {
                // A hit on anything not tagged Character clears the aim, and so does a Character
                // hit with no Npc component.
                aimedNpc = hit.collider.CompareTag("Character") ? hit.transform.gameObject.GetComponent<Npc>() : null;

                // The old outline is switched off before the aim changes, and Update switches the
                // new one on, so only one NPC is outlined.
                if (aimedNpcOutline != null)
                {
                    aimedNpcOutline.enabled = false;
                }
                
                aimedNpcOutline = aimedNpc != null ? aimedNpc.GetComponent<Outline>() : null;
            }
        }

        private void OnDestroy()
        {
            if (_isSubscribed && InputManager.Instance != null)
            {
                InputManager.Instance.OnScanPressed -= ToggleScan;
            }

            if (_isSubscribed && InputManager.Instance != null)
            {
                InputManager.Instance.OnCopyAnimationPressed -= OnCopyAnimation;
            }
        }

        private void ToggleScan()
        {
            // The tween targets use the state before the flip. From hidden it fades to 1 and
            // scales to 1.05, and from shown it fades to 0 and scales to 1. Unscaled time lets the
            // toggle animate while the game is paused.
            Sequence.Create(useUnscaledTime: true)
                .Group(Tween.Alpha(_canvasGroup, _isScanActive ? 0f : 1f, duration: 0.15f, useUnscaledTime: true))
                .Group(Tween.Scale(scanView.transform, _isScanActive ? Vector3.one : Vector3.one * 1.05f, duration: 0.15f, useUnscaledTime: true))
                .OnComplete(
                    () =>
                    {
                        // The state flips only when the 0.15 s fade ends, so Update follows the
                        // old state until then. Alpha, interactivity and raycast blocking are then
                        // set exactly.
                        _isScanActive = !_isScanActive;
                        _canvasGroup.alpha = _isScanActive ? 1f : 0f;
                        _canvasGroup.interactable = _isScanActive;
                        _canvasGroup.blocksRaycasts = _isScanActive;

                        // Closing clears the outline and the aim. The keybind hints switch between
                        // the scan set (Copy, Scan) and the default set.
                        if (!_isScanActive && aimedNpcOutline != null)
                        {
                            aimedNpcOutline.enabled = false;
                            aimedNpcOutline = null;
                            aimedNpc = null;
                        }

                        if (!_isScanActive)
                        {
                            KeybindHintManager.Instance.AddDefaultStateKeybinds();
                        }
                        else
                        {
                            KeybindHintManager.Instance.ClearKeybindHints();
                            KeybindHintManager.Instance.AddKeybindHint(KeybindAction.Copy);
                            KeybindHintManager.Instance.AddKeybindHint(KeybindAction.Scan);
                        }
                    },
                    true);
        }
    }
}
