using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The flames left where a molotov or a purifier flask breaks.</summary>
    public class MolotovEntity : MonoBehaviour
    {
        public enum FireType
        {
            RegularMolotov,
            PurifierStandard,
            PurifierEnhanced
        }

        public static GameObject MolotovEntityPrefab;

        public FireType Type { get; private set; }

        public void Init(FireType type) => Type = type;
    }
}
