/*
 * Init must run after spawning to set the life timer and the first one-second burn timer. Each
 * tick, only the state authority acts: it despawns the fire when its life ends or play stops, and
 * otherwise burns nearby players once a second.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>
    /// The fire a molotov leaves where it breaks: each second it sets burning the living players
    /// within its radius, until it dies out.
    /// </summary>
    public class MolotovFire : NetworkBehaviour
    {
        public const float Radius = 2f;

        [Networked] public int DurationMilliseconds { get; set; }
        [Networked] public float BurnDuration { get; set; }
        [Networked] private TickTimer LifeTimer { get; set; }
        [Networked] private TickTimer BurnTimer { get; set; }

        public void Init(int durationMilliseconds, float burnDuration)
        {
            DurationMilliseconds = durationMilliseconds;
            BurnDuration = burnDuration;
            // Milliseconds become seconds, so 5000 gives a life of 5 seconds.
            LifeTimer = TickTimer.CreateFromSeconds(Runner, durationMilliseconds / 1000f);
            BurnTimer = TickTimer.CreateFromSeconds(Runner, 1f);
        }

        public override void FixedUpdateNetwork()
        {
            // Other peers only read the replicated values; despawning and burning happen on the
            // authority alone.
            if (!HasStateAuthority)
                return;
            // The fire is removed as soon as the game state leaves play, even if time remains on
            // its life timer.
            if (!LycansUtility.GameActuallyInPlay || LifeTimer.Expired(Runner))
            {
                Runner.Despawn(Object);
                return;
            }
            if (!BurnTimer.Expired(Runner))
                return;
            // The timer restarts before burning, which keeps the one-second rhythm even when no
            // one is in range.
            BurnTimer = TickTimer.CreateFromSeconds(Runner, 1f);
            // Dead and phasing players are skipped. The distance check is inclusive, so a player
            // exactly 2 units away still burns, for the stored BurnDuration.
            foreach (PlayerCustom player in PlayerCustomRegistry.Where(o => !o.PlayerController.IsDead && !o.Phasing))
                if (Vector3.Distance(transform.position, player.PlayerController.transform.position) <= Radius)
                    PlayerCustom.ApplyEffectToPlayer(player.PlayerController, GlobalManager.BurningEffectName, Runner, 1f, BurnDuration);
        }
    }
}
