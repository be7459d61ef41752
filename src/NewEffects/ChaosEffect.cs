using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class ChaosEffect : CustomEffect
    {
        public enum ChaosPossibleEffect
        {
            CreateGrenade, CreateRadar, CreateSmoke, CreateTraps, LockNearbyDoor, UnlockNearbyDoor, UseDiamondOnNearbyPlayer, UseScrollOnNearbyPlayer
        }

        public override string CustomEffectName => "LycansNewRoles.EffectChaos";
        public override string TranslateKey => "ZENLERA_EFFECT_CHAOS";
        public override Color Color => Color.magenta;
        public override EffectType CustomEffectType => EffectType.Both;
    }
}
