/*
 * Wraps Item.Rpc_ClaimItem with Harmony: the prefix saves the item the claiming player held, and
 * the postfix, when the claimed item is an Accessory, puts that item back in hand and records the
 * accessory on the player's PlayerCustom.
 */
using System;
using Fusion;
using HarmonyLib;

namespace LycansNewRoles.NewItems.Accessories
{
    /// <summary>A claimed accessory is worn: it becomes the player's Accessory, and the item in hand stays there.</summary>
    [HarmonyPatch(typeof(Item), nameof(Item.Rpc_ClaimItem))]
    internal class ClaimAccessoryPatch
    {
        private static void Prefix(PlayerRef player, out Item __state) => __state = PlayerRegistry.GetPlayer(player)?.Item;

        private static void Postfix(Item __instance, PlayerRef player, Item __state)
        {
            try
            {
                // Ordinary items, and players with no PlayerCustom, keep whatever the original
                // claim did.
                if (!(__instance is Accessory accessory) || !PlayerCustomRegistry.HasPlayer(player))
                    return;
                PlayerRegistry.GetPlayer(player).Item = __state;
                PlayerCustomRegistry.GetPlayer(player).Accessory = accessory;
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("ClaimAccessoryPatch error: " + e);
            }
        }
    }
}
