// Stand-in for Unity's rendering, animation, screen and input types (UnityEngine): they store what is set and draw nothing.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureFormat { RGBA32 = 4 }

    public enum DepthTextureMode { None = 0, Depth = 1 }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public enum CursorMode { Auto, ForceSoftware }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        /// <summary>
        /// The shader is dropped, unlike Unity, where the new material renders with the shader
        /// given.
        /// </summary>
        public Material(Shader shader)
        {
        }

        public Material(Material source)
        {
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            floats.TryGetValue(name, out float value);
            return value;
        }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public void SetVector(string name, Vector4 value)
        {
            vectors[name] = value;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
        public Vector3[] normals;
        public Vector2[] uv;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    /// <summary>Pixels are really kept, row by row from the bottom, as in Unity.</summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        /// <summary>Pixels outside the texture read as clear, so blank placeholder art can be sampled.</summary>
        public Color GetPixel(int x, int y)
        {
            // Unlike Unity, which clamps or repeats out-of-range coordinates by the texture's wrap
            // mode.
            return x >= 0 && y >= 0 && x < width && y < height ? pixels[y * width + x] : Color.clear;
        }

        /// <summary>
        /// Ignores miplevel and always returns the full-size pixels, unlike Unity, which returns
        /// that mip level's smaller array.
        /// </summary>
        public Color[] GetPixels(int miplevel = 0)
        {
            return (Color[])pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        public void SetPixels(Color[] colors, int miplevel = 0)
        {
            Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    if (x + i >= 0 && y + j >= 0 && x + i < width && y + j < height)
                        pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }

        /// <summary>Bilinear sample at normalized (u, v), repeating at the edges.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            // Repeats whatever the settings, unlike Unity, which follows the texture's wrap mode;
            // for example u = 0 on a 4-wide texture gives fx = -0.5, so column 3 and column 0 are
            // blended half and half.
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color bottom = Color.Lerp(Wrapped(x0, y0), Wrapped(x0 + 1, y0), tx);
            Color top = Color.Lerp(Wrapped(x0, y0 + 1), Wrapped(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        private Color Wrapped(int x, int y)
        {
            return GetPixel((x % width + width) % width, (y % height + height) % height);
        }

        /// <summary>
        /// Does nothing, unlike Unity, which uploads the pixels to the GPU here; reads see
        /// SetPixels changes at once without it.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>An 8-bit RGBA PNG of the stored pixels.</summary>
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixels[y * width + x];
                        z.Write(new[] { c.r, c.g, c.b, c.a });
                    }
                }
            }
            byte[] header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 6;
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);
            BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(data.Length + 8), Crc32(chunk, 4, data.Length + 4));
            s.Write(chunk);
        }

        internal static uint Crc32(byte[] data, int start, int count)
        {
            uint c = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                c ^= data[i];
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return ~c;
        }
    }

    public struct RenderBuffer
    {
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderBuffer colorBuffer { get; }
        public RenderBuffer depthBuffer { get; }

        public RenderTexture()
        {
            width = 256;
            height = 256;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Sprite() : this(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f)
        {
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            this.pivot = pivot;
            this.pixelsPerUnit = pixelsPerUnit;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite(texture, rect, pivot, pixelsPerUnit);
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Draws nothing and leaves dest untouched, unlike Unity, which renders source through the
        /// material into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
        }

        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight, Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material material_;
        private MaterialPropertyBlock properties;

        /// <summary>Created on first read, as Unity gives each renderer its own material.</summary>
        public Material material
        {
            get { return material_ ?? (material_ = new Material((Shader)null)); }
            set { material_ = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            this.properties = properties;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size;
        public int sortingOrder;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions;

        public void SetPositions(Vector3[] positions)
        {
            this.positions = positions;
        }
    }

    public class TrailRenderer : Renderer
    {
        public float startWidth;
        public float endWidth;
        public float widthMultiplier = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Emits no particles; it only sets isPlaying, which nothing in this stub ever clears.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }

    /// <summary>
    /// Orthographic mapping: the screen spans 2 * orthographicSize world units vertically around
    /// the camera's position, and rays point along +z.
    /// </summary>
    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();
        private static Camera mainOverride;
        private readonly List<CommandBuffer> commandBuffers = new List<CommandBuffer>();

        public float fieldOfView = 60f;
        public float orthographicSize = 5f;
        public DepthTextureMode depthTextureMode;

        public Camera()
        {
            cameras.Add(this);
        }

        /// <summary>The set camera if still alive, otherwise the first live, enabled camera.</summary>
        public static Camera main
        {
            // Accepts any live, enabled camera, unlike Unity, which only returns one tagged
            // MainCamera; the earliest created wins unless one was set.
            get
            {
                cameras.RemoveAll(c => c == null);
                return mainOverride != null ? mainOverride : cameras.Find(c => c.gameObject != null && c.gameObject.live && c.isActiveAndEnabled);
            }
            // Unity's Camera.main has no setter; here a set camera overrides the search while it
            // is not null.
            set { mainOverride = value; }
        }

        private Vector2 ViewSize => new Vector2(2f * orthographicSize * Screen.width / Screen.height, 2f * orthographicSize);

        /// <summary>
        /// Always orthographic, ignoring rotation and fieldOfView, unlike Unity, which uses
        /// perspective unless told otherwise; at 1920x1080 with size 5, screen x 1440 lands 0.25 *
        /// 17.78 ≈ 4.44 units right of the camera.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 p = transform.position;
            Vector2 view = ViewSize;
            return new Ray(new Vector3(p.x + (pos.x / Screen.width - 0.5f) * view.x, p.y + (pos.y / Screen.height - 0.5f) * view.y, p.z), Vector3.forward);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            Vector2 view = ViewSize;
            return new Vector3((position.x - p.x) / view.x + 0.5f, (position.y - p.y) / view.y + 0.5f, position.z - p.z);
        }

        public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer)
        {
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            commandBuffers.Add(buffer);
        }
    }

    /// <summary>Parameters are kept by name hash, so name and hash calls meet.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

        public float speed = 1f;

        public static int StringToHash(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name);
            return (int)Texture2D.Crc32(bytes, 0, bytes.Length);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
        }

        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => parameters[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => parameters[id] = false;
        public bool GetBool(string name) => parameters.TryGetValue(StringToHash(name), out object v) && (bool)v;
        public int GetInteger(string name) => parameters.TryGetValue(StringToHash(name), out object v) ? (int)v : 0;
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// Mirrors the window size with a fixed 60 Hz, unlike Unity, where this is the monitor's
        /// current mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        /// <summary>
        /// Takes effect at once, unlike Unity, which applies a resolution change only after the
        /// current frame.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }

    public class Display
    {
        public static Display[] displays = { new Display() };
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    /// <summary>No device is read: tests set the mouse position and held buttons.</summary>
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static readonly bool[] mouseButtonsHeld = new bool[3];

        public static bool GetMouseButton(int button) => mouseButtonsHeld[button];
    }

    public static class SystemInfo
    {
        /// <summary>Null, as the stand-in draws nothing; the server takes that as headless.</summary>
        public static GraphicsDeviceType graphicsDeviceType { get; set; } = GraphicsDeviceType.Null;
    }
}
