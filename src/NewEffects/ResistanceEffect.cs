/*
 * Declares a positive, non-dispellable networked effect whose duration is affected by modifiers;
 * with no apply or remove overrides, it sets no PlayerCustomRegistry flag.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]
public class ResistanceEffect : CustomEffect
{
    public override string CustomEffectName => "LycansNewRoles.EffectResistance";
    public override string TranslateKey => "ZENLERA_EFFECT_RESISTANCE";
    public override Color Color => Color.green;
    public override EffectType CustomEffectType => EffectType.Positive;
    public override bool DurationAffectedByModifiers => true;
    
    public override bool CanBeDispelled => false;
}
