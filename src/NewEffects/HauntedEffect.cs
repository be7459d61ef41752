using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class HauntedEffect : CustomEffect
    {
        public enum HauntedPossibleEffect
        {
            HealthGain, HealthLoss, Sound, OpenDoors, CloseDoors, FlickerLanterns, ForcedRotation, GainItem, RandomEffect, Teleport
        }

        public override string CustomEffectName => "LycansNewRoles.EffectHaunted";
        public override string TranslateKey => "ZENLERA_EFFECT_HAUNTED";
        public override Color Color => Color.magenta;
        public override EffectType CustomEffectType => EffectType.Negative;
    }
}
