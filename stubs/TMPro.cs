// Stand-in for TextMeshPro (namespace TMPro): the text components that the plug-in looks for. They
// hold their text and draw nothing.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; }
    }

    /// <summary>
    /// UI text, drawn through the CanvasRenderer on its object.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>
    /// World text, drawn through the Renderer on its object.
    /// </summary>
    public class TextMeshPro : TMP_Text { }
}
