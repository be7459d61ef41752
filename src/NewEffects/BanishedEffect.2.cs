using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class BanishedEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectBanished";
        public override string TranslateKey => "ZENLERA_EFFECT_BANISHED";
        public override Color Color => Color.red;
        public override Effect.EffectType CustomEffectType => Effect.EffectType.Negative;
        public override bool CanBeDispelled => true;
        public override bool ReducedByResilience => true;
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority == false) return;
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            // The controller is fetched only to confirm the player exists; with none registered,
            // the flag is left untouched.
            if (player == null) return;
            PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
            playerCustom.Banished = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            // Clearing mirrors applying: host only, and it writes false whether or not the flag
            // was set.
            if (HasStateAuthority == false) return;
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player == null) return;
            PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
            playerCustom.Banished = false;
        }
    }
}
