/*
 * Declares a positive red effect under a fixed name and translation key; it adds no apply or
 * remove behaviour of its own.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class ChasingEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectChasing";
        public override string TranslateKey => "ZENLERA_EFFECT_CHASING";
        public override Color Color => Color.red;
        public override EffectType CustomEffectType => EffectType.Positive;
    }
}
