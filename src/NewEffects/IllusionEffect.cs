/*
 * Negative magenta effect, named by GlobalManager.IllusionEffectName, that supplies only its key,
 * colour and kind and sets no player flag.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class IllusionEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.IllusionEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_ILLUSION";
        public override Color Color => Color.magenta;
        public override EffectType CustomEffectType => EffectType.Negative;
    }
}
