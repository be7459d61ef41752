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
                NetworkObjectService.Instance.SpawnAtTeleporter<InvestigatorHint>(runner, GlobalManager.InvestigatorHintName, investigator, excluded).CreatorRef = investigator.Ref;
        }

        /// <summary>The investigator finds a new hint at the start of each day.</summary>
        public static void CreateHintsOnNewDay(NetworkRunner runner, PlayerCustom investigator) => CreateNewHint(runner, investigator, new List<Teleporter>());
    }
}
