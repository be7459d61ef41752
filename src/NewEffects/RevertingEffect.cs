/*
 * Networked effect that counts as both positive and negative, cannot be dispelled, and has a
 * duration that ignores modifiers. On the state-authority peer it sets the target's Reverting flag
 * on apply and clears it on remove. Spawned adds a local white screen flash.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]
public class RevertingEffect : CustomEffect
{
    public override string CustomEffectName => "LycansNewRoles.EffectReverting";
    public override string TranslateKey => "ZENLERA_EFFECT_REVERTING";
    public override Color Color => Color.red;
    public override EffectType CustomEffectType => EffectType.Both;
    public override bool DurationAffectedByModifiers => false;
    
    public override bool CanBeDispelled => false;
    
    public override void Spawned()
    {
        base.Spawned();

        // Runs on every peer that spawns the object, not just the authority. It flashes only when
        // the local camera's point-of-view player is the affected one, so a viewer whose camera
        // follows that player also sees it.
        if (this.EffectPlayer == PlayerController.Local.LocalCameraHandler.PovPlayer.Ref)
        {
            ColorAdjustmentManager.FlashScreen(Color.white);
        }
    }

    protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
    {
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Reverting = true;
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
                PlayerCustomRegistry.GetPlayer(targetPlayer).Reverting = false;
            }
        }
    }
    
}
