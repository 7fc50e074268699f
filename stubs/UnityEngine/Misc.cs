// Stand-in for smaller Unity engine types (UnityEngine): AnimationCurve, GUIStyle, AssetBundle
// and WWW. WWW reads local files only: there is no network here.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity types with local data: AnimationCurve evaluates its own keys, AssetBundle
    /// loads nothing, and WWW is finished once constructed.
    /// </summary>
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        // Cubic Hermite between the keys around t; clamped outside them.
        public float Evaluate(float t) {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++) {
                var k0 = keys[i - 1];
                var k1 = keys[i];
                if (t > k1.time) continue;
                float dt = k1.time - k0.time;
                float s = (t - k0.time) / dt, s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * dt * k0.outTangent
                     + (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class GUIStyle { }

    // The stand-in reads no bundle format: every file is refused, as Unity refuses a file that is
    // not a bundle.
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) {
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }
        public T LoadAsset<T>(string name) where T : Object => null;
    }

    public class AssetBundleManifest : Object
    {
        public string[] GetAllDependencies(string assetBundleName) => new string[0];
    }

    public class WWW : CustomYieldInstruction
    {
        readonly byte[] m_bytes;

        public WWW(string url) {
            var path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            if (url.Contains("://") && !url.StartsWith("file://")) error = "Cannot connect to destination host";
            else if (!File.Exists(path)) error = "Cannot open file " + path;
            else m_bytes = File.ReadAllBytes(path);
        }

        public bool isDone => true;
        public string error { get; }
        public byte[] bytes => m_bytes ?? new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        public override bool keepWaiting => false;

        // Decodes PNG or JPEG data into the texture, which takes the image's size.
        public void LoadImageIntoTexture(Texture2D texture) {
            var image = StbImageSharp.ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            var pixels = new Color32[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++) {
                    int i = (x + (image.Height - 1 - y) * image.Width) * 4;
                    pixels[x + y * image.Width] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            texture.Reinitialize(image.Width, image.Height);
            texture.SetPixels32(pixels);
        }
    }
}
