using Radial;
using UnityEngine;

public class CastleManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Runs once when this object starts, with the toaster's second flag false.
        CanvasManager.Instance.ShowToaster("Uhm...a racoon?", false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
