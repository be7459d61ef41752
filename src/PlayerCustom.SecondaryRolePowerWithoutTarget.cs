/*
 * Runs a player's secondary-role power that needs no target, addressed by player index. On the
 * server, a switch on the secondary role changes networked state: it checks and spends
 * SecondaryRoleFirstRemainingUses, starts the cooldown, and applies effects, spawns items, sets
 * teleports or toggles SecondaryRolePowerActive. Every instance that runs the method then plays a
 * role-specific animation. If the local camera is viewing the caster, it also plays a local
 * highlight. A return inside the server switch exits the whole method, so a refused activation
 * also skips the animation and highlight, and any exception is logged instead of thrown.
 */
using UnityEngine;
using Fusion;
using System;
using System.Linq;
using HarmonyLib;
using LycansNewRoles.NewEffects;
using LycansNewRoles.NewItems;
using LycansNewRoles.NewItems.Accessories;
using System.Collections.Generic;

namespace LycansNewRoles
{               
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Static RPC that carries an int index instead of an object reference; each instance that
        /// runs it resolves the caster through PlayerCustomRegistry.
        /// </summary>
        [Rpc()]
        public static void Rpc_Activate_Secondary_Role_Power_Without_Target(NetworkRunner runner, int playerIndex)
        {
            // One try covers every branch, so a throwing lookup such as First() with no match ends
            // the activation and is logged by the catch below.
            try
            {
                PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(playerIndex);
                PlayerController customPlayerController = customPlayer.PlayerController;
                // A player out of the world gets nothing: no state change, no animation and no
                // local flash.
                if (customPlayer.IsOutOfTheWorld)
                {
                    return;
                }
                // Only the server changes uses, cooldowns, items and effects; other instances go
                // straight to the visual section below.
                if (runner.IsServer)
                {
                    // Most cases return early when SecondaryRoleFirstRemainingUses is zero or
                    // below; that return leaves the whole method, not just the switch.
                    switch (customPlayer.SecondaryRole)
                    {
                        // Alcoholic trades the held item for a potion carrying a randomly drawn
                        // potion effect.
                        case PlayerSecondaryRole.BothAlcoholic:
                            if (customPlayer.SecondaryRoleFirstRemainingUses <= 0)
                            {
                                return;
                            }
                            // Without a held item, or while already holding a potion, it returns
                            // before any use is spent.
                            if (customPlayerController.Item == null || customPlayerController.Item is global::Potion)
                            {
                                return;
                            }
                            // Reads GameManager's private _potionEffects list by field name
                            // through Harmony's Traverse reflection.
                            List<global::Effect> potionEffects = Traverse.Create(GameManager.Instance).Field<List<global::Effect>>("_potionEffects").Value;
                            // When this yields null, nothing is replaced, yet the use and cooldown
                            // below are still spent.
                            global::Effect randomEffect = potionEffects.Grab(1).FirstOrDefault();
                            if (randomEffect != null)
                            {
                                // The held item goes through DisableInventorScrap before
                                // DestroyItem; the Engineer and Scribe cases use the same order.
                                ItemCustom.DisableInventorScrap(customPlayerController.Item);
                                customPlayerController.Item.DestroyItem();
                                global::Potion potion = Traverse.Create(GameManager.Instance).Field<global::Potion>("potionPrefab").Value;
                                // Maps the drawn effect to EffectManager's registered instance of
                                // the same type, then finds its position in GameManager's potion
                                // list; the potion's Init receives both indexes.
                                global::Effect potionEffect = EffectManager.GetEffects().First(o => o.GetType() == randomEffect.GetType());
                                int localEffectIndex = potionEffects.FindIndex(o => o.GetType() == potionEffect.GetType());
                                // onBeforeSpawned initialises the potion before it enters the
                                // network, then the spawned potion is claimed by the caster.
                                runner.Spawn(potion, Vector3.zero, Quaternion.identity, onBeforeSpawned: (_, no) =>
                                {
                                    no.GetComponent<global::Potion>().Init(localEffectIndex, EffectManager.GetEffectIndex(potionEffect));
                                }).Rpc_ClaimItem(customPlayerController.Ref);
                            }
                            customPlayer.SecondaryRoleFirstRemainingUses--;
                            customPlayer.TriggerSecondaryRolePowerCooldown(runner);
                            break;
                        // Infected: a wolf affects nearby victims, while a non-wolf cleanses its
                        // own effects; both paths spend one use.
                        case PlayerSecondaryRole.BothInfected:
                            if (customPlayer.SecondaryRoleFirstRemainingUses <= 0)
                            {
                                return;
                            }
                            if (customPlayer.PlayerController.IsWolf)
                            {
                                foreach (PlayerCustom otherCustomPlayer in PlayerCustomRegistry.AllPlayers)
                                {
                                    // Targets only living, non-dying non-wolves; other wolves and
                                    // the dead are skipped.
                                    if (!otherCustomPlayer.PlayerController.IsWolf && !otherCustomPlayer.PlayerController.IsDead && !otherCustomPlayer.Dying)
                                    {
                                        float distance = Vector3.Distance(customPlayerController.transform.position, otherCustomPlayer.PlayerController.transform.position);
                                        // Strict comparison: a player exactly 30 units away is not
                                        // affected.
                                        if (distance < 30f)
                                        {
                                            // Looked up again for each target; First() throws if
                                            // no FlatulenceEffect is registered.
                                            global::Effect flatulenceEffect = EffectManager.GetEffects().First(o => o is FlatulenceEffect);
                                            ApplyEffectToPlayer(otherCustomPlayer.PlayerController, flatulenceEffect, runner, 0.1f);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Iterates a ToList copy because RemoveEffect changes
                                // ActiveEffects while the loop runs.
                                foreach (NetworkId effectId in customPlayer.PlayerController.PlayerEffectManager.ActiveEffects.ToList())
                                {
                                    global::Effect effect = customPlayer.Runner.TryGetNetworkedBehaviourFromNetworkedObjectRef<global::Effect>(effectId);
                                    // Only effects of type Both are candidates. Custom ones go
                                    // only when CanBeDispelled, and built-in ones only when they
                                    // are one of the three listed types.
                                    if (effect.GetEffectType() != Effect.EffectType.Both) continue;
                                    if (effect is NewEffects.CustomEffect customEffect)
                                    {
                                        if (customEffect.CanBeDispelled)
                                        {
                                            customPlayer.PlayerController.PlayerEffectManager.RemoveEffect(effectId);
                                        }
                                    }
                                    else if (effect is ParanoiaEffect || effect is GlowingEffect || effect is FlatulenceEffect)
                                    {
                                        customPlayer.PlayerController.PlayerEffectManager.RemoveEffect(effectId);
                                    }
                                }

                                // Sends the blue screen flash to the caster by index once the
                                // cleanse is done.
                                Rpc_Effect_On_Player(runner, customPlayer.Index, (int)EffectOnPlayer.FlashScreenBlue);
                            }
                            // Spent even when a wolf finds nobody within range.
                            customPlayer.SecondaryRoleFirstRemainingUses--;
                            customPlayer.TriggerSecondaryRolePowerCooldown(runner);
                            break;
                        // Sprinter: the wolf branch costs a use and starts the cooldown. The human
                        // branch costs neither, but needs enough hunger and no sprint already
                        // running.
                        case PlayerSecondaryRole.BothSprinter:
                            if (customPlayerController.IsWolf)
                            {
                                if (customPlayer.SecondaryRoleFirstRemainingUses <= 0)
                                {
                                    return;
                                }
                                ApplyEffectToPlayer(customPlayerController, "LycansNewRoles.EffectChasing", runner, 1f);
                                customPlayer.SecondaryRoleFirstRemainingUses--;
                                customPlayer.TriggerSecondaryRolePowerCooldown(runner);
                            }
                            else
                            {
                                // Needs Hunger of at least half the maximum; with MaxHunger 100, a
                                // Hunger of 50 qualifies and 49 does not.
                                if (customPlayerController.Hunger >= (GameManager.Instance.MaxHunger * 0.5f) && !customPlayer.Sprinting)
                                {
                                    ApplyEffectToPlayer(customPlayerController, "LycansNewRoles.EffectSprinting", runner, 1f);
                                }
                            }
                            break;
                        // Teleporter works in two steps. The first press stores a beacon and
                        // spends nothing; the next press starts the cast and spends a use. The
                        // uses check still guards both presses.
                        case PlayerSecondaryRole.BothTeleporter:
                            if (customPlayer.SecondaryRoleFirstRemainingUses <= 0)
                            {
                                return;
                            }
                            if (customPlayer.SecondaryRoleTeleportData.IsNone)
                            {
                                // A beacon is not placed while climbing, and the press is silently
                                // ignored.
                                if (!customPlayerController.IsClimbing)
                                {
                                    customPlayer.SecondaryRoleTeleportData = new NetworkTeleportData(customPlayerController.transform.position,
                                    customPlayerController.transform.rotation, true);
                                    // This runs on the server, so the message shows only when the
                                    // server's own player is the caster.
                                    if (customPlayer.PlayerController.HasInputAuthority)
                                    {
                                        UIManager.ShowRedCenterMessage("NALES_UI_BEACON_PLACED", 0.35f, 3f);
                                    }
                                }
                            }
                            else
                            {
                                // The beacon stays stored. This step only starts
                                // SecondaryRoleActionTimer for the cast time and stops movement
                                // animation and aiming.
                                customPlayer.SecondaryRoleActionTimer = TickTimer.CreateFromSeconds(customPlayerController.Runner, (float)customPlayer.SecondaryRolePowerCastTime);
                                customPlayerController.CanMoveAnimation = false;
                                customPlayerController.IsAiming = false;
                                customPlayer.SecondaryRoleFirstRemainingUses--;
                                customPlayer.TriggerSecondaryRolePowerCooldown(runner);
                            }
                            break;
                        // Illusionist: a wolf gives the illusion effect to every non-wolf, and a
                        // non-wolf blinds every wolf.
                        case PlayerSecondaryRole.BothIllusionist:
                            if (customPlayer.SecondaryRoleFirstRemainingUses <= 0)
                            {
                                return;
                            }
                            if (customPlayerController.Role == PlayerController.PlayerRole.Wolf)
                            {
                                // The lambda's return skips only that player, not the method.
                                PlayerRegistry.ForEach(p => {
                                    if (p == null || p.IsWolf)
                                    {
                                        return;
                                    }
                                    ApplyEffectToPlayer(p, "LycansNewRoles.EffectIllusion", runner, 1f);
                                });
                            }
                            else
                            {
                                PlayerRegistry.ForEach(p => {
                                    if (p == null || !p.IsWolf)
                                    {
                                        return;
                                    }
                                    ApplyEffectToPlayer(p, "LycansNewRoles.EffectBlind", runner, 1f);
                                });
                            }
                            customPlayer.SecondaryRoleFirstRemainingUses--;
                            customPlayer.TriggerSecondaryRolePowerCooldown(runner);
                            break;
                        // Sheriff only acts for wolves, who gain resistance; non-wolves get
                        // nothing and spend nothing.
                        case PlayerSecondaryRole.BothSherif:
                            if (customPlayerController.Role == PlayerController.PlayerRole.Wolf)
                            {
                                ApplyEffectToPlayer(customPlayerController, "LycansNewRoles.EffectResistance", runner, 1f);
                                customPlayer.SecondaryRoleFirstRemainingUses--;
                                customPlayer.TriggerSecondaryRolePowerCooldown(runner);
                            }
                            break;
                        // Gambler is wolf-only and swaps places with a random living, in-world
                        // player other than the caster.
                        case PlayerSecondaryRole.BothGambler:
                            if (customPlayer.SecondaryRoleFirstRemainingUses <= 0 || !customPlayerController.IsWolf)
                            {
                                return;
                            }
                            var activeOtherAlivePlayers = PlayerCustomRegistry.Where(o => o.Ref != customPlayerController.Ref && !o.PlayerController.IsDead && !o.IsOutOfTheWorld)
                                .ToList();
                            if (activeOtherAlivePlayers.Count > 0)
                            {
                                PlayerCustom randomPlayer = activeOtherAlivePlayers.Grab(1)
                                    .First();
                                // Both teleports are built from transforms read in this same step,
                                // so the two players trade positions and rotations.
                                customPlayerController.CharacterMovementHandler.TeleportData = new NetworkTeleportData(
                                    randomPlayer.transform.position, randomPlayer.transform.rotation, true);
                                randomPlayer.PlayerController.CharacterMovementHandler.TeleportData = new NetworkTeleportData(
                                    customPlayerController.transform.position, customPlayerController.transform.rotation, true);

                                // Climbing state is swapped too, so each player takes the other's
                                // climbing status with the new spot.
                                NetworkBool targetIsClimbing = customPlayerController.IsClimbing;
                                customPlayerController.IsClimbing = randomPlayer.PlayerController.IsClimbing;
                                randomPlayer.PlayerController.IsClimbing = targetIsClimbing;
                                // Plays the teleport sound at each of the two positions, with
                                // radius 20.
                                GameManager.Rpc_BroadcastFollowSound(runner, "TELEPORT_END", customPlayerController.transform.position, 20f);
                                GameManager.Rpc_BroadcastFollowSound(runner, "TELEPORT_END", randomPlayer.transform.position, 20f);
                            }

                            // Spent even when no other player qualified and nobody moved.
                            customPlayer.SecondaryRoleFirstRemainingUses--;
                            customPlayer.TriggerSecondaryRolePowerCooldown(runner);
                            break;
                        // Engineer replaces the held item with a random enabled gadget of a listed
                        // type.
                        case PlayerSecondaryRole.BothEngineer:
                            if (customPlayer.SecondaryRoleFirstRemainingUses <= 0)
                            {
                                return;
                            }
                            Item[] allItems = Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value;
                            // Keeps only spawnable prefabs switched on in GadgetsAvailability,
                            // keyed by each item's translate key.
                            List<Item> limitedItems = allItems.Where(o => Plugin.CustomConfig.GadgetsAvailability[ItemUtility.ItemToTranslateKey(o)])
                                .ToList();
                            if (limitedItems.Count == 0)
                            {
                                return;
                            }
                            // Limits the pick to the listed gadget types, and excludes the type
                            // already held so the roll always changes the item.
                            Item randomLimitedItem = limitedItems.Where(o => (o is LockItem || o is TrapItem || o is SmokeItem || o is SpyglassItem || o is PhasingDiamondItem ||
                                                                            o is GrenadeItem || o is SleepingGasItem || o is MolotovItem || o is RadarItem) && (customPlayerController.Item == null || customPlayerController.Item.GetType() != o.GetType()))
                                .ToList()
                                .Grab(1)
                                .First();
                            // The held item is destroyed unless the caster wears a backpack whose
                            // ItemInside is null; only in that case is it kept.
                            if (customPlayerController.Item != null && (!(customPlayer.Accessory is AccessoryBackpack) || (customPlayer.Accessory as AccessoryBackpack).ItemInside != null))
                            {
                                ItemCustom.DisableInventorScrap(customPlayerController.Item);
                                customPlayerController.Item.DestroyItem();
                            }
                            Item newItem = ItemUtility.SpawnItem(randomLimitedItem, Vector3.zero, Quaternion.identity, runner);
                            newItem.Rpc_ClaimItem(customPlayerController.Ref);
                            customPlayer.SecondaryRoleFirstRemainingUses--;
                            customPlayer.TriggerSecondaryRolePowerCooldown(runner);
                            break;
                        // Astral, like Actor below, is a toggle. Turning it on is free. Turning it
                        // off spends a use and starts the cooldown, and it works even at zero uses
                        // so the power can always be ended.
                        case PlayerSecondaryRole.BothAstral:
                            if (customPlayer.SecondaryRolePowerActive == false && customPlayer.SecondaryRoleFirstRemainingUses <= 0)
                            {
                                return;
                            }
                            if (customPlayer.SecondaryRolePowerActive == true)
                            {
                                customPlayer.SecondaryRoleFirstRemainingUses--;
                                customPlayer.TriggerSecondaryRolePowerCooldown(runner);
                                customPlayer.SecondaryRolePowerActive = false;
                            }
                            else
                            {
                                customPlayer.SecondaryRolePowerActive = true;
                            }
                            break;
                        case PlayerSecondaryRole.BothActor:
                            if (customPlayer.SecondaryRolePowerActive == false && customPlayer.SecondaryRoleFirstRemainingUses <= 0)
                            {
                                return;
                            }
                            if (customPlayer.SecondaryRolePowerActive == true)
                            {
                                customPlayer.SecondaryRoleFirstRemainingUses--;
                                customPlayer.TriggerSecondaryRolePowerCooldown(runner);
                                customPlayer.SecondaryRolePowerActive = false;
                            }
                            else
                            {
                                customPlayer.SecondaryRolePowerActive = true;
                            }
                            break;
                        // Scribe either grants a magic scroll or re-rolls the scroll already held.
                        case PlayerSecondaryRole.BothScribe:
                            if (customPlayer.SecondaryRoleFirstRemainingUses <= 0)
                            {
                                return;
                            }
                            // Spent before the prefab lookup, so returning when no scroll prefab
                            // exists still costs a use.
                            customPlayer.SecondaryRoleFirstRemainingUses--;
                            if (customPlayerController.Item == null || !(customPlayerController.Item is MagicScrollItem))
                            {
                                Item scrollItem = Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value
                                    .FirstOrDefault(o => o is MagicScrollItem);
                                if (scrollItem == null)
                                {
                                    return;
                                }
                                // Same keep-or-destroy rule for the held item as in the Engineer
                                // case.
                                if (customPlayerController.Item != null && (!(customPlayer.Accessory is AccessoryBackpack) || (customPlayer.Accessory as AccessoryBackpack).ItemInside != null))
                                {
                                    ItemCustom.DisableInventorScrap(customPlayerController.Item);
                                    customPlayerController.Item.DestroyItem();
                                }
                                Item newScrollItem = ItemUtility.SpawnItem(scrollItem, Vector3.zero, Quaternion.identity, runner);
                                newScrollItem.Rpc_ClaimItem(customPlayerController.Ref);
                                customPlayer.TriggerSecondaryRolePowerCooldown(runner);
                            }
                            else
                            {
                                (customPlayerController.Item as MagicScrollItem).RandomizeEffect();
                                // The re-roll path passes true as the cooldown's second argument,
                                // unlike the grant path above.
                                customPlayer.TriggerSecondaryRolePowerCooldown(runner, true);
                            }
                            break;
                        // Carabineer only flips aiming; it has no use counter and no cooldown.
                        case PlayerSecondaryRole.BothCarabineer:
                            customPlayerController.IsAiming = !customPlayerController.IsAiming;
                            break;
                        // Merchant pays 3 from SecondaryRoleUniqueInt to regenerate offers: 5
                        // becomes 2, and anything below 3 does nothing.
                        case PlayerSecondaryRole.BothMerchant:
                            if (!LycansUtility.GameActuallyInPlay)
                            {
                                return;
                            }
                            if (customPlayer.SecondaryRoleUniqueInt >= 3)
                            {
                                customPlayer.SecondaryRoleUniqueInt -= 3;
                                customPlayer.GenerateMerchantOffers();
                            }
                            break;
                        // Tinkerer needs the InGame state and a nonzero SecondaryRoleUniqueInt,
                        // which is reset to zero after a reroll instead of being decremented.
                        case PlayerSecondaryRole.BothTinkerer:
                            if (GameManager.LocalGameState != GameState.EGameState.InGame || customPlayer.SecondaryRoleUniqueInt == 0)
                            {
                                return;
                            }
                            // Candidates are enabled accessories of a type other than the one
                            // worn, so the new accessory always differs.
                            List<Accessory> limitedAccessories = GameManagerCustom.SpawnableAccessories.Where(o => Plugin.CustomConfig.AccessoriesAvailability[ItemUtility.ItemToTranslateKey(o)] &&
                                (customPlayer.Accessory == null || customPlayer.Accessory.GetType() != o.GetType()))
                                .ToList();
                            if (limitedAccessories.Count == 0)
                            {
                                return;
                            }
                            Accessory randomLimitedAccessory = limitedAccessories.Grab(1)
                                .First();
                            // The old accessory is destroyed before the new one is spawned and
                            // claimed.
                            if (customPlayer.Accessory != null)
                            {
                                customPlayer.Accessory.DestroyItem();
                            }
                            Item accessory = ItemUtility.SpawnItem(randomLimitedAccessory, Vector3.zero, Quaternion.identity, runner);
                            accessory.Rpc_ClaimItem(customPlayerController.Ref);
                            customPlayer.SecondaryRoleUniqueInt = 0;
                            break;
                        // Telepath toggles without uses: turning on applies TelepathyEffect, and
                        // turning off removes the first active TelepathyEffect by its network
                        // object id.
                        case PlayerSecondaryRole.BothTelepath:
                            if (customPlayer.SecondaryRolePowerActive)
                            {
                                customPlayer.SecondaryRolePowerActive = false;
                                global::Effect activeEffect = customPlayerController.PlayerEffectManager.GetActiveEffects()
                                    .FirstOrDefault(o => o is TelepathyEffect);
                                if (activeEffect != null)
                                {
                                    customPlayerController.PlayerEffectManager.RemoveEffect(activeEffect.Object.Id);
                                }
                            }
                            else
                            {
                                customPlayer.SecondaryRolePowerActive = true;
                                ApplyEffectToPlayer(customPlayerController, "LycansNewRoles.EffectTelepathy", runner, 1f);
                            }
                            break;
                    }
                }
                // Runs on each instance that gets this far, server or not. Teleporter starts the
                // casting loop on both the beacon press and the cast press.
                switch (customPlayer.SecondaryRole)
                {
                    case PlayerSecondaryRole.BothTeleporter:
                        customPlayer.PlayerAnimations.SetLoopAnimation("CastingLoop", true);
                        break;
                    case PlayerSecondaryRole.BothInfected:
                        customPlayer.PlayerAnimations.PlayNonLoopAnimation("Buff");
                        break;
                    case PlayerSecondaryRole.BothEngineer:
                    case PlayerSecondaryRole.BothScribe:
                        customPlayer.PlayerAnimations.PlayNonLoopAnimation("HumanM@MagicAttackCall1H01_L");
                        break;
                }

                // Only where the local camera's point-of-view player is the caster.
                if (PlayerController.Local.LocalCameraHandler.PovPlayer.Ref == customPlayerController.Ref)
                {
                    switch (customPlayer.SecondaryRole)
                    {
                        case PlayerSecondaryRole.BothIllusionist:
                            // The server already checked and spent the use above. With one use
                            // left, the server's count is now 0, so without the IsServer test the
                            // host would skip its own flash.
                            if (!runner.IsServer && customPlayer.SecondaryRoleFirstRemainingUses <= 0)
                            {
                                return;
                            }
                            // A non-wolf illusionist sees every wolf flash white on this screen
                            // only.
                            if (customPlayerController.Role != PlayerController.PlayerRole.Wolf)
                            {
                                List<PlayerCustom> wolfPlayers = PlayerCustomRegistry.AllPlayers.Where(o => o.PlayerController.IsWolf)
                                    .ToList();
                                foreach (PlayerCustom wolfPlayer in wolfPlayers)
                                {
                                    wolfPlayer.FlashPlayer(Color.white);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the whole exception, including its stack trace, under the RPC's name.
                Plugin.Logger.LogError("Rpc_Activate_Secondary_Role_Power_Without_Target error: " + e);
            }
        }
    }
}
