// Stand-in for the Unity engine's rendering side (UnityEngine.Renderer, MeshRenderer, LineRenderer,
// TrailRenderer, ParticleSystem, Light, Material, Texture, Texture2D, Sprite, Camera, GL, Gizmos,
// RenderSettings, QualitySettings, LightmapSettings, LightProbes, Cursor,
// UnityEngine.Rendering.SphericalHarmonicsL2 and UnityEngine.VR.VRSettings): own code written from
// the callers in src/, not the engine. Nothing is drawn; these hold the values they are given.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            points[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return points[index];
        }
    }

    public class TrailRenderer : Renderer
    {
        // No trail points are kept, so there is nothing to remove.
        public void Clear()
        {
        }
    }

    public class ParticleSystem : Component
    {
        private bool playing;
        private int particles;
        private MinMaxCurve startRotationCurve;

        public bool isPlaying
        {
            get { return playing; }
        }

        // Particles emitted since the last Clear (none die, as nothing is simulated).
        public int particleCount
        {
            get { return particles; }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public void Clear()
        {
            particles = 0;
        }

        public void Emit(int count)
        {
            if (count > 0)
            {
                particles += count;
            }
        }

        // A handle on the system: its setters write through to the system it came from.
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve startRotation
            {
                get { return system.startRotationCurve; }
                set { system.startRotationCurve = value; }
            }
        }

        // Only the constant form is used.
        public struct MinMaxCurve
        {
            private readonly float value;

            public MinMaxCurve(float constant)
            {
                value = constant;
            }

            public float constant
            {
                get { return value; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        // Host's side: a named placeholder material with no properties set.
        public Material(string name)
        {
            this.name = name;
        }

        // The main colour is the "_Color" property.
        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        // A property never set reads as clear black.
        public Color GetColor(string propertyName)
        {
            Color value;
            return colors.TryGetValue(propertyName, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(string propertyName, Color value)
        {
            colors[propertyName] = value;
        }

        public void SetTexture(string propertyName, Texture value)
        {
            textures[propertyName] = value;
        }

        // Nothing is drawn, so there is no pass to select.
        public void SetPass(int pass)
        {
        }
    }

    public class Texture : Object
    {
        protected Texture()
        {
        }
    }

    public class Texture2D : Texture
    {
        private int pixelsWide;
        private int pixelsHigh;

        // Host's side: a blank placeholder of the given size.
        public Texture2D(int width, int height)
        {
            pixelsWide = width;
            pixelsHigh = height;
        }

        public int width
        {
            get { return pixelsWide; }
        }

        public int height
        {
            get { return pixelsHigh; }
        }
    }

    public class Sprite : Object
    {
        // Host's side: a named blank placeholder.
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class Camera : Behaviour
    {
        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.activeInHierarchy && camera.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }
    }

    // Immediate-mode drawing: calls are accepted and nothing is drawn.
    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadOrtho()
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void Color(Color c)
        {
        }
    }

    // Editor gizmos: the colour is held, nothing is drawn.
    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public static class RenderSettings
    {
        public static float flareStrength { get; set; } = 1f;
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class LightmapSettings
    {
        private static LightProbes probes;

        // A scene without baked probes has an empty set; the host may set its own.
        public static LightProbes lightProbes
        {
            get
            {
                if (probes == null)
                {
                    probes = new LightProbes(new Vector3[0]);
                }
                return probes;
            }
            set { probes = value; }
        }
    }

    public sealed class LightProbes : Object
    {
        private readonly Vector3[] probePositions;
        private SphericalHarmonicsL2[] probes;

        // Host's side: probes at the given positions, all cleared.
        public LightProbes(Vector3[] positions)
        {
            probePositions = (Vector3[])positions.Clone();
            probes = new SphericalHarmonicsL2[positions.Length];
        }

        public int count
        {
            get { return probePositions.Length; }
        }

        public Vector3[] positions
        {
            get { return (Vector3[])probePositions.Clone(); }
        }

        // Read and written as copies: changes apply only when the array is assigned back.
        public SphericalHarmonicsL2[] bakedProbes
        {
            get { return (SphericalHarmonicsL2[])probes.Clone(); }
            set
            {
                if (value == null || value.Length != probePositions.Length)
                {
                    throw new System.ArgumentException("bakedProbes must hold one probe per position");
                }
                probes = (SphericalHarmonicsL2[])value.Clone();
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    // Second-order spherical harmonics for red, green and blue: 27 coefficients, 9 per channel, in
    // the order of the real basis l=0; l=1 (y, z, x); l=2 (xy, yz, 3z^2-1, xz, x^2-y^2). Lighting
    // in a direction is the sum of coefficient times basis function. The array is replaced, never
    // written in place, so copies of the struct stay independent; null means all zero.
    public struct SphericalHarmonicsL2
    {
        private const float Y0 = 0.2820948f;
        private const float Y1 = 0.4886025f;
        private const float Y2 = 1.0925484f;
        private const float Y20 = 0.3153916f;
        private const float Y22 = 0.5462742f;

        private float[] coefficients;

        // Read access for the host: channel 0..2 (r, g, b), coefficient 0..8.
        public float this[int rgb, int coefficient]
        {
            get { return coefficients == null ? 0f : coefficients[rgb * 9 + coefficient]; }
        }

        public void Clear()
        {
            coefficients = null;
        }

        // A constant colour lies in the l=0 band alone: colour = k * Y0.
        public void AddAmbientLight(Color color)
        {
            float[] next = Copy();
            next[0] += color.r / Y0;
            next[9] += color.g / Y0;
            next[18] += color.b / Y0;
            coefficients = next;
        }

        // A light arriving from `direction`, projected onto the basis.
        public void AddDirectionalLight(Vector3 direction, Color color, float intensity)
        {
            Vector3 d = direction.normalized;
            float[] basis =
            {
                Y0,
                Y1 * d.y, Y1 * d.z, Y1 * d.x,
                Y2 * d.x * d.y, Y2 * d.y * d.z, Y20 * (3f * d.z * d.z - 1f), Y2 * d.x * d.z, Y22 * (d.x * d.x - d.y * d.y)
            };
            float[] next = Copy();
            for (int i = 0; i < 9; i++)
            {
                next[i] += color.r * intensity * basis[i];
                next[9 + i] += color.g * intensity * basis[i];
                next[18 + i] += color.b * intensity * basis[i];
            }
            coefficients = next;
        }

        private float[] Copy()
        {
            return coefficients == null ? new float[27] : (float[])coefficients.Clone();
        }
    }
}

namespace UnityEngine.VR
{
    public static class VRSettings
    {
        public static float renderScale { get; set; } = 1f;
    }
}
