using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewItems;
using LycansNewRoles.NewItems.Accessories;

namespace LycansNewRoles
{
    /// <summary>
    /// The mod's items join the game's when the game manager spawns; the host spawns the mod's
    /// managers with it and a LanternCustom on each lantern of the map, the mod's state of each
    /// player (PlayerCustom) with the player, bound to the player's ref and index, and the mod's
    /// state of each item (ItemCustom) under the item.
    /// </summary>
    [HarmonyPatch(typeof(GameManager), nameof(GameManager.Spawned))]
    internal class SpawnModManagersPatch
    {
        private static void Postfix(GameManager __instance)
        {
            try
            {
                // The mod's gadgets join the game's spawnable items, and its accessories their own list.
                Traverse<Item[]> spawnable = Traverse.Create(__instance).Field<Item[]>("spawnableItemPrefabs");
                List<CustomItem> items = NetworkObjectService.Instance.CustomItemPrefabs;
                spawnable.Value = spawnable.Value.Concat(items.Where(o => !(o is Accessory))).ToArray();
                GameManagerCustom.SpawnableAccessories = items.OfType<Accessory>().ToList();

                if (!__instance.Runner.IsServer)
                    return;
                foreach (string name in new[] { GlobalManager.GameManagerCustomName, GlobalManager.BeastManagerName, GlobalManager.CultistManagerName,
                             GlobalManager.VoodooManagerName, GlobalManager.SabotageManagerName })
                    __instance.Runner.Spawn(NetworkObjectService.Instance.GetNetworkObject(name));
                foreach (Lantern lantern in UnityEngine.Object.FindObjectsOfType<Lantern>())
                    __instance.Runner.Spawn(NetworkObjectService.Instance.GetNetworkObject(GlobalManager.LanternCustomName), lantern.transform.position)
                        .transform.SetParent(lantern.transform);
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("SpawnModManagersPatch error: " + e);
            }
        }
    }

    [HarmonyPatch(typeof(PlayerController), nameof(PlayerController.Spawned))]
    internal class SpawnPlayerCustomPatch
    {
        private static void Postfix(PlayerController __instance)
        {
            try
            {
                if (!__instance.Runner.IsServer)
                    return;
                __instance.Runner.Spawn(NetworkObjectService.Instance.GetNetworkObject(GlobalManager.PlayerCustomName), null, null, __instance.Ref,
                    (_, no) => no.GetComponent<PlayerCustom>().Server_Init(__instance.Ref, (byte)__instance.Ref.PlayerId));
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("SpawnPlayerCustomPatch error: " + e);
            }
        }
    }

    [HarmonyPatch(typeof(Item), nameof(Item.Spawned))]
    internal class SpawnItemCustomPatch
    {
        private static void Postfix(Item __instance)
        {
            try
            {
                if (!__instance.Runner.IsServer)
                    return;
                __instance.Runner.Spawn(NetworkObjectService.Instance.GetNetworkObject(GlobalManager.ItemCustomName), __instance.transform.position)
                    .transform.SetParent(__instance.transform);
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("SpawnItemCustomPatch error: " + e);
            }
        }
    }
}
