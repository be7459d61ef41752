using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The mercenary's target icon above a player.</summary>
    public class PlayerMercenaryTargetIconComponent : MonoBehaviour
    {
        public bool Visible { get; private set; }

        public void SetVisible(bool visible) => Visible = visible;
    }
}
