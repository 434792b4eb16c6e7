// Stand-in for Unity's cameras and drawing types. Nothing is drawn: a camera keeps its settings and
// casts rays, a renderer has bounds around its object.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderTextureFormat { ARGB32 }

    public class Texture : Object { }
    public class Sprite : Object { }

    public class RenderTexture : Texture
    {
        public int width, height;
        public int antiAliasing { get; set; } = 1;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public void Release() { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds => new(transform.position, Vector3.one);
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.Live().Where(g => g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public float fieldOfView { get; set; } = 60f;
        public float aspect { get; set; } = 16f / 9f;
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public bool orthographic { get; set; }
        public RenderTexture targetTexture { get; set; }

        public Ray ViewportPointToRay(Vector3 pos)
        {
            float h = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var local = new Vector3((2 * pos.x - 1) * h * aspect, (2 * pos.y - 1) * h, 1);
            return new Ray(transform.position, transform.rotation * local);
        }

        public void Render() { }
    }
}

// Only named by `using` in the scripts; a namespace needs a type to exist in an assembly.
namespace UnityEngine.Playables { internal struct PlayableGraph { } }
namespace UnityEngine.Rendering { internal enum ShadowCastingMode { Off, On } }
