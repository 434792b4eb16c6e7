// Stand-in for Unity Visual Scripting's GetOrAddComponent extension.
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T GetOrAddComponent<T>(this Component component) where T : Component =>
            component.GetComponent<T>() ?? component.gameObject.AddComponent<T>();
    }
}
