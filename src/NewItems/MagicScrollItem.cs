using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewItems
{
    /// <summary>A scroll that casts the effect written on it.</summary>
    public class MagicScrollItem : CustomItem
    {
        public override string PrefabName => "LycansNewRoles.ItemMagicScroll";

        [Networked] public int EffectIndex { get; set; }

        /// <summary>A random effect of the game, positive ones twice as likely as the others.</summary>
        public static Effect GetRandomEffectWithPonderation()
        {
            var pool = new List<Effect>();
            foreach (Effect effect in EffectManager.GetEffects())
            {
                pool.Add(effect);
                if (effect.GetEffectType() == Effect.EffectType.Positive)
                    pool.Add(effect);
            }
            return pool.Grab(1).FirstOrDefault();
        }

        public void RandomizeEffect() => EffectIndex = EffectManager.GetEffectIndex(GetRandomEffectWithPonderation());
    }
}
