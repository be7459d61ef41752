/*
 * Networked status effect that mirrors its presence into the target player's Possessed flag:
 * applying it sets the flag and removing it clears it. Both happen only on the state-authority
 * peer, and only when PlayerRegistry finds a controller for the target. It counts as both positive
 * and negative, its duration ignores modifiers, and it cannot be dispelled.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]
public class PossessedEffect : CustomEffect
{
    public override string CustomEffectName => "LycansNewRoles.EffectPossessed";
    public override string TranslateKey => "ZENLERA_EFFECT_POSSESSED";
    public override Color Color => Color.magenta;
    public override EffectType CustomEffectType => EffectType.Both;
    public override bool DurationAffectedByModifiers => false;
    
    public override bool CanBeDispelled => false;

    protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
    {
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Possessed = true;
            }
        }
    }

    protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
    {
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Possessed = false;
            }
        }
    }
}
