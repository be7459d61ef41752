/*
 * A networked fire that fades in over its first second, fades out over its last second, and
 * despawns once its duration has passed. On the peer with state authority it ticks once per
 * second, burning every living, non-phasing player within 2 units and also confusing wolves.
 * Timing comes from two local stopwatches started in Awake, so it counts real time since this
 * instance was created rather than network ticks.
 */
using Fusion;
using HarmonyLib;
using System.Diagnostics;
using UnityEngine;

namespace LycansNewRoles.NewItems;

public class PurifierFire : NetworkBehaviour
{
    [Networked]
    public int DurationMilliseconds { get; set; }

    private ParticleSystem _particleSystem;
    private float _burnDuration;

    private Stopwatch _applyBurnWatch = new Stopwatch();
    private Stopwatch _disappearWatch = new Stopwatch();

    private const int ApplyBurnIntervalMilliseconds = 1000;

    private void Awake()
    {
        _particleSystem = GetComponentInChildren<ParticleSystem>();
        _applyBurnWatch.Start();
        _disappearWatch.Start();
        // Starts invisible; FixedUpdateNetwork sets the scale every tick.
        _particleSystem.transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// The duration is networked, so every peer can scale the fire from it. The burn duration is a
    /// plain field that is only read in the state-authority branch.
    /// </summary>
    public void Init(int durationMilliseconds, float burnDuration)
    {
        DurationMilliseconds = durationMilliseconds;
        _burnDuration = burnDuration;
    }

    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        base.Despawned(runner, hasState);
    }

    public override void FixedUpdateNetwork()
    {
        if (GameManager.LocalGameState == GameState.EGameState.End
            || GameManager.LocalGameState == GameState.EGameState.Paused
            || GameManager.LocalGameState == GameState.EGameState.None)
        {
            Runner.Despawn(GetComponent<NetworkObject>());
            return;
        }

        float scale;
        // Fade-out over the final interval. For example, with a 5000 ms duration, at 4500 ms
        // InverseLerp(5000, 4000, 4500) gives a scale of 0.5.
        if (_disappearWatch.ElapsedMilliseconds > DurationMilliseconds - ApplyBurnIntervalMilliseconds)
        {
            scale = Mathf.InverseLerp(DurationMilliseconds, DurationMilliseconds - ApplyBurnIntervalMilliseconds, _disappearWatch.ElapsedMilliseconds);
        }
        else
        {
            // Fade-in over the first interval. For example, at 500 ms the scale is 0.5, and it is
            // clamped to 1 from 1000 ms on.
            scale = Mathf.InverseLerp(0, ApplyBurnIntervalMilliseconds, _disappearWatch.ElapsedMilliseconds);
        }
        _particleSystem.transform.localScale = new(scale, scale, scale);
        if (!HasStateAuthority)
        {
            return;
        }

        // Only the authority despawns the fire in states other than in-game or meeting.
        if (GameManager.LocalGameState != GameState.EGameState.InGame
            && GameManager.LocalGameState != GameState.EGameState.Meeting)
        {

            Runner.Despawn(GetComponent<NetworkObject>());
            return;
        }

        if (_applyBurnWatch.ElapsedMilliseconds >= ApplyBurnIntervalMilliseconds)
        {
            if (LycansUtility.GameActuallyInPlay)
            {
                var players = PlayerCustomRegistry.Where(
                    (o) => o.PlayerController.IsDead == false && o.Phasing == false);
                foreach (var player in players)
                {
                    var distance = Vector3.Distance(
                        transform.position, player.PlayerController.transform.position);
                    if (distance <= 2f)
                    {
                        // Players whose WolfDelay timer is running are skipped. That property is
                        // read by name through Harmony's Traverse.
                        if (Traverse.Create(player.PlayerController)
                            .Property<TickTimer>("WolfDelay").Value.IsRunning)
                        {
                            continue;
                        }
                        PlayerCustom.ApplyEffectToPlayer(
                            player.PlayerController,
                            GlobalManager.PurifierBurnEffectName,
                            Runner,
                            1f,
                            _burnDuration);
                        if (player.PlayerController.IsWolf)
                        {
                            PlayerCustom.ApplyEffectToPlayer(
                                player.PlayerController,
                                GlobalManager.ConfusedEffectName,
                                Runner,
                                1f,
                                3f);
                        }
                    }
                }
            }
            // Restarts even when the game is not in play, so burns never stack up and fire all at
            // once later.
            _applyBurnWatch.Restart();
        }
        if (_disappearWatch.ElapsedMilliseconds >= DurationMilliseconds)
        {
            Runner.Despawn(GetComponent<NetworkObject>());
            return;
        }
    }
}
