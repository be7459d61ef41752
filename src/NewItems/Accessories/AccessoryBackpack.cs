using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewItems.Accessories
{
    /// <summary>A backpack that holds a second item.</summary>
    public class AccessoryBackpack : Accessory
    {
        public override string PrefabName => "LycansNewRoles.AccessoryBackpack";

        /// <summary>The second item the backpack holds.</summary>
        public Item ItemInside;

        /// <summary>When the owner's hands are empty, the item in the backpack goes to them.</summary>
        public void TransferItemToRegularSlotIfNeeded()
        {
            PlayerController owner = PlayerRegistry.GetPlayer(Owner);
            if (owner == null || owner.Item != null || ItemInside == null)
                return;
            owner.Item = ItemInside;
            ItemInside.Owner = Owner;
            ItemInside = null;
        }
    }
}
