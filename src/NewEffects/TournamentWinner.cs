/*
 * Defines a yellow, positive tournament-winner effect that persists through wolf transformation
 * and cannot be dispelled. It mirrors its presence into PlayerCustom.TournamentWinner, setting the
 * flag true on apply and false on removal.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class TournamentWinner : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.TournamentWinnerEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_TOURNAMENT_WINNER";
        public override Color Color => Color.yellow;
        public override CustomEffect.EffectType CustomEffectType => CustomEffect.EffectType.Positive;
        public override bool KeepOnWolfTransformation => true;
        public override bool CanBeDispelled => false;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // Only the state authority writes the flag. The PlayerRegistry check skips players
            // with no controller, so no PlayerCustom lookup is made for them.
            if (HasStateAuthority)
            {
                PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
                if (player != null)
                {
                    PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
                    customPlayer.TournamentWinner = true;
                }
            }
        }

        /// <summary>
        /// Uses the same authority and controller checks as apply, so the flag is cleared only
        /// where it could have been set.
        /// </summary>
        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority)
            {
                PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
                if (player != null)
                {
                    PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
                    customPlayer.TournamentWinner = false;
                }
            }
        }
    }
}
