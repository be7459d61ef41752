using Fusion;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LycansNewRoles.NewEffects;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        [Rpc]
        public static void Rpc_ShowShot_Custom(NetworkRunner runner, int playerIndex)
        {
            try
            {
                var player = PlayerCustomRegistry.GetPlayer(playerIndex);
                var playerController = player.PlayerController;

                //calculate distance (using POV players position is used, since they seem to often hear the sounds & are thus more accurate)
                float distance = Vector3.Distance(PlayerController.Local.LocalCameraHandler.PovPlayer.transform.position, playerController.transform.position);

                //show different sounds depending on the range
                if (player.SecondaryRole == PlayerSecondaryRole.BothCarabineer)
                {
                    if (distance < 35f)
                    {
                        AudioManager.PlayAndFollow("SHOT_CLOSE", playerController.transform, AudioManager.MixerTarget.Sfx, 50f, 0.5f);
                    }
                    else
                    {
                        AudioManager.PlayAndFollow("SHOT_LONG", playerController.transform, AudioManager.MixerTarget.Sfx, 500f, 0.25f);
                    }
                }

                //turn on player's light
                Traverse.Create(playerController).Field<Light>("shotLight").Value.enabled = true;
                player.StartCoroutine(player.WaitAndDisableLight(0.1f));
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_ShowShot_Custom error: " + ex);
            }
        }

        /// <summary>
        /// Waits a certain amount of time, then turns off the player's shot flash
        /// </summary>
        private IEnumerator WaitAndDisableLight(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);

            Traverse.Create(PlayerController).Field<Light>("shotLight").Value.enabled = false;
        }


        [Rpc]
        public static void Rpc_Ritualist_Ritual(NetworkRunner runner, int playerIndex, int effectIndex)
        {
            try
            {
                var player = PlayerCustomRegistry.GetPlayer(playerIndex);

                if (player.PrimaryRolePower == PlayerPrimaryRolePower.Ritualist)
                {
                    //get the type of effect they're applying
                    var effect = EffectManager.GetEffect(effectIndex);

                    //figure out their duration
                    float duration = 0f;
                    if (effect is MuteEffect) duration = 55f;
                    if (effect is DeafnessEffect) duration = 20f;
                    if (effect is ParanoiaEffect) duration = 12f;
                    if (effect is FlatulenceEffect) duration = 20f;
                    if (effect is NearsightedEffect) duration = 25f;

                    //apply this effect to all living and non-wolf players
                    //this way it can't directly reveal who wolves are, and won't hurt innocent vamps against wolves
                    //it can still put Serial Killers in danger, but you can't have everything
                    foreach (PlayerCustom otherPlayer in PlayerCustomRegistry.Where(o => o.PlayerController.IsDead == false
                                                                                         && o.PlayerController.IsWolf == false))
                    {
                        //the server applies the effect and plays the sound while uses remain
                        if (runner.IsServer && player.PrimaryRolePowerRemainingUses > 0)
                        {
                            ApplyEffectToPlayer(otherPlayer.PlayerController, effect, runner, 1f, duration);
                            Rpc_Effect_On_Player(runner, otherPlayer.Index, (int)EffectOnPlayer.FlashScreenRed);
                            GameManager.Rpc_BroadcastFollowSound(runner, "SUCCESS_SHOT", otherPlayer.PlayerController.transform.position, 15, 0.5f);
                        }
                        otherPlayer.FlashPlayer(Color.blue);
                    }

                    //reduce remaining ritual uses
                    player.PrimaryRolePowerRemainingUses--;
                    player.ReduceMaterialAfterPowerUse();

                    //show which ritual was performed
                    UIManager.ShowRedCenterMessage("NALES_UI_RITUAL_NOTIFICATION", 0.5f, 3f, new List<object>
                    {
                        TranslationManager.Instance.GetTranslation(effect.GetTranslateKey())
                    });
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Ritualist_Ritual error: " + ex);
            }
        }

        [UnityEngine.Scripting.Preserve]
        public static void AngelChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                var behavior = changed.Behaviour;

                //if the angel buff was given to us
                if (behavior.Ref == PlayerController.Local.LocalCameraHandler.PovPlayer.Ref)
                {
                    if (behavior.Angel)
                    {
                        ColorAdjustmentManager.FlashScreen(Color.green);
                        AudioManager.Play("AngelHeal", AudioManager.MixerTarget.Sfx, 0.4f);
                    }
                }

                //record buff usage for the day
                if (behavior.Angel)
                {
                    behavior.AlreadyAngeledToday = true;
                }

                behavior.UpdateVisibility();
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("AngelChanged error: " + ex);
            }
        }


        /// <summary>
        /// Gives detective intel - At least one of the players is evil
        /// </summary>
        [Rpc]
        public static void Rpc_Detective_Intel_One_Is_Evil(NetworkRunner runner, int playerIndex, int targetPlayerIndex1, int targetPlayerIndex2, int targetPlayerIndex3)
        {
            try
            {
                var player = PlayerCustomRegistry.GetPlayer(playerIndex);

                //create the object and update it's relevant properties
                var intel = new PlayerDetectiveIntelOneIsEvil
                {
                    DayObtained = GameManagerCustom.Instance.CurrentDay
                };
                if (targetPlayerIndex1 != -1) intel.PlayerRefs.Add(PlayerCustomRegistry.GetPlayer(targetPlayerIndex1).Ref);
                if (targetPlayerIndex2 != -1) intel.PlayerRefs.Add(PlayerCustomRegistry.GetPlayer(targetPlayerIndex2).Ref);
                if (targetPlayerIndex3 != -1) intel.PlayerRefs.Add(PlayerCustomRegistry.GetPlayer(targetPlayerIndex3).Ref);

                //then add the object to the player's list
                player.DetectiveIntelList.Add(intel);

                //update panel if they're the one to recieve the intel
                if (PlayerController.Local.Ref == player.Ref)
                {
                    UIManager.DetectivePanel.Show();
                    GameManager.Instance.gameUI.UpdateCursor(false);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Detective_Intel_One_Is_Evil error: " + ex);
            }
        }

        /// <summary>
        /// Gives detective intel - The players are not on the same side
        /// </summary>
        [Rpc]
        public static void Rpc_Detective_Intel_Different_Sides(NetworkRunner runner, int playerIndex, int targetPlayerIndex1, int targetPlayerIndex2)
        {
            try
            {
                var player = PlayerCustomRegistry.GetPlayer(playerIndex);

                //create the object and update it's relevant properties
                var intel = new PlayerDetectiveIntelDifferentSides
                {
                    DayObtained = GameManagerCustom.Instance.CurrentDay
                };
                if (targetPlayerIndex1 != -1) intel.PlayerRefs.Add(PlayerCustomRegistry.GetPlayer(targetPlayerIndex1).Ref);
                if (targetPlayerIndex2 != -1) intel.PlayerRefs.Add(PlayerCustomRegistry.GetPlayer(targetPlayerIndex2).Ref);

                //then add the object to the player's list
                player.DetectiveIntelList.Add(intel);

                //update panel if they're the one to recieve the intel
                if (PlayerController.Local.Ref == player.Ref)
                {
                    UIManager.DetectivePanel.Show();
                    GameManager.Instance.gameUI.UpdateCursor(false);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Detective_Intel_Different_Sides error: " + ex);
            }
        }

        /// <summary>
        /// Gives detective intel - A certain player is not a wolf
        /// </summary>
        [Rpc]
        public static void Rpc_Detective_Intel_Not_Wolf(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            try
            {
                var player = PlayerCustomRegistry.GetPlayer(playerIndex);

                //create the object and update it's relevant properties
                var intel = new PlayerDetectiveIntelNotWolf
                {
                    DayObtained = GameManagerCustom.Instance.CurrentDay,
                    Target = PlayerCustomRegistry.GetPlayer(targetPlayerIndex).Ref
                };

                //then add the object to the player's list
                player.DetectiveIntelList.Add(intel);

                //update panel if they're the one to recieve the intel
                if (PlayerController.Local.Ref == player.Ref)
                {
                    UIManager.DetectivePanel.Show();
                    GameManager.Instance.gameUI.UpdateCursor(false);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Detective_Intel_Not_Wolf error: " + ex);
            }
        }

        /// <summary>
        /// Gives detective intel - The number of transformations and detransformations
        /// </summary>
        [Rpc]
        public static void Rpc_Detective_Intel_Transformations_And_Detransformations(NetworkRunner runner, int playerIndex, int transformations, int detransformations)
        {
            try
            {
                var player = PlayerCustomRegistry.GetPlayer(playerIndex);

                //create the object and update it's relevant properties
                var intel = new PlayerDetectiveIntelTransformationsAndDetransformations
                {
                    DayObtained = GameManagerCustom.Instance.CurrentDay,
                    Transformations = transformations,
                    Detransformations = detransformations
                };

                //then add the object to the player's list
                player.DetectiveIntelList.Add(intel);

                //update panel if they're the one to recieve the intel
                if (PlayerController.Local.Ref == player.Ref)
                {
                    UIManager.DetectivePanel.Show();
                    GameManager.Instance.gameUI.UpdateCursor(false);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Detective_Intel_Transformations_And_Detransformations error: " + ex);
            }
        }

        /// <summary>
        /// Gives detective intel - The number of wolves and solo roles remaining
        /// </summary>
        [Rpc]
        public static void Rpc_Detective_Intel_Wolves_And_Solo_Roles_Remaining(NetworkRunner runner, int playerIndex, int wolves, int soloRoles)
        {
            try
            {
                var player = PlayerCustomRegistry.GetPlayer(playerIndex);

                //create the object and update it's relevant properties
                var intel = new PlayerDetectiveIntelWolvesAndSoloRolesRemaining
                {
                    DayObtained = GameManagerCustom.Instance.CurrentDay,
                    Wolves = wolves,
                    SoloRoles = soloRoles
                };

                //then add the object to the player's list
                player.DetectiveIntelList.Add(intel);

                //update panel if they're the one to recieve the intel
                if (PlayerController.Local.Ref == player.Ref)
                {
                    UIManager.DetectivePanel.Show();
                    GameManager.Instance.gameUI.UpdateCursor(false);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Detective_Intel_Wolves_And_Solo_Roles_Remaining error: " + ex);
            }
        }
    }
}
