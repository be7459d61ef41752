using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewItems.Accessories
{
    /// <summary>A ring whose effect can be turned on.</summary>
    public class AccessoryRing : Accessory
    {
        public override string PrefabName => "LycansNewRoles.AccessoryRing";

        [Networked] public NetworkBool EffectActive { get; set; }
    }
}
