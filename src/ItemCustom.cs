using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The mod's state of a game item: sabotaged, or scrap of an inventor.</summary>
    public class ItemCustom : NetworkBehaviour
    {
        [Networked] public NetworkBool Sabotaged { get; set; }
        [Networked] public NetworkBool InventorScrap { get; set; }

        /// <summary>An item stops being an inventor's scrap once someone takes it.</summary>
        public static void DisableInventorScrap(Item item)
        {
            ItemCustom custom = item != null ? item.GetComponentInChildren<ItemCustom>() : null;
            if (custom != null)
                custom.InventorScrap = false;
        }

        /// <summary>Every item is clean again at the start of a day.</summary>
        public static void UpdateAllItems()
        {
            foreach (ItemCustom custom in FindObjectsOfType<ItemCustom>())
                custom.Sabotaged = false;
        }
    }
}
