using HarmonyLib;
using System;

namespace LycansNewRoles;

[HarmonyPatch(typeof(GameState), nameof(GameState.Spawned))]
class UpdateDescriptionAfterTransitionPatch
{
    static void Postfix(GameState __instance)
    {
        try
        {
            // Only the instance the local client has input authority over subscribes the handler.
            if (!__instance.HasInputAuthority)
                return;

            StateMachine<GameState.EGameState> stateMachine =
                Traverse.Create(__instance).Field<StateMachine<GameState.EGameState>>("StateMachine").Value;

            // Each entry into InGame flags the role description for a refresh.
            stateMachine[GameState.EGameState.InGame].onEnter += (state) =>
            {
                ShowRoleDescriptionPatch.NeedsUpdate = true;
            };
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError($@"UpdateDescriptionAfterTransitionPatch error: {e}");
        }
    }
}
