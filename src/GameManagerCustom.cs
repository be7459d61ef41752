/*
 * Keeps the mod's game state on a network behaviour that becomes the static Instance when it
 * spawns. The day, destroyed ghosts and collected loot are networked, while the per-day tallies of
 * transformations and detransformations stay local to this peer. The Add methods count into the
 * bucket of CurrentDay, and an RPC sets the current event on the shared instance.
 */
using System.Collections.Generic;
using Fusion;
using LycansNewRoles.NewItems.Accessories;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The mod's part of the game state: the day, the events, the loot collected.</summary>
    public class GameManagerCustom : NetworkBehaviour
    {
        public static GameManagerCustom Instance { get; private set; }

        /// <summary>The accessory prefabs that may be spawned, registered when the game manager spawns.</summary>
        public static List<Accessory> SpawnableAccessories = new List<Accessory>();

        public EventsManager EventsManager = new EventsManager();

        [Networked] public int CurrentDay { get; set; } = 1;
        [Networked] public int GhostsDestroyed { get; set; }
        [Networked] public int CollectedLoot { get; set; }
        public float SoloRoleDifficulty = 1f;
        public Dictionary<int, int> TransformationsAmountByDay = new Dictionary<int, int>();
        public Dictionary<int, int> DetransformationsAmountByDay = new Dictionary<int, int>();

        /// <summary>
        /// Counts into the bucket of the current day: on day 3 with no entry, the first call stores
        /// 1 under key 3 and a second call stores 2.
        /// </summary>
        public void AddTransformation() => TransformationsAmountByDay[CurrentDay] = TransformationsAmountByDay.TryGetValue(CurrentDay, out int n) ? n + 1 : 1;

        public void AddDetransformation() => DetransformationsAmountByDay[CurrentDay] = DetransformationsAmountByDay.TryGetValue(CurrentDay, out int n) ? n + 1 : 1;

        public override void Spawned() => Instance = this;

        /// <summary>
        /// The int is cast straight to EventType, so callers send the enum's numeric value;
        /// Instance must already have spawned on the receiving peer.
        /// </summary>
        [Rpc]
        public static void Rpc_New_Event(NetworkRunner runner, int newEvent) => Instance.EventsManager.CurrentEvent = (EventsManager.EventType)newEvent;
    }
}
