/*
 * Carries out what a player's summoned spirit does when it attacks or casts a spell, and what
 * happens when an exorcist targets a player. Rpc_Spirit_Attack looks up both players by registry
 * index. It then lets a wolf destroy a Ghost's spirit, or applies the caster's power (Ghost heals
 * and buffs, Specter empowers or curses) and then the caster's role (Cultist captures).
 * Rpc_Spirit_Spell spawns loot for a Ghost or an illusion for a Specter. Cooldowns live as
 * TickTimers on the spirit, so each action re-arms its own timer. Each RPC logs and swallows any
 * exception thrown in its body.
 */
using BepInEx.Logging;
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewEffects;
using LycansNewRoles.NewItems;
using LycansNewRoles.NewItems.Accessories;
using LycansNewRoles.PowerObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Resolves attacker and target from their registry indices. If the target holds the Ghost
        /// power, only the spirit-destruction check runs. Otherwise two separate switches run in
        /// turn, on the attacker's power and then on its new role, so both can act in the same
        /// call.
        /// </summary>
        [Rpc]
        public static void Rpc_Spirit_Attack(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            try
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
                PlayerCustom targetPlayer = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);
                PlayerController playerController = player.PlayerController;
                PlayerController targetPlayerController = targetPlayer.PlayerController;
                // Any target holding Ghost power ends the call inside this block, whether or not
                // the spirit is destroyed. The attacker's own power and role are never applied to
                // a Ghost.
                if (targetPlayer.PrimaryRolePower == PlayerPrimaryRolePower.Ghost)
                {
                    // Destruction needs the attacker to have the wolf role and be transformed, the
                    // Ghost to still have a spirit with the unique flag unset, and the attacker to
                    // stand within 2 units of the spirit rather than of the Ghost player.
                    if(playerController.Role == PlayerController.PlayerRole.Wolf && playerController.IsWolf && targetPlayer.SummonedSpirit != null
                        && targetPlayer.NewPrimaryRoleUniqueBool == false && Vector3.Distance(playerController.transform.position, targetPlayer.SummonedSpirit.transform.position) <= 2f)
                    {
                        // Setting the power to None is how the Ghost loses its spirit ability. The
                        // game-wide destroyed-ghosts counter is bumped alongside it.
                        targetPlayer.GivePrimaryRolePower(PlayerPrimaryRolePower.None);
                        GameManagerCustom.Instance.GhostsDestroyed++;
                    }
                    return;
                }

                switch (player.PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Ghost:
                        // The buff needs the server, a game in play, an idle attack cooldown, and
                        // a target that is not transformed, not dead, not dying and not a Zombie.
                        if (runner.IsServer && LycansUtility.GameActuallyInPlay && player.SummonedSpirit != null 
                            && !player.SummonedSpirit.AttackCooldown.IsRunning && targetPlayerController.IsWolf == false && targetPlayerController.IsDead == false 
                            && targetPlayer.Dying == false && targetPlayer.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                        {
                            GameManager.Rpc_BroadcastFollowSound(runner, "AngelHeal", targetPlayerController.transform.position, BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID), 1f);
                            Rpc_Effect_On_Player(runner, targetPlayerIndex, (int)EffectOnPlayer.FlashScreenBlue);
                            // Heals a fifth of the maximum hunger value: with MaxHunger 100 the
                            // target gains 20.
                            targetPlayer.IncreaseHealth(GameManager.Instance.MaxHunger * 0.2f);

                            // Takes the key that Grab(1) yields from the buff table and reads its
                            // duration from the same table, so key and duration always match.
                            string effectString = BalancingValues.GhostBuffPossibleEffectsAndDuration.Keys.ToList().Grab(1).First();
                            float effectDuration = BalancingValues.GhostBuffPossibleEffectsAndDuration[effectString];
                            // NightVision and Speed are resolved to effect instances by type. Any
                            // other key goes to the overload that takes the effect's name as a
                            // string.
                            switch (effectString)
                            {
                                case "NightVision":
                                    Effect nightVision = EffectManager.GetEffects().First((o) => o is NightVision);
                                    ApplyEffectToPlayer(targetPlayerController, nightVision, runner, 1f, effectDuration);
                                    break;
                                case "Speed":
                                    Effect speed = EffectManager.GetEffects().First((o) => o is SpeedEffect);
                                    ApplyEffectToPlayer(targetPlayerController, speed, runner, 1f, effectDuration);
                                    break;
                                default:
                                    ApplyEffectToPlayer(targetPlayerController, effectString, runner, 1f, effectDuration);
                                    break;
                            }

                            // Re-arms the spirit's attack for 45 seconds, only after a buff was
                            // actually given.
                            player.SummonedSpirit.AttackCooldown = TickTimer.CreateFromSeconds(runner, 45f);
                        }
                        break;
                    case PlayerPrimaryRolePower.Specter:
                        // Unlike the Ghost branch, the Specter's attack does not require the game
                        // to be in play, only an idle cooldown and a living target.
                        if (runner.IsServer && player.SummonedSpirit != null 
                            && !player.SummonedSpirit.AttackCooldown.IsRunning && targetPlayerController.IsDead == false)
                        {
                            // A non-transformed target that still has spirit resistance makes the
                            // whole call return early. No feedback plays, the cooldown is not
                            // re-armed, and the Cultist switch below is skipped.
                            if (targetPlayerController.IsWolf == false && targetPlayerController.PlayerEffectManager.GetActiveEffects().Any((o) => o is SpiritResistanceEffect)) return;

                            // A transformed wolf is empowered for 15 seconds while no beast is
                            // active. Everyone else, including a wolf while the beast is active,
                            // is cursed instead.
                            if (targetPlayerController.IsWolf && BeastManager.Instance.BeastActive == false)
                            {
                                ApplyEffectToPlayer(targetPlayerController, "LycansNewRoles.EffectEmpowered", runner, 1f, 15f);
                            }
                            else
                            {
                                List<string> cursesToChooseFrom;
                                // The curse pool depends on the local game state. Mute and
                                // Paranoia appear in both pools; the in-game pool adds Confused
                                // and Flatulences, the other adds Nearsighted and Deafness.
                                if (GameManager.LocalGameState == GameState.EGameState.InGame)
                                    cursesToChooseFrom = new List<string> { "LycansNewRoles.EffectMute", "LycansNewRoles.EffectConfused", "Flatulences", "Paranoia" };
                                else
                                    cursesToChooseFrom = new List<string> { "LycansNewRoles.EffectNearsighted", "LycansNewRoles.EffectDeafness", "LycansNewRoles.EffectMute", "Paranoia" };

                                string curse = CollectionsUtil.Grab<string>(cursesToChooseFrom, 1).First();
                                // Curses last 8 seconds in-game and 25 seconds otherwise.
                                float cursesDuration = GameManager.LocalGameState == GameState.EGameState.InGame ? 8f : 25f;
                                switch (curse)
                                {
                                    case "Paranoia":
                                        Effect paranoia = EffectManager.GetEffects().First((o) => o is ParanoiaEffect);
                                        ApplyEffectToPlayer(targetPlayerController, paranoia, runner, 1f, cursesDuration);
                                        break;
                                    case "Flatulences":
                                        Effect flatulences = EffectManager.GetEffects().First((o) => o is FlatulenceEffect);
                                        ApplyEffectToPlayer(targetPlayerController, flatulences, runner, 1f, cursesDuration);
                                        break;
                                    default:
                                        ApplyEffectToPlayer(targetPlayerController, curse, runner, 1f, cursesDuration);
                                        break;
                                }

                                // Every curse also gives 50 seconds of spirit resistance, which
                                // the check above uses to block repeat curses on non-wolves. That
                                // outlasts both possible cooldowns (40 or 25 seconds).
                                ApplyEffectToPlayer(targetPlayerController, "LycansNewRoles.EffectSpiritResistance", runner, 1f, 50f);
                            }

                            // Both the empower and the curse branch end with the same red flash,
                            // success sound and a 10-unit broadcast sound at the target.
                            Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashScreenRed);
                            Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.SoundSuccess);
                            GameManager.Rpc_BroadcastFollowSound(runner, "SUCCESS_SHOT", targetPlayerController.transform.position, 10f, 0.5f);

                            float cooldown = GameManager.LocalGameState == GameState.EGameState.InGame ? 40f : 25f;
                            player.SummonedSpirit.AttackCooldown = TickTimer.CreateFromSeconds(runner, cooldown);
                        }
                        break; 
                }

                // Runs after the power switch on the same call, keyed on the attacker's new
                // primary role.
                switch (player.NewPrimaryRole)
                {
                    case PlayerNewPrimaryRole.Cultist:
                        // Capture needs the server, an idle cooldown, a living target not already
                        // captured, and a game in play.
                        if (runner.IsServer && player.SummonedSpirit != null
                            && !player.SummonedSpirit.AttackCooldown.IsRunning && targetPlayerController.IsDead == false && targetPlayer.CapturedByCultist == false
                            && LycansUtility.GameActuallyInPlay)
                        {
                            // Effects are cleared and the bomb and curse dormant flags reset
                            // before Captured is applied, so the clear cannot remove the capture
                            // itself. Captured lasts 3600 seconds.
                            targetPlayerController.PlayerEffectManager.ClearEffects();
                            targetPlayer.BombDormant = false;
                            targetPlayer.CurseDormant = false;
                            ApplyEffectToPlayer(targetPlayerController, "LycansNewRoles.EffectCaptured", runner, 1f, 3600f);
                            // Only a 2-second cooldown, so the spirit can capture again almost at
                            // once.
                            player.SummonedSpirit.AttackCooldown = TickTimer.CreateFromSeconds(runner, 2f);

                            CultistManager.Instance.CultistCaptures++;
                        }
                        break;
                    default: break;
                }
            }
            catch (Exception e)
            {
                // Exceptions such as First finding no matching effect end the RPC here with a
                // logged error instead of propagating.
                Plugin.Logger.LogError("Rpc_Spirit_Attack error: " + e);
            }
        }

        /// <summary>
        /// Casts the spirit's spell on the server only. It needs a game in play, a spirit that has
        /// focus, and an idle spell cooldown; what is cast depends on the caster's primary power.
        /// </summary>
        [Rpc]
        public static void Rpc_Spirit_Spell(NetworkRunner runner, int playerIndex)
        {
            try
            {
                PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(playerIndex);
                if (runner.IsServer && LycansUtility.GameActuallyInPlay && customPlayer.SummonedSpirit != null 
                    && customPlayer.SummonedSpirit.HasFocus && !customPlayer.SummonedSpirit.SpellCooldown.IsRunning)
                {
                    switch (customPlayer.PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Ghost:
                            // Loot appears a third of a unit in front of the spirit, along its
                            // facing direction.
                            Vector3 spawnPosition = customPlayer.SummonedSpirit.transform.position + customPlayer.SummonedSpirit.transform.forward / 3f;
                            // Two independent rolls pick the outcome: 30% accessory, then half of
                            // the remaining 70% potion (35%), else gadget (35%).
                            if (UnityEngine.Random.value < 0.3f)
                            {
                                // Only accessories enabled in the config, keyed by their translate
                                // key, are candidates. With none enabled nothing spawns, but the
                                // 90-second cooldown below is still set.
                                List<Accessory> availableAccessories = GameManagerCustom.SpawnableAccessories.Where((o) => Plugin.CustomConfig.AccessoriesAvailability[o.ItemToTranslateKey()]).ToList();
                                if (availableAccessories.Count > 0)
                                {
                                    Item itemPrefab = availableAccessories.ToList().Grab(1).First();
                                    Item item = ItemUtility.SpawnItem(itemPrefab, spawnPosition, Quaternion.identity, runner);
                                }
                            }
                            else if (UnityEngine.Random.value < 0.5f)
                            {
                                // Harmony's Traverse reads the potion prefab and the potion effect
                                // list from private fields of the game manager.
                                Potion potionPrefab = Traverse.Create(GameManager.Instance).Field<Potion>("potionPrefab").Value;
                                List<Effect> potionEffects = Traverse.Create(GameManager.Instance).Field<List<Effect>>("_potionEffects").Value;
                                // An empty potion list returns before the cooldown is set, so the
                                // spell stays ready.
                                if (potionEffects.Count == 0) return;
                                Effect randomEffect = potionEffects.Select((e) => e).ToList().Grab(1).First();
                                Effect randomEffectFromInitialPotionList = potionEffects.First((o) => o.GetType() == randomEffect.GetType());
                                // The chosen effect's position in the potion list is found by
                                // matching its type. It is passed to Init together with its global
                                // index from EffectManager.
                                int localEffectIndex = potionEffects.IndexOf(randomEffectFromInitialPotionList);
                                if (randomEffect != null)
                                {
                                    // Init runs in the spawn callback, so the potion carries both
                                    // indices from the moment it is spawned.
                                    runner.Spawn(potionPrefab, spawnPosition, Quaternion.identity, null, (_, no) =>
                                    {
                                        no.GetComponent<Potion>().Init(localEffectIndex, EffectManager.GetEffectIndex(randomEffect));
                                    });
                                }

                            }
                            else
                            {
                                // Gadget prefabs come from the game manager's private spawnable
                                // list, filtered by the gadget availability config. If none are
                                // enabled the call returns with no cooldown.
                                Item[] allGameItems = Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value;
                                List<Item> availableItems = allGameItems.Where((o) => Plugin.CustomConfig.GadgetsAvailability[o.ItemToTranslateKey()]).ToList();
                                if (availableItems.Count == 0) return;
                                // The double negation keeps only items that are one of the listed
                                // types (lock, trap, smoke, spyglass, scroll, phasing diamond,
                                // grenade, sleeping gas, molotov) or a radar.
                                Item gameItem = availableItems.Where((o) => !(o is LockItem == false && o is TrapItem == false && o is SmokeItem == false && o is SpyglassItem == false
                                    && o is MagicScrollItem == false && o is PhasingDiamondItem == false && o is GrenadeItem == false && o is SleepingGasItem == false && o is MolotovItem == false) || o is RadarItem).ToList().Grab(1).First();
                                Item item = ItemUtility.SpawnItem(gameItem, spawnPosition, Quaternion.identity, runner);
                            }
                            // Reached after the accessory branch and after a potion or gadget that
                            // got past its early returns, locking the Ghost's spell for 90
                            // seconds.
                            customPlayer.SummonedSpirit.SpellCooldown = TickTimer.CreateFromSeconds(runner, 90f);
                            break;
                        case PlayerPrimaryRolePower.Specter:
                            // The Specter's spell works only at night. By day it returns without
                            // starting the cooldown.
                            if (GameManager.LightingManager.IsNight == false) return;
                            NetworkPrefabId illusionPrefab = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectDeceiverIllusion");
                            // The illusion spawns at the spirit's position. The callback sets the
                            // position again on the spawned object before the spawn completes.
                            NetworkObject illusion = runner.Spawn(illusionPrefab, customPlayer.SummonedSpirit.transform.position, Quaternion.identity,
                                null, (_, no) =>
                                {
                                    no.transform.position = customPlayer.SummonedSpirit.transform.position;
                                });
                            // Stores the caster's player ref on the illusion, then locks the spell
                            // for 120 seconds.
                            illusion.GetComponent<DeceiverIllusionComponent>().SetCreatorRef(customPlayer.Ref);
                            customPlayer.SummonedSpirit.SpellCooldown = TickTimer.CreateFromSeconds(runner, 120f);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("Rpc_Spirit_Spell error: " + e);
            }
        }

        /// <summary>
        /// Spawns a spell object at a point, then orbits it around another point about the world up
        /// axis, and has it destroy itself after 5.5 seconds. For example, an object 1 unit in
        /// front of the pivot, rotated by 90 degrees, ends 1 unit to the pivot's right, facing
        /// turned by the same angle.
        /// </summary>
        private static void CreateSpiritSpellEffect(NetworkRunner runner, Vector3 position, Vector3 rotatePosition, float angle)
        {
            NetworkPrefabId spellPrefab = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectSpiritSpell");
            NetworkObject spellObject = runner.Spawn(spellPrefab, position, Quaternion.identity,
                null, (_, no) =>
                {
                    no.transform.position = position;
                });
            // The position is set again after spawning, so RotateAround starts from the requested
            // point.
            spellObject.transform.position = position;
            spellObject.transform.RotateAround(rotatePosition, Vector3.up, angle);
            spellObject.GetComponent<SelfDestroyingObjectComponent>().Init(5.5f);
        }

        /// <summary>
        /// Exorcises a target. The server applies the lasting effects and a broadcast sound. Every
        /// peer that receives the call shows the particle burst locally, and the exorcist's viewer
        /// also hears a local sound.
        /// </summary>
        [Rpc]
        public static void Rpc_Exorcism(NetworkRunner runner, int exorcistPlayerIndex, int targetPlayerIndex)
        {
            try
            {
                PlayerCustom exorcistPlayer = PlayerCustomRegistry.GetPlayer(exorcistPlayerIndex);
                PlayerCustom targetPlayer = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);
                PlayerController playerController = targetPlayer.PlayerController;
                if (runner.IsServer)
                {
                    ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectExorcismActive", runner, 1f, 15f);
                    // Records the exorcist on the target alongside the 15-second exorcism effect,
                    // then adds 12 resilience and a 1.5-second blind.
                    targetPlayer.Exorciser = exorcistPlayer.Ref;
                    targetPlayer.GrantResilience(12f);
                    ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectBlind", runner, 1f, 1.5f);
                    // The broadcast range scales with the map: 20 units times the map's distance
                    // multiplier.
                    GameManager.Rpc_BroadcastFollowSound(runner, "Exorcism", playerController.transform.position, 20f * BalancingValues.DistanceMultiplierByMap(GameManager.Instance.MapID), 1f);
                }

                // Runs on every receiving peer, not only the server. The particle object is local
                // and destroys itself after its particle system's main duration.
                GameObject activationParticle = Instantiate(ExorcistDetector.ActivationParticleSystemPrefab, playerController.transform.position, Quaternion.identity);
                activationParticle.SetActive(true);
                SelfDestroyingObjectComponent selfDestroyingObjectComponent = activationParticle.AddComponent<SelfDestroyingObjectComponent>();
                selfDestroyingObjectComponent.Init(activationParticle.GetComponent<ParticleSystem>().main.duration);

                // When the exorcist is the local or observed player, the sound also plays locally
                // with a 500-unit range.
                if (exorcistPlayer.IsCurrentlyPlayedOrObserved)
                {
                    AudioManager.PlayPosition("Exorcism", playerController.transform.position, AudioManager.MixerTarget.Sfx, 500f, 1f);
                }
            }
            catch (Exception e)
            {
                // Any exception in this RPC is logged and swallowed.
                Plugin.Logger.LogError("Rpc_Exorcism error: " + e);
            }
        }
    }
}
