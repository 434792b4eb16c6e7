/*
 * Animates a UI element on pointer hover or on selection. Only the Scale anim type does anything:
 * it tweens the element to 1.05 scale over 0.15 s and turns on its UIEffect. Exit, deselect or
 * disable tweens it back to scale 1 and turns the effect off. Hover and selection reactions stay
 * off until SetCanSelect(true) is called, since _canSelect starts false.
 */
using Coffee.UIEffects;
using PrimeTween;
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverableUiAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] private HoverableAnimType animType;
    [SerializeField] private bool hasEffect = true;
    [SerializeField] private bool useUnscaledTime = false; 

    private UIEffect _effect;
    private bool _canSelect;

    private void Awake()
    {
        if (hasEffect)
        {
            // When hasEffect is true, the object must carry a UIEffect, or the next line throws.
            // The effect starts disabled.
            _effect = GetComponent<UIEffect>();
            _effect.enabled = false;
        }
    }

    GameObject HoverObject => gameObject;
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Clears any current selection even while reactions are gated. The EventSystem then sends
        // OnDeselect to the previously selected element, so hover and selection do not highlight
        // two elements at once.
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        if (!_canSelect)
        {
            return;
        }
        
        HandleHoverAnimation();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!_canSelect)
        {
            return;
        }
        
        HandleHoverableAnimationExit();
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (!_canSelect)
        {
            return;
        }
        
        HandleHoverAnimation();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (!_canSelect)
        {
            return;
        }
        
        HandleHoverableAnimationExit();
    }

    private void OnDisable()
    {
        // Not gated by _canSelect, so a disabled element always returns to its normal scale and
        // effect state.
        HandleHoverableAnimationExit();
    }

    private void HandleHoverableAnimationExit()
    {
        if (animType == HoverableAnimType.Scale)
        {
            Tween.Scale(HoverObject.transform, Vector3.one, 0.15f, useUnscaledTime: useUnscaledTime);

            if(_effect != null)
                _effect.enabled = false;
        }
    }

    private void HandleHoverAnimation()
    {
        if (animType == HoverableAnimType.Scale)
        {
            Tween.Scale(HoverObject.transform, Vector3.one * 1.05f, 0.15f, useUnscaledTime: useUnscaledTime);

            if(_effect != null)
                _effect.enabled = true;
        }
    }

    public void SetCanSelect(bool canSelect)
    {
        _canSelect = canSelect;
    }
}
