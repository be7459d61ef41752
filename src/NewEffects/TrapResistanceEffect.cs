/*
 * Positive gray effect, named by GlobalManager.TrapResistanceEffectName, giving only its key,
 * colour and kind and overriding no player hook.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class TrapResistanceEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.TrapResistanceEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_TRAP_RESISTANCE";
        public override Color Color => Color.gray;
        public override EffectType CustomEffectType => EffectType.Positive;
    }
}
