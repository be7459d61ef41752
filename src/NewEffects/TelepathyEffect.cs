/*
 * Declares a positive networked effect that survives wolf transformation and cannot be dispelled;
 * with no apply or remove overrides, it changes no PlayerCustomRegistry flag itself.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]
public class TelepathyEffect : CustomEffect
{
    public override string CustomEffectName => "LycansNewRoles.EffectTelepathy";
    public override string TranslateKey => "ZENLERA_EFFECT_TELEPATHY";
    public override Color Color => Color.gray;
    public override EffectType CustomEffectType => EffectType.Positive;
    public override bool KeepOnWolfTransformation => true;
    
    public override bool CanBeDispelled => false;
}
