// Stand-in for Polyperfect's wander script: a component the raccoon switches on and off; it moves nobody.
namespace Polyperfect.PrehistoricAnimals
{
    public class PrehistoricAnimals_WanderScript : UnityEngine.MonoBehaviour { }
}
