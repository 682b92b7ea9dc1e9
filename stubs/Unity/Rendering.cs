// Stand-in for Unity's cameras, lights, renderers and post-processing: plain components holding
// their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public float depth;
        public Rect rect = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture;
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        /// <summary>Screen pixels to world units: the screen's centre is the camera's position; one pixel is one hundredth of a unit.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) => transform.position + new Vector3((p.x - Screen.width / 2f) / 100f, (p.y - Screen.height / 2f) / 100f, p.z);
        public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 d = p - transform.position; return new Vector3(d.x * 100f + Screen.width / 2f, d.y * 100f + Screen.height / 2f, d.z); }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public LightType type = LightType.Directional;
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        [SerializeField] Material[] m_Materials;
        public bool enabled = true;
        public Material sharedMaterial { get => m_Material; set => m_Material = value; }
        public Material material { get => m_Material ??= new Material { name = name }; set => m_Material = value; }
        public Material[] sharedMaterials { get => materials; set => materials = value; }
        public Material[] materials { get => m_Materials ??= new[] { material }; set => m_Materials = value; }
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> m_Weights = new Dictionary<int, float>();
        public Transform rootBone;
        public void SetBlendShapeWeight(int index, float value) => m_Weights[index] = value;
        public float GetBlendShapeWeight(int index) => m_Weights.TryGetValue(index, out float v) ? v : 0f;
    }
    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public bool useWorldSpace = true;
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions) => m_Positions = (Vector3[])positions.Clone();
    }

    public static class ScreenCapture
    {
        /// <summary>Nothing is drawn, so the screenshot file holds a blank image.</summary>
        public static void CaptureScreenshot(string filename) => System.IO.File.WriteAllBytes(filename, new byte[0]);
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour { public float weight = 1f; }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }
    [Serializable] public class FloatParameter { public float value; public bool overrideState; }
    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter { value = 10f };
        public FloatParameter aperture = new FloatParameter { value = 5.6f };
        public FloatParameter focalLength = new FloatParameter { value = 50f };
    }
    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter temperature = new FloatParameter();
        public FloatParameter saturation = new FloatParameter();
        public FloatParameter contrast = new FloatParameter();
    }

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
        public bool isGlobal = true;
        public float weight = 1f;
        public PostProcessProfile sharedProfile;
        PostProcessProfile m_Profile;
        public PostProcessProfile profile { get => m_Profile ??= sharedProfile ?? new PostProcessProfile(); set => m_Profile = value; }
    }
    public sealed class PostProcessLayer : Behaviour { }
}
