using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The angel shield icon above a player.</summary>
    public class PlayerAngelIconComponent : MonoBehaviour
    {
        public bool Visible { get; private set; }

        public void SetVisible(bool visible) => Visible = visible;
    }
}
