using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    /// <summary>
    /// Base of the mod's effects: each names its prefab, translation key, colour and category, and
    /// sets or clears its player's flag in ApplyEffectToPlayerSpecific / RemoveEffectFromPlayerSpecific.
    /// </summary>
    public abstract class CustomEffect : Effect
    {
        public enum DisplayPerRoleType
        {
            Everyone,
            WolvesOnly,
            Nobody
        }

        public abstract string CustomEffectName { get; }
        public abstract string TranslateKey { get; }
        public abstract Color Color { get; }
        public abstract EffectType CustomEffectType { get; }
        public virtual bool CanBeDispelled => true;
        public virtual bool DurationAffectedByModifiers => true;
        public virtual bool KeepOnWolfTransformation => false;
        public virtual bool ReducedByResilience => false;
        public virtual DisplayPerRoleType DisplayType => DisplayPerRoleType.Everyone;

        /// <summary>Puts the effect on a player for the given time, in place of the prefab's own duration.</summary>
        public void InitWithSpecificDuration(PlayerController player, float duration)
        {
            EffectPlayer = player.Ref;
            EffectTimer = CustomTickTimer.CreateFromTicks(Runner, (int)(duration * Runner.Config.Simulation.TickRate));
            player.PlayerEffectManager.ApplyEffect(this);
            ApplyEffectToPlayerSpecific(player.Ref);
            PlayerCustomRegistry.GetPlayer(player.Ref).UpdateMoveSpeed();
        }

        protected virtual void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
        }

        /// <summary>The effect ends when its object is despawned: its player's flag is cleared and his speed worked out again.</summary>
        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            RemoveEffectFromPlayerSpecific(EffectPlayer);
            PlayerCustomRegistry.GetPlayer(EffectPlayer)?.UpdateMoveSpeed();
        }
    }
}
