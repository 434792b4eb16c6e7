/*
 * Handles player death. The first TakeDamage call marks the player dead and disables movement.
 * About one second later the Death animation plays, and about one second after that GameManager
 * runs its game-over sequence, which reloads the scene.
 */
using Cysharp.Threading.Tasks;
using System;
using StarterAssets;
using UnityEngine;

public class PlayerExtendedController : MonoBehaviour
{
    [Header("Death Settings")] 
    [SerializeField] private LayerMask swordLayer; 
    [SerializeField] private Animator animator;

    private ThirdPersonController thirdPersonController;
    private CharacterController characterController;

    private bool isDead = false;

    public bool IsDead => isDead;

    private void Start()
    {
        thirdPersonController = GetComponent<ThirdPersonController>();
        characterController = GetComponent<CharacterController>();
    }

    public void TakeDamage()
    {
        // Later hits do nothing, because isDead is set synchronously at the start of Die, before
        // its first await.
        if (isDead) return;

        Die().Forget();
    }

    private async UniTaskVoid Die()
    {
        isDead = true;

        if (thirdPersonController != null)
            thirdPersonController.enabled = false;

        if (characterController != null)
            characterController.enabled = false;

        if (animator != null)
        {
            await UniTask.Delay(1000);
            animator.Play("Death");
        }

        // Both delays use scaled time. If there is no animator, only this single second passes
        // before game over.
        await UniTask.Delay(1000);
        
        GameManager.Instance.GameOver();
    }
}
