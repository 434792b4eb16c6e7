/*
 * Trigger volume that tracks whether a Player-tagged collider is inside and, on entry, asks the
 * GameManager singleton (if one exists) to load build index toSceneIndex.
 */
using UnityEngine;

public class ExitArea : MonoBehaviour
{
    [SerializeField]private bool playerInside;
    public bool PlayerInside => playerInside;

    public int toSceneIndex;

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            playerInside = true;
            GameManager.Instance?.ToScene(toSceneIndex);
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if(other.CompareTag("Player"))
            playerInside = false;
    }
}
