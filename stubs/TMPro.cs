// Stand-in for TextMeshPro (TMPro): the UI text component.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
    }
}
