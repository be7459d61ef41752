using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using LycansNewRoles.PowerObjects;

namespace LycansNewRoles
{
    /// <summary>
    /// When the game state first enters InGame from the lobby or the start countdown, every peer
    /// places the acrobat spots of the map, and the host sets each player up for the game
    /// (InitForGameStart) and opens their stats for a new game.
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
                    if (previous >= GameState.EGameState.InGame)
                        return;
                    PlaceAcrobatSpots();
                    if (!__instance.Runner.IsServer)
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

        /// <summary>The spots of the map replace those of an earlier game.</summary>
        private static void PlaceAcrobatSpots()
        {
            foreach (AcrobatSpot spot in UnityEngine.Object.FindObjectsOfType<AcrobatSpot>())
                UnityEngine.Object.Destroy(spot.gameObject);
            if (BalancingValues.AcrobatSpotsByMapId.TryGetValue(GameManager.Instance.MapID, out List<Vector3> spots))
                foreach (Vector3 position in spots)
                    new GameObject(GlobalManager.AcrobatSpotName).AddComponent<AcrobatSpot>().transform.position = position;
            AcrobatSpot.UpdateVisibilityForAllSpots();
        }
    }
}
