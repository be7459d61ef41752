/*
 * Carries out a summoned spirit's networked actions: attacks on other players, spells that drop
 * items or spawn an illusion, and an exorcism on a target. Each RPC looks up players by index
 * through PlayerCustomRegistry. Changes to game state happen only where runner.IsServer holds.
 * Successful spirit actions start a TickTimer cooldown on the owner's SummonedSpirit. The attack
 * and spell RPCs branch on the owner's PrimaryRolePower (Ghost, Specter), and the attack also
 * branches on NewPrimaryRole (Cultist). The three RPCs catch any exception and log it, so a failed
 * lookup or an empty selection ends the call without a cooldown being set.
 */
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewEffects;
using LycansNewRoles.NewItems;
using LycansNewRoles.NewItems.Accessories;
using LycansNewRoles.PowerObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LycansNewRoles;

public partial class PlayerCustom : NetworkBehaviour
{
    /// <summary>
    /// Resolves both players, then lets the target's power or the attacker's power and role decide
    /// the outcome.
    /// </summary>
    [Rpc]
    public static void Rpc_Spirit_Attack(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
    {
        try
        {
            PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
            PlayerCustom targetPlayerCustom = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);
            PlayerController playerController = playerCustom.PlayerController;
            PlayerController targetPlayerController = targetPlayerCustom.PlayerController;

            // A Ghost target means a wolf is striking that ghost's spirit. This branch always
            // returns, even when its conditions fail, so attacker-side branches never run against
            // a Ghost target.
            if (targetPlayerCustom.PrimaryRolePower == PlayerPrimaryRolePower.Ghost)
            {
                // The attacker must be a transformed Werewolf within 2 units of the ghost's
                // spirit, and the ghost's NewPrimaryRoleUniqueBool must be false.
                if (playerController.Role == PlayerController.PlayerRole.Werewolf && playerController.IsWolf && targetPlayerCustom.SummonedSpirit != null && !targetPlayerCustom.NewPrimaryRoleUniqueBool && Vector3.Distance(playerController.transform.position, targetPlayerCustom.SummonedSpirit.transform.position) <= 2)
                {
                    // Setting the power to None takes the ghost role away. GhostsDestroyed counts
                    // each success.
                    targetPlayerCustom.GivePrimaryRolePower(PlayerPrimaryRolePower.None);
                    GameManagerCustom.Instance.GhostsDestroyed++;
                }

                return;
            }

            switch (playerCustom.PrimaryRolePower)
            {
                case PlayerPrimaryRolePower.Ghost:
                    // The Ghost spirit heals rather than harms. It acts only on a living,
                    // non-dying, non-wolf, non-Zombie target, and only while the game is in play
                    // and the spirit's cooldown is idle.
                    if (runner.IsServer && LycansUtility.GameActuallyInPlay && playerCustom.SummonedSpirit != null && !playerCustom.SummonedSpirit.AttackCooldown.IsRunning && !targetPlayerController.IsWolf && !targetPlayerController.IsDead && !targetPlayerCustom.Dying && targetPlayerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                    {
                        GameManager.Rpc_BroadcastFollowSound(runner, "AngelHeal", targetPlayerController.transform.position, BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID));
                        Rpc_Effect_On_Player(runner, targetPlayerIndex, 0);
                        // The heal is 20% of MaxHunger; for example, MaxHunger 100 restores 20.
                        targetPlayerCustom.IncreaseHealth(GameManager.Instance.MaxHunger * 0.2f);
                        // Grab(1) picks one key from the buff table, and that key's value gives
                        // the duration.
                        string? selectedEffectName = BalancingValues.GhostBuffPossibleEffectsAndDuration.Keys.ToList().Grab(1).First();
                        float effectDuration = BalancingValues.GhostBuffPossibleEffectsAndDuration[selectedEffectName];
                        // NightVision and Speed are resolved to effect instances by type; any
                        // other key is applied through the string overload.
                        switch (selectedEffectName)
                        {
                            case "NightVision":
                                Effect nightVisionEffect = EffectManager.GetEffects().First(o => o is NightVision);
                                ApplyEffectToPlayer(targetPlayerController, nightVisionEffect, runner, 1f, effectDuration);
                                break;
                            case "Speed":
                                Effect shadowBladeEffect = EffectManager.GetEffects().First(o => o is SpeedEffect);
                                ApplyEffectToPlayer(targetPlayerController, shadowBladeEffect, runner, 1f, effectDuration);
                                break;
                            default:
                                ApplyEffectToPlayer(targetPlayerController, selectedEffectName, runner, 1f, effectDuration);
                                break;
                        }
                        // The 45-second cooldown starts only after a heal is actually given.
                        playerCustom.SummonedSpirit.AttackCooldown = TickTimer.CreateFromSeconds(runner, 45f);
                    }
                    break;
                case PlayerPrimaryRolePower.Specter:
                    // Unlike the Ghost branch, this gate does not check GameActuallyInPlay.
                    if (runner.IsServer && playerCustom.SummonedSpirit != null && !playerCustom.SummonedSpirit.AttackCooldown.IsRunning && !targetPlayerController.IsDead)
                    {
                        // A non-wolf still under spirit resistance is left alone. The return exits
                        // the whole RPC, so no cooldown is spent and the Cultist switch below is
                        // skipped.
                        if (!targetPlayerController.IsWolf && targetPlayerController.PlayerEffectManager.GetActiveEffects().Any(o => o is SpiritResistanceEffect))
                        {
                            return;
                        }

                        // Wolves get a 15-second Empowered buff instead of a debuff, but only
                        // while no beast is active. Once the beast is active, they fall through to
                        // the debuff pool.
                        if (targetPlayerController.IsWolf && !BeastManager.Instance.BeastActive)
                        {
                            ApplyEffectToPlayer(targetPlayerController, "LycansNewRoles.EffectEmpowered", runner, 1f, 15);
                        }
                        else
                        {
                            List<string> selectedEffectNameList;
                            // The day pool and the night pool both contain Mute and Paranoia. The
                            // choice reads LocalGameState.
                            if (GameManager.LocalGameState == GameState.EGameState.Day)
                            {
                                selectedEffectNameList = new List<string>(
                                [
                                    "LycansNewRoles.EffectMute",
                                    "LycansNewRoles.EffectConfused",
                                    "Flatulences",
                                    "Paranoia"
                                ]);
                            }
                            else
                            {
                                selectedEffectNameList = new List<string>(
                                [
                                    "LycansNewRoles.EffectNearsighted",
                                    "LycansNewRoles.EffectDeafness",
                                    "LycansNewRoles.EffectMute",
                                    "Paranoia"
                                ]);
                            }
                            string selectedEffectName = selectedEffectNameList.Grab(1).First();
                            // Debuffs last 8 seconds by day and 25 seconds otherwise.
                            float effectDuration = GameManager.LocalGameState == GameState.EGameState.Day ? 8 : 25;

                            switch (selectedEffectName)
                            {
                                // Paranoia and Flatulences are looked up as effect instances by
                                // type; the other names go through the string overload.
                                case "Paranoia":
                                    Effect paranioEffect = EffectManager.GetEffects().First(o => o is ParanoiaEffect);
                                    ApplyEffectToPlayer(targetPlayerController, paranioEffect, runner, 1f, effectDuration);
                                    break;
                                case "Flatulences":
                                    Effect flatulenceEffect = EffectManager.GetEffects().First(o => o is FlatulenceEffect);
                                    ApplyEffectToPlayer(targetPlayerController, flatulenceEffect, runner, 1f, effectDuration);
                                    break;
                                default:
                                    ApplyEffectToPlayer(targetPlayerController, selectedEffectName, runner, 1f, effectDuration);
                                    break;
                            }
                            // The 50-second resistance is what the check above reads, so a
                            // debuffed non-wolf cannot be debuffed again by a Specter until it
                            // expires.
                            ApplyEffectToPlayer(targetPlayerController, "LycansNewRoles.EffectSpiritResistance", runner, 1f, 50);
                        }

                        // The visuals and the sound play for every Specter hit, whether it was a
                        // buff or a debuff.
                        Rpc_Effect_On_Player(runner, targetPlayerCustom.Index, 1);
                        Rpc_Effect_On_Player(runner, targetPlayerCustom.Index, 3);
                        GameManager.Rpc_BroadcastFollowSound(runner, "SUCCESS_SHOT", targetPlayerController.transform.position, 10, 0.5f);
                        // The cooldown is 40 seconds by day and 25 seconds otherwise. Night hits
                        // therefore recharge faster and last longer.
                        float cd = GameManager.LocalGameState == GameState.EGameState.Day ? 40f : 25f;
                        playerCustom.SummonedSpirit.AttackCooldown = TickTimer.CreateFromSeconds(runner, cd);
                    }
                    break;
            }

            // The Cultist branch runs after the power switch. If a branch above has just started
            // the cooldown, the IsRunning check here fails.
            switch (playerCustom.NewPrimaryRole)
            {
                case PlayerNewPrimaryRole.Cultist:
                    if (runner.IsServer && playerCustom.SummonedSpirit != null && !playerCustom.SummonedSpirit.AttackCooldown.IsRunning && !targetPlayerController.IsDead && !targetPlayerCustom.CapturedByCultist && LycansUtility.GameActuallyInPlay)
                    {
                        // Clearing effects and both dormant flags first means the capture replaces
                        // any earlier state on the target.
                        targetPlayerController.PlayerEffectManager.ClearEffects();
                        targetPlayerCustom.BombDormant = false;
                        targetPlayerCustom.CurseDormant = false;
                        // At 3600 seconds the capture effectively lasts the rest of the round. The
                        // 2-second cooldown lets captures chain quickly.
                        ApplyEffectToPlayer(targetPlayerController, "LycansNewRoles.EffectCaptured", runner, 1f, 3600); // So it doesn't go away
                        playerCustom.SummonedSpirit.AttackCooldown = TickTimer.CreateFromSeconds(runner, 2f);
                        CultistManager.Instance.CultistCaptures++;
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError("Rpc_Spirit_Attack error: " + ex);
        }
    }

    /// <summary>
    /// Acts only on the server, while the game is in play, with a focused spirit whose spell
    /// cooldown is idle.
    /// </summary>
    [Rpc]
    public static void Rpc_Spirit_Spell(NetworkRunner runner, int playerIndex)
    {
        try
        {
            PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(playerIndex);

            if (runner.IsServer && LycansUtility.GameActuallyInPlay && customPlayer.SummonedSpirit != null && customPlayer.SummonedSpirit.HasFocus && !customPlayer.SummonedSpirit.SpellCooldown.IsRunning)
            {
                switch (customPlayer.PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Ghost:
                        // Items appear a third of a unit in front of the spirit.
                        Vector3 spellPos = (customPlayer.SummonedSpirit.transform.position + customPlayer.SummonedSpirit.transform.forward / 3);

                        // Two independent rolls: 30% accessory, then 0.7 × 0.5 = 35% potion, and
                        // the remaining 35% a regular item.
                        if (Random.value < 0.3f)
                        {
                            // Try to drop an accessory

                            List<Accessory> lAccessories;

                            // Only accessories enabled in the config are candidates. They are
                            // looked up by their translate key.
                            lAccessories = GameManagerCustom.SpawnableAccessories.Where(o => Plugin.CustomConfig.AccessoriesAvailability[ItemUtility.ItemToTranslateKey(o)]).ToList();

                            // With no enabled accessory nothing spawns, but the 90-second cooldown
                            // below is still spent.
                            if (lAccessories.Count > 0)
                            {
                                Accessory droppedAccessory = lAccessories.ToList().Grab(1).First();
                                Item spawnedAccessory = ItemUtility.SpawnItem(droppedAccessory, spellPos, Quaternion.identity, runner);
                            }
                        }
                        else if (Random.value < 0.5f)
                        {
                            // Try to drop a potion

                            Potion potionPrefab = Traverse.Create(GameManager.Instance).Field<Potion>("potionPrefab").Value;
                            // The potion prefab and the effect list come from non-public
                            // GameManager fields read through Harmony's Traverse.
                            List<Effect> potionEffects = Traverse.Create(GameManager.Instance).Field<List<Effect>>("_potionEffects").Value;

                            // An empty list returns before the cooldown is set, so the spell can
                            // be cast again at once.
                            if (potionEffects.Count == 0)
                                return;

                            // One effect is picked. Its position in the potion list and its global
                            // effect index are both passed to Potion.Init before the spawn.
                            Effect randomEffect = potionEffects.Select(e => e).ToList().Grab(1).First();

                            Effect randomPotionEffect = potionEffects.First(
                                o => o.GetType() == randomEffect.GetType()
                            );
                            int localEffectIndex = potionEffects.IndexOf(randomPotionEffect);

                            if (randomEffect != null)
                            {
                                runner.Spawn(
                                    potionPrefab,
                                    spellPos,
                                    Quaternion.identity,
                                    onBeforeSpawned: (_, no) => no.GetComponent<Potion>().Init(localEffectIndex, EffectManager.GetEffectIndex(randomEffect))
                                );
                            }
                        }
                        else
                        {
                            // Try to drop a regular item

                            Item[] lItems = Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value;
                            // Gadgets disabled in the config are removed first. The candidates are
                            // then narrowed to the listed item types.
                            List<Item> gameItems = lItems.Where(o => Plugin.CustomConfig.GadgetsAvailability[ItemUtility.ItemToTranslateKey(o)]).ToList();

                            // This return covers only the case where no gadget is enabled, and it
                            // also skips the cooldown.
                            if (gameItems.Count == 0)
                                return;

                            Item randomItem = gameItems.Where(
                                o => o is LockItem || o is TrapItem || o is SmokeItem || o is SpyglassItem || o is MagicScrollItem || o is PhasingDiamondItem || o is GrenadeItem || o is SleepingGasItem || o is MolotovItem || o is RadarItem
                            ).ToList().Grab(1).First();
                            Item spawnedItem = ItemUtility.SpawnItem(randomItem, spellPos, Quaternion.identity, runner);
                        }
                        // The cooldown is set once for whichever of the three drops ran and
                        // returned normally.
                        customPlayer.SummonedSpirit.SpellCooldown = TickTimer.CreateFromSeconds(runner, 90f);
                        break;
                    // The Specter spell spawns a nightmare illusion. When LightingManager reports
                    // no night, it returns without spending the cooldown.
                    case PlayerPrimaryRolePower.Specter:
                        // Make nightmare
                        if (!GameManager.LightingManager.IsNight)
                        {
                            return;
                        }

                        NetworkPrefabId networkPrefabId = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectDeceiverIllusion");
                        // The position is set both in the spawn call and in onBeforeSpawned, so
                        // the illusion starts at the spirit.
                        NetworkObject spawnedIllusion = runner.Spawn(networkPrefabId, customPlayer.SummonedSpirit.transform.position, Quaternion.identity, onBeforeSpawned: (_, no) => no.transform.position = customPlayer.SummonedSpirit.transform.position);
                        // The Specter owner is recorded as the illusion's creator through its
                        // PlayerRef.
                        spawnedIllusion.GetComponent<DeceiverIllusionComponent>().SetCreatorRef(customPlayer.Ref);

                        // The nightmare has a 120-second cooldown.
                        customPlayer.SummonedSpirit.SpellCooldown = TickTimer.CreateFromSeconds(runner, 120f);
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError("Rpc_Spirit_Spell error: " + ex);
        }
    }

    /// <summary>
    /// Spawns a networked spell particle at position and turns it by angle degrees about the
    /// vertical axis through rotatePosition. RotateAround moves it as well as turning it; for
    /// example, 90 degrees carries it a quarter circle around that point. It destroys itself after
    /// 5.5 seconds.
    /// </summary>
    private static void CreateSpiritSpellEffect(NetworkRunner runner, Vector3 position, Vector3 rotatePosition, float angle)
    {
        NetworkPrefabId networkPrefabId = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectSpiritSpell");
        NetworkObject spawnedDetectorParticle = runner.Spawn(networkPrefabId, position, Quaternion.identity, onBeforeSpawned: (_, no) => no.transform.position = position);
        spawnedDetectorParticle.transform.position = position;
        spawnedDetectorParticle.transform.RotateAround(rotatePosition, Vector3.up, angle);
        spawnedDetectorParticle.GetComponent<SelfDestroyingObjectComponent>().Init(5.5f);
    }

    /// <summary>
    /// The server applies the gameplay effects, and then every peer shows the visual locally.
    /// </summary>
    [Rpc]
    public static void Rpc_Exorcism(NetworkRunner runner, int exorcistPlayerIndex, int targetPlayerIndex)
    {
        try
        {
            PlayerCustom exorcistPlayerCustom = PlayerCustomRegistry.GetPlayer(exorcistPlayerIndex);

            PlayerCustom targetPlayerCustom = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);
            PlayerController targetPlayerController = targetPlayerCustom.PlayerController;

            if (runner.IsServer)
            {
                // The target gets a 15-second active exorcism, records the exorcist's Ref as its
                // Exorciser, gains 12 resilience and is blinded for 1.5 seconds.
                ApplyEffectToPlayer(targetPlayerController, "LycansNewRoles.EffectExorcismActive", runner, 1f, 15f);
                targetPlayerCustom.Exorciser = exorcistPlayerCustom.Ref;
                targetPlayerCustom.GrantResilience(12f);
                ApplyEffectToPlayer(targetPlayerController, "LycansNewRoles.EffectBlind", runner, 1f, 1.5f);
                // The broadcast range is 20 scaled by the current map's distance multiplier.
                GameManager.Rpc_BroadcastFollowSound(runner, "Exorcism", targetPlayerController.transform.position, 20f * BalancingValues.DistanceMultiplierByMap(GameManager.Instance.MapID));
            }

            // The particle is a local Instantiate rather than a network spawn, so each peer
            // creates its own copy.
            GameObject particleObject = UnityEngine.Object.Instantiate(ExorcistDetector.ActivationParticleSystemPrefab, targetPlayerController.transform.position, Quaternion.identity);
            particleObject.SetActive(true);
            SelfDestroyingObjectComponent selfDestroyingObject = particleObject.AddComponent<SelfDestroyingObjectComponent>();
            // The object's lifetime equals the particle system's main duration, so it is removed
            // when the effect ends.
            selfDestroyingObject.Init(particleObject.GetComponent<ParticleSystem>().main.duration);

            // Only the client playing or observing the exorcist also hears the sound played
            // locally at the target.
            if (exorcistPlayerCustom.IsCurrentlyPlayedOrObserved)
            {
                AudioManager.PlayPosition("Exorcism", targetPlayerController.transform.position, AudioManager.MixerTarget.Sound);
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError("Rpc_Exorcism error: " + ex);
        }
    }
}
