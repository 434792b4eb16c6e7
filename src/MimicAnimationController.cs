/*
 * Plays a one-shot character animation (salute or dance) while locking movement, then returns to
 * the idle/locomotion state. PlayAnimation starts a fire-and-forget task that waits until time
 * scale is back to 1 and disables the movement components. It then plays the clip, waits for one
 * full pass, and restores movement and the "Idle Walk Run Blend" state. IsPlayingSalute and
 * IsPlayingDance report the running clip only while that task is between its start and end.
 */
using Animations;
using Cysharp.Threading.Tasks;
using StarterAssets;
using UnityEngine;

public class MimicAnimationController : MonoBehaviour
{
    private Animator animator;
    private ThirdPersonController thirdPersonController;
    private CharacterController characterController;

    private AnimationType currentAnimationType = AnimationType.Idle;
    private bool isPlayingAnimation;

    public bool IsPlayingSalute => isPlayingAnimation && currentAnimationType == AnimationType.GuardSalute;
    public bool IsPlayingDance => isPlayingAnimation && currentAnimationType == AnimationType.Dance;

    private void Start()
    {
        animator = GetComponent<Animator>();
        thirdPersonController = GetComponent<ThirdPersonController>();
        characterController = GetComponent<CharacterController>();
    }

    public void PlayAnimation(AnimationType animationType)
    {
        PlayAnimationAsync(animationType).Forget();
    }

    private async UniTaskVoid PlayAnimationAsync(AnimationType animationType)
    {
        // Waits for normal time scale, so an animation requested while time is paused or slowed
        // does not start until time runs normally again.
        await UniTask.WaitUntil(() => Mathf.Approximately(Time.timeScale, 1f));

        isPlayingAnimation = true;
        currentAnimationType = animationType;

        if (thirdPersonController != null) thirdPersonController.enabled = false;
        if (characterController != null) characterController.enabled = false;

        string animationName = GetAnimationName(animationType);
        if (animator != null && !string.IsNullOrEmpty(animationName))
        {
            animator.Play(animationName, 0, 0f);
            await UniTask.WaitUntil(() =>
            {
                // Returns true to end the wait if the Animator has been destroyed.
                if (animator == null) return true;
                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                // Animator.Play switches state only on the next Animator update, so checking
                // IsName stops the old state's progress from ending the wait early. normalizedTime
                // reaching 1.0 means one full pass of the clip.
                return stateInfo.IsName(animationName) && stateInfo.normalizedTime >= 1.0f;
            });
        }

        isPlayingAnimation = false;
        currentAnimationType = AnimationType.Idle;

        if (thirdPersonController != null) thirdPersonController.enabled = true;
        if (characterController != null) characterController.enabled = true;
        
        // Movement is restored before this line, so the blend tree is active again as soon as
        // control returns.
        animationName = GetAnimationName(AnimationType.Idle);
        if (animator != null) animator.Play(animationName, 0, 0f);
    }

    private string GetAnimationName(AnimationType animationType)
    {
        return animationType switch
        {
            AnimationType.Idle => "Idle Walk Run Blend",
            AnimationType.GuardSalute => "Salute",
            AnimationType.Dance => "Dance",
            _ => null
        };
    }
}
