/*
 * Declares a negative red effect under a fixed name and translation key; it overrides no apply or
 * remove step.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class BombEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectBomb";
        public override string TranslateKey => "ZENLERA_EFFECT_BOMB";
        public override Color Color => Color.red;
        public override EffectType CustomEffectType => EffectType.Negative;
    }
}
