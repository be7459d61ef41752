/*
 * Defines only the metadata for a red, non-dispellable effect of type Both. It changes no player
 * state, and its duration ignores modifiers.
 */
using UnityEngine;
using Fusion;

namespace LycansNewRoles.NewEffects {
    public class MoleClockEffect : CustomEffect {
        public override string CustomEffectName => "LycansNewRoles.EffectMoleClock";

        public override string TranslateKey => "ZENLERA_EFFECT_MOLE_CLOCK";

        public override Color Color => Color.red;

        public override EffectType CustomEffectType => EffectType.Both;

        public override bool DurationAffectedByModifiers => false;

        public override bool CanBeDispelled => false;
    }
}
