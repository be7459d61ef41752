/*
 * Before GameManager.QuitGame runs, the global AudioListener.volume is set back to full (1), so a
 * volume changed during play does not last past quitting. As a void prefix it never skips the
 * original method, and any error is only logged.
 */
using Fusion;
using HarmonyLib;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    [HarmonyPatch(typeof(GameManager), nameof(GameManager.QuitGame))]
    internal class DeafnessEffectRemoveOnQuit
    {
        private static void Prefix()
        {
            try
            {
                AudioListener.volume = 1f;
            }
            catch (System.Exception e)
            {
                Plugin.Logger.LogError("DeafnessEffectRemoveOnQuit error: " + e);
            }
        }
    }
}
