// Stand-in for the Unity engine's immediate-mode drawing (UnityEngine): GUI, GUITexture and
// Gizmos keep what they were given; nothing is drawn.
namespace UnityEngine
{
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        /// <summary>The texture last drawn and in which colour.</summary>
        public static Texture lastTexture { get; private set; }
        public static Color lastColor { get; private set; }

        public static void DrawTexture(Rect position, Texture image) { lastTexture = image; lastColor = color; }
    }

    public class GUITexture : Behaviour
    {
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset { get; set; }
    }

    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class Graphics
    {
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
    }
}

namespace UnityEngine.Rendering
{
    // The engine's own splash: it shows for the host's first frames.
    public static class SplashScreen
    {
        public static bool isFinished => Time.frameCount > 3;
    }
}
