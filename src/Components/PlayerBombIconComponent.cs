using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The bomb icon above a player.</summary>
    public class PlayerBombIconComponent : MonoBehaviour
    {
        public bool Visible { get; private set; }

        public void SetVisible(bool visible) => Visible = visible;
    }
}
