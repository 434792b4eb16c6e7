/*
 * Trigger volume that tracks whether a Player-tagged collider is inside and shows a warning
 * toaster through the Radial CanvasManager every time one enters.
 */
using UnityEngine;

public class HostileArea : MonoBehaviour
{
    [SerializeField] private bool playerInside;
    
    public bool PlayerInside => playerInside;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            playerInside = true;
            Radial.CanvasManager.Instance.ShowToaster(
                "Warning: You have entered a hostile area! Careful with your actions.", 
                true);
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if(other.CompareTag("Player"))
            playerInside = false;
    }
}
