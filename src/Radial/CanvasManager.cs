/*
 * Opens one of two radial menus, for skins or for animations, in answer to input events, and shows
 * short popup toasts. While a menu is open, gameplay time is frozen, the cursor is freed and the
 * camera is locked. Closing the menu reverses all three. Other code reaches the manager through
 * the static Instance, which is assigned in Awake.
 */
using System;
using Cysharp.Threading.Tasks;
using Managers;
using PrimeTween;
using StarterAssets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Radial
{
    public class CanvasManager : MonoBehaviour
    {
        [SerializeField] private GameObject toasterPrefab;
        [SerializeField] private RadialMenu radialAnimationMenu;
        [SerializeField] private RadialMenu radialSkinMenu;
        [SerializeField] private ThirdPersonController thirdPersonController;

        private bool _isRadialAnimActive;
        private bool _isRadialSkinActive;

        public static CanvasManager Instance { get; private set; }

        private void Awake()
        {
            // Each Awake overwrites Instance, so the most recently awakened manager is the one
            // returned.
            Instance = this;
        }

        private void Start()
        {
            InputManager.Instance.OnRadialSkinPressed += ToggleRadialSkin;
            InputManager.Instance.OnRadialAnimationPressed += ToggleRadialAnimation;

            // Runs in Start rather than Awake, so the input and keybind singletons have already
            // set themselves up.
            KeybindHintManager.Instance.AddDefaultStateKeybinds();
        }

        private void OnDestroy()
        {
            InputManager.Instance.OnRadialSkinPressed -= ToggleRadialSkin;
            InputManager.Instance.OnRadialAnimationPressed -= ToggleRadialAnimation;
        }

        public async UniTaskVoid ShowToaster(string message, bool isWarning = false)
        {
            // Spawning under the menus' parent puts the toast on the same canvas as the radials.
            GameObject toaster = Instantiate(toasterPrefab, radialAnimationMenu.transform.parent);
            toaster.GetComponentInChildren<TextMeshProUGUI>().text = message;
            if (isWarning)
            {
                Color transparentOrangeRed = new Color(Color.orangeRed.r, Color.orangeRed.g, Color.orangeRed.b, 0.5f);
                toaster.GetComponent<Image>().color = transparentOrangeRed;
            }

            // The toast grows from 0.8 to full size over 0.3 s, stays 3 s, then shrinks to zero
            // over 0.3 s before it is destroyed.
            await Tween.Scale(toaster.transform, Vector3.one * 0.8f, Vector3.one, 0.3f);
            await UniTask.Delay(3000);
            await Tween.Scale(toaster.transform, Vector3.one, Vector3.zero, 0.3f);

            Destroy(toaster);
        }

        private void ToggleRadialSkin()
        {
            // Opening either menu blocks the other, so at most one radial is shown at a time.
            // Pressing the same key again closes it.
            if (_isRadialAnimActive) return;
            
            _isRadialSkinActive = !_isRadialSkinActive;
            ToggleRadial(RadialButtonType.Skin, _isRadialSkinActive);
        }

        private void ToggleRadialAnimation()
        {
            if (_isRadialSkinActive) return;
            
            _isRadialAnimActive = !_isRadialAnimActive;
            ToggleRadial(RadialButtonType.Animation, _isRadialAnimActive);
        }
        
        private void ToggleRadial(RadialButtonType type, bool state)
        {
            // A true state means the menu is opening: the cursor is enabled, time stops and the
            // camera locks. A false state undoes each of these.
            InputManager.Instance.SetCursorDisabled(!state);
            Time.timeScale = state ? 0 : 1;
            thirdPersonController.LockCameraPosition = state;

            switch (type)
            {
                case RadialButtonType.Skin:
                    radialSkinMenu.TogglePanel();
                    break;
                case RadialButtonType.Animation:
                    radialAnimationMenu.TogglePanel();
                    break;
            }
        }
    }
}
