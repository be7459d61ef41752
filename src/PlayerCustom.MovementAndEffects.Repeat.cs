/*
 * Computes a player's movement speed, applies timed effects, checks whether the player may act,
 * maps hunger to a health color, decides whether the player's voice reaches the local viewer, and
 * plays emotes over the network. UpdateMoveSpeed first sums the additive bonuses, then multiplies
 * in the penalties, and writes the result to the character controller's maxSpeed. Both
 * ApplyEffectToPlayer overloads check immunity and whether the new expiry would outlast an
 * existing copy of the effect. They then spawn a network object whose beforeSpawn callback runs
 * FinalizeEffect, which works out the final duration and binds the effect to the player. The
 * teleport helpers pick a random teleporter on the current map.
 */
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewEffects;
using LycansNewRoles.NewItems.Accessories;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LycansNewRoles;

public partial class PlayerCustom : NetworkBehaviour
{
    /// <summary>
    /// Rebuilds the speed from scratch on each call: a base of 1.5, times (1 + the summed bonus
    /// fractions), times the product of the penalty factors. For example, Sprinting plus Predator
    /// gives 1.5 × 1.9 = 2.85, and with Wounded as well it becomes 2.85 × 0.8 = 2.28.
    /// </summary>
    public void UpdateMoveSpeed()
    {
        try
        {
            var player = PlayerController;

            var characterMovementHandler = player.CharacterMovementHandler;
            // The controller holding maxSpeed is a private field of the movement handler, so it is
            // reached by name through Harmony's Traverse.
            var networkCharacterControllerPrototypeCustom = Traverse.Create(characterMovementHandler).Field<NetworkCharacterControllerPrototypeCustom>("_networkCharacterControllerPrototypeCustom").Value;

            var baseSpeed = 1.5f;

            // Bonuses are only ever added, so this sum stays at zero or above, and stacking
            // sources add up linearly rather than compounding.
            var playerFullSpeedMultiplier = 0f;
            if (Empowered && PlayerController.IsWolf)
            {
                playerFullSpeedMultiplier += 0.12f;
            }
            if (Portal)
            {
                playerFullSpeedMultiplier += 0.15f;
            }
            if (Predator)
            {
                playerFullSpeedMultiplier += 0.15f;
            }
            if (Sprinting)
            {
                playerFullSpeedMultiplier += 0.75f;
            }
            // Chasing has no flag of its own here, so it is detected by scanning the active
            // effects for a ChasingEffect.
            if (player.PlayerEffectManager.GetActiveEffects().Any(o => o is ChasingEffect))
            {
                playerFullSpeedMultiplier += 0.5f;
            }
            if (Phasing)
            {
                // Phasing gives wolves half the bonus that non-wolves get.
                playerFullSpeedMultiplier += player.IsWolf ? 0.25f : 0.50f;
            }
            if (BombActive)
            {
                playerFullSpeedMultiplier += 0.15f;
            }
            if (Fleeing)
            {
                playerFullSpeedMultiplier += 0.75f;
            }
            if (BeastManager.Instance.BeastActive && PlayerController.IsWolf)
            {
                playerFullSpeedMultiplier += 0.25f;
            }
            // Zombies always get some bonus: 0.2 while voodoo is active, otherwise 0.05, plus 0.15
            // more when Strengthened.
            if (NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
            {
                if (VoodooManager.Instance.VoodooActive)
                {
                    playerFullSpeedMultiplier += 0.2f;
                }
                else
                {
                    playerFullSpeedMultiplier += 0.05f;
                }
                if (Strengthened)
                {
                    playerFullSpeedMultiplier += 0.15f;
                }
            }
            if (Sneaky)
            {
                playerFullSpeedMultiplier += 0.5f;
            }
            if (Escaping)
            {
                playerFullSpeedMultiplier += 0.1f;
            }
            if (Tenacity)
            {
                playerFullSpeedMultiplier += 0.2f;
            }
            if (Accessory is AccessoryRing ring && ring.EffectActive)
            {
                if (PlayerController.IsWolf)
                {
                    playerFullSpeedMultiplier += 0.15f;
                }
                else
                {
                    playerFullSpeedMultiplier += 0.15f;
                }
            }
            if (PrimaryRolePower == PlayerPrimaryRolePower.Spotter && Spotter)
            {
                playerFullSpeedMultiplier += 0.13f;
            }
            // PurifierBurn is a speed bonus for non-wolves here, but further down it is a 0.7
            // penalty for wolves.
            if (PurifierBurn && !PlayerController.IsWolf)
            {
                playerFullSpeedMultiplier += 0.2f;
            }
            if (GameManagerCustom.Instance.EventsManager.CurrentEvent == EventsManager.EventType.Haste)
            {
                if (PlayerController.IsWolf)
                {
                    playerFullSpeedMultiplier += 0.25f;
                }
                else
                {
                    playerFullSpeedMultiplier += 0.35f;
                }
            }
            if (TournamentWinner)
            {
                if (PlayerController.IsWolf)
                {
                    playerFullSpeedMultiplier += 0.08f;
                }
                else
                {
                    playerFullSpeedMultiplier += 0.15f;
                }
            }
            if (Sanctuary)
            {
                playerFullSpeedMultiplier += 0.65f;
            }
            if (GameManagerCustom.Instance.EventsManager.CurrentEvent == EventsManager.EventType.FullMoon && PlayerController.IsWolf && !BeastManager.Instance.BeastActive)
            {
                playerFullSpeedMultiplier += 0.2f;
            }

            // BonusSpeed halves the whole summed bonus. For example, Sprinting plus Fleeing (1.5)
            // becomes 0.75, giving 1.5 × 1.75 = 2.625 instead of 3.75.
            if (PlayerController.PlayerEffectManager.BonusSpeed)
            {
                playerFullSpeedMultiplier /= 2;
            }

            if (playerFullSpeedMultiplier > 0)
            {
                baseSpeed *= 1f + playerFullSpeedMultiplier;
            }

            // Penalties multiply, so they compound: Wounded and Burning together give 0.8 × 0.7 =
            // 0.56.
            var playerMultipliersSpeed = 1f;
            if (Disease)
            {
                playerMultipliersSpeed *= 0.88f;
            }
            if (Wounded)
            {
                playerMultipliersSpeed *= 0.8f;
            }
            if (Disoriented)
            {
                playerMultipliersSpeed *= 0.5f;
            }
            if (Nauseated)
            {
                playerMultipliersSpeed *= 0.85f;
            }
            if (Panic)
            {
                playerMultipliersSpeed *= 0.65f;
            }
            if (Sleepy)
            {
                // SleepStacks is mapped onto 0..1 over the range 0..1000 and clamped. At 500
                // stacks the factor is 0.5, so the multiplier is 0.55; at 1000 or more stacks it
                // bottoms out at 0.25.
                var sleepFactor = Mathf.InverseLerp(0, 1000, SleepStacks);
                playerMultipliersSpeed *= Mathf.Lerp(0.85f, 0.25f, sleepFactor);
            }
            if (Burning)
            {
                playerMultipliersSpeed *= 0.7f;
            }
            if (PurifierBurn && player.IsWolf)
            {
                playerMultipliersSpeed *= 0.7f;
            }
            if (Hubris)
            {
                playerMultipliersSpeed *= 0.92f;
            }
            if (Confused)
            {
                playerMultipliersSpeed *= 0.9f;
            }
            if (GameManagerCustom.Instance.EventsManager.CurrentEvent == EventsManager.EventType.Eclipse && PlayerController.IsWolf && !BeastManager.Instance.BeastActive)
            {
                playerMultipliersSpeed *= 0.9f;
            }

            // Overwrites the previous value, so a state change only affects speed once this method
            // runs again.
            networkCharacterControllerPrototypeCustom.maxSpeed = baseSpeed * playerMultipliersSpeed;
        }
        catch (Exception e)
        {
            // On any failure the error is logged and maxSpeed keeps its previous value.
            Plugin.Logger.LogError("UpdateMoveSpeed error: " + e);
        }
    }

    /// <summary>
    /// Does nothing when the current map has no teleporter.
    /// </summary>
    public void TeleportToRandomTeleporter()
    {
        var teleporter = FindRandomTeleporter();

        if (teleporter is not null)
        {
            TeleportToTeleporter(teleporter);
        }
    }

    public void TeleportToTeleporter(Teleporter teleporter)
    {
        var teleporterTransform = teleporter.transform;
        // Movement is handed to the movement handler through TeleportData. Climbing is cleared so
        // the player does not stay attached at the new position.
        PlayerController.CharacterMovementHandler.TeleportData = new(teleporterTransform.position, teleporterTransform.rotation, true);
        PlayerController.IsClimbing = false;
        // The start sound plays at the player's current position and the end sound at the
        // destination, read back from the TeleportData just set.
        GameManager.Rpc_BroadcastFollowSound(Runner, "TELEPORT_START", PlayerController.transform.position);
        GameManager.Rpc_BroadcastFollowSound(Runner, "TELEPORT_END", PlayerController.CharacterMovementHandler.TeleportData.Position);
        // Each teleport also gives the player the trap-resistance effect by name.
        ApplyEffectToPlayer(PlayerController, "LycansNewRoles.EffectTrapResistance", Runner);
    }

    public static Teleporter FindRandomTeleporter()
    {
        // Scans the scene on every call and keeps only the teleporters whose MapID matches the
        // active map.
        var teleporters = FindObjectsOfType<Teleporter>().Where(o => o.MapID == GameManager.Instance.MapID).ToList();
        if (teleporters.Any())
        {
            var teleporter = teleporters.Grab().First();
            return teleporter;
        }

        return null;
    }

    public static void PlaySuccessSound()
    {
        AudioManager.Play("KILL_1", AudioManager.MixerTarget.AmbianceMix);
    }

    /// <summary>
    /// This name-based overload resolves the prefab by effect name. An Immune player ignores
    /// effects whose prefab is dispellable. If an effect with the same name is already active, a
    /// new one is spawned only when it would end later. For example, at tick 1000 with a tick rate
    /// of 60 and a duration of 5 s, the new target is 1300, which beats an existing target of 1200.
    /// </summary>
    public static void ApplyEffectToPlayer(PlayerController player, string effectName, NetworkRunner runner, float durationMultiplier = 1f, float? specificBaseDuration = null)
    {
        NetworkPrefabId prefabId = NetworkObjectService.Instance.GetNetworkObject(effectName);
        var playerCustom = PlayerCustomRegistry.GetPlayer(player.Ref);

        if (playerCustom.Immune)
        {
            var prefab = NetworkObjectService.Instance.GetPrefabByPrefabId(prefabId);
            if (prefab.GetComponent<CustomEffect>().CanBeDispelled)
            {
                return;
            }
        }


        Effect foundEffect = player.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o is CustomEffect customEffect && (o as CustomEffect).CustomEffectName == effectName);
        if (foundEffect != null)
        {
            // The comparison uses only the base duration times the multiplier. The wolf, zombie,
            // resilience and modifier adjustments that FinalizeEffect makes are not part of this
            // check.
            float currentEffectDuration = specificBaseDuration.HasValue ? specificBaseDuration.Value : Traverse.Create(foundEffect).Field<float>("duration").Value;
            currentEffectDuration *= durationMultiplier;
            var newEffectDuration = runner.Simulation.Tick + (int)(currentEffectDuration * runner.Config.Simulation.TickRate);
            if (newEffectDuration > Traverse.Create(foundEffect.EffectTimer).Field<int>("_target").Value)
            {
                // beforeSpawn lets FinalizeEffect set the owner and timer on the new object before
                // it is spawned on the network.
                runner.Spawn(prefabId, Vector3.zero, Quaternion.identity, null, beforeSpawn: (_, no) =>
                {
                    FinalizeEffect(runner, player, no.GetComponent<Effect>(), durationMultiplier, specificBaseDuration);
                });
            }
        }
        else
        {
            runner.Spawn(prefabId, Vector3.zero, Quaternion.identity, null, beforeSpawn: (_, no) =>
            {
                FinalizeEffect(runner, player, no.GetComponent<Effect>(), durationMultiplier, specificBaseDuration);
            });
        }
    }

