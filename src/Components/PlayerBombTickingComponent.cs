using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The ticking of a bomb carried by a player.</summary>
    public class PlayerBombTickingComponent : MonoBehaviour
    {
        public bool Ticking { get; private set; }

        public void ToggleTickEffect(bool ticking) => Ticking = ticking;
    }
}
