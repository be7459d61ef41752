/*
 * Holds three static UI references, a localized role label and two text fields, with one shared
 * copy of each.
 */
using TMPro;
using UnityEngine.Localization.Components;

namespace LycansNewRoles
{
    public static class ShowRoleClass
    {
        public static LocalizeStringEvent TraverseRole;
        public static TextMeshProUGUI TraverseRoleText;
        public static TextMeshProUGUI TraverseSpectatedUsername;
    }
}
