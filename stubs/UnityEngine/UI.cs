// Stand-in for UnityEngine.UI: Graphic, Text, Image, Selectable, Button, InputField and Slider.
// Nothing is drawn. The player stand-in clicks a button with button.onClick.Invoke(), types with
// inputField.text = "..." and moves a slider with slider.value = x (both raise onValueChanged).
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public partial class Graphic : UIBehaviour
    {
        Color m_color = Color.white;

        public virtual Color color { get { return m_color; } set { m_color = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public partial class MaskableGraphic : Graphic
    {
    }

    public partial class Text : MaskableGraphic
    {
        string m_text = "";

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
    }

    public partial class Image : MaskableGraphic
    {
        float m_fillAmount = 1;

        public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }
    }

    public partial class Selectable : UIBehaviour
    {
    }

    public partial class Button : Selectable
    {
        public partial class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_onClick; } set { m_onClick = value; } }
    }

    public partial class InputField : Selectable
    {
        public partial class OnChangeEvent : UnityEvent<string> { }

        string m_text = "";
        OnChangeEvent m_onValueChanged = new OnChangeEvent();

        // Setting a different text raises onValueChanged, as typing does.
        public string text
        {
            get { return m_text; }
            set
            {
                // Unlike Unity's InputField, this stub applies no character limit or content-type
                // validation before storing the text.
                value = value ?? "";
                if (m_text == value) return;
                m_text = value;
                m_onValueChanged.Invoke(value);
            }
        }

        public OnChangeEvent onValueChanged { get { return m_onValueChanged; } set { m_onValueChanged = value; } }
    }

    public partial class Slider : Selectable
    {
        public partial class SliderEvent : UnityEvent<float> { }

        float m_value;
        SliderEvent m_onValueChanged = new SliderEvent();

        // Clamped to Unity's default range [0, 1]; a change raises onValueChanged.
        public float value
        {
            get { return m_value; }
            set
            {
                // Unlike Unity's Slider, this stub has no wholeNumbers setting, so the value is
                // never rounded.
                value = Mathf.Clamp01(value);
                if (m_value == value) return;
                m_value = value;
                m_onValueChanged.Invoke(value);
            }
        }

        public SliderEvent onValueChanged { get { return m_onValueChanged; } set { m_onValueChanged = value; } }
    }
}
