/*
 * After a GameState spawns on a peer that has a local player, subscribes a handler to the InGame
 * state that sets ShowRoleDescriptionPatch.NeedsUpdate to true each time that state is entered.
 */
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
            // Each peer with a local player subscribes the handler on its own game state.
            if (!__instance.Runner.IsPlayer)
                return;

            // StateMachine is read by reflection through Traverse.
            StateMachine<GameState.EGameState> stateMachine =
                Traverse.Create(__instance).Field<StateMachine<GameState.EGameState>>("StateMachine").Value;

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
