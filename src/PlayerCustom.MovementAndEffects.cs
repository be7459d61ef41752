/*
 * Works out and applies a player's movement speed, moves players to teleporters or out of the map,
 * spawns timed effects whose durations are adjusted by role and status, and decides whether a
 * player can act, how their hunger is coloured and whether the observed player hears them. Effects
 * are applied in two steps: an ApplyEffectToPlayer overload checks immunity and whether a longer
 * copy is already running, then spawns the effect with FinalizeEffect as the pre-spawn callback.
 * FinalizeEffect computes the final duration and attaches the effect to the player. Emotes reach
 * every client through a static RPC that maps an index to an animation.
 */
using System;
using System.Linq;
using BepInEx.Logging;
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewEffects;
using LycansNewRoles.NewItems.Accessories;
using UnityEngine;

namespace LycansNewRoles;

public partial class PlayerCustom : NetworkBehaviour
{
    /// <summary>
    /// Bonuses are summed into one fraction and applied once, then each penalty multiplies the
    /// result. For example, Sprinting plus Portal gives 0.9; BonusSpeed halves it to 0.45, giving
    /// 1.5 × 1.45 = 2.175, and Wounded then brings that to 1.74.
    /// </summary>
    public void UpdateMoveSpeed()
    {
        try
        {
            var player = PlayerController;
            var movementHandler = player.CharacterMovementHandler;

            // The movement handler keeps its controller in a private field, so it is read by name
            // through Harmony's Traverse. Any exception in this method, including one from this
            // lookup, is logged by the catch below and leaves maxSpeed unchanged.
            var networkController =
                Traverse.Create(movementHandler).Field<NetworkCharacterControllerPrototypeCustom>("_networkCharacterControllerPrototypeCustom").Value;

            var baseSpeed = 1.5f;
            var difference = 0f;

            if (Empowered && player.IsWolf)
                difference += 0.12f;

            if (Portal)
                difference += 0.15f;

            if (Predator)
                difference += 0.15f;

            if (Sprinting)
                difference += 0.75f;

            if (player.PlayerEffectManager.GetActiveEffects().Any(o => o is ChasingEffect))
                difference += 0.5f;

            if (Phasing)
                difference += player.IsWolf ? 0.25f : 0.5f;

            if (BombActive)
                difference += 0.15f;

            if (Fleeing)
                difference += 0.75f;

            if (BeastManager.Instance.BeastActive && player.IsWolf)
                difference += 0.25f;

            if (NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
            {
                difference += VoodooManager.Instance.VoodooActive ? 0.2f : 0.05f;
                if (Strengthened)
                    difference += 0.15f;
            }

            if (Sneaky)
                difference += 0.5f;

            if (Escaping)
                difference += 0.1f;

            if (Tenacity)
                difference += 0.2f;

            if (Accessory is AccessoryRing ring && ring.EffectActive)
                difference += player.IsWolf ? 0.15f : 0.15f;

            if (PrimaryRolePower == PlayerPrimaryRolePower.Spotter && Spotter)
                difference += 0.13f;

            if (PurifierBurn && !player.IsWolf)
                difference += 0.2f;

            if (GameManagerCustom.Instance.EventsManager.CurrentEvent == EventsManager.EventType.Haste)
                difference += player.IsWolf ? 0.25f : 0.35f;

            if (TournamentWinner)
                difference += player.IsWolf ? 0.08f : 0.15f;

            if (Sanctuary)
                difference += 0.65f;

            if (GameManagerCustom.Instance.EventsManager.CurrentEvent == EventsManager.EventType.FullMoon
                && player.IsWolf && !BeastManager.Instance.BeastActive)
                difference += 0.2f;

            // Only the summed bonuses are halved here; the multiplicative penalties below are not.
            if (player.PlayerEffectManager.BonusSpeed)
                difference /= 2;

            // Bonuses only ever add positive amounts, so difference is never negative, and this
            // check just skips the multiply when no bonus applies.
            if (difference > 0)
                baseSpeed *= 1f + difference;

            if (Disease)
                baseSpeed *= 0.88f;

            if (Wounded)
                baseSpeed *= 0.8f;

            if (Disoriented)
                baseSpeed *= 0.5f;

            if (Nauseated)
                baseSpeed *= 0.85f;

            if (Panic)
                baseSpeed *= 0.65f;

            // InverseLerp clamps to 0..1, so the factor runs from 0.85 at zero stacks to 0.25 at
            // 1000 stacks or more. At 500 stacks t is 0.5 and speed is multiplied by 0.55.
            if (Sleepy)
            {
                var t = Mathf.InverseLerp(0f, 1000f, SleepStacks);
                baseSpeed *= Mathf.Lerp(0.85f, 0.25f, t);
            }

            if (Burning)
                baseSpeed *= 0.7f;

            if (PurifierBurn && player.IsWolf)
                baseSpeed *= 0.7f;

            if (Hubris)
                baseSpeed *= 0.92f;

            if (Confused)
                baseSpeed *= 0.9f;

            if (GameManagerCustom.Instance.EventsManager.CurrentEvent == EventsManager.EventType.Eclipse
                && player.IsWolf && !BeastManager.Instance.BeastActive)
                baseSpeed *= 0.9f;

            networkController.maxSpeed = baseSpeed;
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError("UpdateMoveSpeed error: " + ex);
        }
    }

    public void TeleportToRandomTeleporter()
    {
        var teleporter = FindRandomTeleporter();
        if (teleporter != null)
            TeleportToTeleporter(teleporter);
    }

    /// <summary>
    /// The teleport goes through the movement handler's TeleportData rather than the transform, and
    /// climbing is cleared. The start sound uses the player's position before the move, the end
    /// sound uses the target position. The player then receives the trap resistance effect.
    /// </summary>
    public void TeleportToTeleporter(Teleporter teleporter)
    {
        var teleporterTransform = teleporter.transform;

        PlayerController.CharacterMovementHandler.TeleportData =
            new NetworkTeleportData(teleporterTransform.position, teleporterTransform.rotation, true);
        PlayerController.IsClimbing = false;

        GameManager.Rpc_BroadcastFollowSound(Runner, "TELEPORT_START",
            PlayerController.transform.position, 20f, 1f);
        GameManager.Rpc_BroadcastFollowSound(Runner, "TELEPORT_END",
            PlayerController.CharacterMovementHandler.TeleportData.Position, 20f, 1f);

        ApplyEffectToPlayer(PlayerController,
            "LycansNewRoles.EffectTrapResistance", Runner);
    }
    
    /// <summary>
    /// Only teleporters whose MapID matches the current map are candidates, and one is taken with
    /// Grab. When none exist it returns null, and TeleportToRandomTeleporter then does nothing.
    /// </summary>
    public static Teleporter FindRandomTeleporter()
    {
        var teleporters = UnityEngine.Object.FindObjectsOfType<Teleporter>()
            .Where(o => o.MapID == GameManager.Instance.MapID).ToList();

        if (teleporters.Any())
        {
            return teleporters.Grab(1).First();
        }

        return null;
    }

    /// <summary>
    /// Unlike TeleportToTeleporter, this writes the transform directly, with no TeleportData, no
    /// sounds and no effect.
    /// </summary>
    public void TeleportToVoid()
    {
        PlayerController.transform.position = new Vector3(999, 999, 999);
        PlayerController.IsClimbing = false;
    }
    
    public static void PlaySuccessSound() => 
        AudioManager.Play("KILL_1", AudioManager.MixerTarget.Sfx, 0.1f);

    /// <summary>
    /// Looks up the effect's prefab by name. An immune player skips only effects that can be
    /// dispelled.
    /// </summary>
    public static void ApplyEffectToPlayer(PlayerController player, string effectName, NetworkRunner runner, float durationMultiplier = 1f, float? specificBaseDuration = null)
    {
        var prefabId = NetworkObjectService.Instance.GetNetworkObject(effectName);
        var playerCustom = PlayerCustomRegistry.GetPlayer(player.Ref);

        if (playerCustom.Immune)
        {
            var networkObject = NetworkObjectService.Instance.GetPrefabByPrefabId(prefabId);
            if (networkObject.GetComponent<CustomEffect>().CanBeDispelled)
                return;
        }

        var existingEffect = player.PlayerEffectManager.GetActiveEffects()
            .FirstOrDefault(o => o is CustomEffect effect && effect.CustomEffectName == effectName);

        // If the player already has this effect, the method estimates when a fresh copy would end
        // and gives up unless that is later than the running timer's target. For example, at tick
        // 1000 with 60 ticks per second and a 5 s duration, the new end is 1300; against a target
        // of 1400 nothing is spawned. The estimate does not include the role modifiers that
        // FinalizeEffect applies.
        if (existingEffect != null)
        {
            var duration = specificBaseDuration ?? Traverse.Create(existingEffect).Field<float>("duration").Value;
            duration *= durationMultiplier;
            var durationTicks = (int)runner.Simulation.Tick + (int)(duration * runner.Config.Simulation.TickRate);
        
            if (durationTicks <= Traverse.Create(existingEffect.EffectTimer).Field<int>("_target").Value)
                return;
        }

        // FinalizeEffect runs in Fusion's onBeforeSpawned callback, so the duration, owner and
        // timer are set on the object before it is spawned.
        runner.Spawn(prefabId, Vector3.zero, Quaternion.identity,
            onBeforeSpawned: (_, networkObject) =>
            {
                FinalizeEffect(runner, player, networkObject.GetComponent<Effect>(), durationMultiplier, specificBaseDuration);
            });
    }

    /// <summary>
    /// Takes an Effect instance instead of a name. Immunity blocks effects that are not custom
    /// effects at all, as well as custom ones that can be dispelled. An existing effect is matched
    /// by Id.
    /// </summary>
    public static void ApplyEffectToPlayer(PlayerController player, Effect effect, NetworkRunner runner, float durationMultiplier = 1f, float? specificBaseDuration = null)
    {
        if (player == null) return;
        var playerCustom = PlayerCustomRegistry.GetPlayer(player.Ref);
        
        if (playerCustom.Immune && (effect.GetComponent<CustomEffect>() == null || effect.GetComponent<CustomEffect>().CanBeDispelled))
            return;
        
        var existingEffect = player.PlayerEffectManager.GetActiveEffects()
            .FirstOrDefault(o => o.Id == effect.Id);

        if (existingEffect != null)
        {
            var duration = specificBaseDuration ?? Traverse.Create(existingEffect).Field<float>("duration").Value;
            duration *= durationMultiplier;
            var durationTicks = (int)runner.Simulation.Tick + (int)(duration * runner.Config.Simulation.TickRate);
        
            if (durationTicks <= Traverse.Create(existingEffect.EffectTimer).Field<int>("_target").Value)
                return;
        }

        // Custom effects are spawned again from the prefab registered under their name. Other
        // effects are spawned directly from the given object.
        if (effect is CustomEffect customEffect)
        {
            var prefabId = NetworkObjectService.Instance.GetNetworkObject(customEffect.CustomEffectName);
            runner.Spawn(prefabId, Vector3.zero, Quaternion.identity,
                onBeforeSpawned: (_, networkObject) =>
                {
                    FinalizeEffect(runner, player, networkObject.GetComponent<Effect>(), durationMultiplier, specificBaseDuration);
                });
        }
        else
            runner.Spawn(effect, Vector3.zero, Quaternion.identity,
                onBeforeSpawned: (_, networkObject) =>
                {
                    FinalizeEffect(runner, player, networkObject.GetComponent<Effect>(), durationMultiplier, specificBaseDuration);
                });
    }

    /// <summary>
    /// Works out the final duration in order: a specific base duration or the effect's own field,
    /// then overrides for wolves and zombies, then Resilience, the caller's multiplier and the role
    /// modifiers.
    /// </summary>
    static void FinalizeEffect(
        NetworkRunner runner, 
        PlayerController player,
        Effect effect, 
        float durationMultiplier,
        float? specificBaseDuration = null)
    {
        var playerCustom = PlayerCustomRegistry.GetPlayer(player.Ref);
        
        var duration = specificBaseDuration ?? Traverse.Create(effect).Field<float>("duration").Value;
            
        // The wolf override only applies when the caller gave no specific duration. The zombie
        // override below replaces the duration even when one was given.
        if (player.IsWolf && !specificBaseDuration.HasValue)
        {
            var transformTime = BalancingValues.GetModifiedEffectData(effect).DurationOnTransformedWolf;
            if (transformTime.HasValue)
                duration = transformTime.Value;
            
            if (effect.GetEffectType() == Effect.EffectType.Negative && BeastManager.Instance.BeastActive)
                duration *= 0.5f;
        }

        if (playerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
        {
            var zombieTime = BalancingValues.GetModifiedEffectData(effect).DurationOnZombie;
            if (zombieTime.HasValue)
                duration = zombieTime.Value;
        }

        if (playerCustom.Resilience && (effect is GiantEffect || effect is CustomEffect customEffect && customEffect.ReducedByResilience))
            duration *= 0.5f;
        
        duration *= durationMultiplier;

        // These modifiers stack by multiplication. A 10 s negative effect on a player with
        // Tenacity and a Spellbook lasts 10 × 0.66 × 0.7 = 4.62 s.
        if (effect is not CustomEffect effectCustom || effectCustom.DurationAffectedByModifiers)
        {
            if (playerCustom.SecondaryRole == PlayerSecondaryRole.BothMetabolic)
            {
                if (effect.GetEffectType() == Effect.EffectType.Positive)
                    duration *= 1.25f;
                else if (effect.GetEffectType() == Effect.EffectType.Negative)
                    duration *= 0.8f;
            }

            if (playerCustom.Tenacity && effect.GetEffectType() == Effect.EffectType.Negative)
                duration *= 0.66f;
            
            if (playerCustom.Hubris && effect.GetEffectType() == Effect.EffectType.Positive)
                duration *= 0.75f;

            if (playerCustom.Accessory is AccessorySpellbook && effect.GetEffectType() == Effect.EffectType.Negative)
                duration *= 0.7f;
        }
        
        player.PlayerEffectManager.ApplyEffect(effect);
        
        // The owner and the timer are written into private backing fields, which is why
        // CopyBackingFieldsToState has to follow. Without it, those values would not reach the
        // networked state.
        Traverse.Create(effect).Field<PlayerRef>("_EffectPlayer").Value = player.Ref;
        
        // Only the server creates the timer, converting seconds to ticks; a 4.62 s duration at 60
        // ticks per second becomes 277 ticks.
        if (runner.IsServer)
            Traverse.Create(effect).Field<CustomTickTimer>("_EffectTimer").Value = CustomTickTimer.CreateFromTicks(runner, (int)(duration * runner.Config.Simulation.TickRate));
        
        effect.CopyBackingFieldsToState(true);

        // The effect's own player-specific hook is invoked by reflection once owner and timer
        // are set; the player's speed is then worked out from the flags it set.
        Traverse.Create(effect).Method("ApplyEffectToPlayerSpecific", new[] { typeof(PlayerRef) }).GetValue(player.Ref);
        playerCustom.UpdateMoveSpeed();
    }
    
    /// <summary>
    /// The player may act only if none of the blocking states is set and any held item is neither
    /// triggering nor animating.
    /// </summary>
    public bool CanPerformActions
    {
        get
        {
            try
            {
                return !PlayerController.IsDead
                       && !Dying
                       && !Asleep
                       && !Petrified
                       && !Downed
                       && !Tiny
                       && !IsOutOfTheWorld
                       && !Banished
                       && !CapturedByCultist
                       && !PlayerController.PlayerEffectManager.Giant
                       && !Jump
                       && (PlayerController.Item == null || !PlayerController.Item.TriggerTimer.IsRunning && !PlayerController.Item.AnimationTimer.IsRunning);
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("CanPerformActions exception: " + e);
                return true;
            }
        }
    }

    /// <summary>
    /// Thresholds are checked from highest to lowest, so the first match wins. A ratio of 0.7
    /// returns HealthHigh, and anything below 0.26 returns HealthCritical.
    /// </summary>
    public Color GetHealthColor()
    {
        var hungerPercentage = PlayerController.Hunger / GameManager.Instance.MaxHunger;

        if (hungerPercentage >= 0.82f)
            return HealthVeryHigh;
        if (hungerPercentage >= 0.65f)
            return HealthHigh;
        if (hungerPercentage >= 0.45f)
            return HealthMedium;
        if (hungerPercentage >= 0.26f)
            return HealthLow;
        
        return HealthCritical;
    }
    
    /// <summary>
    /// Decides whether this player's voice reaches the player the local camera is currently
    /// viewing. Each rule below can only turn the voice off. With no local player, no viewed
    /// player, or when this player is a spectator, nothing is heard.
    /// </summary>
    public bool CanBeHeardByObservedPlayer()
    {
        if (PlayerController.Local == null || PlayerController.Local.LocalCameraHandler.PovPlayer == null
            || IsSpectator)
            return false;
        
        var playerPov = PlayerCustomRegistry.GetPlayer(PlayerController.Local.LocalCameraHandler.PovPlayer.Ref);
        
        if (PrimaryRolePower == PlayerPrimaryRolePower.Ghost || PrimaryRolePower == PlayerPrimaryRolePower.Specter)
            return false;

        // A dead speaker is heard only when both the speaker and the local player are dead and on
        // the dead channel, and the local player is neither Ghost nor Specter.
        if (PlayerController.IsDead && (!PlayerController.IsDeadChannel || !PlayerController.Local.IsDead ||
                                         !PlayerController.Local.IsDeadChannel || Local.PrimaryRolePower == PlayerPrimaryRolePower.Ghost ||
                                         Local.PrimaryRolePower == PlayerPrimaryRolePower.Specter))
            return false;

        // A kidnapped speaker is heard only by another kidnapped player or by the Kidnapper.
        if (Kidnapped && !playerPov.Kidnapped && playerPov.NewPrimaryRole != PlayerNewPrimaryRole.Kidnapper)
            return false;

        // A dead local player on the dead channel can turn off living voices through the extra
        // settings, unless that player is a Ghost or Specter.
        if (PlayerController.Local.IsDead && PlayerController.Local.IsDeadChannel && !PlayerController.IsDead &&
            ExtraSettings.Instance.DisableLivingVoicesWhenInDeadChannel && Local.PrimaryRolePower != PlayerPrimaryRolePower.Ghost && Local.PrimaryRolePower != PlayerPrimaryRolePower.Specter)
            return false;

        // When the viewed player is isolated, only wolves and dead players reach them. When the
        // speaker is isolated, only wolves, zombies or a dead local player hear them.
        if (playerPov.Isolation && !PlayerController.IsWolf && !PlayerController.IsDead)
            return false;

        if (Isolation && !playerPov.PlayerController.IsWolf && playerPov.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && !PlayerController.Local.IsDead)
            return false;

        return true;
    }

    /// <summary>
    /// Runs on the clients as a Fusion RPC and maps emoteIndex 1–10 to an animation clip. Indices
    /// 6–8 are dance loops that toggle on and off, and indices 9 and 10 skip the CanDoEmote check.
    /// </summary>
    [Rpc]
    public static void Rpc_Play_Animation(NetworkRunner runner, int playerIndex, int emoteIndex)
    {
        try
        {
            var player = PlayerCustomRegistry.GetPlayer(playerIndex);
            
            var animationName = "";
            var hasToWait = true;
            var isLoop = false;
            switch (emoteIndex)
            {
                case 1:
                    animationName = "6-Threatening to kill-NR";
                    break;
                case 2:
                    animationName = "MCU_am_Stand_Emotion_ThisGuy_01";
                    break;
                case 3:
                    animationName = "HumanM@HeadShake02";
                    break;
                case 4:
                    animationName = "HumanM@Cheer02";
                    break;
                case 5:
                    animationName = "HumanM@HandClap01";
                    break;
                case 6:
                    animationName = "HumanM@Dance01 - Loop";
                    isLoop = true;
                    break;
                case 7:
                    animationName = "HumanM@Dance05 - Loop";
                    isLoop = true;
                    break;
                case 8:
                    animationName = "HumanM@Dance06 - Loop";
                    isLoop = true;
                    break;
                case 9:
                    hasToWait = false;
                    animationName = "Unarmed-Knockback-Back1";
                    break;
                case 10:
                    hasToWait = false;
                    animationName = "HumanM@Jump01 - Begin";
                    break;
            }

            // Emotes that have to wait are dropped when the player's animations refuse them.
            if (hasToWait && !player.PlayerAnimations.CanDoEmote(animationName)) return;
            
            if (isLoop)
                player.PlayerAnimations.ToggleLoopEmote(animationName);
            else
                player.PlayerAnimations.PlayNonLoopEmote(animationName);
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError("Rpc_Play_Animation error: " + ex);
        }
    }
}
