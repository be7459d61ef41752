/*
 * Handles a networked request to use a secondary role power that needs a target, taking the acting
 * player's index and a second integer. For most roles that integer is a target player index, but
 * for the Imitator it is a role value and for the Merchant it is an offer index. After the acting
 * player is resolved, only the server applies the game effects: use counters, cooldowns, kills,
 * feeding, teleports, item theft or copying, purchases and timed effects. Every peer that receives
 * the call then plays the acting player's animation. Only the peer whose camera follows the actor
 * shows target flashes. Any exception is caught and logged together with the actor's secondary
 * role.
 */
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewItems;
using LycansNewRoles.NewItems.Accessories;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Static RPC that receives the runner explicitly. It runs on each peer it is delivered to,
        /// so server-only state changes are gated by runner.IsServer, while animations, sounds and
        /// flashes run locally on each peer.
        /// </summary>
        [Rpc]
        public static void Rpc_Activate_Secondary_Role_Power_With_Target(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            // The player is fetched before the existence check, and the null-conditional keeps the
            // controller lookup from throwing when no player has this index. The check on the next
            // branch decides whether anything happens.
            PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
            PlayerController playerController = playerCustom?.PlayerController;

            try
            {
                // For an unknown acting index nothing is applied; the else branch only writes an
                // info log.
                if (PlayerCustomRegistry.HasPlayerWithIndex(playerIndex))
                {
                    // For the Imitator the second argument is not a player index. It is the
                    // numeric value of a PlayerSecondaryRole to copy, so the target lookup below
                    // is skipped by returning early.
                    if (playerCustom.SecondaryRole == PlayerSecondaryRole.BothImitator)
                    {
                        if (runner.IsServer)
                        {
                            // Enum.Parse accepts a numeric string, so 5 becomes "5" and then
                            // (PlayerSecondaryRole)5. A number with no named member still parses
                            // to that raw value rather than failing.
                            var spellEnum = System.Enum.Parse<PlayerSecondaryRole>(targetPlayerIndex.ToString());
                            playerCustom.GiveSecondaryRole(spellEnum);

                            if (spellEnum == PlayerSecondaryRole.BothSherif)
                            {
                                // Written after GiveSecondaryRole so that this count is the value
                                // left once the role switch completes in this call, giving the
                                // copied Sherif exactly one shot.
                                playerCustom.SecondaryRoleFirstRemainingUses = 1;
                            }
                        }

                        // The success sound plays only on the peer whose local player is the
                        // imitator. The return makes sure none of the targeted logic below runs
                        // for this role.
                        if (playerCustom.Ref == PlayerController.Local.Ref)
                        {
                            PlaySuccessSound();
                        }

                        return;
                    }

                    // Both stay null when no player has the target index. The Merchant branch does
                    // not use them, because it reads the second argument as an offer index.
                    PlayerCustom targetPlayer = null;
                    PlayerController targetController = null;

                    if (PlayerCustomRegistry.HasPlayerWithIndex(targetPlayerIndex))
                    {
                        targetPlayer = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);
                        targetController = targetPlayer.PlayerController;
                    }

                    // The Blue Mage flash on the target runs on every receiving peer, before and
                    // independent of the server-only effect application below.
                    if (playerCustom.SecondaryRole == PlayerSecondaryRole.BothBlueMage)
                    {
                        targetPlayer.FlashPlayer(Color.blue);
                    }

                    if (runner.IsServer)
                    {
                        // Reads the private spawnable prefab array from GameManager through
                        // reflection. Only the Forger's copy fallback uses it, to find a prefab of
                        // the same runtime type as the victim's item.
                        var spawnedItems = Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value;

                        switch (playerCustom.SecondaryRole)
                        {
                            case PlayerSecondaryRole.BothMetabolic:
                                // Only a wolf actor with uses left can act. Against a wolf target
                                // the use and cooldown are still spent but the flag is not set.
                                if (playerController.Role != PlayerController.PlayerRole.Wolf || playerCustom.SecondaryRoleFirstRemainingUses <= 0)
                                    return;

                                if (targetController.Role != PlayerController.PlayerRole.Wolf)
                                {
                                    targetPlayer.StarvationDormant = true;
                                }

                                playerCustom.SecondaryRoleFirstRemainingUses -= 1;
                                // The false argument is shared by most branches. Only the Forger's
                                // close-range theft passes true.
                                playerCustom.TriggerSecondaryRolePowerCooldown(runner, false);
                                break;

                            // The Politician only records the target and spends a use. This branch
                            // starts no cooldown, and the local black flash further down is the
                            // only visual feedback.
                            case PlayerSecondaryRole.BothPolitician:
                                if (playerCustom.SecondaryRoleFirstRemainingUses <= 0)
                                    return;

                                // Looks the target up again by the same index, so this returns the
                                // same player as targetPlayer above.
                                var target = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);
                                playerCustom.SecondaryRoleTargetRef = target.Ref;
                                playerCustom.SecondaryRoleFirstRemainingUses -= 1;
                                break;

                            case PlayerSecondaryRole.BothSherif:
                                // Outside real play the Sherif does nothing at all. A wolf shooter
                                // or a petrified target ends the branch before the sound, so no
                                // use is spent and nobody dies.
                                if (!LycansUtility.GameActuallyInPlay) return;
                                PlayerController pc = playerCustom.PlayerController;

                                if (pc.Role == PlayerController.PlayerRole.Wolf || targetPlayer.Petrified)
                                    break;

                                // The shot sound is broadcast before the outcome is decided, so a
                                // hit and a miss sound the same to nearby players.
                                GameManager.Rpc_BroadcastFollowSound(pc.Runner, "SHOT_CLOSE", pc.transform.position, 30, 1f);

                                // A hit is a wolf-role target or any target whose new primary role
                                // is in this list. Every other target counts as a wrong shot.
                                if (targetController.Role == PlayerController.PlayerRole.Wolf ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Traitor ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.VillageIdiot ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Agent ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Spy ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Scientist ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Lover ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Beast ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Mercenary ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Kidnapper ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Cultist ||
                                    targetPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Zombie
                                )
                                {
                                    // The death type is recorded before the kill RPC, so the
                                    // target's stats already carry it when the kill is processed.
                                    // The sheriff is passed as the killer.
                                    targetPlayer.Stats.UpdateDeathType("SHERIF_SUCCESS");
                                    targetController.Rpc_Kill(pc.Ref);
                                    playerCustom.SecondaryRoleFirstRemainingUses -= 1;
                                    playerCustom.TriggerSecondaryRolePowerCooldown(runner, false);
                                    break;
                                }
                                // On a wrong shot the sheriff dies with no killer ref. The use
                                // counter and cooldown are left as they are, because the shooter
                                // is killed.
                                playerCustom.Stats.UpdateDeathType("SHERIF_MISTAKE");
                                pc.Rpc_Kill(PlayerRef.None);
                                break;

                            case PlayerSecondaryRole.BothGambler:
                                // Only non-wolf actors with uses left can gamble.
                                if (playerCustom.SecondaryRoleFirstRemainingUses <= 0 || playerController.IsWolf)
                                    return;

                                // Food given depends on the target. With MaxHunger 100, a wolf
                                // target gets 15 while the beast is active and 50 otherwise, and a
                                // non-wolf target gets 20.
                                if (targetController.IsWolf)
                                {
                                    if (BeastManager.Instance.BeastActive)
                                        targetController.Feed(Mathf.RoundToInt(0.15f * GameManager.Instance.MaxHunger));
                                    else
                                        targetController.Feed(Mathf.RoundToInt(0.5f * GameManager.Instance.MaxHunger));
                                }
                                else
                                {
                                    targetController.Feed(Mathf.RoundToInt(0.2f * GameManager.Instance.MaxHunger));
                                }

                                // Candidates for the swap are every living, in-world player except
                                // the actor and the target. With fewer than three eligible players
                                // the list can be empty; in that case the swap is skipped but the
                                // feeding, use and cooldown still apply.
                                var players = PlayerCustomRegistry
                                    .Where(o => o.Ref != playerController.Ref && o.Ref != targetController.Ref && !o.PlayerController.IsDead && !o.IsOutOfTheWorld)
                                    .ToList();

                                if (players.Count > 0)
                                {
                                    // Grab(1) on the candidate list supplies the single player
                                    // whose place is swapped with the target's.
                                    var personToTeleport = players.Grab(1).First();

                                    // Both teleport targets are built from the transforms as they
                                    // are at this moment, so each player receives the other's
                                    // position and rotation from before this call.
                                    personToTeleport.PlayerController.CharacterMovementHandler.TeleportData = new NetworkTeleportData(targetController.transform.position, targetController.transform.rotation, true);
                                    targetController.CharacterMovementHandler.TeleportData = new NetworkTeleportData(personToTeleport.transform.position, personToTeleport.transform.rotation, true);

                                    // Climbing state is swapped along with position so that each
                                    // player keeps the climbing flag that matches the spot they
                                    // land on.
                                    var playerClimbing = targetController.IsClimbing;
                                    targetController.IsClimbing = personToTeleport.PlayerController.IsClimbing;
                                    personToTeleport.PlayerController.IsClimbing = playerClimbing;

                                    GameManager.Rpc_BroadcastFollowSound(runner, "TELEPORT_END", personToTeleport.transform.position, 20f, 1f);
                                    GameManager.Rpc_BroadcastFollowSound(runner, "TELEPORT_END", targetController.transform.position, 20f, 1f);
                                }

                                playerCustom.SecondaryRoleFirstRemainingUses -= 1;
                                playerCustom.TriggerSecondaryRolePowerCooldown(runner, false);
                                break;

                            case PlayerSecondaryRole.BothMedium:
                                if (playerCustom.SecondaryRoleFirstRemainingUses <= 0)
                                    return;

                                // A new cast starts only when no action timer is running. A repeat
                                // request during a cast changes nothing, and this branch spends no
                                // use, which leaves that to whatever handles the finished timer.
                                if (!playerCustom.SecondaryRoleActionTimer.IsRunning)
                                {
                                    playerCustom.SecondaryRoleTargetRef = targetPlayer.Ref;
                                    // The cast length comes from the balancing table for the
                                    // Medium. The actor is stopped and set to crouch for the
                                    // duration, and the movement animation is disabled.
                                    playerCustom.SecondaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, (float)BalancingValues.GetCastTimeForSecondaryRole(PlayerSecondaryRole.BothMedium).Value);
                                    playerCustom.PlayerController.MovementAction = Effect.ActionType.Stop;
                                    playerCustom.PlayerController.UpdateAnimation(Animator.StringToHash("Crouching"), true);
                                    playerCustom.PlayerController.CanMoveAnimation = false;
                                }
                                break;

                            case PlayerSecondaryRole.BothScavenger:
                                if (playerCustom.SecondaryRoleFirstRemainingUses <= 0)
                                    return;

                                // Same start-once rule as the Medium. The actor's movement
                                // animation is disabled, but MovementAction and the crouch
                                // animation are left unchanged.
                                if (!playerCustom.SecondaryRoleActionTimer.IsRunning)
                                {
                                    playerCustom.SecondaryRoleTargetRef = targetPlayer.Ref;
                                    playerCustom.SecondaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, (float)BalancingValues.GetCastTimeForSecondaryRole(PlayerSecondaryRole.BothScavenger).Value);
                                    playerCustom.PlayerController.CanMoveAnimation = false;
                                }
                                break;

                            case PlayerSecondaryRole.BothBlueMage:
                                if (playerCustom.SecondaryRoleFirstRemainingUses <= 0)
                                    return;

                                // SecondaryRoleUniqueInt is used as the effect index for the Blue
                                // Mage, so the stored value selects which effect is applied to the
                                // target at strength 1.
                                var effect = EffectManager.GetEffect(playerCustom.SecondaryRoleUniqueInt);
                                ApplyEffectToPlayer(targetController, effect, runner, 1f);
                                Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashScreenBlue);
                                GameManager.Rpc_BroadcastFollowSound(runner, "SUCCESS_SHOT", targetController.transform.position, 15, 0.5f);
                                playerCustom.SecondaryRoleFirstRemainingUses -= 1;
                                playerCustom.TriggerSecondaryRolePowerCooldown(runner, false);
                                break;

                            case PlayerSecondaryRole.BothForger:
                                // Nothing happens if the target holds no item, if that item's
                                // trigger or animation timer is running, or if the actor cannot
                                // see the item.
                                if (targetController.Item == null ||
                                    targetController.Item.TriggerTimer.IsRunning ||
                                    targetController.Item.AnimationTimer.IsRunning ||
                                    !PlayerHeldItemComponent.CanSeeItem(playerCustom, targetController.Item))
                                    return;

                                // The actor's held item is destroyed first unless the actor wears
                                // a backpack whose ItemInside is null. In that case the held item
                                // is kept.
                                if (playerController.Item != null && (!(playerCustom.Accessory is AccessoryBackpack) || (playerCustom.Accessory as AccessoryBackpack).ItemInside != null))
                                {
                                    ItemCustom.DisableInventorScrap(playerController.Item);
                                    playerController.Item.DestroyItem();
                                }

                                var victimItem = targetController.Item;

                                // Within 3 units the real item is taken from the target. Otherwise
                                // a fresh copy of the same kind is spawned for the actor and the
                                // target keeps the original.
                                if (Vector3.Distance(playerController.transform.position, targetController.transform.position) < 3)
                                {
                                    // The owner is cleared on the backing fields between copying
                                    // state out and copying it back, so the cleared owner is
                                    // written into the networked state. Input authority is dropped
                                    // before the actor claims the item.
                                    victimItem.CopyStateToBackingFields();
                                    
                                    Traverse.Create(victimItem).Field("_Owner").SetValue(PlayerRef.None);

                                    victimItem.CopyBackingFieldsToState(true);
                                    victimItem.Object.AssignInputAuthority(PlayerRef.None);
                                    targetController.Item = null;
                                    victimItem.Rpc_ClaimItem(playerController.Ref);

                                    playerCustom.SecondaryRoleFirstRemainingUses -= 1;
                                    // Only this theft passes true to the cooldown call. The copy
                                    // path below passes false.
                                    playerCustom.TriggerSecondaryRolePowerCooldown(runner, true);
                                }
                                else
                                {
                                    if (victimItem is Potion)
                                    {
                                        var potionPrefab = Traverse.Create(GameManager.Instance).Field<Potion>("potionPrefab").Value;
                                        var potionColors = Traverse.Create(typeof(Potion)).Field<Color[]>("PotionColors").Value;

                                        var potion = victimItem as Potion;
                                        var potionEffect = EffectManager.GetEffect(potion.EffectIndex);

                                        // A potion whose colour index is the last entry of the
                                        // colour table is copied with that same last index and the
                                        // effect's index.
                                        if (potion.ColorIndex == potionColors.Length - 1)
                                        {
                                            runner.Spawn(potionPrefab, position: Vector3.zero, rotation: Quaternion.identity, onBeforeSpawned: (_, no) => {
                                                no.GetComponent<Potion>().Init(potionColors.Length - 1, EffectManager.GetEffectIndex(potionEffect));
                                            }).Rpc_ClaimItem(playerController.Ref);
                                        }
                                        else
                                        {
                                            // For any other potion, the first entry in the private
                                            // potion effect list with the same runtime type is
                                            // located. Its position becomes the copy's first Init
                                            // argument, so a matching effect at position 2 yields
                                            // Init(2, original EffectIndex).
                                            var potionEffects = Traverse.Create(GameManager.Instance).Field<List<Effect>>("_potionEffects").Value;
                                            // First throws when the list has no effect of that
                                            // type. The exception reaches the outer catch, which
                                            // logs it, and no copy is spawned.
                                            var item = potionEffects.First(o => o.GetType() == potionEffect.GetType());

                                            var localEffectIndex = potionEffects.IndexOf(item);
                                            runner.Spawn(potionPrefab, position: Vector3.zero, rotation: Quaternion.identity, onBeforeSpawned: (_, no) => {
                                                no.GetComponent<Potion>().Init(localEffectIndex, potion.EffectIndex);
                                            }).Rpc_ClaimItem(playerController.Ref);
                                        }
                                    }
                                    else if (victimItem is BulletItem)
                                    {
                                        var bulletPrefab = Traverse.Create(GameManager.Instance).Field<BulletItem>("bulletPrefab").Value;

                                        // A bullet is copied as a fresh instance of the bullet
                                        // prefab with no extra setup before it is spawned.
                                        runner.Spawn(bulletPrefab, Vector3.zero, Quaternion.identity, onBeforeSpawned: (_, no) => {}).Rpc_ClaimItem(playerController.Ref);
                                    }
                                    else
                                    {
                                        // Any other item is copied from the first spawnable prefab
                                        // of the same runtime type. If there is no such prefab,
                                        // First throws into the outer catch.
                                        var itemPrefab = spawnedItems.First(o => o.GetType() == victimItem.GetType());
                                        var spawnedItem = ItemUtility.SpawnItem(itemPrefab, Vector3.zero, Quaternion.identity, runner);
                                        spawnedItem.Rpc_ClaimItem(playerController.Ref);

                                        // For a magic scroll the effect index is copied onto the
                                        // new item after it is spawned and claimed.
                                        if (spawnedItem is MagicScrollItem)
                                        {
                                            (spawnedItem as MagicScrollItem).EffectIndex = (victimItem as MagicScrollItem).EffectIndex;
                                        }
                                    }

                                    playerCustom.SecondaryRoleFirstRemainingUses -= 1;
                                    playerCustom.TriggerSecondaryRolePowerCooldown(runner, false);
                                }

                                break;

                            case PlayerSecondaryRole.BothMerchant:
                                if (!LycansUtility.GameActuallyInPlay) return;

                                // For the Merchant the second argument is an offer index in the
                                // actor's current offers. An index not present throws from First
                                // and is logged.
                                var selectedOffer = playerCustom.CurrentMerchantOffers.First(o => o.Index == targetPlayerIndex);

                                // SecondaryRoleUniqueInt works as the merchant's balance. With 10
                                // held and a price of 4 the purchase goes through, leaving 6 and
                                // starting a 5 second delivery timer. With 3 held, nothing
                                // changes.
                                if (playerCustom.SecondaryRoleUniqueInt < selectedOffer.Price)
                                    break;

                                playerCustom.MerchantDeliveryOfferIndex = selectedOffer.Index;
                                playerCustom.SecondaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 5f);
                                playerCustom.SecondaryRoleUniqueInt -= selectedOffer.Price;
                                break;

                            case PlayerSecondaryRole.BothTinkerer:
                                // The Tinkerer needs real play, uses left and an equipped
                                // accessory. The effect depends on the accessory type, not on the
                                // role.
                                if (!(LycansUtility.GameActuallyInPlay && playerCustom.SecondaryRoleFirstRemainingUses > 0) || playerCustom.Accessory == null)
                                    return;

                                switch (playerCustom.Accessory)
                                {
                                    case AccessoryBoots _:
                                        // Wolves stay invisible longer: 6 seconds against 3 for
                                        // others.
                                        float invisibilityTime = targetController.IsWolf ? 6 : 3;
                                        var invisibilityEffect = EffectManager.GetEffects().First(o => o is InvisibilityEffect);

                                        ApplyEffectToPlayer(targetController, invisibilityEffect, runner, 1f, invisibilityTime);
                                        Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashScreenBlue);
                                        Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashPlayerBlue);
                                        GameManager.Rpc_BroadcastFollowSound(runner, "SUCCESS_SHOT", targetController.transform.position, 15, 0.5f);
                                        break;

                                    case AccessoryHorn _:
                                        // Healing is scaled from MaxHunger, so with MaxHunger 100
                                        // the target gains 25.
                                        targetPlayer.IncreaseHealth(0.25f * GameManager.Instance.MaxHunger);
                                        break;

                                    case AccessoryRing _:
                                        // The speed effect lasts 10 seconds on a wolf and 20 on
                                        // anyone else.
                                        float fastWaterWalkTime = targetController.IsWolf ? 10 : 20;
                                        var fastWaterWalkEffect = EffectManager.GetEffects().First(o => o is SpeedEffect);

                                        ApplyEffectToPlayer(targetController, fastWaterWalkEffect, runner, 1f, fastWaterWalkTime);
                                        Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashScreenBlue);
                                        Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashPlayerBlue);
                                        GameManager.Rpc_BroadcastFollowSound(runner, "SUCCESS_SHOT", targetController.transform.position, 15, 0.5f);
                                        break;

                                    case AccessoryMagnifier _:
                                        // Blindness is applied by effect type name and lasts 3
                                        // seconds on a wolf and 6 on anyone else.
                                        float blindTime = targetController.IsWolf ? 3 : 6;

                                        ApplyEffectToPlayer(targetController, "LycansNewRoles.EffectBlind", runner, 1f, blindTime);
                                        Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashScreenBlue);
                                        Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashPlayerBlue);
                                        GameManager.Rpc_BroadcastFollowSound(runner, "SUCCESS_SHOT", targetController.transform.position, 15, 0.5f);
                                        break;

                                    case AccessoryCrystalBall _:
                                        // Both outcomes of the condition are 45, so every target
                                        // gets 45 seconds of night vision.
                                        float seerTime = targetController.IsWolf ? 45 : 45;
                                        var seerEffect = EffectManager.GetEffects().First(o => o is NightVision);
                                    
                                        ApplyEffectToPlayer(targetController, seerEffect, runner, 1f, seerTime);
                                        Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashScreenBlue);
                                        Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashPlayerBlue);
                                        GameManager.Rpc_BroadcastFollowSound(runner, "SUCCESS_SHOT", targetController.transform.position, 15, 0.5f);
                                        break;

                                    case AccessoryBackpack _:
                                        // The backpack gives a random item to the actor rather
                                        // than the target.
                                        playerCustom.GiveRandomItem();
                                        break;

                                    case AccessorySpellbook _:
                                        // Picks one positive effect that is enabled in the potion
                                        // availability config and applies it at strength 0.75.
                                        var randomEffect = EffectManager.GetEffects()
                                            .Where(o => Plugin.CustomConfig.PotionsAvailability[o.GetTranslateKey()] && o.GetEffectType() == Effect.EffectType.Positive)
                                            .ToList()
                                            .Grab(1)
                                            .First();

                                        ApplyEffectToPlayer(targetController, randomEffect, runner, 0.75f);
                                        Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashScreenBlue);
                                        Rpc_Effect_On_Player(runner, targetPlayer.Index, (int)EffectOnPlayer.FlashPlayerBlue);
                                        GameManager.Rpc_BroadcastFollowSound(runner, "SUCCESS_SHOT", targetController.transform.position, 15, 0.5f);
                                        break;
                                }

                                // A use and cooldown are spent for any accessory, including an
                                // accessory type that matches none of the cases above.
                                playerCustom.SecondaryRoleFirstRemainingUses -= 1;
                                playerCustom.TriggerSecondaryRolePowerCooldown(runner, false);
                                break;
                        }
                    }
                    
                    // Every receiving peer plays the actor's animation here. On the server, a
                    // branch above that returns early skips this step, but other peers, which
                    // never enter that switch, still play it.
                    switch (playerCustom.SecondaryRole)
                    {
                        case PlayerSecondaryRole.BothGambler:
                        case PlayerSecondaryRole.BothBlueMage:
                            playerCustom.PlayerAnimations.PlayNonLoopAnimation("HumanM@MagicAttackDirect1H01_R");
                            break;

                        case PlayerSecondaryRole.BothScavenger:
                            playerCustom.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", true);
                            break;

                        // The Teleporter only has an animation in this method; no server effect
                        // for it appears above.
                        case PlayerSecondaryRole.BothTeleporter:
                        case PlayerSecondaryRole.BothMedium:
                            playerCustom.PlayerAnimations.SetLoopAnimation("CastingLoop", true);
                            break;
                        
                        case PlayerSecondaryRole.BothMerchant:
                            playerCustom.PlayerAnimations.PlayNonLoopAnimation("HumanM@MagicAttackCall1H01_L");
                            break;

                        case PlayerSecondaryRole.BothTinkerer:
                            // The Tinkerer's gesture depends on the accessory. Boots match no case
                            // and get no animation.
                            switch (playerCustom.Accessory)
                            {
                                case AccessoryHorn _:
                                case AccessoryCrystalBall _:
                                case AccessoryBackpack _:
                                case AccessorySpellbook _:
                                    playerCustom.PlayerAnimations.PlayNonLoopAnimation("HumanM@MagicAttackCall1H01_L");
                                    break;

                                case AccessoryRing _:
                                case AccessoryMagnifier _:
                                    playerCustom.PlayerAnimations.PlayNonLoopAnimation("HumanM@MagicAttackDirect1H01_R");
                                    break;
                            }
                            break;
                    }
                
                    // Target flashes are shown only on the peer whose camera currently follows the
                    // actor, so only that view sees who was targeted.
                    if (PlayerController.Local.LocalCameraHandler.PovPlayer.Ref == playerController.Ref)
                    {
                        switch (playerCustom.SecondaryRole)
                        {
                            case PlayerSecondaryRole.BothMetabolic:
                                targetPlayer.FlashPlayer(Color.red);
                                break;
                            
                            case PlayerSecondaryRole.BothPolitician:
                                targetPlayer.FlashPlayer(Color.black);
                                break;
                        }
                    }
                }
                else
                {
                    Plugin.Logger.LogInfo("Does not have player index");
                }
            }
            catch (System.Exception e)
            {
                // The handler logs every exception together with the actor's secondary role rather
                // than letting it propagate out of the RPC.
                Plugin.Logger.LogError("Rpc_Activate_Secondary_Role_Power_With_Target error: " + e + ", secondary role: " + playerCustom.SecondaryRole);
            }
        }
    }
}
