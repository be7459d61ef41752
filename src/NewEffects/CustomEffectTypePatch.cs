/*
 * Makes Effect.GetEffectType report a custom effect's own CustomEffectType. The prefix writes
 * __result and returns false, which skips the original method. For any other effect, or after an
 * exception, it returns true so the game's original method decides the type.
 */
using HarmonyLib;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    [HarmonyPatch(typeof(Effect), nameof(Effect.GetEffectType))]
    internal class CustomEffectTypePatch
    {
        private static bool Prefix(ref Effect __instance, ref Effect.EffectType __result)
        {
            try
            {
                if (__instance is CustomEffect customEffect)
                {
                    __result = customEffect.CustomEffectType;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (System.Exception e)
            {
                Plugin.Logger.LogError("CustomEffectTypePatch error: " + e);
                return true;
            }
        }
    }
}
