// Stands in for Unity's rendering, animation and audio assets/components: plain data, nothing is drawn or played.
// Animations and particle systems report "finished" at once, so whatever waits on them goes on.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var o) ? o : Vector2.zero;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format { get; }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.format = format;
            Resize(width, height);
        }

        void Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public Color32[] GetPixels32(int miplevel)
        {
            int w = Math.Max(1, width >> miplevel), h = Math.Max(1, height >> miplevel);
            var result = new Color32[w * h];
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++) result[j * w + i] = pixels[Math.Min(height - 1, j << miplevel) * width + Math.Min(width - 1, i << miplevel)];
            return result;
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }

        // Reads the size from a PNG or JPEG header; pixels are not decoded.
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null) return false;
            int BigEndian16(int at) => data[at] << 8 | data[at + 1];
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                Resize(BigEndian16(16) << 16 | BigEndian16(18), BigEndian16(20) << 16 | BigEndian16(22));
                return true;
            }
            for (int i = 2; data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length && data[i] == 0xFF; i += 2 + BigEndian16(i + 2))
            {
                byte m = data[i + 1];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    Resize(BigEndian16(i + 7), BigEndian16(i + 5));
                    return true;
                }
            }
            return false;
        }

        // A PNG signature and IHDR size header only (no pixel data): enough for LoadImage to read it back.
        public byte[] EncodeToPNG()
        {
            var b = new byte[24];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(b, 0);
            for (int k = 0; k < 4; k++) { b[16 + k] = (byte)(width >> (24 - 8 * k)); b[20 + k] = (byte)(height >> (24 - 8 * k)); }
            return b;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object { Sprite() { } }

    public class Renderer : Component
    {
        (Renderer owner, Material material) own; // a tuple, so Instantiate's clone keeps the original as owner
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        // Like Unity, each renderer (a clone too) gets its own copy of the material the first time it asks.
        public Material material
        {
            get
            {
                if (own.material == null) own = (this, new Material((Shader)null));
                else if (own.owner != this) own = (this, new Material(own.material));
                return own.material;
            }
            set => own = (this, value);
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
        public void Clear() { vertices = null; uv = null; triangles = null; }
    }

    public sealed class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 startColor { get; set; }
            public float startLifetime { get; set; }
        }

        public void Emit(EmitParams emitParams, int count) { }
        public bool isPlaying => false;
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state == name;
        public float normalizedTime => 1f;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, string> states = new Dictionary<int, string>();
        public void Play(string stateName, int layer, float normalizedTime) => states[layer] = stateName;
        public void Update(float deltaTime) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { state = states.TryGetValue(layerIndex, out var s) ? s : null };
    }

    public sealed class AnimationClip : Object { }

    public sealed class Animation : Behaviour
    {
        public AnimationClip clip { get; set; } = new AnimationClip();
        public bool IsPlaying(string name) => false;
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
    }
}