    /// <summary>
    /// This overload matches an active effect by Id rather than by name. For an Immune player it
    /// also rejects any effect that lacks a CustomEffect component, not only dispellable ones.
    /// </summary>
    public static void ApplyEffectToPlayer(PlayerController player, Effect effect, NetworkRunner runner, float durationMultiplier = 1f, float? specificBaseDuration = null)
    {
        if (player == null) return;
        var playerCustom = PlayerCustomRegistry.GetPlayer(player.Ref);

        if (playerCustom.Immune)
        {
            if (effect.GetComponent<CustomEffect>() == null || effect.GetComponent<CustomEffect>().CanBeDispelled)
            {
                return;
            }
        }

        Effect foundEffect = player.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o.Id == effect.Id);
        if (foundEffect != null)
        {
            float currentEffectDuration = specificBaseDuration.HasValue ? specificBaseDuration.Value : Traverse.Create(foundEffect).Field<float>("duration").Value;
            currentEffectDuration *= durationMultiplier;
            var newEffectDuration = runner.Simulation.Tick + (int)(currentEffectDuration * runner.Config.Simulation.TickRate);
            // Returns early when the refreshed expiry would not extend the current one, which is
            // the same rule as the name-based overload, written in reverse.
            if (newEffectDuration <= Traverse.Create(foundEffect.EffectTimer).Field<int>("_target").Value)
            {
                return;
            }
        }

