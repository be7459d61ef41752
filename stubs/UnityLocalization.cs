// Stand-in for Unity's Localization package: the component that shows a localized string.
using UnityEngine;

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
    }
}

namespace UnityEngine.Localization.Tables
{
}
