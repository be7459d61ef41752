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

        [Networked] public float RemainingDuration { get; set; } = 60f;

        public static void CreateNewHideout(NetworkRunner runner, PlayerCustom hermit, List<Teleporter> excluded)
        {
            if (runner.IsServer)
                SpawnAtTeleporter<HermitHideout>(runner, GlobalManager.HermitHideoutName, hermit, excluded).CreatorRef = hermit.Ref;
        }

        /// <summary>The hermit finds a new hideout at the start of each day.</summary>
        public static void CreateHideoutsOnNewDay(NetworkRunner runner, PlayerCustom hermit) => CreateNewHideout(runner, hermit, new List<Teleporter>());

        public override void FixedUpdateNetwork()
        {
            if (!HasStateAuthority)
                return;
            RemainingDuration -= Runner.DeltaTime;
            if (RemainingDuration <= 0)
                Runner.Despawn(Object);
        }

        /// <summary>Spawns one at a teleporter of the map that is not in the excluded list.</summary>
        private static T SpawnAtTeleporter<T>(NetworkRunner runner, string prefabName, PlayerCustom creator, List<Teleporter> excluded) where T : NetworkBehaviour
        {
            List<Teleporter> teleporters = FindObjectsOfType<Teleporter>()
                .Where(o => o.MapID == GameManager.Instance.MapID && !excluded.Contains(o)).ToList();
            Vector3 position = teleporters.Count > 0 ? teleporters.Grab(1)[0].transform.position : creator.PlayerController.transform.position;
            return runner.Spawn(NetworkObjectService.Instance.GetNetworkObject(prefabName), position, Quaternion.identity).GetComponent<T>();
        }
    }
}
