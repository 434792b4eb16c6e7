/*
 * Runs one radial menu, either of skins or of animations, with a live 3D preview behind each
 * button. Button index i stands for snapshot i in the config, for raw image i and locked image i,
 * and for SkinType i or AnimationType i when clicked. All of these lists must therefore share one
 * order. Start wires the clicks, wrap-around navigation and lock state, builds the previews, and
 * subscribes to the config's unlock events so buttons can unlock later. Each LateUpdate renders
 * the previews one at a time into their own textures with a single camera. OnDestroy removes the
 * subscriptions and frees what Start created.
 */
using System;
using Animations;
using Configs;
using Managers;
using Player;
using Radial;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

using PrimeTween;

using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace Radial
{
    public class RadialMenu : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private RadialButtonType type;

        [SerializeField] private Button[] buttons;
        
        [Header("Render Camera")]
        [SerializeField] private AnimationSnapshotConfig animationSnapshotConfig;
        [SerializeField] private RuntimeAnimatorController animator;
        [SerializeField] private Avatar avatar;
        [SerializeField] private int renderTextureSize = 256;
        [SerializeField] private float cameraDistance = 2f;
        [SerializeField] private Vector3 snapshotOffset = new Vector3(50, 0, 0);
        [FormerlySerializedAs("meshesTransformPositions"), SerializeField] private RawImage[] rawImages;
        [SerializeField] private Image[] lockedImages;
        [SerializeField] private Camera renderCamera;

        /// <summary>
        /// Only TogglePanel flips this value, and it decides whether the next toggle opens or
        /// closes the menu.
        /// </summary>
        private bool _isActive;
        
        /// <summary>
        /// These parallel arrays are indexed like the buttons and sized to the preview count in
        /// SetupMeshRendering.
        /// </summary>
        private RenderTexture[] _renderTextures;
        private GameObject[] _meshInstances;
        private Renderer[][] _meshRenderers;
        
        /// <summary>
        /// Set only when the menu creates its own camera, so OnDestroy destroys that camera and
        /// never an assigned one.
        /// </summary>
        private GameObject _createdCameraObject;
        private GameObject _player;
        private MimicSkinsController _playerSkinsController;
        private MimicAnimationController _playerAnimationController;

        private void Start()
        {
            _player = GameObject.FindGameObjectWithTag("Player");
            _playerSkinsController = _player.GetComponent<MimicSkinsController>();
            _playerAnimationController = _player.GetComponent<MimicAnimationController>();
            
            // Add Click Events
            for (int index = 0; index < buttons.Length; index++)
            {
                var button = buttons[index];
                // A copy made on each pass, so each click handler captures its own index instead
                // of the loop variable's final value.
                int copyIndex = index;
                button.onClick.AddListener(() => OnButtonClicked(copyIndex));

                Navigation nav = button.navigation;
                nav.mode = Navigation.Mode.Explicit;

                // Navigation wraps on both axes. With 4 buttons, button 0 goes up or left to 3 and
                // down or right to 1, and button 3 goes down or right to 0.
                int i = Array.IndexOf(buttons, button);
                nav.selectOnUp = buttons[(i - 1 + buttons.Length) % buttons.Length];
                nav.selectOnDown = buttons[(i + 1) % buttons.Length];
                nav.selectOnLeft = buttons[(i - 1 + buttons.Length) % buttons.Length];
                nav.selectOnRight = buttons[(i + 1) % buttons.Length];
                button.navigation = nav;
                
                bool canInteract = false;
                // Lock state comes from the snapshot at the same index. A menu of any other type
                // leaves canInteract false, so its hover animation can't select.
                if (type == RadialButtonType.Skin)
                {
                    canInteract = animationSnapshotConfig.Snapshots[index].IsSkinUnlocked;
                    button.interactable = canInteract;
                    lockedImages[index].gameObject.SetActive(!canInteract);
                }
                if (type == RadialButtonType.Animation)
                {
                    canInteract = animationSnapshotConfig.Snapshots[index].IsAnimationUnlocked;
                    button.interactable = canInteract;
                    lockedImages[index].gameObject.SetActive(!canInteract);
                }
                
                HoverableUiAnimation hoverableAnim = button.gameObject.GetComponent<HoverableUiAnimation>();
                if (hoverableAnim != null)
                {
                    hoverableAnim.SetCanSelect(canInteract);
                }
                // Pixels of the button image with alpha below 0.1 don't take clicks, so only the
                // drawn shape of each button responds.
                button.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.1f;
            }

            SetupMeshRendering();

            animationSnapshotConfig.OnClipUnlocked += OnClipUnlocked;
            animationSnapshotConfig.OnSkinUnlocked += RefreshSkinsRadial;
        }

        /// <summary>
        /// Acts on Skin menus only, re-reading every button's lock state after a skin unlock. In
        /// Animation menus the loop changes nothing.
        /// </summary>
        private void RefreshSkinsRadial()
        {
            for (int index = 0; index < buttons.Length; index++)
            {
                Button button = buttons[index];

                if (type == RadialButtonType.Skin)
                {
                    bool canInteract = animationSnapshotConfig.Snapshots[index].IsSkinUnlocked;
                    button.interactable = canInteract;
                    lockedImages[index].gameObject.SetActive(!canInteract);
                    
                    HoverableUiAnimation hoverableAnim = button.gameObject.GetComponent<HoverableUiAnimation>();
                    if (hoverableAnim != null)
                    {
                        hoverableAnim.SetCanSelect(canInteract);
                    }
                }
            }
        }

        private void OnClipUnlocked(AnimationSnapshotConfig.AnimationSnapshot cfg)
        {
            // The Unity null check catches a destroyed component that is still subscribed to the
            // config events. A Skin menu receives this event too and ignores it.
            if (this == null || buttons == null || type != RadialButtonType.Animation)
            {
                return;
            }

            // IndexOf returns -1 for a snapshot not in the list. The range check ignores that
            // case, and also any index beyond the buttons.
            int index = animationSnapshotConfig.Snapshots.IndexOf(cfg);
            if (index >= 0 && index < buttons.Length)
            {
                var button = buttons[index];
                if (button == null || button.gameObject == null)
                {
                    return;
                }

                HoverableUiAnimation hoverableAnim = button.gameObject.GetComponent<HoverableUiAnimation>();
                if (hoverableAnim != null)
                {
                    hoverableAnim.SetCanSelect(true);
                }

                button.interactable = true;
                button.image.color = Color.white;

                if (index < lockedImages.Length)
                {
                    Image lockedImage = lockedImages[index];
                    if (lockedImage != null && lockedImage.gameObject != null)
                    {
                        lockedImage.gameObject.SetActive(false);
                    }
                }
            }
        }

        private void SetupMeshRendering()
        {
            // One preview is made per snapshot that has a raw image, so 6 snapshots and 4 raw
            // images give 4 previews.
            int count = Mathf.Min(animationSnapshotConfig.Snapshots.Count, rawImages.Length);
            
            _renderTextures = new RenderTexture[count];
            _meshInstances = new GameObject[count];
            _meshRenderers = new Renderer[count][];

            // A camera made here clears to a transparent colour and sees only the UI layer the
            // previews are moved to. It stays disabled, so it draws only when LateUpdate calls
            // Render.
            if (renderCamera == null)
            {
                var camGo = _createdCameraObject = new GameObject("RadialMenuRenderCamera");
                renderCamera = camGo.AddComponent<Camera>();
                renderCamera.clearFlags = CameraClearFlags.SolidColor;
                renderCamera.backgroundColor = Color.clear;
                renderCamera.cullingMask = 1 << LayerMask.NameToLayer("UI");
                renderCamera.orthographic = false;
                renderCamera.enabled = false;
            }

            for (int i = 0; i < count; i++)
            {
                // Each preview gets its own square texture with a 16-bit depth buffer and 4x
                // multisampling, shown through its raw image.
                _renderTextures[i] = new RenderTexture(renderTextureSize, renderTextureSize, 16, RenderTextureFormat.ARGB32);
                _renderTextures[i].antiAliasing = 4;
                rawImages[i].texture = _renderTextures[i];
                // The label is the first TextMeshPro text under the raw image's parent. It shows
                // the SkinType name for index i, or the snapshot's animation state name.
                var text = rawImages[i].transform.parent.GetComponentInChildren<TMPro.TextMeshProUGUI>();

                switch (type)
                {
                    case RadialButtonType.Skin:
                        text.text = ((SkinType)i).ToString();
                        break;
                    
                    case RadialButtonType.Animation:
                        var snapshot = animationSnapshotConfig.Snapshots[i];
                        text.text = snapshot.AnimationStateName;
                        break;
                }

                if (rawImages != null && i < rawImages.Length)
                {
                    var snapshot = animationSnapshotConfig.Snapshots[i];
                    // The character copy becomes a child of the raw image, offset by
                    // snapshotOffset and turned 180 degrees. It is then moved into the UI layer so
                    // the preview camera sees it.
                    _meshInstances[i] = Instantiate(snapshot.Character, rawImages[i].transform);
                    _meshInstances[i].transform.localPosition = snapshotOffset;
                    _meshInstances[i].transform.localRotation = Quaternion.Euler(0, 180f, 0f);
                    SetLayerRecursively(_meshInstances[i], LayerMask.NameToLayer("UI"));

                    _meshRenderers[i] = _meshInstances[i].GetComponentsInChildren<Renderer>(true);

                    // Any animators the character brings are removed at once, so the new Animator
                    // with the menu's controller and avatar is the only one on the copy.
                    var animators = _meshInstances[i].GetComponentsInChildren<Animator>();
                    
                    if (animators != null)
                    {
                        foreach (var anim in animators)
                        {
                            DestroyImmediate(anim);
                        }
                    }
                    
                    var newAnimator = _meshInstances[i].AddComponent<Animator>();
                    newAnimator.runtimeAnimatorController = animator;
                    newAnimator.avatar = avatar;

                    string defaultState = "Idle";
                    if (type == RadialButtonType.Animation)
                    {
                        defaultState = snapshot.AnimationStateName;
                        // The pose is sampled this many seconds into the clip.
                        var time = snapshot.SnapshotTimeInSeconds;
                        newAnimator.Play(defaultState, 0, 0);
                        // Update(time) applies that pose right away so the first render isn't the
                        // bind pose, then speed 0 freezes the animation on it.
                        newAnimator.Update(time);
                        newAnimator.speed = 0f;
                    }
                    else {
                        // Skin previews play Idle at normal speed.
                        newAnimator.Play(defaultState);
                    }
                }
            }
        }
        
        private void SetLayerRecursively(GameObject obj, int layer)
        {
            obj.layer = layer;
            foreach (Transform child in obj.transform)
            {
                SetLayerRecursively(child.gameObject, layer);
            }
        }

        /// <summary>
        /// Renders each preview in turn. All previews share the UI layer the camera sees, so every
        /// other preview's renderers are switched off during each render.
        /// </summary>
        private void LateUpdate()
        {
            if (_renderTextures == null || renderCamera == null)
            {
                return;
            }
            
            for (int i = 0; i < _renderTextures.Length; i++)
            {
                // Missing instances, and those inactive in the hierarchy, are skipped and keep
                // whatever their texture last held.
                if (_meshInstances[i] == null) continue;
                if (!_meshInstances[i].activeInHierarchy) continue;

                SetRenderersVisible(i);
                
                var targetRenderer = _meshInstances[i].GetComponentInChildren<Renderer>();
                if (targetRenderer == null)
                {
                    continue;
                }

                // The camera moves cameraDistance units toward -Z from the first renderer's bounds
                // centre. With a distance of 2 and a centre of (50,1,0), it sits at (50,1,-2).
                var center = targetRenderer.bounds.center;
                renderCamera.transform.position = center + Vector3.back * cameraDistance;
                renderCamera.targetTexture = _renderTextures[i];
                renderCamera.Render();
            }

            // After the loop every preview renderer is left off, so the meshes show up only
            // through these explicit renders.
            SetRenderersVisible(-1);
        }
        
        /// <summary>
        /// Enables the renderers of preview visibleIndex and disables all the others. An index of
        /// -1 matches none, so every renderer is turned off.
        /// </summary>
        private void SetRenderersVisible(int visibleIndex)
        {
            if (_meshRenderers == null)
            {
                return;
            }
            
            for (int i = 0; i < _meshRenderers.Length; i++)
            {
                var renderers = _meshRenderers[i];
                if (renderers == null) continue;

                bool shouldBeVisible = (i == visibleIndex);
                foreach (var r in renderers)
                {
                    if (r != null)
                    {
                        r.enabled = shouldBeVisible;
                    }
                }
            }
        }

        public void TogglePanel()
        {
            _isActive = !_isActive;
            EnableCanvas(_isActive);
        }

        public void EnableCanvas(bool enable)
        {
            // Fades and scales over 0.15 s of unscaled time, so it runs while the game is paused.
            // On completion, alpha and interactivity are set exactly.
            Sequence.Create(useUnscaledTime: true)
                .Group(Tween.Alpha(canvasGroup, endValue: enable ? 1f : 0f, duration: 0.15f, useUnscaledTime: true))
                .Group(Tween.Scale(transform, enable ? Vector3.one : Vector3.one * 1.05f, duration: 0.15f, useUnscaledTime: true))
                .OnComplete(
                    () =>
                    {
                        canvasGroup.alpha = enable ? 1 : 0;
                        canvasGroup.interactable = enable;
                        canvasGroup.blocksRaycasts = enable;
                        // Opening selects the first button for keyboard or gamepad navigation and
                        // calls its hover animation's OnSelect directly. Closing clears the
                        // selection and calls OnDeselect. Both paths expect buttons[0] to have a
                        // HoverableUiAnimation.
                        EventSystem.current.SetSelectedGameObject(enable ? buttons[0].gameObject : null);
                        if (enable)
                        {
                            buttons[0].gameObject.GetComponent<HoverableUiAnimation>().OnSelect(null);
                        }
                        else
                        {
                            buttons[0].gameObject.GetComponent<HoverableUiAnimation>().OnDeselect(null);
                        }
                    }, 
                    true);
        }

        private void OnButtonClicked(int buttonIndex)
        {
            switch (type)
            {
                case RadialButtonType.Skin:
                    // The index is cast straight to the enum, so button order must match SkinType
                    // order; button 2 picks (SkinType)2.
                    var chosenSkin = (SkinType)buttonIndex;
                    _playerSkinsController.ChangeSkin(chosenSkin);
                    Debug.Log($"Skin clicked: {chosenSkin}");
                    break;
                
                case RadialButtonType.Animation:
                    // Animation buttons follow the same rule, with AnimationType order.
                    var chosenAnimation = (AnimationType)buttonIndex;
                    _playerAnimationController.PlayAnimation(chosenAnimation);
                    Debug.Log($"Animation clicked: {chosenAnimation}");
                    break;
            }
        }
        
        private void OnDestroy()
        {
            // Unsubscribing stops config unlock events from reaching this destroyed menu.
            if (animationSnapshotConfig != null)
            {
                animationSnapshotConfig.OnClipUnlocked -= OnClipUnlocked;
                animationSnapshotConfig.OnSkinUnlocked -= RefreshSkinsRadial;
            }

            if (buttons != null)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    var button = buttons[i];
                    if (button != null)
                    {
                        button.onClick.RemoveAllListeners();
                    }
                }
            }

            if (_renderTextures != null)
            {
                foreach (var rt in _renderTextures)
                {
                    if (rt != null)
                    {
                        // Release frees the GPU memory; Destroy removes the RenderTexture object.
                        rt.Release();
                        Destroy(rt);
                    }
                }
            }

            // Only a camera this menu created is destroyed; an assigned renderCamera is left
            // alone.
            if (_createdCameraObject != null)
            {
                Destroy(_createdCameraObject);
            }

            if (_meshInstances != null)
            {
                foreach (var mesh in _meshInstances)
                {
                    if (mesh != null)
                    {
                        Destroy(mesh);
                    }
                }
            }
        }
    }
}
