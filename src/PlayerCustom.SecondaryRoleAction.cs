/*
 * Finishes a timed secondary-role action when its timer is handled here, branching on the player's
 * secondary role: teleporter, medium, scavenger or merchant. Each branch first undoes the action's
 * stance on whichever peer runs it, then does its role-specific work. UI feedback runs on the peer
 * that plays or observes the player, while changes to uses, health, items, effects and offers sit
 * behind Runner.IsServer. After the branch, the looping animation tied to the role is switched
 * off, and any exception is logged instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using HarmonyLib;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        private void SecondaryRoleActionTimerExpired()
        {
            try
            {
                // Held once and shared by every role branch below.
                var localPlayer = PlayerController;

                if (SecondaryRole == PlayerSecondaryRole.BothTeleporter)
                {
                    // The timer is cleared before the game-state check, so the action ends even
                    // when the player died or play stopped; in that case no teleport happens.
                    SecondaryRoleActionTimer = TickTimer.None;

                    // Setting MovementAction to 0 and refreshing the can-move animation releases
                    // the player whether or not the teleport goes through.
                    localPlayer.MovementAction = 0;
                    UpdateCanMoveAnimation();

                    // Only the teleporter branch also checks the Dying flag.
                    if (GameManager.LocalGameState == GameState.EGameState.InGame && !localPlayer.IsDead && Dying == false)
                    {
                        if (Runner.IsServer)
                        {
                            // The stored destination is copied into the movement handler, then the
                            // stored value is reset to None so the same destination cannot be
                            // applied twice.
                            localPlayer.CharacterMovementHandler.TeleportData = new NetworkTeleportData(SecondaryRoleTeleportData.Position, SecondaryRoleTeleportData.Rotation, SecondaryRoleTeleportData.ResetLook);
                            SecondaryRoleTeleportData = NetworkTeleportData.None;

                            // Climbing is cleared so the player does not arrive at the destination
                            // still in a climbing state.
                            localPlayer.IsClimbing = false;

                            // The first sound uses the transform's current position and the second
                            // uses the destination, so one plays at each end of the jump.
                            GameManager.Rpc_BroadcastFollowSound(Runner, "TELEPORT_START", localPlayer.transform.position, 20.0f, 1.0f);
                            GameManager.Rpc_BroadcastFollowSound(Runner, "TELEPORT_END", localPlayer.CharacterMovementHandler.TeleportData.Position, 20.0f, 1.0f);

                            // The teleport applies two effects to the player, each at strength 1.
                            ApplyEffectToPlayer(localPlayer, "LycansNewRoles.EffectTrapResistance", Runner, 1);
                            ApplyEffectToPlayer(localPlayer, "LycansNewRoles.EffectDisoriented", localPlayer.Runner, 1);
                        }
                    }
                }
                else if (SecondaryRole == PlayerSecondaryRole.BothMedium)
                {
                    SecondaryRoleActionTimer = TickTimer.None;

                    localPlayer.MovementAction = 0;
                    // Only the medium also clears the Crouching animation flag.
                    localPlayer.UpdateAnimation(Animator.StringToHash("Crouching"), false);
                    UpdateCanMoveAnimation();

                    if (GameManager.LocalGameState == GameState.EGameState.InGame && !localPlayer.IsDead)
                    {
                        // Only the peer that plays or observes this player sees the result. The
                        // use is still consumed on the server below.
                        if (IsCurrentlyPlayedOrObserved)
                        {
                            var targetPlayerCustom = LycansNewRoles.PlayerCustomRegistry.GetPlayer(SecondaryRoleTargetRef);

                            // When the corpse has no recorded killer, a failure message is shown
                            // instead of a list. The use is consumed either way.
                            if (targetPlayerCustom.PlayerController.Killer.IsNone)
                            {
                                UIManager.ShowRedCenterMessage("ZENLERA_UI_MEDIUM_ANALYSIS_FAILURE");
                            }
                            else
                            {
                                // The list always starts with the real killer.
                                List<PlayerRef> PlayerList = new List<PlayerRef>() { targetPlayerCustom.PlayerController.Killer };

                                // Decoys are living players other than the medium and the killer,
                                // and exclude anyone whose primary power counts as elite villager.
                                var otherPlayers = PlayerCustomRegistry.Where(o => o.Ref != Ref && !o.PlayerController.IsDead && o.Ref != targetPlayerCustom.PlayerController.Killer && !IsPrimaryRolePowerForEliteVillagers(o.PrimaryRolePower)).Select(o => o.Ref).ToList();

                                // The balancing value is capped by the available decoys. For
                                // example, if balancing asks for 3 but only 2 candidates exist, 2
                                // are added.
                                int NumberOfOtherPlayers = Math.Min(otherPlayers.Count, BalancingValues.MediumAdditionalPlayersToAdd(PlayerRegistry.CountWhere(o => !o.IsDead)));

                                PlayerList.AddRange(otherPlayers.Grab(NumberOfOtherPlayers));

                                // Shuffling hides the killer, who would otherwise always be listed
                                // first.
                                PlayerList.Shuffle();

                                string details = "";

                                foreach (PlayerRef plRef in PlayerList)
                                {
                                    // The names are joined with ", ", giving a result such as "A,
                                    // B, C".
                                    if (details != "") details += ", ";
                                    details += PlayerRegistry.GetPlayer(plRef).PlayerData.Username.ToString();
                                }

                                UIManager.ShowRedCenterMessage("ZENLERA_UI_MEDIUM_ANALYSIS", 0.5f, 8.0f, new List<object>() { details });
                            }
                        }

                        if (Runner.IsServer)
                        {
                            SecondaryRoleFirstRemainingUses--;
                        }
                    }
                }
                else if (SecondaryRole == PlayerSecondaryRole.BothScavenger)
                {
                    SecondaryRoleActionTimer = TickTimer.None;

                    localPlayer.MovementAction = 0;
                    UpdateCanMoveAnimation();

                    if (GameManager.LocalGameState == GameState.EGameState.InGame && !localPlayer.IsDead)
                    {
                        // A corpse can be scavenged only once. The flag is set on every peer that
                        // reaches this point, not only on the server.
                        var targetPlayerCustom = PlayerCustomRegistry.GetPlayer(SecondaryRoleTargetRef);
                        if (targetPlayerCustom.Scavenged)
                        {
                            PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
                            return;
                        }

                        targetPlayerCustom.Scavenged = true;

                        if (Runner.IsServer)
                        {
                            SecondaryRoleFirstRemainingUses--;

                            // The cooldown starts only when a scavenge actually happens.
                            TriggerSecondaryRolePowerCooldown(Runner, false);

                            if (localPlayer.IsWolf)
                            {
                                var necromancer = PlayerCustomRegistry.GetSpecificPrimaryRolePower(PlayerCustom.PlayerPrimaryRolePower.Necromancer);
                                // A wolf gains nothing when the necromancer is targeting the same
                                // corpse, and also gains nothing from a zombie corpse.
                                if (necromancer != null && necromancer.PrimaryRoleTargetRef == SecondaryRoleTargetRef)
                                {
                                }
                                else if (targetPlayerCustom.NewPrimaryRole != PlayerCustom.PlayerNewPrimaryRole.Zombie)
                                {
                                    // A wolf heals 75% of MaxHunger and the corpse disappears.
                                    // With a MaxHunger of 100, that is 75.
                                    IncreaseHealth(GameManager.Instance.MaxHunger * 0.75f);
                                    targetPlayerCustom.Disappeared = true;
                                }
                            }
                            else
                            {
                                // A non-wolf gets 25% of MaxHunger (25 of 100) plus a random item,
                                // and the corpse stays.
                                IncreaseHealth(GameManager.Instance.MaxHunger * 0.25f);
                                GiveRandomItem();
                            }
                        }
                    }
                }
                else if (SecondaryRole == PlayerSecondaryRole.BothMerchant)
                {
                    // Unlike the other branches, the merchant checks GameActuallyInPlay, and its
                    // timer is only cleared on the server.
                    if (!LycansUtility.GameActuallyInPlay)
                        return;

                    if (Runner.IsServer)
                    {
                        // First throws if no current offer has the delivery index. The exception
                        // is caught and logged below, and the timer is then left set.
                        var offer = CurrentMerchantOffers.First(o => o.Index == MerchantDeliveryOfferIndex);
                        // Harmony's Traverse reads the GameManager's private prefab array so items
                        // can be spawned from it.
                        var itemPrefabs = Traverse.Create(GameManager.Instance).Field("spawnableItemPrefabs").GetValue<Item[]>().ToList();

                        switch (offer.Type)
                        {
                            case MerchantOffer.MerchantOfferType.Scroll:
                                // The first scroll prefab is spawned, claimed for the player, and
                                // given the offer's effect index.
                                var scrollItem = (NewItems.MagicScrollItem)itemPrefabs.First(o => o is NewItems.MagicScrollItem).SpawnItem(Vector3.zero, Quaternion.identity, Runner);
                                scrollItem.Rpc_ClaimItem(localPlayer.Ref);
                                scrollItem.EffectIndex = offer.TypeIndex.Value;
                                break;
                            case MerchantOffer.MerchantOfferType.OtherGadget:
                                Item item;
                                // TypeIndex 0 to 8 selects the gadget type. Any other value
                                // returns early, so nothing is delivered, the timer stays set and
                                // the offers are not regenerated.
                                switch (offer.TypeIndex.Value)
                                {
                                    case 0:
                                        item = itemPrefabs.First(o => o is LockItem);
                                        break;
                                    case 1:
                                        item = itemPrefabs.First(o => o is TrapItem);
                                        break;
                                    case 2:
                                        item = itemPrefabs.First(o => o is SmokeItem);
                                        break;
                                    case 3:
                                        item = itemPrefabs.First(o => o is SpyglassItem);
                                        break;
                                    case 4:
                                        item = itemPrefabs.First(o => o is NewItems.PhasingDiamondItem);
                                        break;
                                    case 5:
                                        item = itemPrefabs.First(o => o is NewItems.GrenadeItem);
                                        break;
                                    case 6:
                                        item = itemPrefabs.First(o => o is NewItems.SleepingGasItem);
                                        break;
                                    case 7:
                                        item = itemPrefabs.First(o => o is NewItems.MolotovItem);
                                        break;
                                    case 8:
                                        item = itemPrefabs.First(o => o is NewItems.RadarItem);
                                        break;
                                    default:
                                        return;
                                }

                                var normalItem = item.SpawnItem(Vector3.zero, Quaternion.identity, Runner);
                                normalItem.Rpc_ClaimItem(localPlayer.Ref);
                                break;
                            case MerchantOffer.MerchantOfferType.Potion:
                                var potionToClone = Traverse.Create(GameManager.Instance).Field("potionPrefab").GetValue<Potion>();
                                var potionEffects = Traverse.Create(GameManager.Instance).Field("_potionEffects").GetValue<List<Effect>>();
                                // The effect is found by its balanced RealIndex, then matched by
                                // type against the GameManager's own potion effect list to get
                                // that list's index.
                                var potionEffect = EffectManager.GetEffects().First(o => BalancingValues.GetModifiedEffectData(o).RealIndex == offer.TypeIndex.Value);
                                var localPotionEffect = potionEffects.First(o => o.GetType() == potionEffect.GetType());
                                var localEffectIndex = potionEffects.IndexOf(localPotionEffect);
                                // Init runs in the spawn callback, so the potion carries both
                                // indices before it is claimed.
                                Runner.Spawn(potionToClone, Vector3.zero, Quaternion.identity, null, (_, no) =>
                                {
                                    no.GetComponent<Potion>().Init(localEffectIndex, EffectManager.GetEffectIndex(potionEffect));
                                }).Rpc_ClaimItem(localPlayer.Ref);
                                break;
                            case MerchantOffer.MerchantOfferType.ImmediateEffect:
                                var effect = EffectManager.GetEffect(offer.TypeIndex.Value);
                                var duration = Traverse.Create(effect).Field("duration").GetValue<float>();
                                // The bought effect is applied at strength 0.75 and announced with
                                // an RPC and a sound.
                                ApplyEffectToPlayer(localPlayer, effect, Runner, 0.75f);
                                Rpc_Effect_On_Player(Runner, Index, (int)EffectOnPlayer.FlashScreenBlue);
                                GameManager.Rpc_BroadcastFollowSound(Runner, "SUCCESS_SHOT", localPlayer.transform.position, 15.0f, 0.5f);
                                break;
                            case MerchantOffer.MerchantOfferType.PriestProtection:
                                ProtectedPriest = true;
                                break;
                            case MerchantOffer.MerchantOfferType.Heal:
                                // Healing restores half of MaxHunger, for example 50 of 100.
                                IncreaseHealth(GameManager.Instance.MaxHunger * 0.5f);
                                break;
                        }

                        // The timer is cleared and a fresh set of offers is generated only after a
                        // delivery succeeds on the server.
                        SecondaryRoleActionTimer = TickTimer.None;
                        GenerateMerchantOffers();
                    }
                }

                // The merchant has no looping animation to stop here. A scavenge of a corpse
                // already scavenged stops its animation before returning.
                if (SecondaryRole == PlayerSecondaryRole.BothScavenger)
                    PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
                else if (SecondaryRole == PlayerSecondaryRole.BothTeleporter || SecondaryRole == PlayerSecondaryRole.BothMedium)
                    PlayerAnimations.SetLoopAnimation("CastingLoop", false);
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, so a failed delivery does not propagate
                // to the caller.
                Plugin.Logger.LogError("SecondaryRoleActionTimerExpired error: " + ex);
            }
        }
    }
}
