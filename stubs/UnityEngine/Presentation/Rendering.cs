// Stand-in for Unity engine: renderers, camera, screen and canvas as plain state holders (nothing is drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_SharedMaterial;
        [SerializeField] private int m_SortingOrder;
        // The instance whose own copy m_Material is: a clone made by Instantiate gets its own copy on first use.
        [System.NonSerialized] private Material m_Material;
        [System.NonSerialized] private int m_MaterialOwnerId;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; m_Material = null; }
        }

        /// <summary>This renderer's own material: a copy of the shared one made on first use, as in Unity.</summary>
        public Material material
        {
            get
            {
                int id = GetInstanceID();
                if (m_Material == null || m_MaterialOwnerId != id)
                {
                    Material source = m_Material != null ? m_Material : m_SharedMaterial;
                    m_Material = source != null ? new Material(source) : new Material();
                    m_Material.name = m_Material.name + " (Instance)";
                    m_MaterialOwnerId = id;
                    m_SharedMaterial = m_Material;
                }
                return m_Material;
            }
            set
            {
                m_SharedMaterial = value;
                m_Material = value;
                m_MaterialOwnerId = GetInstanceID();
            }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_FlipX;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public bool flipX
        {
            get { return m_FlipX; }
            set { m_FlipX = value; }
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>The display: a fixed size that the start chooses.</summary>
    public static class Screen
    {
        /// <summary>Width in pixels (settable in the stand-in: the start sets the display size).</summary>
        public static int width { get; set; } = 1920;

        /// <summary>Height in pixels (settable in the stand-in).</summary>
        public static int height { get; set; } = 1080;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    /// <summary>An orthographic camera looking down the z axis.</summary>
    public class Camera : Behaviour
    {
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_Aspect = -1f;

        /// <summary>The camera of the active object tagged "MainCamera", else null.</summary>
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }

        /// <summary>Half the height of the view in world units.</summary>
        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        /// <summary>Width / height: the screen's unless set.</summary>
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (Screen.height == 0 ? 1f : Screen.width / (float)Screen.height); }
            set { m_Aspect = value; }
        }

        /// <summary>Screen pixels (origin bottom-left) to world; z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float w = Screen.width;
            float h = Screen.height;
            Vector3 cam = transform.position;
            float x = cam.x + (w == 0f ? 0f : (position.x / w * 2f - 1f)) * orthographicSize * aspect;
            float y = cam.y + (h == 0f ? 0f : (position.y / h * 2f - 1f)) * orthographicSize;
            return new Vector3(x, y, cam.z + position.z);
        }
    }

    public class Canvas : Behaviour
    {
        [SerializeField] private float m_ScaleFactor = 1f;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }
    }
}