        // Custom effects are spawned from the prefab registered under their name; any other effect
        // is spawned using the passed object as the prefab.
        if (effect is CustomEffect customEffect)
        {
            NetworkPrefabId prefabId = NetworkObjectService.Instance.GetNetworkObject(customEffect.CustomEffectName);
            runner.Spawn(prefabId, Vector3.zero, Quaternion.identity, null, beforeSpawn: (_, no) =>
            {
                FinalizeEffect(runner, player, no.GetComponent<Effect>(), durationMultiplier, specificBaseDuration);
            });
        } else
        {
            runner.Spawn(effect, Vector3.zero, Quaternion.identity, null, beforeSpawn: (_, no) =>
            {
                FinalizeEffect(runner, player, no.GetComponent<Effect>(), durationMultiplier, specificBaseDuration);
            });
        }
    }

    /// <summary>
    /// Builds the duration in this order: the base (the given value or the prefab's duration
    /// field), the wolf override and Beast halving of debuffs (only when no specific base is
    /// given), the zombie override, the Resilience halving, the multiplier, and then the role and
    /// accessory modifiers. For example, a wolf debuff of 10 s with Beast active becomes 5,
    /// Tenacity makes it 3.3, and Spellbook makes it 2.31.
    /// </summary>
    private static void FinalizeEffect(NetworkRunner runner, PlayerController player, Effect effect, float durationMultiplier, float? specificBaseDuration = null)
    {
        var playerCustom = PlayerCustomRegistry.GetPlayer(player.Ref);
        float baseEffectDuration = specificBaseDuration.HasValue ? specificBaseDuration.Value : Traverse.Create(effect).Field<float>("duration").Value;
        if (player.IsWolf && !specificBaseDuration.HasValue)
        {
            var wolfDuration = BalancingValues.GetModifiedEffectData(effect).DurationOnTransformedWolf;
            if (wolfDuration != null)
            {
                baseEffectDuration = wolfDuration.Value;
            }

            if (effect.GetEffectType() == Effect.EffectType.Debuff && BeastManager.Instance.BeastActive)
            {
                baseEffectDuration *= 0.5f;
            }
        }
        // Unlike the wolf override, the zombie override also replaces an explicitly given
        // specificBaseDuration.
        if (playerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
        {
            var zombieDuration = BalancingValues.GetModifiedEffectData(effect).DurationOnZombie;
            if (zombieDuration != null)
            {
                baseEffectDuration = zombieDuration.Value;
            }
        }
        if (playerCustom.Resilience && (effect is GiantEffect || effect is CustomEffect { ReducedByResilience: true }))
        {
            baseEffectDuration *= 0.5f;
        }

        baseEffectDuration *= durationMultiplier;

        // Role and accessory modifiers apply to every non-custom effect, and to custom effects
        // only when they opt in.
        if ((effect is CustomEffect customEffect && customEffect.DurationAffectedByModifiers) || effect is not CustomEffect)
        {
            if (playerCustom.SecondaryRole == PlayerSecondaryRole.BothMetabolic)
            {
                if (effect.GetEffectType() == Effect.EffectType.Buff)
                {
                    baseEffectDuration *= 1.25f;
                }
                else if (effect.GetEffectType() == Effect.EffectType.Debuff)
                {
                    baseEffectDuration *= 0.8f;
                }
            }
            if (playerCustom.Tenacity && effect.GetEffectType() == Effect.EffectType.Debuff)
            {
                baseEffectDuration *= 0.66f;
            }
            if (playerCustom.Hubris && effect.GetEffectType() == Effect.EffectType.Buff)
            {
                baseEffectDuration *= 0.75f;
            }
            if (playerCustom.Accessory is AccessorySpellbook && effect.GetEffectType() == Effect.EffectType.Debuff)
            {
                baseEffectDuration *= 0.7f;
            }
        }

        // Registers the effect, then stores the owning player. Only the server creates the timer,
        // truncating seconds × tick rate to whole ticks (2.31 s at 60 ticks is 138). The state is
        // then copied and the effect's player-specific hook is called by name with a PlayerRef
        // argument.
        player.PlayerEffectManager.ApplyEffect(effect);
        Traverse.Create(effect).Field<PlayerRef>("_EffectPlayer").Value = player.Ref;
        if (runner.IsServer) Traverse.Create(effect).Field<CustomTickTimer>("_EffectTimer").Value = CustomTickTimer.CreateFromTicks(runner, (int)(baseEffectDuration * runner.Config.Simulation.TickRate));
        effect.CopyBackingFieldsToState(true);
        Traverse.Create(effect).Method("ApplyEffectToPlayerSpecific", new List<Type>() { typeof(PlayerRef) }.ToArray()).GetValue(new object[] { player.Ref });
    }

    /// <summary>
    /// False while the player is dead, dying, incapacitated, transformed, out of the world, or
    /// mid-jump, or while a held item's trigger or animation timer runs. A missing item counts as
    /// not running because the null-conditional result is compared with true.
    /// </summary>
    public bool CanPerformActions
    {
        get
        {
            try
            {
                return !PlayerController.IsDead && !Dying && !Asleep && !Petrified && !Downed && !Tiny && !IsOutOfTheWorld && !Banished && !CapturedByCultist && !PlayerController.PlayerEffectManager.Giant && !Jump && PlayerController.Item?.TriggerTimer.IsRunning != true && PlayerController.Item?.AnimationTimer.IsRunning != true;
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("CanPerformActions exception: " + e);
                // If a check throws, the error is logged and actions are allowed rather than
                // blocked.
                return true;
            }
        }
    }

    /// <summary>
    /// Compares the hunger-to-maximum ratio against fixed thresholds, highest first. For example,
    /// 0.7 falls below 0.82 but meets 0.65, so it returns HealthHigh.
    /// </summary>
    public Color GetHealthColor()
    {
        var factor = (float)(PlayerController.Hunger / GameManager.Instance.MaxHunger);

        if (factor >= 0.82f)
            return PlayerCustom.HealthVeryHigh;
        if (factor >= 0.65f)
            return PlayerCustom.HealthHigh;
        if (factor >= 0.45f)
            return PlayerCustom.HealthMedium;
        if (factor >= 0.26f)
            return PlayerCustom.HealthLow;
        return PlayerCustom.HealthCritical;
    }

    /// <summary>
    /// Judges whether this player is heard by whoever the local camera is viewing. Ghost and
    /// Specter powers are never heard. A dead speaker is heard only when both sides are dead, in
    /// the dead channel, and the local player is not a Ghost or Specter. The isolation rules come
    /// last.
    /// </summary>
    public bool CanBeHeardByObservedPlayer()
    {
        if (PlayerController.Local == null || PlayerController.Local.LocalCameraHandler.PovPlayer == null)
        {
            return false;
        }
        var cameraViewPlayer = PlayerCustomRegistry.GetPlayer(PlayerController.Local.LocalCameraHandler.PovPlayer.Ref);
        if (PrimaryRolePower == PlayerPrimaryRolePower.Ghost || PrimaryRolePower == PlayerPrimaryRolePower.Specter)
        {
            return false;
        }

        // A dead speaker is muted unless both speaker and local player are in the dead channel and
        // the local player is not a Ghost or Specter.
        if (PlayerController.IsDead && (!PlayerController.IsDeadChannel || !PlayerController.Local.IsDead || !PlayerController.Local.IsDeadChannel || Local.PrimaryRolePower == PlayerPrimaryRolePower.Ghost || Local.PrimaryRolePower == PlayerPrimaryRolePower.Specter))
        {
            return false;
        }
        if (Kidnapped && !cameraViewPlayer.Kidnapped)
        {
            // The empty branch lets a Kidnapper viewer fall through to the remaining checks, while
            // every other viewer cannot hear a kidnapped speaker.
            if (cameraViewPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Kidnapper)
            {

            }
            else
            {
                return false;
            }
        }
        // When the setting is on, a local player in the dead channel no longer hears living
        // players, unless that local player is a Ghost or Specter.
        if (PlayerController.Local.IsDead && PlayerController.Local.IsDeadChannel && !PlayerController.IsDead && ExtraSettings.Instance.DisableLivingVoicesWhenInDeadChannel && Local.PrimaryRolePower != PlayerPrimaryRolePower.Ghost && Local.PrimaryRolePower != PlayerPrimaryRolePower.Specter)
        {
            return false;
        }
        // An isolated viewer hears only wolves and the dead.
        if (cameraViewPlayer.Isolation && !PlayerController.IsWolf && !PlayerController.IsDead)
        {
            return false;
        }
        // An isolated speaker is heard only by wolf or zombie viewers, or when the local player is
        // dead.
        if (Isolation && !cameraViewPlayer.PlayerController.IsWolf && cameraViewPlayer.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && !PlayerController.Local.IsDead)
        {
            return false;
        }
        return true;
    }

    #region Networking

    /// <summary>
    /// A reliable static RPC: each receiver looks up the player by index and plays the emote mapped
    /// from emoteIndex. Entries marked loop are toggled; the others play once.
    /// </summary>
    [Rpc(Channel = RpcChannel.Reliable)]
    public static void Rpc_Play_Animation(NetworkRunner runner, int playerIndex, int emoteIndex)
    {
        try
        {
            var player = PlayerCustomRegistry.GetPlayer(playerIndex);
            var animationString = "";
            var canOverride = true;
            var loop = false;
            // Index 0 and any unlisted index leave the animation name empty. Indexes 9 and 10
            // clear canOverride, so they skip the CanDoEmote check.
            switch (emoteIndex)
            {
                case 0:
                    break;
                case 1:
                    animationString = "6-Threatening to kill-NR";
                    break;
                case 2:
                    animationString = "MCU_am_Stand_Emotion_ThisGuy_01";
                    break;
                case 3:
                    animationString = "HumanM@HeadShake02";
                    break;
                case 4:
                    animationString = "HumanM@Cheer02";
                    break;
                case 5:
                    animationString = "HumanM@HandClap01";
                    break;
                case 6:
                    animationString = "HumanM@Dance01 - Loop";
                    loop = true;
                    break;
                case 7:
                    animationString = "HumanM@Dance05 - Loop";
                    loop = true;
                    break;
                case 8:
                    animationString = "HumanM@Dance06 - Loop";
                    loop = true;
                    break;
                case 9:
                    canOverride = false;
                    animationString = "Unarmed-Knockback-Back1";
                    break;
                case 10:
                    canOverride = false;
                    animationString = "HumanM@Jump01 - Begin";
                    break;
            }
            // Emotes that can be overridden play only when CanDoEmote allows them; forced ones
            // always play.
            if (!canOverride || player.PlayerAnimations.CanDoEmote(animationString))
            {
                if (loop)
                {
                    player.PlayerAnimations.ToggleLoopEmote(animationString);
                }
                else
                {
                    player.PlayerAnimations.PlayNonLoopEmote(animationString);
                }
            }
        }
        catch (Exception e)
        {
            // Any failure, such as an unknown player index, is logged and the emote is dropped.
            Plugin.Logger.LogError("Rpc_Play_Animation error: " + e);
        }
    }

    #endregion
}
