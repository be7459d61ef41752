using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewItems.Accessories
{
    /// <summary>A crystal ball that lets its owner guess a power once.</summary>
    public class AccessoryCrystalBall : Accessory
    {
        public override string PrefabName => "LycansNewRoles.AccessoryCrystalBall";

        public bool Available { get; set; } = true;
    }
}
