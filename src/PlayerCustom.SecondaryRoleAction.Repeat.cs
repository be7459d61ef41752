/*
 * Finishes a player's timed secondary-role action when its timer runs out, with one branch per
 * role: the Teleporter is moved to a stored destination, the Medium is shown a shuffled list of
 * suspects, the Scavenger consumes a body, and the Merchant receives the purchased offer. In most
 * branches the game-changing work (teleport data, use counts, health, items, cooldowns) runs only
 * on the server. Messages run only on the peer that plays or observes this player. A second switch
 * then stops the looping animation tied to the action. Any exception is caught and logged, so a
 * branch that fails partway keeps whatever it had already changed.
 */
using BepInEx.Logging;
using Fusion;
using HarmonyLib;
using LycansNewRoles;
using LycansNewRoles.NewItems;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using Object = UnityEngine.Object;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Reads SecondaryRoleTargetRef, SecondaryRoleTeleportData and MerchantDeliveryOfferIndex,
        /// so these must already hold the action's target, destination or offer when this runs.
        /// </summary>
        private void SecondaryRoleActionTimerExpired()
        {
            // Calls such as First with no match, or a null registry lookup, throw inside this
            // block and end up in the catch below rather than propagating.
            try
            {
                PlayerController playerController = PlayerController;

                switch (SecondaryRole)
                {
                    case PlayerSecondaryRole.BothTeleporter:
                        // The timer and movement lock are cleared before the game-state check, so
                        // the player can move again even if the game ended or they died while
                        // casting.
                        SecondaryRoleActionTimer = TickTimer.None;
                        playerController.MovementAction = PlayerController.MovementActionType.None;
                        UpdateCanMoveAnimation();
                        // Only the teleport branch also checks Dying, so a player who is in the
                        // middle of dying is not moved.
                        if (GameManager.LocalGameState == GameState.EGameState.Started && !playerController.IsDead && !Dying)
                        {
                            if (Runner.IsServer)
                            {
                                // Copying the stored destination into the movement handler's
                                // TeleportData is what moves the player; the stored copy is then
                                // reset to None so it cannot be applied a second time.
                                playerController.CharacterMovementHandler.TeleportData = new NetworkTeleportData(
                                    SecondaryRoleTeleportData.Position,
                                    SecondaryRoleTeleportData.Rotation,
                                    SecondaryRoleTeleportData.ResetLook
                                );
                                SecondaryRoleTeleportData = NetworkTeleportData.None;

                                playerController.IsClimbing = false;

                                // The start sound uses the transform position read here and the
                                // end sound uses the destination now held in TeleportData, so each
                                // plays at its own end of the jump.
                                GameManager.Rpc_BroadcastFollowSound(Runner, "TELEPORT_START", playerController.transform.position, 20f, 1f);
                                GameManager.Rpc_BroadcastFollowSound(Runner, "TELEPORT_END", playerController.CharacterMovementHandler.TeleportData.Position, 20f, 1f);

                                // On arrival the player gets trap resistance and disorientation,
                                // both applied with the same 1f argument.
                                ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectTrapResistance", Runner, 1f);
                                ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectDisoriented", playerController.Runner, 1f);
                            }
                        }
                        break;
                    case PlayerSecondaryRole.BothMedium:
                        SecondaryRoleActionTimer = TickTimer.None;
                        playerController.MovementAction = PlayerController.MovementActionType.None;
                        // The Medium also clears the crouching animation flag, which the other
                        // branches do not touch.
                        playerController.UpdateAnimation(Animator.StringToHash("Crouching"), false);
                        UpdateCanMoveAnimation();
                        if (GameManager.LocalGameState == GameState.EGameState.Started && !playerController.IsDead)
                        {
                            // Only the peer that plays or observes this Medium builds and shows
                            // the result, while the server alone decrements the use count, so a
                            // use is counted once.
                            if (IsCurrentlyPlayedOrObserved)
                            {
                                PlayerCustom targetPlayerCustom = PlayerCustomRegistry.GetPlayer(SecondaryRoleTargetRef);
                                // With no recorded killer on the target, the analysis fails and no
                                // names are revealed.
                                if (targetPlayerCustom.PlayerController.Killer.IsNone)
                                {
                                    UIManager.ShowRedCenterMessage("ZENLERA_UI_MEDIUM_ANALYSIS_FAILURE", 0.5f, 5f);
                                }
                                else
                                {
                                    List<PlayerRef> targetList = new List<PlayerRef>() { targetPlayerCustom.PlayerController.Killer };
                                    // Decoy candidates are living players other than the Medium
                                    // and the killer, skipping anyone whose primary role power is
                                    // an elite-villager power.
                                    List<PlayerRef> others = PlayerCustomRegistry.Where(o => o.Ref != Ref && !o.PlayerController.IsDead && o.Ref != targetPlayerCustom.PlayerController.Killer && !IsPrimaryRolePowerForEliteVillagers(o.PrimaryRolePower)).Select(o => o.Ref).ToList();
                                    // The decoy count is capped by the candidates available, e.g.
                                    // if the balancing value for the current living count is 2 but
                                    // only 1 candidate exists, nOthers is 1 and the list holds the
                                    // killer plus one decoy.
                                    int nOthers = Math.Min(others.Count, BalancingValues.MediumAdditionalPlayersToAdd(PlayerRegistry.CountWhere(o => !o.IsDead)));
                                    targetList.AddRange(others.Grab(nOthers));
                                    // Shuffling hides the killer's place in the list, since the
                                    // killer was added first.
                                    targetList.Shuffle();
                                    // Builds a comma-separated list of usernames, adding the
                                    // separator only once the string is non-empty.
                                    string message = "";
                                    foreach (PlayerRef playerRef in targetList)
                                    {
                                        if (message != "") message += ", ";
                                        NetworkPlayerData id = PlayerRegistry.GetPlayer(playerRef).PlayerData;
                                        message += $"{id.Username}";
                                    }
                                    UIManager.ShowRedCenterMessage("ZENLERA_UI_MEDIUM_ANALYSIS", 0.5f, 8f, new List<object>() { message });
                                }
                            }

                            if (Runner.IsServer)
                            {
                                SecondaryRoleFirstRemainingUses -= 1;
                            }
                        }
                        break;
                    case PlayerSecondaryRole.BothScavenger:
                        SecondaryRoleActionTimer = TickTimer.None;
                        playerController.MovementAction = PlayerController.MovementActionType.None;
                        UpdateCanMoveAnimation();
                        if (GameManager.LocalGameState == GameState.EGameState.Started && !playerController.IsDead)
                        {
                            PlayerCustom targetPlayer = PlayerCustomRegistry.GetPlayer(SecondaryRoleTargetRef);
                            // A body can be scavenged only once. The flag is checked and set on
                            // every peer, and this return stops the animation itself, as the reset
                            // at the end is skipped.
                            if (targetPlayer.Scavenged) { PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false); return; }
                            // The flag is set on every peer that reaches this point, not only on
                            // the server, so a later attempt on any peer takes the early return
                            // above.
                            targetPlayer.Scavenged = true;
                            if (Runner.IsServer)
                            {
                                SecondaryRoleFirstRemainingUses -= 1;

                                // The use is spent and the power cooldown starts only when a
                                // scavenge actually succeeds.
                                TriggerSecondaryRolePowerCooldown(Runner, false);

                                // A wolf eats the body for 75% of MaxHunger as health and makes it
                                // disappear, but gains nothing if the Necromancer targets this
                                // same body or the body is a Zombie; a non-wolf gains 25% of
                                // MaxHunger and a random item instead.
                                if (playerController.IsWolf)
                                {
                                    PlayerCustom necromancerPlayer = PlayerCustomRegistry.GetSpecificPrimaryRolePower(PlayerPrimaryRolePower.Necromancer);
                                    if (necromancerPlayer == null || necromancerPlayer.PrimaryRoleTargetRef != SecondaryRoleTargetRef)
                                    {
                                        if (targetPlayer.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                                        {
                                            IncreaseHealth(GameManager.Instance.MaxHunger * 0.75f);
                                            targetPlayer.Disappeared = true;
                                        }
                                    }
                                }
                                else
                                {
                                    IncreaseHealth(GameManager.Instance.MaxHunger * 0.25f);
                                    GiveRandomItem();
                                }
                            }
                        }
                        break;
                    case PlayerSecondaryRole.BothMerchant:
                        // When the game is not actually in play this returns without clearing the
                        // timer or regenerating offers.
                        if (!LycansUtility.GameActuallyInPlay) return;
                        if (Runner.IsServer)
                        {
                            // Looks up the paid offer by index; if CurrentMerchantOffers no longer
                            // holds that index, First throws and the delivery is abandoned through
                            // the catch.
                            MerchantOffer offer = CurrentMerchantOffers.First(o => o.Index == MerchantDeliveryOfferIndex);

                            // HarmonyLib's Traverse reads the spawnable item prefabs by field name
                            // through reflection, so renaming that field on GameManager breaks
                            // every item delivery.
                            Item[] spawnables = Traverse.Create(GameManager.Instance).Field("spawnableItemPrefabs").GetValue<Item[]>();

                            switch (offer.Type)
                            {
                                case MerchantOffer.MerchantOfferType.Scroll:
                                    Item scroll = spawnables.First(o => o is MagicScrollItem);

                                    // Items are spawned at the world origin and immediately
                                    // claimed by the buyer; the scroll's effect index is then set
                                    // from the offer's TypeIndex.
                                    MagicScrollItem magicScroll = (MagicScrollItem)ItemUtility.SpawnItem(scroll, Vector3.zero, Quaternion.identity, Runner);
                                    magicScroll.Rpc_ClaimItem(playerController.Ref);

                                    magicScroll.EffectIndex = (int)offer.TypeIndex!;
                                    break;
                                case MerchantOffer.MerchantOfferType.OtherGadget:
                                    // TypeIndex values 0 to 8 select a gadget type; any other
                                    // value returns early, leaving the timer running and the
                                    // offers unchanged.
                                    switch ((int)offer.TypeIndex!)
                                    {
                                        case 0:
                                            Item lockpick = spawnables.First(o => o is LockItem);
                                            ItemUtility.SpawnItem(lockpick, Vector3.zero, Quaternion.identity, Runner).Rpc_ClaimItem(playerController.Ref);
                                            break;
                                        case 1:
                                            Item trap = spawnables.First(o => o is TrapItem);
                                            ItemUtility.SpawnItem(trap, Vector3.zero, Quaternion.identity, Runner).Rpc_ClaimItem(playerController.Ref);
                                            break;
                                        case 2:
                                            Item smoke = spawnables.First(o => o is SmokeItem);
                                            ItemUtility.SpawnItem(smoke, Vector3.zero, Quaternion.identity, Runner).Rpc_ClaimItem(playerController.Ref);
                                            break;
                                        case 3:
                                            Item spyglass = spawnables.First(o => o is SpyglassItem);
                                            ItemUtility.SpawnItem(spyglass, Vector3.zero, Quaternion.identity, Runner).Rpc_ClaimItem(playerController.Ref);
                                            break;
                                        case 4:
                                            Item phasingDiamond = spawnables.First(o => o is PhasingDiamondItem);
                                            ItemUtility.SpawnItem(phasingDiamond, Vector3.zero, Quaternion.identity, Runner).Rpc_ClaimItem(playerController.Ref);
                                            break;
                                        case 5:
                                            Item grenade = spawnables.First(o => o is GrenadeItem);
                                            ItemUtility.SpawnItem(grenade, Vector3.zero, Quaternion.identity, Runner).Rpc_ClaimItem(playerController.Ref);
                                            break;
                                        case 6:
                                            Item sleepingGas = spawnables.First(o => o is SleepingGasItem);
                                            ItemUtility.SpawnItem(sleepingGas, Vector3.zero, Quaternion.identity, Runner).Rpc_ClaimItem(playerController.Ref);
                                            break;
                                        case 7:
                                            Item molotov = spawnables.First(o => o is MolotovItem);
                                            ItemUtility.SpawnItem(molotov, Vector3.zero, Quaternion.identity, Runner).Rpc_ClaimItem(playerController.Ref);
                                            break;
                                        case 8:
                                            Item radar = spawnables.First(o => o is RadarItem);
                                            ItemUtility.SpawnItem(radar, Vector3.zero, Quaternion.identity, Runner).Rpc_ClaimItem(playerController.Ref);
                                            break;
                                        default:
                                            return;
                                    }
                                    break;
                                case MerchantOffer.MerchantOfferType.Potion:
                                    Potion potionPrefab = Traverse.Create(GameManager.Instance).Field("potionPrefab").GetValue<Potion>();
                                    List<Effect> potionEffects = Traverse.Create(GameManager.Instance).Field("_potionEffects").GetValue<List<Effect>>();

                                    // The offer's TypeIndex is matched against each effect's
                                    // modified RealIndex. The prefab's potion effect of the same
                                    // type then gives the local index that Init needs alongside
                                    // the global effect index.
                                    Effect potionEffect = EffectManager.GetEffects().First(o => BalancingValues.GetModifiedEffectData(o).RealIndex == offer.TypeIndex);

                                    Effect prefabEffect = potionEffects.First(o => o.GetType() == potionEffect.GetType());
                                    int localEffectIndex = potionEffects.IndexOf(prefabEffect);
                                    // Init runs in Fusion's before-spawn callback, so the potion
                                    // holds its effect before it is spawned on the network.
                                    Potion potion = (Potion)Runner.Spawn(potionPrefab, Vector3.zero, Quaternion.identity, null, (_, no) =>
                                    {
                                        no.GetComponent<Potion>().Init(localEffectIndex, EffectManager.GetEffectIndex(potionEffect));
                                    });
                                    potion.Rpc_ClaimItem(playerController.Ref);
                                    break;
                                case MerchantOffer.MerchantOfferType.ImmediateEffect:
                                    Effect immediateEffect = EffectManager.GetEffect((int)offer.TypeIndex!);

                                    float duration = Traverse.Create(immediateEffect).Field("duration").GetValue<float>();
                                    // The bought effect is applied with a 0.75f argument, followed
                                    // by an effect RPC on this player's Index and a success sound
                                    // at the player's position.
                                    ApplyEffectToPlayer(playerController, immediateEffect, Runner, 0.75f);
                                    Rpc_Effect_On_Player(Runner, Index, 1);
                                    GameManager.Rpc_BroadcastFollowSound(Runner, "SUCCESS_SHOT", playerController.transform.position, 15f, 0.5f);
                                    break;
                                case MerchantOffer.MerchantOfferType.PriestProtection:
                                    // Buying this offer only sets the ProtectedPriest flag on this
                                    // player.
                                    ProtectedPriest = true;
                                    break;
                                case MerchantOffer.MerchantOfferType.Heal:
                                    // Heals by half of MaxHunger.
                                    IncreaseHealth(GameManager.Instance.MaxHunger * 0.5f);
                                    break;
                            }

                            // Reached only after a completed delivery, so the timer is cleared and
                            // a fresh set of offers generated once per purchase.
                            SecondaryRoleActionTimer = TickTimer.None;
                            GenerateMerchantOffers();
                        }
                        break;
                }

                // This cleanup runs whenever the first switch did not return, even when the game
                // is no longer started. The Merchant has no looping animation to stop here.
                switch (SecondaryRole)
                {
                    case PlayerSecondaryRole.BothScavenger:
                        PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
                        break;
                    case PlayerSecondaryRole.BothTeleporter:
                    case PlayerSecondaryRole.BothMedium:
                        PlayerAnimations.SetLoopAnimation("CastingLoop", false);
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so a failed action leaves no other trace for the player.
                Plugin.Logger.LogError("SecondaryRoleActionTimerExpired error: " + e);
            }
        }
    }
}
