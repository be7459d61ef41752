/*
 * Negative red effect giving only its prefab name, translation key, colour and kind, without
 * overriding either player hook.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class DyingEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectDying";
        public override string TranslateKey => "ZENLERA_EFFECT_DYING";
        public override Color Color => Color.red;
        public override EffectType CustomEffectType => EffectType.Negative;
    }
}
