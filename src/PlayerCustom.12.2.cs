using System;
using System.Linq;
using Fusion;
using LycansNewRoles.NewEffects;
using LycansNewRoles.NewItems;
using LycansNewRoles.PowerObjects;
using Newtonsoft.Json;
using UnityEngine;


namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        #region RPC's

        [Rpc(InvokeLocal = true, Channel = RpcChannel.Reliable)]
        public static void Rpc_Activate_Primary_Role_Power_Without_Target(NetworkRunner runner, int playerIndex) // WITHOUT TARGET
        {

            try
            {


                PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(playerIndex);
                if (customPlayer.IsOutOfTheWorld)
                    return;

                var playController = customPlayer.PlayerController;
                if (runner.IsServer)
                {
                    switch (customPlayer.PrimaryRolePower) 
                    {
                        case PlayerPrimaryRolePower.Avatar:
                            if (customPlayer.PlayerController.Hunger >= 0.5f * GameManager.Instance.MaxHunger)
                            {
                                customPlayer.PlayerController.Hunger -= 0.25f * GameManager.Instance.MaxHunger;
                                customPlayer.GiveRandomItem();
                            }
                            break;

                        case PlayerPrimaryRolePower.Exorcist:
                            if(customPlayer.PrimaryRolePowerRemainingUses > 0 && (bool)playController.CanMove && !customPlayer.PrimaryRoleActionTimer.IsRunning)
                            {
                                customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 3.0f);
                                playController.CanMoveAnimation = false;
                            }
                            else
                                return;
                            break;

                        case PlayerPrimaryRolePower.Survivalist:
                            if (!(bool)customPlayer.SurvivalistBuff && customPlayer.PrimaryRolePowerRemainingUses > 0 && !customPlayer.PrimaryRoleActionTimer.IsRunning)
                            {
                                customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 3.0f);
                                playController.CanMoveAnimation = false;
                            }
                            else
                                return;
                            break;

                        case PlayerPrimaryRolePower.Scout:
                            if (customPlayer.PrimaryRolePowerRemainingUses > 0 && (bool)playController.CanMove && !customPlayer.PrimaryRoleActionTimer.IsRunning)
                            {
                                customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2.0f);
                                playController.CanMoveAnimation = false;
                            }
                            else
                                return;
                            break;


                        case PlayerPrimaryRolePower.Magician:
                            if (customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials && (bool)playController.CanMove && LycansUtility.GameActuallyInPlay)
                            {
                                customPlayer.ReduceMaterialAfterPowerUse();
                                if (runner.IsServer)
                                {
                                    var magicBeaconID = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectMagicianBeaconName");
                                    var spawningPosition = customPlayer.PlayerController.transform.position;
                                    var magicBeaconObject = runner.Spawn(magicBeaconID, customPlayer.PlayerController.transform.position, Quaternion.identity,
                                        onBeforeSpawned: (_, no) =>
                                        {
                                            no.transform.position = spawningPosition;
                                        });
                                    magicBeaconObject.transform.position = spawningPosition;
                                    magicBeaconObject.transform.forward = customPlayer.PlayerController.transform.forward;
                                    magicBeaconObject.GetComponent<MagicianBeacon>().SetCreatorRef(customPlayer.Ref);
                                }
                            }
                            else
                                return;
                            break;

                        case PlayerPrimaryRolePower.Shadow:
                            if (!(bool)customPlayer.NewPrimaryRoleUniqueBool)
                            {
                                if (customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials && !customPlayer.PrimaryRoleActionTimer.IsRunning)
                                {
                                    customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 1.0f);
                                    playController.CanMoveAnimation = false;
                                }
                            }
                            else
                                customPlayer.NewPrimaryRoleUniqueBool = false;
                            
                            break;

                        case PlayerPrimaryRolePower.Hermit:
                            if (customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials && (bool)playController.CanMove && LycansUtility.GameActuallyInPlay)
                            {
                                customPlayer.ReduceMaterialAfterPowerUse();
                                if (runner.IsServer)
                                {
                                    var hideoutList = UnityEngine.Object.FindObjectsOfType<HermitHideout>().Where(o => o.CreatorRef == customPlayer.Ref).ToList();
                                    foreach (var item in hideoutList)
                                    {
                                        item.RemainingDuration += 20;
                                    }
                                }
                            }
                            else
                                return;
                            break;

                        case PlayerPrimaryRolePower.Runemaster:
                            if ((bool)playController.CanMove && !customPlayer.PrimaryRoleActionTimer.IsRunning)
                            {
                                customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2.0f);
                                playController.CanMoveAnimation = false;
                            }
                            else
                                return;
                            break;

                        case PlayerPrimaryRolePower.Inventor:
                            if(customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials && (bool)playController.CanMove && customPlayer.InventorDeviceRef != customPlayer.Ref)
                            {
                                customPlayer.InventorDeviceInfo.PlaceDevice(customPlayer.Ref);
                                customPlayer.ReduceMaterialAfterPowerUse();
                            }
                            else
                                return;
                            break;

                        case PlayerPrimaryRolePower.Spotter:
                            if (customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials && !(bool)customPlayer.Spotter)
                            {
                                ApplyEffectToPlayer(customPlayer.PlayerController, "LycansNewRoles.EffectSpotter", runner, 1.0f, 20.0f);
                                customPlayer.ReduceMaterialAfterPowerUse();
                            }
                            else
                                return;
                            break;

                        case PlayerPrimaryRolePower.Purifier:
                            if (customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials)
                            {
                                var blastObject = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.ItemPurifierActive");

                                var position = new Vector3(customPlayer.PlayerController.transform.position.x + customPlayer.PlayerController.transform.forward.x / 2,
                                     customPlayer.PlayerController.transform.position.y + 1,
                                     customPlayer.PlayerController.transform.position.z + customPlayer.PlayerController.transform.forward.z / 2);

                                var obj = runner.Spawn(blastObject, position, Quaternion.identity);
                                var vector = customPlayer.PlayerController.LocalCameraHandler.LocalCamera.transform.forward;
                                vector.y = Mathf.Min(1.0f, customPlayer.PlayerController.LocalCameraHandler.LocalCamera.transform.forward.y + 0.1f);

                                obj.GetComponent<PurifierActive>().Init(vector * 25f, true);
                                GameManager.Rpc_BroadcastFollowSound(runner, "GrenadeThrow", customPlayer.PlayerController.transform.position, 15.0f, 0.8f);
                                customPlayer.PlayerController.UpdateAnimation(Animator.StringToHash("Attacking"), true);
                                customPlayer.PlayerController.StartCoroutine("WaitAndResetAttackAnimation");
                                customPlayer.ReduceMaterialAfterPowerUse();
                            }
                            else
                                return;
                            break;

                        case PlayerPrimaryRolePower.Necromancer:
                            PlayerCustom target = PlayerCustomRegistry.GetPlayer(customPlayer.PrimaryRoleTargetRef);
                            if (!BeastManager.Instance.BeastActive && (bool)customPlayer.NewPrimaryRoleUniqueBool && target.NewPrimaryRole != PlayerCustom.PlayerNewPrimaryRole.Zombie && (bool)target.PlayerController.IsDead && customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials)
                            {
                                if (!customPlayer.PrimaryRoleActionTimer.IsRunning)
                                {
                                    customPlayer.PrimaryRoleTargetRef = target.Ref;
                                    customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2.0f);
                                    playController.CanMoveAnimation = false;

                                }
                            }
                            else
                                return;
                            break;
                        case PlayerPrimaryRolePower.Possessor:
                            if (customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials && customPlayer.PrimaryRoleTargetRef.IsNone == false)
                            {
                                customPlayer.NewPrimaryRoleUniqueBool = !customPlayer.NewPrimaryRoleUniqueBool;
                            }
                            break;

                        case PlayerPrimaryRolePower.Sneak:
                            if (!LycansUtility.WolvesCanTransform)
                            {
                                var anchor = UnityEngine.Object.FindObjectsOfType<DiscipleAnchor>().FirstOrDefault(o => o.CreatorRef == customPlayer.Ref);
                                if(anchor == null)
                                {
                                    Plugin.Logger.LogError("No anchor for player " + customPlayer.PlayerController.PlayerData.Username + "!");
                                    break;
                                }
                                anchor.transform.position = customPlayer.PlayerController.transform.position;
                                anchor.transform.rotation = customPlayer.PlayerController.transform.rotation;
                            }
                            else
                            {
                                customPlayer.NewPrimaryRoleUniqueBool = !customPlayer.NewPrimaryRoleUniqueBool;
                            }
                            break;
                            
                        case PlayerPrimaryRolePower.Host:
                            if (customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials && (bool)playController.CanMove && LycansUtility.GameActuallyInPlay)
                            {
                                customPlayer.ReduceMaterialAfterPowerUse();
                                if (runner.IsServer)
                                {
                                    var hideoutID = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectHostParasite");
                                    var spawningPosition = customPlayer.PlayerController.transform.position;
                                    var hostParasiteObject = runner.Spawn(hideoutID, customPlayer.PlayerController.transform.position, Quaternion.identity,
                                        onBeforeSpawned: (_, no) =>
                                        {
                                            no.transform.position = spawningPosition;
                                        });
                                    hostParasiteObject.transform.position = spawningPosition;
                                    hostParasiteObject.transform.forward = customPlayer.PlayerController.transform.forward;
                                    hostParasiteObject.GetComponent<HostParasite>().SetCreatorRef(customPlayer.Ref);
                                }
                            }
                            else
                                return;
                            break;

                        case PlayerPrimaryRolePower.Acrobat:
                            var acrobatSpotList = UnityEngine.Object.FindObjectsOfType<AcrobatSpot>();
                            var acrobatSpot = acrobatSpotList.FirstOrDefault(o => Vector3.Distance(o.transform.position, customPlayer.PlayerController.transform.position) <= 1.0f);
                            if(acrobatSpot != null && !customPlayer.PrimaryRoleActionTimer.IsRunning && customPlayer.PlayerController.IsWolf)
                            {
                                customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2.0f);
                                customPlayer.PlayerController.UpdateAnimation(Animator.StringToHash("Crouching"), true);
                                playController.CanMoveAnimation = false;
                                GameManager.Rpc_BroadcastFollowSound(runner, "AcrobatJump", customPlayer.PlayerController.transform.position, 100f, 0.5f);
                            }
                            break;

                        case PlayerPrimaryRolePower.Tracker:
                            customPlayer.NewPrimaryRoleUniqueBool = !customPlayer.NewPrimaryRoleUniqueBool;
                            break;

                        case PlayerPrimaryRolePower.Fartmaster:
                            if((bool)playController.IsWolf && customPlayer.PrimaryRolePowerRemainingUses > 0)
                            {
                                Rpc_Effect_On_Player(runner, playController.Index, 4);
                                customPlayer.PrimaryRolePowerRemainingUses -= 1;
                                customPlayer.ReduceMaterialAfterPowerUse();
                            }
                            break;
                    }
                    switch (customPlayer.NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.VillageIdiot:
                            if (customPlayer.SoloRoleObjectiveTarget >= 2)
                            {
                                customPlayer.SoloRoleObjectiveTarget = 0;
                            }
                            else
                            {
                                customPlayer.SoloRoleObjectiveTarget += 1;
                            }
                            break;
                        case PlayerNewPrimaryRole.Scientist:
                            if (customPlayer.PrimaryRolePowerRemainingUses > 0)
                            {
                                customPlayer.GiveScientistGadget();
                                customPlayer.PrimaryRolePowerRemainingUses -= 1;
                                customPlayer.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(customPlayer.Runner, 60.0f);
                            }
                            break;
                        case PlayerNewPrimaryRole.Lover:
                            if (customPlayer.NewPrimaryRoleUniqueBool)
                            {
                                customPlayer.NewPrimaryRoleUniqueBool = false;
                                var effect = playController.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o is TelepathyEffect);
                                if(effect != null)
                                {
                                    playController.PlayerEffectManager.RemoveEffect(effect.Object.Id);
                                }
                            }
                            else
                            {
                                customPlayer.NewPrimaryRoleUniqueBool = true;
                                ApplyEffectToPlayer(playController, "LycansNewRoles.EffectTelepathy", runner, 1.0f);
                            }
                            break;

                        case PlayerNewPrimaryRole.Kidnapper:
                            if (customPlayer.NewPrimaryRoleUniqueBool)
                            {
                                customPlayer.NewPrimaryRoleUniqueBool = false;
                                var effect = playController.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o is KidnapperSilenceEffect);
                                if (effect != null)
                                {
                                    playController.PlayerEffectManager.RemoveEffect(effect.Object.Id);
                                }
                            }
                            else
                            {
                                customPlayer.NewPrimaryRoleUniqueBool = true;
                                ApplyEffectToPlayer(playController, "LycansNewRoles.EffectKidnapperSilence", runner, 1.0f);
                            }
                            break;

                        case PlayerNewPrimaryRole.Cultist:
                            if (customPlayer.PrimaryRolePowerRemainingUses > 0 && customPlayer.PrimaryRolePowerRemainingUses > 0)
                            {
                                customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 1.0f);
                                playController.CanMoveAnimation = false;
                            }
                            break;

                        

                        case PlayerNewPrimaryRole.Agent:
                            break;

                        case PlayerNewPrimaryRole.Spy:
                            break;
                    }
                }
                switch (customPlayer.PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Necromancer:
                        customPlayer.PlayerAnimations.SetLoopAnimation("CastingLoop", true);
                        break;
                }

            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("Rpc_Activate_Primary_Role_Power_Without_Target error: " + e);
            }
        }
        #endregion
    }
}
