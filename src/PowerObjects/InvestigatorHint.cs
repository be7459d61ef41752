using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.PowerObjects
{
    /// <summary>A hint left for the investigator.</summary>
    public class InvestigatorHint : NetworkBehaviour
    {
        [Networked] public PlayerRef CreatorRef { get; set; }

        public void SetCreatorRef(PlayerRef creator) => CreatorRef = creator;

        public static void CreateNewHint(NetworkRunner runner, PlayerCustom investigator, List<Teleporter> excluded)
        {
            if (runner.IsServer)
                SpawnAtTeleporter<InvestigatorHint>(runner, GlobalManager.InvestigatorHintName, investigator, excluded).CreatorRef = investigator.Ref;
        }

        /// <summary>The investigator finds a new hint at the start of each day.</summary>
        public static void CreateHintsOnNewDay(NetworkRunner runner, PlayerCustom investigator) => CreateNewHint(runner, investigator, new List<Teleporter>());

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
