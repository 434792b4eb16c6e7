// Stand-in for Coffee.UIEffects' UIEffect: a component that is switched on and off; it draws nothing.
namespace Coffee.UIEffects
{
    public class UIEffect : UnityEngine.MonoBehaviour { }
}
