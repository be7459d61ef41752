// Stand-in for TextMeshPro (TMPro): the UI text component.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; } = "";

        public Color color { get; set; } = Color.white;

        public bool richText { get; set; }
    }
}
