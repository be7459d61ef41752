/*
 * A Harmony prefix on PlayerController.CheckDoorRayCast. While the player's custom state is Tiny
 * or Phasing, it makes the door raycast report false and skips the original method; otherwise the
 * original runs.
 */
using HarmonyLib;

namespace LycansNewRoles.NewEffects
{
    [HarmonyPatch(typeof(PlayerController), nameof(PlayerController.CheckDoorRayCast))]
    internal class TinyEffectPreventRaycastDoorPatch
    {
        private static bool Prefix(PlayerController __instance, ref bool __result)
        {
            try
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(__instance.Ref);
                if (playerCustom.Tiny || playerCustom.Phasing)
                {
                    __result = false;
                    return false;
                }
                return true;
            }
            catch (System.Exception e)
            {
                Plugin.Logger.LogError("TinyEffectPreventRaycastLootPatch error: " + e);
                // On any exception the prefix returns true, so an error leaves the game's normal
                // door check in place.
                return true;
            }
        }
    }
}
