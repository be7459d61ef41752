/*
 * Positive magenta effect, named by GlobalManager.ResurrectedEffectName, that supplies its key,
 * colour and kind and touches no player flag.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class ResurrectedEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.ResurrectedEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_RESURRECTED";
        public override Color Color => Color.magenta;
        public override EffectType CustomEffectType => EffectType.Positive;
    }
}
