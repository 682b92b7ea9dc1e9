// Stand-in for Unity's cameras, lights, renderers and post-processing: plain components holding
// their values; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        static Camera s_Main;
        /// <summary>The first enabled camera tagged MainCamera; kept while it still is one, as Unity keeps it.</summary>
        public static Camera main => s_Main != null && s_Main.isActiveAndEnabled && s_Main.CompareTag("MainCamera") ? s_Main
            : s_Main = Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public float fieldOfView = 60f;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Rect rect = new Rect(0, 0, 1, 1);
        public float aspect => (float)Screen.width / Screen.height;
        /// <summary>Screen pixels to world units: the screen's centre is the camera's position; one pixel is one hundredth of a unit.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) => transform.position + new Vector3((p.x - Screen.width / 2f) / 100f, (p.y - Screen.height / 2f) / 100f, p.z);
        public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 d = p - transform.position; return new Vector3(d.x * 100f + Screen.width / 2f, d.y * 100f + Screen.height / 2f, d.z); }
    }

    public class Light : Behaviour { }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        [SerializeField] Material[] m_Materials;
        public bool enabled = true;
        public Material material => m_Material ??= new Material { name = name };
        public Material[] materials { get => m_Materials ??= new[] { material }; set => m_Materials = value; }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Transform rootBone;
    }
    public class LineRenderer : Renderer
    {
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        /// <summary>Nothing is drawn, so the line's points are not kept.</summary>
        public void SetPositions(Vector3[] positions) { }
    }

    public static class ScreenCapture
    {
        /// <summary>Nothing is drawn, so the screenshot file holds a blank image.</summary>
        public static void CaptureScreenshot(string filename) => System.IO.File.WriteAllBytes(filename, new byte[0]);
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour { }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }
    public sealed class DepthOfField : PostProcessEffectSettings { }
    public sealed class ColorGrading : PostProcessEffectSettings { }

    /// <summary>A profile holds the effects an environment's volume uses; a placeholder profile has depth of field and colour grading.</summary>
    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings> { new DepthOfField(), new ColorGrading() };
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting != null;
        }
    }

    public sealed class PostProcessVolume : Behaviour
    {
        PostProcessProfile m_Profile;
        public PostProcessProfile profile => m_Profile ??= new PostProcessProfile();
    }
}
