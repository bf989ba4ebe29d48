// Stand-in for Unity engine: UnityEngine.UI components (Graphic, Image, RawImage, Text, Button...) and EventSystems, as plain state holders.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    /// <summary>The scene's input dispatcher; here only a component that can be enabled or disabled.</summary>
    public class EventSystem : UIBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        /// <summary>
        /// Setting color only stores the value here; Unity's setter also marks the graphic's
        /// vertices dirty so that it is redrawn.
        /// </summary>
        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4,
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private int m_FillOrigin;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public FillMethod fillMethod
        {
            get { return m_FillMethod; }
            set { m_FillMethod = value; }
        }

        /// <summary>Clamped to [0, 1] as in Unity.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public int fillOrigin
        {
            get { return m_FillOrigin; }
            set { m_FillOrigin = value; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    [Serializable]
    public struct SpriteState
    {
        [SerializeField] private Sprite m_HighlightedSprite;
        [SerializeField] private Sprite m_PressedSprite;
        [SerializeField] private Sprite m_DisabledSprite;

        public Sprite highlightedSprite
        {
            get { return m_HighlightedSprite; }
            set { m_HighlightedSprite = value; }
        }

        public Sprite pressedSprite
        {
            get { return m_PressedSprite; }
            set { m_PressedSprite = value; }
        }

        public Sprite disabledSprite
        {
            get { return m_DisabledSprite; }
            set { m_DisabledSprite = value; }
        }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private SpriteState m_SpriteState;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public SpriteState spriteState
        {
            get { return m_SpriteState; }
            set { m_SpriteState = value; }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        // The instance that m_OnClick belongs to. A clone made by Instantiate gets its own event holding the
        // persistent calls only (runtime listeners are not copied, as in Unity).
        [NonSerialized] private int m_OnClickOwnerId;

        public ButtonClickedEvent onClick
        {
            get
            {
                int id = GetInstanceID();
                if (m_OnClick == null)
                {
                    m_OnClick = new ButtonClickedEvent();
                }
                else if (m_OnClickOwnerId != id)
                {
                    // When the stored owner id differs from this instance's id, the event came
                    // from another instance, so a new event gets only its persistent calls;
                    // Unity's getter just returns the serialized event.
                    ButtonClickedEvent copy = new ButtonClickedEvent();
                    m_OnClick.CopyPersistentTo(copy);
                    m_OnClick = copy;
                }
                m_OnClickOwnerId = id;
                m_OnClick.owner = this;
                return m_OnClick;
            }
            set
            {
                m_OnClick = value;
                m_OnClickOwnerId = GetInstanceID();
            }
        }
    }

    /// <summary>
    /// Unity's ForceRebuildLayoutImmediate recalculates the layout of the given root and its
    /// children at once; this stub's version changes nothing.
    /// </summary>
    public static class LayoutRebuilder
    {
        /// <summary>Nothing to lay out in the stand-in.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
