// Stand-in for UnityEngine.SceneManagement: loads from Engine's build list at the end of the frame.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        /// <summary>
        /// Gives every live root from any scene, while Unity gives only this scene's roots.
        /// </summary>
        public GameObject[] GetRootGameObjects() => Engine.Live().Where(g => g.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => Engine.activeScene;
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);
        public static void LoadScene(string sceneName) => Engine.RequestLoad(Engine.scenes.FindIndex(s => s.name == sceneName));
        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
}
