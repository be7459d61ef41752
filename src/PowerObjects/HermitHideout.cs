/*
 * A networked hideout that the server spawns at a teleporter for a hermit and that removes itself
 * after a replicated countdown. CreateHideoutsOnNewDay passes an empty exclusion list to
 * CreateNewHideout. On the state authority, FixedUpdateNetwork subtracts each tick's delta and
 * despawns the object at zero.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.PowerObjects
{
    /// <summary>A hideout of the hermit, which lasts a while.</summary>
    public class HermitHideout : NetworkBehaviour
    {
        [Networked] public PlayerRef CreatorRef { get; set; }

        public void SetCreatorRef(PlayerRef creator) => CreatorRef = creator;

        /// <summary>
        /// The countdown starts at 60 seconds; with a 1/60 s tick, it reaches zero after 3600
        /// ticks.
        /// </summary>
        [Networked] public float RemainingDuration { get; set; } = 60f;

        public static void CreateNewHideout(NetworkRunner runner, PlayerCustom hermit, List<Teleporter> excluded)
        {
            // Clients return without spawning, so only the server creates hideouts and assigns
            // their creator.
            if (runner.IsServer)
                NetworkObjectService.Instance.SpawnAtTeleporter<HermitHideout>(runner, GlobalManager.HermitHideoutName, hermit, excluded).CreatorRef = hermit.Ref;
        }

        /// <summary>The hermit finds a new hideout at the start of each day.</summary>
        public static void CreateHideoutsOnNewDay(NetworkRunner runner, PlayerCustom hermit) => CreateNewHideout(runner, hermit, new List<Teleporter>());

        public override void FixedUpdateNetwork()
        {
            // Only the state authority counts down and despawns the object, so the duration drops
            // once per tick.
            if (!HasStateAuthority)
                return;
            RemainingDuration -= Runner.DeltaTime;
            if (RemainingDuration <= 0)
                Runner.Despawn(Object);
        }
    }
}
