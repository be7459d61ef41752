/*
 * Defines a red, negative tournament-loser effect that persists through wolf transformation and
 * cannot be dispelled. Unlike TournamentWinner, it sets no player flag on apply or removal.
 */
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class TournamentLoser : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.TournamentLoserEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_TOURNAMENT_LOSER";
        public override Color Color => Color.red;
        public override CustomEffect.EffectType CustomEffectType => CustomEffect.EffectType.Negative;
        public override bool KeepOnWolfTransformation => true;
        public override bool CanBeDispelled => false;
    }
}
