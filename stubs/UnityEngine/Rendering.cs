// Stand-in for the Unity engine's meshes and renderers (UnityEngine): data holders with real
// bounds; nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];

        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set { m_vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get => colors.Select(c => (Color32)c).ToArray(); set => colors = value.Select(c => (Color)c).ToArray(); }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];

        /// <summary>
        /// uv2, uv3 and boneWeights keep their values in this stub, unlike Unity, whose Clear
        /// empties all vertex data and triangles.
        /// </summary>
        public void Clear() {
            m_vertices = new Vector3[0];
            uv = new Vector2[0];
            colors = new Color[0];
            normals = new Vector3[0];
            triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds() {
            if (m_vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (var v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void MarkDynamic() { }
    }

    public struct BoneWeight { }

    public class MeshFilter : Component
    {
        Mesh m_mesh;
        bool m_instanced;

        public Mesh sharedMesh { get => m_mesh; set { m_mesh = value; m_instanced = false; } }
        // Reading mesh gives this filter its own copy, as in Unity.
        public Mesh mesh {
            get {
                if (m_mesh != null && !m_instanced) { m_mesh = Object.Instantiate(m_mesh); m_instanced = true; }
                return m_mesh;
            }
            set { m_mesh = value; m_instanced = true; }
        }
    }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        bool m_instanced;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get => m_materials.FirstOrDefault(); set { m_materials = new[] { value }; m_instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set { m_materials = (Material[])value.Clone(); m_instanced = false; } }
        // Reading material gives this renderer its own copies, as in Unity.
        public Material material { get { Instance(); return m_materials.FirstOrDefault(); } set => sharedMaterial = value; }
        public Material[] materials { get { Instance(); return (Material[])m_materials.Clone(); } set => sharedMaterials = value; }
        void Instance() {
            if (m_instanced) return;
            m_materials = m_materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
            m_instanced = true;
        }

        internal virtual Bounds LocalBounds {
            get {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? mesh.bounds : new Bounds();
            }
        }
        public Bounds bounds => Bounds.Transformed(LocalBounds, transform);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds();
    }

    /// <summary>
    /// A LineRenderer's bounds here come only from a MeshFilter on its object, not from its
    /// positions, unlike Unity, where they enclose the drawn line.
    /// </summary>
    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get => m_positions.Length; set => Array.Resize(ref m_positions, value); }
        public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// The channels and stream arguments are ignored in this stub, while Unity's clip keeps the
        /// channel count.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    // Keeps what it was told to play and for how long; no sound is made.
    public class AudioSource : Behaviour
    {
        float m_started = -1f, m_offset;
        bool m_paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        /// <summary>The clips played with PlayOneShot, in order.</summary>
        public System.Collections.Generic.List<AudioClip> oneShots { get; } = new System.Collections.Generic.List<AudioClip>();

        float Elapsed => m_started < 0 ? 0f : m_offset + (Time.time - m_started) * Math.Abs(pitch);
        public bool isPlaying => m_started >= 0 && !m_paused && clip != null && (loop || Elapsed < clip.length);
        /// <summary>The play position in seconds, within the clip.</summary>
        public float time {
            get => clip == null || clip.length <= 0 ? 0f : loop ? Elapsed % clip.length : Math.Min(Elapsed, clip.length);
            set { m_offset = value; if (m_started >= 0) m_started = Time.time; }
        }

        public void Play() { m_started = Time.time; m_paused = false; }
        /// <summary>
        /// Pausing here only clears isPlaying, and time keeps growing with Time.time, unlike Unity,
        /// where a paused source's play position stays still.
        /// </summary>
        public void Pause() => m_paused = true;
        /// <summary>
        /// volumeScale is ignored in this stub, unlike Unity, where it scales the one-shot's
        /// loudness.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) => oneShots.Add(oneShot);
    }
}
