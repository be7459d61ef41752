using Fusion;
using LycansNewRoles.NewItems;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The purifier's flask: it flies and breaks as a molotov does, leaving the purifier's fire.</summary>
    public class PurifierActive : MolotovActive
    {
        [Networked] public NetworkBool Enhanced { get; set; }

        protected override MolotovEntity.FireType FireType => Enhanced ? MolotovEntity.FireType.PurifierEnhanced : MolotovEntity.FireType.PurifierStandard;

        public void Init(Vector3 velocity, bool enhanced)
        {
            Init(PlayerRef.None, velocity);
            Enhanced = enhanced;
        }
    }
}
