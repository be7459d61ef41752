/*
 * Runs as a Harmony prefix before GameUI.AddEffectDisplay to decide whether an effect's display is
 * added at all. Returning false skips the original method. Non-custom effects pass through, and
 * custom effects are filtered by their DisplayType.
 */
using HarmonyLib;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    [HarmonyPatch(typeof(GameUI), nameof(GameUI.AddEffectDisplay))]
    internal class CustomEffectHideEffectPatch
    {
        private static bool Prefix(Effect effect)
        {
            try
            {
                if (effect is CustomEffect customEffect)
                {
                    switch (customEffect.DisplayType)
                    {
                        case CustomEffect.DisplayPerRoleType.Everyone:
                            return true;
                        case CustomEffect.DisplayPerRoleType.WolvesOnly:
                            // The check uses the role of the player the local camera is viewing
                            // from, which may differ from the local player.
                            return PlayerController.Local.LocalCameraHandler.PovPlayer.Role == PlayerController.PlayerRole.Wolf;
                        case CustomEffect.DisplayPerRoleType.Nobody:
                            return false;
                    }
                }
                // Also reached by a DisplayType value that matches no case, so that effect is
                // shown.
                return true;
            }
            catch (System.Exception e)
            {
                Plugin.Logger.LogError("CustomEffectHideEffectPatch error: " + e);
                // If something fails, for example when the local player or camera is null, the
                // error is logged and the display is shown as usual.
                return true;
            }
        }
    }
}
