/*
 * Positive cyan effect with the fixed name LycansNewRoles.EffectSpiritResistance, supplying only
 * its key, colour and kind, with no player hooks.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class SpiritResistanceEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectSpiritResistance";
        public override string TranslateKey => "ZENLERA_EFFECT_SPIRIT_RESISTANCE";
        public override Color Color => Color.cyan;
        public override EffectType CustomEffectType => EffectType.Positive;
    }
}
