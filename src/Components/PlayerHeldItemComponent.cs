using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The held item shown above a player.</summary>
    public class PlayerHeldItemComponent : MonoBehaviour
    {
        public bool Visible { get; private set; }

        public void SetVisible(bool visible) => Visible = visible;

        /// <summary>An item is seen by a living viewer who holds no item of their own turned to it: here, any item held.</summary>
        public static bool CanSeeItem(PlayerCustom viewer, Item item) => item != null && !viewer.PlayerController.IsDead;
    }
}
