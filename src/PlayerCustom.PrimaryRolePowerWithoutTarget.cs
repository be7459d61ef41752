/*
 * Handles a request to fire a player's primary role power when no target is picked. The player is
 * looked up by index, and anyone out of the world is ignored. On the host, a switch on
 * PrimaryRolePower checks each power's own conditions. Depending on the power, it starts
 * PrimaryRoleActionTimer and freezes the movement animation, spends materials and spawns networked
 * objects, toggles NewPrimaryRoleUniqueBool, or applies effects. A second switch on NewPrimaryRole
 * then adds role-specific behaviour. Finally, every instance that runs the RPC starts the
 * Necromancer's casting loop animation, and any exception is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using LycansNewRoles.NewEffects;
using LycansNewRoles.NewItems;
using LycansNewRoles.PowerObjects;
using UnityEngine;

namespace LycansNewRoles;

public partial class PlayerCustom : NetworkBehaviour
{
    /// <summary>
    /// Because the RPC is static, it carries the player as an integer index, and each receiver
    /// turns that index back into a player through PlayerCustomRegistry.
    /// </summary>
    [Rpc]
    public static void Rpc_Activate_Primary_Role_Power_Without_Target(NetworkRunner runner, int playerIndex)
    {
        // Any exception from here on, including one from the lookup below, lands in the catch
        // block at the end and is only logged.
        try
        {
            PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(playerIndex);
            // A player who is out of the world gets nothing at all, not even the Necromancer
            // animation at the end, because this returns from the whole method.
            if (customPlayer.IsOutOfTheWorld)
            {
                return;
            }
            
            // HOST
            if (runner.IsServer)
            {
                // PLAYER
                PlayerController player = customPlayer.PlayerController;
                
                // Many cases guard with return, not break. A failed guard therefore leaves the
                // whole method and also skips the NewPrimaryRole switch and the final animation
                // switch. A break lets both of them run.
                switch (customPlayer.PrimaryRolePower)
                {
                    
                    
                    
                    // Avatar trades hunger for a random item, with no use or material check. With
                    // MaxHunger 100, it works only at hunger 50 or more and each use removes 25.
                    // From 60 the player drops to 35 and must climb back to 50 before using it
                    // again.
                    case PlayerPrimaryRolePower.Avatar:
                        if (customPlayer.PlayerController.Hunger >= 0.5f * GameManager.Instance.MaxHunger)
                        {
                            customPlayer.PlayerController.Hunger -= 0.25f * GameManager.Instance.MaxHunger;
                            customPlayer.GiveRandomItem();
                        }
                        break;
                    
                    
                    // Exorcist does not act here. With a use left, free movement and no running
                    // action timer, it starts a 3-second PrimaryRoleActionTimer and stops the
                    // movement animation. Nothing in this method lowers the remaining uses.
                    case PlayerPrimaryRolePower.Exorcist:
                        if (customPlayer.PrimaryRolePowerRemainingUses <= 0 || !player.CanMove ||
                            customPlayer.PrimaryRoleActionTimer.IsRunning) return;
                        customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 3);
                        player.CanMoveAnimation = false;
                        break;
                    
                    
                    // Survivalist does not check CanMove, but it is refused while SurvivalistBuff
                    // is already set. The timer is also 3 seconds.
                    case PlayerPrimaryRolePower.Survivalist:
                        if (customPlayer.SurvivalistBuff || customPlayer.PrimaryRolePowerRemainingUses <= 0 ||
                            customPlayer.PrimaryRoleActionTimer.IsRunning) return;
                        customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 3);
                        player.CanMoveAnimation = false;
                        break;

                    
                    // Scout uses the same gate as Exorcist, with a 2-second timer.
                    case PlayerPrimaryRolePower.Scout:
                        if (customPlayer.PrimaryRolePowerRemainingUses <= 0 || !player.CanMove ||
                            customPlayer.PrimaryRoleActionTimer.IsRunning) return;
                        customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2);
                        player.CanMoveAnimation = false;
                        break;
                    
                    
                    // Magician is paid in materials. It needs RequiredMaterials, free movement and
                    // LycansUtility.GameActuallyInPlay, and the materials are reduced before the
                    // beacon is spawned.
                    case PlayerPrimaryRolePower.Magician:
                        if (customPlayer.PrimaryRolePowerCurrentMaterials < customPlayer.PowerMaterialsInfo.RequiredMaterials ||
                            !player.CanMove || !LycansUtility.GameActuallyInPlay) return;
                        
                        // REDUCE MATERIAL
                        customPlayer.ReduceMaterialAfterPowerUse();
                        
                        // SPAWN ITEM
                        if (runner.IsServer)
                        {
                            // The prefab id is found by a string key through NetworkObjectService.
                            // The same pattern is used for the parasite and purifier prefabs
                            // below.
                            NetworkPrefabId networkPrefabId =
                                NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectMagicianBeaconName");
                            // The position is read once, so the pre-spawn callback and the
                            // assignment after Spawn use exactly the same point.
                            Vector3 capturedPosition = customPlayer.PlayerController.transform.position;

                            // The callback runs on the new object before the spawn completes, so
                            // the beacon already sits at the captured point when it first exists
                            // on the network.
                            NetworkObject magicianObject = runner.Spawn(networkPrefabId, customPlayer.PlayerController.transform.position, Quaternion.identity,
                                null, (_, no) =>
                                {
                                    no.transform.position = capturedPosition;
                                });
                            
                            magicianObject.transform.position = capturedPosition;
                            // The beacon takes the player's facing. SetCreatorRef links it to the
                            // caster's PlayerRef, and other code can match on that link the same
                            // way the hideout and anchor searches below match on CreatorRef.
                            magicianObject.transform.forward = customPlayer.PlayerController.transform.forward;
                            magicianObject.GetComponent<MagicianBeacon>().SetCreatorRef(customPlayer.Ref);
                        }
                        break;
                    
                        
                    // Shadow works as a toggle. Switching off is free and immediate. Switching on
                    // only starts a 1-second action timer when materials suffice; this method
                    // neither sets the flag nor spends materials on that path.
                    case PlayerPrimaryRolePower.Shadow:
                        // DISABLE INVISIBILITY
                        if (customPlayer.NewPrimaryRoleUniqueBool)
                        {
                            customPlayer.NewPrimaryRoleUniqueBool = false;
                        }
                        // ENABLE INVISIBILITY
                        else
                        {
                            if (customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials &&
                                !customPlayer.PrimaryRoleActionTimer.IsRunning)
                            {
                                customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 1);
                                player.CanMoveAnimation = false;
                            }
                        }
                        break;
                    
                    // Hermit spends materials to extend hideouts. It uses the same three-part gate
                    // as Magician.
                    case PlayerPrimaryRolePower.Hermit:
                        if (customPlayer.PrimaryRolePowerCurrentMaterials < customPlayer.PowerMaterialsInfo.RequiredMaterials ||
                            !player.CanMove || !LycansUtility.GameActuallyInPlay) return;
                        
                        // REDUCE MATERIAL
                        customPlayer.ReduceMaterialAfterPowerUse();

                        // INCREASE RUNNING HIDEOUT DURATION
                        if (runner.IsServer)
                        {
                            // FindObjectsOfType scans the scene for active HermitHideout
                            // components, and the CreatorRef filter keeps only the caster's own.
                            List<HermitHideout> hermitHideouts = FindObjectsOfType<HermitHideout>()
                                .Where(o => o.CreatorRef == customPlayer.Ref).ToList();

                            foreach (HermitHideout hideout in hermitHideouts)
                            {
                                // Each matching hideout gains 20 in RemainingDuration. With no
                                // hideouts found, the loop does nothing and the materials are
                                // already spent.
                                hideout.RemainingDuration += 20;
                            }
                        }
                        break;
                    
                    
                    // Runemaster has no use or material check here, only free movement and an idle
                    // action timer, before a 2-second timer starts.
                    case PlayerPrimaryRolePower.Runemaster:
                        if (!player.CanMove || customPlayer.PrimaryRoleActionTimer.IsRunning) return;
                        customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2);
                        player.CanMoveAnimation = false;
                        break;

                    
                    // Inventor is refused while InventorDeviceRef equals the caster's own Ref. The
                    // device is placed through InventorDeviceInfo before the materials are
                    // reduced.
                    case PlayerPrimaryRolePower.Inventor:
                        if (customPlayer.PrimaryRolePowerCurrentMaterials < customPlayer.PowerMaterialsInfo.RequiredMaterials ||
                            !player.CanMove ||
                            customPlayer.InventorDeviceRef == customPlayer.Ref) return;
                        
                        // SPAWN DEVICE
                        customPlayer.InventorDeviceInfo.PlaceDevice(customPlayer.Ref);
                        
                        // REDUCE MATERIAL
                        customPlayer.ReduceMaterialAfterPowerUse();
                        break;
                    
                    
                    // Spotter is refused while customPlayer.Spotter is set. Otherwise the
                    // EffectSpotter effect is applied to the caster with arguments 1 and 20, and
                    // then materials are spent.
                    case PlayerPrimaryRolePower.Spotter:
                        if (customPlayer.PrimaryRolePowerCurrentMaterials < customPlayer.PowerMaterialsInfo.RequiredMaterials ||
                            customPlayer.Spotter) return;

                        // ADD EFFECT ON SELF
                        ApplyEffectToPlayer(customPlayer.PlayerController, "LycansNewRoles.EffectSpotter", runner, 1, 20);
                        
                        // REDUCE MATERIAL
                        customPlayer.ReduceMaterialAfterPowerUse();
                        break;

                    
                    // Purifier checks only materials, not movement or game state, before throwing.
                    case PlayerPrimaryRolePower.Purifier:
                        if (customPlayer.PrimaryRolePowerCurrentMaterials < customPlayer.PowerMaterialsInfo.RequiredMaterials) return;
                        
                        // SPAWN PURIFIER SMOKE
                        NetworkPrefabId purifierActiveNetworkPrefabId =
                            NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.ItemPurifierActive");
                        // The spawn point is half a unit along the player's horizontal facing and
                        // one unit above the feet. A player at (10, 0, 5) facing (1, 0, 0) spawns
                        // it at (10.5, 1, 5).
                        Vector3 purifierActiveGrenadeSpawnPosition = new Vector3(customPlayer.PlayerController.transform.position.x + customPlayer.PlayerController.transform.forward.x / 2,
                            customPlayer.PlayerController.transform.position.y + 1,
                            customPlayer.PlayerController.transform.position.z + customPlayer.PlayerController.transform.forward.z / 2);

                        NetworkObject purifierActiveObject = runner.Spawn(purifierActiveNetworkPrefabId,
                            purifierActiveGrenadeSpawnPosition, Quaternion.identity,
                            null);
                        
                        // The throw direction comes from the camera's forward vector.
                        Vector3 throwVelocity = customPlayer.PlayerController.LocalCameraHandler.LocalCamera.transform.forward;
                        // Y is raised by 0.1 and capped at 1, and the vector is not normalised.
                        // Looking straight ahead (0, 0, 1) gives (0, 0.1, 1), which becomes (0,
                        // 2.5, 25) after the times-25 below.
                        throwVelocity.y = Mathf.Min(1, customPlayer
                                                       .PlayerController.LocalCameraHandler.LocalCamera.transform.forward.y +
                                                   0.1f);
                        // Init receives the scaled throw velocity and the flag true.
                        purifierActiveObject.GetComponent<PurifierActive>().Init(throwVelocity * 25, true);
                        
                        // SOUND TO CONSUMABLES
                        GameManager.Rpc_BroadcastFollowSound(runner, "GrenadeThrow", customPlayer.PlayerController.transform.position, 15, 0.8f);

                        // The attack animation is switched on here and reset by a coroutine.
                        // StartCoroutine with a string finds the coroutine by name on
                        // PlayerController, so renaming that method breaks the call without a
                        // compile error.
                        customPlayer.PlayerController.UpdateAnimation(Animator.StringToHash("Attacking"), true);
                        customPlayer.PlayerController.StartCoroutine("WaitAndResetAttackAnimation");
                        
                        // REDUCE MATERIAL
                        customPlayer.ReduceMaterialAfterPowerUse();
                        break;
                    
                    
                    
                    
                    // Necromancer reads its target from PrimaryRoleTargetRef. It needs
                    // NewPrimaryRoleUniqueBool set, no active beast, enough materials, and a dead
                    // target that is not already a Zombie. Materials are not spent here.
                    case PlayerPrimaryRolePower.Necromancer:
                        PlayerCustom target = PlayerCustomRegistry.GetPlayer(customPlayer.PrimaryRoleTargetRef);
                        if (BeastManager.Instance.BeastActive || !customPlayer.NewPrimaryRoleUniqueBool ||
                            target.NewPrimaryRole == PlayerNewPrimaryRole.Zombie || !target.PlayerController.IsDead || customPlayer.PrimaryRolePowerCurrentMaterials < customPlayer.PowerMaterialsInfo.RequiredMaterials) return;
                        
                        // If the timer is already running, the case only breaks, so on the host
                        // the role switch and the casting animation below still run.
                        if (!customPlayer.PrimaryRoleActionTimer.IsRunning)
                        {
                            // The target's Ref is stored in PrimaryRoleTargetRef at the moment the
                            // 2-second timer starts.
                            customPlayer.PrimaryRoleTargetRef = target.Ref;
                            customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2);
                            player.CanMoveAnimation = false;
                        }
                        break;
                    
                    
                    
                    
                    // Possessor flips NewPrimaryRoleUniqueBool only when a target ref is set and
                    // materials suffice. Nothing is spent here.
                    case PlayerPrimaryRolePower.Possessor:
                        if (customPlayer.PrimaryRoleTargetRef.IsNone ||
                            customPlayer.PrimaryRolePowerCurrentMaterials < customPlayer.PowerMaterialsInfo.RequiredMaterials) return;
                        
                        customPlayer.NewPrimaryRoleUniqueBool = !customPlayer.NewPrimaryRoleUniqueBool;
                        break;
                    
                    
                    // Sneak chooses between two actions. While LycansUtility.WolvesCanTransform is
                    // true it flips the transform flag; otherwise it moves the caster's
                    // DiscipleAnchor.
                    case PlayerPrimaryRolePower.Sneak:
                        // TRANSFORM FIRST
                        if (LycansUtility.WolvesCanTransform)
                        {
                            customPlayer.NewPrimaryRoleUniqueBool = !customPlayer.NewPrimaryRoleUniqueBool;
                        }
                        // DROP ANCHOR
                        else
                        {
                            // Only the first anchor whose CreatorRef matches the caster is moved.
                            // Any other matching anchors are left where they are.
                            DiscipleAnchor discipleAnchor = FindObjectsOfType<DiscipleAnchor>().FirstOrDefault(o => o.CreatorRef == customPlayer.Ref);

                            if (discipleAnchor == null)
                            {
                                // A missing anchor is logged with the player's username. It breaks
                                // instead of returning, so the role switch and the final switch
                                // still run.
                                Plugin.Logger.LogError("No anchor for player " + customPlayer.PlayerController.PlayerData.Username + "!");
                                break;
                            }

                            // The anchor takes both the player's position and rotation.
                            discipleAnchor.transform.position = customPlayer.PlayerController.transform.position;
                            discipleAnchor.transform.rotation = customPlayer.PlayerController.transform.rotation;
                        }
                        break;
                    
                    
                    
                    // Host follows the Magician pattern step for step, but spawns
                    // GameObjectHostParasite and tags it through HostParasite.SetCreatorRef.
                    case PlayerPrimaryRolePower.Host:
                        if (customPlayer.PrimaryRolePowerCurrentMaterials < customPlayer.PowerMaterialsInfo.RequiredMaterials ||
                            !player.CanMove || !LycansUtility.GameActuallyInPlay) return;
                        
                        // REDUCE MATERIAL
                        customPlayer.ReduceMaterialAfterPowerUse();
                        
                        // SPAWN PARASITE
                        if (runner.IsServer)
                        {
                            NetworkPrefabId networkPrefabId =
                                NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectHostParasite");
                            Vector3 capturedPosition = customPlayer.PlayerController.transform.position;

                            NetworkObject hostParasiteObject = runner.Spawn(networkPrefabId, customPlayer.PlayerController.transform.position, Quaternion.identity,
                                null, (_, no) =>
                                {
                                    no.transform.position = capturedPosition;
                                });
                            
                            hostParasiteObject.transform.position = capturedPosition;
                            hostParasiteObject.transform.forward = customPlayer.PlayerController.transform.forward;
                            hostParasiteObject.GetComponent<HostParasite>().SetCreatorRef(customPlayer.Ref);
                        }
                        break;
                    
                    
                    
                    
                    case PlayerPrimaryRolePower.Acrobat:
                        // CHECK IF SPOT IS NEARBY
                        AcrobatSpot[] spotsInScene = FindObjectsOfType<AcrobatSpot>();
                        // Acrobat picks the first AcrobatSpot within 1 unit of the player.
                        AcrobatSpot spotInRange = spotsInScene.FirstOrDefault(o => Vector3.Distance(o.transform.position, customPlayer.PlayerController.transform.position) <= 1);
                        
                        // The jump starts only for a wolf near a spot with no action timer
                        // running. It gets a 2-second timer, the crouch animation, a frozen
                        // movement animation and a broadcast sound.
                        if (spotInRange != null && !customPlayer.PrimaryRoleActionTimer.IsRunning && customPlayer.PlayerController.IsWolf)
                        {
                            customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2);
                            customPlayer.PlayerController.UpdateAnimation(Animator.StringToHash("Crouching"), true);
                            player.CanMoveAnimation = false;

                            GameManager.Rpc_BroadcastFollowSound(runner, "AcrobatJump", customPlayer.PlayerController.transform.position, 100, 0.5f);
                        }
                        break;
                    
                    
                    
                    
                    // Tracker flips NewPrimaryRoleUniqueBool with no condition at all.
                    case PlayerPrimaryRolePower.Tracker:
                        customPlayer.NewPrimaryRoleUniqueBool = !customPlayer.NewPrimaryRoleUniqueBool;
                        break;
                    
                    // Fartmaster works only for a wolf with uses left. It sends the Megafart
                    // effect for the player's own index, lowers the remaining uses by one and also
                    // reduces materials.
                    case PlayerPrimaryRolePower.Fartmaster:
                        if (player.IsWolf && customPlayer.PrimaryRolePowerRemainingUses > 0)
                        {
                            Rpc_Effect_On_Player(runner, player.Index, (int)EffectOnPlayer.Megafart);
                            customPlayer.PrimaryRolePowerRemainingUses--;
                            customPlayer.ReduceMaterialAfterPowerUse();
                        }
                        break;
                }

                // REGARDLESS OF PRIMARY POWER, SOME ROLES HAVE THIS UNIQUE FUNCTION

                switch (customPlayer.NewPrimaryRole)
                {
                    // The VillageIdiot case begins the second switch, which keys on NewPrimaryRole
                    // rather than on the power. It runs after the power switch unless a guard
                    // there returned early.
                    case PlayerNewPrimaryRole.VillageIdiot:
                        
                        
                        
                        // ADVANCE THE OBJECTIVE COUNTER
                        if (customPlayer.SoloRoleObjectiveTarget >= 2)
                        {
                            customPlayer.SoloRoleObjectiveTarget = 0;
                        }
                        else
                        {
                            customPlayer.SoloRoleObjectiveTarget++;
                        }
                        
                        break;
                    // Scientist gives a gadget, uses up one charge and starts a 60-second
                    // PrimaryRolePowerCooldownTimer. That cooldown is not checked in this method.
                    case PlayerNewPrimaryRole.Scientist:
                        if (customPlayer.PrimaryRolePowerRemainingUses > 0)
                        {
                            customPlayer.GiveScientistGadget();
                            customPlayer.PrimaryRolePowerRemainingUses--;
                            customPlayer.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(customPlayer.Runner, 60);
                        }
                        break;
                    
                    // Lover toggles telepathy. Switching off clears the flag and removes the first
                    // active TelepathyEffect by its network object id. If none is active, only the
                    // flag changes.
                    case PlayerNewPrimaryRole.Lover:
                        if (customPlayer.NewPrimaryRoleUniqueBool)
                        {
                            customPlayer.NewPrimaryRoleUniqueBool = false;
                            Effect telepathy = player.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o is TelepathyEffect);
                            if (telepathy != null)
                            {
                                player.PlayerEffectManager.RemoveEffect(telepathy.Object.Id);
                            }
                        }
                        else
                        {
                            customPlayer.NewPrimaryRoleUniqueBool = true;
                            ApplyEffectToPlayer(player, "LycansNewRoles.EffectTelepathy", runner);
                        }
                        break;
                    // Kidnapper follows the same toggle pattern with KidnapperSilenceEffect.
                    case PlayerNewPrimaryRole.Kidnapper:
                        if (customPlayer.NewPrimaryRoleUniqueBool)
                        {
                            customPlayer.NewPrimaryRoleUniqueBool = false;
                            Effect kidnapperSilenceEffect = player.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o is KidnapperSilenceEffect);
                            if (kidnapperSilenceEffect != null)
                            {
                                player.PlayerEffectManager.RemoveEffect(kidnapperSilenceEffect.Object.Id);
                            }
                        }
                        else
                        {
                            customPlayer.NewPrimaryRoleUniqueBool = true;
                            ApplyEffectToPlayer(player, "LycansNewRoles.EffectKidnapperSilence", runner);
                        }
                        break;
                    // Cultist starts a 1-second action timer when uses remain, without lowering
                    // them. It does not check whether a timer is running, so it replaces any timer
                    // the first switch set.
                    case PlayerNewPrimaryRole.Cultist:
                        if (customPlayer.PrimaryRolePowerRemainingUses > 0)
                        {
                            customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 1);
                            player.CanMoveAnimation = false;
                        }
                        break;
                    
                    // Agent and Spy are listed but do nothing here.
                    case PlayerNewPrimaryRole.Agent:
                        break;
                    
                    case PlayerNewPrimaryRole.Spy:
                        break;
                }
            }
            
            // This switch sits outside the host branch, so it runs on every instance that receives
            // the RPC. Other instances skip the host guards and always start the loop, while the
            // host starts it only if no guard returned.
            switch (customPlayer.PrimaryRolePower)
            {
                case PlayerPrimaryRolePower.Necromancer:
                    customPlayer.PlayerAnimations.SetLoopAnimation("CastingLoop", true);
                    break;
            }
        }
        catch (Exception ex)
        {
            // The exception is logged with the method name and not rethrown, so the RPC simply
            // ends on that instance.
            Plugin.Logger.LogError("Rpc_Activate_Primary_Role_Power_Without_Target error: " + ex);
        }
    }
}
