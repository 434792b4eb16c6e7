// Stand-in for the Starter Assets' ThirdPersonController: keeps LockCameraPosition; it moves nobody.
namespace StarterAssets
{
    public class ThirdPersonController : UnityEngine.MonoBehaviour
    {
        public bool LockCameraPosition;
    }
}
