// Stand-in for Unity engine: art assets (Sprite, Texture, Texture2D, TextAsset, Material) as plain data holders.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1,
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get { return m_Width; } }

        public virtual int height { get { return m_Height; } }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>A texture of a given size; it holds no pixels (art is blank in the stand-in).</summary>
    public class Texture2D : Texture
    {
        private TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
        }

        public TextureFormat format { get { return m_Format; } }

        /// <summary>The pixels of a mip level: blank, as the stand-in's textures hold no pixels.</summary>
        public Color[] GetPixels(int miplevel = 0)
        {
            return new Color[System.Math.Max(1, m_Width >> miplevel) * System.Math.Max(1, m_Height >> miplevel)];
        }

        /// <summary>
        /// Pixels passed here are dropped, so GetPixels still returns default colours afterwards.
        /// Unity keeps them in the texture's CPU copy.
        /// </summary>
        public void SetPixels(Color[] colors)
        {
        }

        /// <summary>
        /// This leaves format unchanged, whereas Unity converts the texture to a compressed format.
        /// </summary>
        public void Compress(bool highQuality)
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }
    }

    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit;

        private Sprite()
        {
        }

        public Texture2D texture { get { return m_Texture; } }

        public Rect rect { get { return m_Rect; } }

        /// <summary>Pivot in pixels, relative to the rect, as in Unity.</summary>
        public Vector2 pivot { get { return m_Pivot; } }

        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight);
        }

        /// <summary>
        /// Extrude and meshType are ignored here, while Unity uses them to build the sprite's mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            if (texture == null) return null;
            Sprite s = new Sprite();
            s.m_Texture = texture;
            s.m_Rect = rect;
            s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.m_PixelsPerUnit = pixelsPerUnit;
            return s;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        /// <summary>Stand-in extra: a binary asset (Unity imports .bytes files this way).</summary>
        public TextAsset(byte[] bytes)
        {
            m_Bytes = bytes == null ? new byte[0] : (byte[])bytes.Clone();
        }

        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }

        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

        public override string ToString() { return text; }
    }

    /// <summary>Colour properties by name (a shader's "_Color", "_TintColor"...).</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        /// <summary>Stand-in extra: a default sprite material (white "_Color").</summary>
        public Material()
        {
            name = "Sprites-Default";
            m_Colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Color GetColor(string name)
        {
            Color c;
            return m_Colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(string name, Color value)
        {
            m_Colors[name] = value;
        }
    }
}
