/*
 * Positive gray effect that only supplies its prefab name, translation key, colour and kind, and
 * overrides neither player hook.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class DisguisedEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectDisguised";
        public override string TranslateKey => "ZENLERA_EFFECT_DISGUISED";
        public override Color Color => Color.gray;
        public override EffectType CustomEffectType => EffectType.Positive;
    }
}
