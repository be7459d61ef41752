using System;
using HarmonyLib;

namespace LycansNewRoles
{
    /// <summary>
    /// When the game state first enters InGame from the lobby or the start countdown, the host
    /// sets each player up for the game (InitForGameStart) and opens their stats for a new game.
    /// </summary>
    [HarmonyPatch(typeof(GameState), nameof(GameState.Spawned))]
    internal class GameStartPatch
    {
        private static void Postfix(GameState __instance)
        {
            try
            {
                StateMachine<GameState.EGameState> stateMachine =
                    Traverse.Create(__instance).Field<StateMachine<GameState.EGameState>>("StateMachine").Value;

                stateMachine[GameState.EGameState.InGame].onEnter += (previous) =>
                {
                    if (!__instance.Runner.IsServer || previous >= GameState.EGameState.InGame)
                        return;
                    Stats.SessionStats.Stats.CurrentGame = new Stats.GameStats();
                    foreach (PlayerCustom player in PlayerCustomRegistry.AllPlayers)
                    {
                        player.InitForGameStart();
                        player.InitStats();
                    }
                };
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("GameStartPatch error: " + e);
            }
        }
    }
}
