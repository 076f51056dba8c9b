// Stand-in for TextMeshPro's text component.
namespace TMPro
{
    /// <summary>
    /// Unlike TextMeshPro's TMP_Text, which is an abstract MaskableGraphic, this stub is a concrete
    /// class derived straight from Behaviour.
    /// </summary>
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
