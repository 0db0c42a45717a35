// Stand-in for the Unity 5 engine: drawing, camera and sound as plain data (UnityEngine).
// Nothing is drawn or played; the objects keep what the game sets and the camera maps screen <-> world.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public class Material : Object
    {
        public Material() { }
    }

    public class Font : Object
    {
        public Font() { }
    }

    public sealed class AudioClip : Object
    {
        public AudioClip() { }
    }

    /// <summary>Pixels kept in memory, row by row from the bottom-left corner.</summary>
    public sealed class Texture2D : Object
    {
        private readonly Color[] _pixels;
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y) =>
            _pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(_pixels, (y + row) * width + x, result, row * blockWidth, blockWidth);
            return result;
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, width, height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors is null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(colors, row * blockWidth, _pixels, (y + row) * width + x, blockWidth);
        }

        /// <summary>
        /// Uploads nothing because there is no GPU copy, whereas Unity needs Apply before changed
        /// pixels show when drawn.
        /// </summary>
        public void Apply() { }

        private void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > width || y + h > height)
                throw new ArgumentException("Texture rectangle is out of bounds");
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        private Sprite() { }

        /// <summary>
        /// rect and pivot are ignored and only the texture is kept, whereas Unity's sprite keeps
        /// both and uses just that part of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        [field: NonSerialized] public bool isPlaying { get; private set; }
        public Color startColor = Color.white;
        public float startSize = 1f;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;
        public bool loop;
        public float volume = 1f;
        [field: NonSerialized] public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public sealed class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }

    /// <summary>Orthographic camera centred on its transform's position; one world unit per 1/(2*orthographicSize/Screen.height) pixels.</summary>
    public sealed class Camera : Behaviour
    {
        private static Camera _main;

        public float orthographicSize = 5f;
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        /// <summary>The enabled camera on the active object named "Main Camera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                if (_main is not null && _main._live) return _main;
                _main = null;
                foreach (var go in Engine.LiveObjects())
                {
                    var cam = go.GetComponent<Camera>();
                    if (cam is null || !cam._live) continue;
                    // The camera is chosen by object name, with any live camera as a fallback.
                    // Unity instead picks the first enabled camera tagged MainCamera and gives
                    // null when none has that tag.
                    if (go.name == "Main Camera") return _main = cam;
                    _main ??= cam;
                }
                return _main;
            }
        }

        internal static void ClearMain() => _main = null;

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        private float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * UnitsPerPixel,
                c.y + (position.y - Screen.height / 2f) * UnitsPerPixel, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3((position.x - c.x) / UnitsPerPixel + Screen.width / 2f,
                (position.y - c.y) / UnitsPerPixel + Screen.height / 2f, position.z - c.z);
        }
    }
}
