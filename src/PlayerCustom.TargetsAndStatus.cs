/*
 * Picks targets for role powers and reacts to changes in networked player state. The Spy,
 * Investigator and Mercenary pickers each build a list of eligible players and a preferred subset,
 * then pass both to FindTarget, which falls back to the full list when the preferred one is empty.
 * The static handlers take Changed<PlayerCustom>, Fusion's change-callback signature, and refresh
 * visibility, animation, camera POV, minimap and description text on each client. The RPCs at the
 * end spawn visual effects on every peer, but only change item, hunger or spectator state when
 * runner.IsServer.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fusion;
using UnityEngine.Scripting;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Chooses a new Spy target and records it as the only entry in
        /// PrimaryRolePowerPlayersList, so the next call skips that player when building the
        /// preferred list.
        /// </summary>
        public void SpyGiveNewTarget()
        {
            try
            {
                // Eligible players are alive, in the world, not resurrected by the Necromancer,
                // not Zombies, and not this player.
                List<PlayerCustom> allPlayers = PlayerCustomRegistry.Where(o => !o.PlayerController.IsDead && !o.IsOutOfTheWorld && !o.ResurrectedByNecromancer && o.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && o.Ref != Ref).ToList();
                // The preferred list excludes the current target and Villager-role players, and
                // keeps those within 80 units scaled by the map multiplier; a multiplier of 1.5
                // gives a 120-unit radius.
                List<PlayerCustom> closestPlayers = allPlayers.Where(o => !PrimaryRolePowerPlayersList.Contains(o.Ref) && o.PlayerController.Role != PlayerController.PlayerRole.Villager && Vector3.Distance(o.ActualPositionIncludingTeleport(), ActualPositionIncludingTeleport()) <= 80 * BalancingValues.DistanceMultiplierByMap(GameManager.Instance.MapID)).ToList();
                PlayerCustom target = FindTarget(closestPlayers, allPlayers);
                if (target != null)
                {
                    PrimaryRoleTargetRef = target.Ref;
                    // The list is cleared before adding, so it never holds more than the latest
                    // target.
                    PrimaryRolePowerPlayersList.Clear();
                    PrimaryRolePowerPlayersList.Add(target.Ref);
                }
            }
            catch (Exception e) { Plugin.Logger.LogError("SpyGiveNewTarget error: " + e); }
        }

        /// <summary>
        /// Chooses an Investigator target; unlike the Spy, it neither filters by role nor records
        /// past targets, so the same player can be picked again.
        /// </summary>
        public void InvestigatorGiveNewTarget()
        {
            try
            {
                List<PlayerCustom> allPlayers = PlayerCustomRegistry.Where(o => !o.PlayerController.IsDead && !o.IsOutOfTheWorld && !o.ResurrectedByNecromancer && o.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && o.Ref != Ref).ToList();
                // Logs and returns early when no other eligible player exists, leaving
                // PrimaryRoleTargetRef unchanged.
                if (!allPlayers.Any())
                {
                    Plugin.Logger.LogInfo("Investigator: no target found");
                    return;
                }
                // Preferred players are those within 25 units scaled by the map multiplier, a much
                // smaller radius than the Spy's 80.
                List<PlayerCustom> closestPlayers = allPlayers.Where(o => Vector3.Distance(o.ActualPositionIncludingTeleport(), ActualPositionIncludingTeleport()) <= 25 * BalancingValues.DistanceMultiplierByMap(GameManager.Instance.MapID)).ToList();
                PlayerCustom target = FindTarget(closestPlayers, allPlayers);
                if (target != null)
                {
                    PrimaryRoleTargetRef = target.Ref;
                }
            }
            catch (Exception e) { Plugin.Logger.LogError("SpyGiveNewTarget error: " + e); }
        }

        /// <summary>
        /// Returns one player taken with Grab(1) from preferredTargets when it has any entries,
        /// otherwise from allTargets; returns null only when both lists are empty.
        /// </summary>
        private PlayerCustom FindTarget(List<PlayerCustom> preferredTargets, List<PlayerCustom> allTargets)
        {
            if (preferredTargets.Any())
            {
                return preferredTargets.Grab(1).First();
            }
            if (allTargets.Any())
            {
                return allTargets.Grab(1).First();
            }
            return null;
        }

        /// <summary>
        /// Returns the first other registered player whose primary role is Lover, or null if there
        /// is none; with several, registry order decides.
        /// </summary>
        public PlayerCustom FindLoverPartner()
        {
            return PlayerCustomRegistry.Where(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Lover && o.Ref != Ref).FirstOrDefault();
        }

        /// <summary>
        /// Fires when SecondaryRoleTeleportData changes on any player, so it rebuilds the minimap
        /// beacon from the POV player's data every time, and updates the description only for the
        /// played or observed player.
        /// </summary>
        [Preserve]
        public static void SecondaryRoleTeleportDataChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                UpdateTeleporterBeaconOnMinimap();
                PlayerCustom behaviour = changed.Behaviour;
                if (behaviour.IsCurrentlyPlayedOrObserved)
                {

                    behaviour.UpdateDescriptionStatusIfNeeded();
                }
            }
            catch (Exception e) { Plugin.Logger.LogError("SecondaryRoleTeleportDataChanged error: " + e); }
        }

        /// <summary>
        /// Removes the beacon icon before possibly re-adding it, so the minimap shows at most one.
        /// It uses the camera's POV player, which may be a spectated player rather than the local
        /// one. IsNone means no beacon position is set.
        /// </summary>
        public static void UpdateTeleporterBeaconOnMinimap()
        {
            Plugin.Minimap.RemoveTeleporterBeaconIcon();
            PlayerCustom player = PlayerCustomRegistry.GetPlayer(PlayerController.Local.LocalCameraHandler.PovPlayer.Ref);
            if (!player.SecondaryRoleTeleportData.IsNone)
            {
                Plugin.Minimap.AddTeleporterBeaconIcon(player.SecondaryRoleTeleportData.Position);
            }
        }

        /// <summary>
        /// Chooses a Mercenary target. Players in Isolation are excluded here as well, unlike for
        /// the Spy and Investigator.
        /// </summary>
        public void MercenaryGiveNewTarget()
        {
            try
            {
                List<PlayerCustom> allPlayers = PlayerCustomRegistry.Where(o => !o.PlayerController.IsDead && !o.IsOutOfTheWorld && !o.ResurrectedByNecromancer && o.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && !o.Isolation && o.Ref != Ref).ToList();
                // Players already hit are only avoided while someone unhit remains; after that,
                // FindTarget falls back to all eligible players, including those already hit.
                List<PlayerCustom> targets = allPlayers.Where(o => !MercenaryTargetsAlreadyHit.Contains(o.Ref)).ToList();
                PlayerCustom target = FindTarget(targets, allPlayers);
                if (target != null)
                {
                    PrimaryRoleTargetRef = target.Ref;
                    // Each new target reloads the Mercenary's gun.
                    PlayerController.IsGunLoaded = true;
                }
            }
            catch (Exception e) { Plugin.Logger.LogError("MercenaryGiveNewTarget error: " + e); }
        }

        /// <summary>
        /// A sleeping player is shown with the Dead animation and loses its hitbox. Visibility,
        /// audio and movement animation are refreshed for every observer.
        /// </summary>
        [Preserve]
        public static void AsleepChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom behaviour = changed.Behaviour;
                behaviour.UpdateVisibility();
                behaviour.UpdateAudition();
                // Colour adjustment depends on the player the camera follows, so it is refreshed
                // only when that player's sleep state changed.
                if (behaviour.PlayerController == PlayerController.Local.LocalCameraHandler.PovPlayer)
                {
                    ColorAdjustmentManager.UpdateColorAdjustment();
                }
                behaviour.UpdateCanMoveAnimation();
                if (behaviour.Asleep)
                {
                    behaviour.PlayerController.UpdateAnimation(Animator.StringToHash("Dead"), true);
                    behaviour.PlayerController.EnablePlayerHitBox(false);
                }
                else
                {
                    // On waking, a player who is actually dead keeps the Dead animation and
                    // disabled hitbox.
                    if (!behaviour.PlayerController.IsDead)
                    {
                        behaviour.PlayerController.UpdateAnimation(Animator.StringToHash("Dead"), false);
                        behaviour.PlayerController.EnablePlayerHitBox(true);
                    }
                }
                // Calls PlayerController's private UpdateCollider through Harmony's Traverse so
                // the collider matches the new state in both branches.
                Traverse.Create(behaviour.PlayerController).Method("UpdateCollider").GetValue();
            }
            catch (Exception e) { Plugin.Logger.LogError("AsleepChanged error: " + e); }
        }

        [Preserve]
        public static void KidnappedChanged(Changed<PlayerCustom> changed)
        {
            // The kidnapper is the first player holding the Kidnapper role; it can be null, which
            // the later null checks handle.
            PlayerCustom Kidnapper = PlayerCustomRegistry.Where(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Kidnapper).FirstOrDefault();
            if (changed.Behaviour.Kidnapped)
            {
                // A kidnapped player loses dormant curse and bomb flags and all effects, then is
                // moved out of the world.
                changed.Behaviour.CurseDormant = false;
                changed.Behaviour.BombDormant = false;
                changed.Behaviour.PlayerController.PlayerEffectManager.ClearEffects();
                changed.Behaviour.TeleportToVoid();
                // Only the kidnapper and the kidnapped player see the victim marked as dead in the
                // player list.
                if (Local.NewPrimaryRole == PlayerNewPrimaryRole.Kidnapper || Local.Kidnapped)
                {
                    GameManager.Instance.gameUI.UpdateDeadPlayer(changed.Behaviour.Ref);
                }
            }
            else
            {
                // On release, reads the UI's private _playerDisplays map through reflection,
                // restores the default dead-icon sprite if one is known, and hides the icon.
                Dictionary<PlayerRef, PlayerDisplay> playerDisplays = Traverse.Create(GameManager.Instance.gameUI).Field<Dictionary<PlayerRef, PlayerDisplay>>("_playerDisplays").Value;
                PlayerDisplay playerDisplay;
                if (playerDisplays.TryGetValue(changed.Behaviour.Ref, out playerDisplay))
                {
                    var deadIconField = Traverse.Create(playerDisplay).Field<UnityEngine.UI.Image>("deadIcon");
                    UnityEngine.UI.Image deadIconValue = deadIconField.Value;
                    if (UIManager.DefaultDeadPlayerIcon != null)
                    {
                        deadIconValue.sprite = UIManager.DefaultDeadPlayerIcon;
                    }
                    deadIconValue.enabled = false;
                }
            }
            // While kidnapped, the local player's camera follows the kidnapper; on release it
            // returns to the local player. Colour adjustment is refreshed in both cases.
            if (changed.Behaviour.Ref == PlayerController.Local.Ref)
            {
                if (changed.Behaviour.Kidnapped)
                {
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_KIDNAPPED");
                    PlayerController.Local.LocalCameraHandler.SwitchPov(PlayerRegistry.GetPlayer(Kidnapper.Ref));
                }
                else
                {
                    PlayerController.Local.LocalCameraHandler.SwitchPov(PlayerController.Local);
                }
                ColorAdjustmentManager.UpdateColorAdjustment();
            }
            // Dead players spectating the victim follow the kidnapper instead while the kidnapping
            // lasts.
            if (PlayerController.Local.IsDead && PlayerController.Local.LocalCameraHandler.PovPlayer.Ref == changed.Behaviour.Ref && changed.Behaviour.Kidnapped)
            {
                if (Kidnapper != null)
                {
                    PlayerController.Local.LocalCameraHandler.SwitchPov(PlayerRegistry.GetPlayer(Kidnapper.Ref));
                }
            }
            // Only the server moves a released player, and only during InGame, to a random
            // teleporter.
            if (changed.Behaviour.Runner.IsServer && !changed.Behaviour.Kidnapped && GameManager.LocalGameState == GameState.EGameState.InGame)
            {
                changed.Behaviour.TeleportToRandomTeleporter();
            }
            // The victim's audio volume is recalculated when the kidnapper is the played or
            // observed player.
            if (Kidnapper != null && Kidnapper.IsCurrentlyPlayedOrObserved)
            {
                changed.Behaviour.CustomAudio.UpdateVolume();
            }
            changed.Behaviour.UpdateCanMoveAnimation();
            // Role display and both descriptions are refreshed after every change, in either
            // direction.
            Local.UpdatePrimaryRole();
            Kidnapper?.UpdateDescriptionStatusIfNeeded();
            changed.Behaviour.UpdateDescriptionStatusIfNeeded();
        }

        /// <summary>
        /// Confusion switches the wolf lighting effect fully on (1) or off (0), but only for the
        /// played or observed player. Scale, pitch and move speed are updated for the changed
        /// player.
        /// </summary>
        [Preserve]
        public static void ConfusedChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom behaviour = changed.Behaviour;
                if (behaviour.IsCurrentlyPlayedOrObserved)
                {
                    if (behaviour.Confused)
                    {
                        GameManager.LightingManager.UpdateWolfEffect(1f);
                    }
                    else
                    {
                        GameManager.LightingManager.UpdateWolfEffect(0f);
                    }
                }
                behaviour.UpdateScaleAndPitch();
                behaviour.UpdateMoveSpeed();
                // Illusions are refreshed for every registered player, not only the changed one.
                foreach (PlayerCustom player in PlayerCustomRegistry.AllPlayers)
                {
                    player.UpdateIllusion(true);
                }
            }
            catch (Exception e) { Plugin.Logger.LogError("DrunkChanged error: " + e); }
        }

        /// <summary>
        /// Keeps death state consistent with the Necromancer resurrection flag and refreshes the
        /// resurrected component.
        /// </summary>
        [Preserve]
        public static void ResurrectedChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom behaviour = changed.Behaviour;
                // Losing the resurrection flag while alive marks the player dead, except in the
                // End and Starting states.
                if (!behaviour.ResurrectedByNecromancer && !behaviour.PlayerController.IsDead && GameManager.LocalGameState != GameState.EGameState.End && GameManager.LocalGameState != GameState.EGameState.Starting)
                {
                    behaviour.PlayerController.IsDead = true;
                }
                if (behaviour.ResurrectedByNecromancer)
                {
                    // Zombie colour is only ever set here, never cleared.
                    behaviour.HasZombieColor = true;
                }
                behaviour.PlayerController.GetComponent<PlayerResurrectedComponent>().UpdateState();
            }
            catch (Exception e) { Plugin.Logger.LogError("ResurrectedChanged error: " + e); }
        }

        /// <summary>
        /// AlreadyPossessed is set on every change, release included, so once set it stays true.
        /// The possessor is found by PrimaryRolePower rather than by role.
        /// </summary>
        [Preserve]
        public static void PossessedChanged(Changed<PlayerCustom> changed)
        {
            PlayerCustom possessor = PlayerCustomRegistry.Where(o => o.PrimaryRolePower == PlayerPrimaryRolePower.Possessor).FirstOrDefault();
            changed.Behaviour.AlreadyPossessed = true;
            // Like kidnapping, possession clears dormant curse and bomb flags.
            if (changed.Behaviour.Possessed)
            {
                changed.Behaviour.CurseDormant = false;
                changed.Behaviour.BombDormant = false;
            }
            if (changed.Behaviour.Ref == PlayerController.Local.Ref)
            {
                // The possessed local player's camera follows the possessor; on release it returns
                // to the local player.
                if (changed.Behaviour.Possessed)
                {
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_POSSESSOR_POSSESSED");
                    PlayerController.Local.LocalCameraHandler.SwitchPov(PlayerRegistry.GetPlayer(possessor.Ref));
                }
                else
                {
                    PlayerController.Local.LocalCameraHandler.SwitchPov(PlayerController.Local);
                    if (possessor != null)
                    {
                        // On release, the possessor's target and materials are reset, but only on
                        // the client whose player was released.
                        possessor.PrimaryRoleTargetRef = PlayerRef.None;
                        possessor.PrimaryRolePowerCurrentMaterials = 0;
                    }
                }
            }
            // Dead spectators watching the possessed player switch to the possessor while
            // possession lasts.
            if (PlayerController.Local.IsDead && PlayerController.Local.LocalCameraHandler.PovPlayer.Ref == changed.Behaviour.Ref && changed.Behaviour.Possessed)
            {
                if (possessor != null)
                {
                    PlayerController.Local.LocalCameraHandler.SwitchPov(PlayerRegistry.GetPlayer(possessor.Ref));
                }
            }
            Local.UpdatePrimaryRole();
            possessor?.UpdateDescriptionStatusIfNeeded();
            changed.Behaviour.UpdateDescriptionStatusIfNeeded();
        }

        /// <summary>
        /// Applies a player's power to an item. The first switch runs on every peer for visuals;
        /// the second, server-only switch changes game state.
        /// </summary>
        [Rpc]
        public static void Rpc_Manipulate_Item(NetworkRunner runner, int playerIndex, NetworkId itemId)
        {
            try
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
                switch (player.PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Alchemist:
                        Loot loot = runner.FindObject(itemId).GetComponent<Loot>();
                        GameObject explosion = GameObject.Instantiate(AlchemistTransformParticleSystemPrefab, loot.transform.position, Quaternion.identity);
                        explosion.SetActive(true);
                        var particleSystemDestroyer = explosion.AddComponent<SelfDestroyingObjectComponent>();
                        // The Alchemist particle object removes itself after 1.5 seconds.
                        particleSystemDestroyer.Init(1.5f);
                        break;
                }
                if (runner.IsServer)
                {
                    switch (player.PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Saboteur:
                            // Sabotage needs at least the required materials; otherwise nothing
                            // happens and no materials are spent.
                            if (player.PrimaryRolePowerCurrentMaterials >= player.PowerMaterialsInfo.RequiredMaterials)
                            {
                                ItemCustom itemCustom = runner.FindObject(itemId).GetComponentInChildren<ItemCustom>();
                                itemCustom.Sabotaged = true;
                                player.ReduceMaterialAfterPowerUse();
                            }
                            break;
                        case PlayerPrimaryRolePower.Alchemist:
                            Loot loot = runner.FindObject(itemId).GetComponent<Loot>();
                            // The loot is made unavailable and a potion is spawned at its position
                            // in its place.
                            loot.Available = false;
                            Vector3 spawnPosition = loot.transform.position;
                            Potion originalPotionPrefab = Traverse.Create(GameManager.Instance).Field<Potion>("potionPrefab").Value;
                            // The potion effect is taken with Grab(1) from the positive effects
                            // whose translate key is enabled in the potion availability config.
                            Effect alchemistPotionEffect = EffectManager.GetEffects().Where(o => Plugin.CustomConfig.PotionsAvailability[o.GetTranslateKey()] && o.GetEffectType() == Effect.EffectType.Positive).ToList().Grab(1).First();
                            runner.Spawn(originalPotionPrefab, spawnPosition, Quaternion.identity, null, (_, no) =>
                            {
                                Color[] colors = Traverse.Create(typeof(Potion)).Field<Color[]>("PotionColors").Value;
                                // The spawned potion uses the last entry of Potion's private
                                // PotionColors array as its colour index.
                                no.GetComponent<Potion>().Init(colors.Length - 1, EffectManager.GetEffectIndex(alchemistPotionEffect));
                            });
                            GameManager.Rpc_BroadcastFollowSound(runner, "AlchemistT", spawnPosition, 20, 0.8f);
                            player.ReduceMaterialAfterPowerUse();
                            break;
                    }
                }
            }
            catch (Exception e) { Plugin.Logger.LogError("Rpc_Manipulate_Item error: " + e); }
        }

        /// <summary>
        /// Triggers a sabotaged item: the server applies the penalty, and every peer shows the
        /// explosion.
        /// </summary>
        [Rpc]
        public static void Rpc_Use_Sabotaged_Item(NetworkRunner runner, int playerIndex)
        {
            try
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
                PlayerController playerController = player.PlayerController;
                // The penalty applies only on the server, with a held item that is not a Potion
                // and whose ItemCustom is marked Sabotaged.
                if (runner.IsServer && playerController.Item != null && !(playerController.Item is Potion) && playerController.Item.GetComponentInChildren<ItemCustom>().Sabotaged)
                {
                    // Hunger drops by 25% of the maximum but not below 5%. With MaxHunger 100, a
                    // hunger of 60 becomes 35, and a hunger of 20 becomes 5.
                    playerController.Hunger = Mathf.Max(GameManager.Instance.MaxHunger * 0.05f, playerController.Hunger - GameManager.Instance.MaxHunger * 0.25f);
                    PlayerCustom.ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectWounded", playerController.Runner, 1, 30);
                    GameManager.Rpc_BroadcastFollowSound(runner, "UseTrappedItem", playerController.transform.position);
                    GameManager.Rpc_BroadcastFollowSound(runner, "BULLET_HIT", playerController.transform.position);
                    playerController.Item.DestroyItem();
                }
                // The explosion is spawned at the villager item position on every peer, whether or
                // not the server check passed, and lasts 4 seconds.
                GameObject explosion = GameObject.Instantiate(TrappedItemExplosionParticleSystemPrefab, playerController.FindVillagerItem().position, Quaternion.identity);
                explosion.SetActive(true);
                var particleSystemDestroyer = explosion.AddComponent<SelfDestroyingObjectComponent>();
                particleSystemDestroyer.Init(4f);
            }
            catch (Exception e) { Plugin.Logger.LogError("Rpc_Use_Sabotaged_Item error: " + e); }
        }

        /// <summary>
        /// Toggles spectator status, accepted only in the Starting state. Only the server flips the
        /// flag, so other peers rely on it being networked.
        /// </summary>
        [Rpc]
        public static void Rpc_Switch_Spectator(NetworkRunner runner, int playerIndex)
        {
            try
            {
                if (GameManager.LocalGameState == GameState.EGameState.Starting)
                {
                    PlayerCustom toPlayer = PlayerCustomRegistry.GetPlayer(playerIndex);
                    if (runner.IsServer)
                    {
                        toPlayer.IsSpectator = !toPlayer.IsSpectator;
                    }
                }
            }
            catch (Exception e) { Plugin.Logger.LogError("Rpc_Switch_Spectator error: " + e); }
        }
    }
}
