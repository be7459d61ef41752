/*
 * Carries out several networked actions and state-change reactions for the custom player
 * component. It handles a delayed shot-light shutoff, a Ritualist power that spreads an effect to
 * living non-wolf players, reactions to the Angel and Downed flags, five detective RPCs that store
 * intel records, and a server-side item drop. Each RPC finds players by index through
 * PlayerCustomRegistry and wraps its body in try/catch, so errors are logged through Plugin.Logger
 * instead of thrown. Changes to shared game state, such as applying effects, broadcasting sounds
 * or moving items, are gated on runner.IsServer, while UI feedback runs on every peer that
 * receives the call. Private members of game types are reached through Harmony's Traverse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;
using UnityEngine.Scripting;
using Newtonsoft.Json;
using HarmonyLib;
using static LycansNewRoles.PlayerCustom;
using LycansNewRoles.NewEffects;
using System.Linq.Expressions;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Coroutine, so it has to be started with StartCoroutine; the light stays on for waitTime
        /// seconds and is then switched off through the private shotLight field.
        /// </summary>
        IEnumerator WaitAndDisableLight(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            Traverse.Create(PlayerController).Field<Light>("shotLight").Value.enabled = false;
        }

        /// <summary>
        /// Any peer may send this, and every peer runs it, so the body must separate server-only
        /// work from per-client feedback.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.All)]
        public static void Rpc_Ritualist_Ritual(NetworkRunner runner, int playerIndex, int effectIndex)
        {
            try
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);

                // Nothing happens unless the caster's primary power is Ritualist; a mismatched
                // index only skips the body.
                if (player.PrimaryRolePower == PlayerPrimaryRolePower.Ritualist)
                {
                    Effect effect = EffectManager.GetEffect(effectIndex);

                    // Effect types not listed below keep 0, so they get no added duration. Each
                    // check is independent, so a MuteEffect ends with 55 passed as the
                    // extra-duration argument.
                    float durationIncrease = 0f;

                    if(effect is MuteEffect) durationIncrease = 55;
                    if(effect is DeafnessEffect) durationIncrease = 20;
                    if(effect is ParanoiaEffect) durationIncrease = 12;
                    if (effect is FlatulenceEffect) durationIncrease = 20;
                    if (effect is NearsightedEffect) durationIncrease = 25;

                    // Targets are filtered when they are enumerated: only players who are neither
                    // dead nor wolves, and the caster is included if they qualify.
                    foreach (PlayerCustom p in PlayerCustomRegistry.Where(p => !p.PlayerController.IsDead && !p.PlayerController.IsWolf))
                    {
                        // The uses check runs inside the loop but reads the value before the
                        // decrement further down, so every target in one call sees the same count.
                        // For example, with 1 use left all targets are affected, and only
                        // afterwards does the count drop to 0.
                        if(runner.IsServer && player.PrimaryRolePowerRemainingUses > 0)
                        {
                            ApplyEffectToPlayer(p.PlayerController, effect, runner, 1f, durationIncrease);
                            Rpc_Effect_On_Player(runner, p.Index, 2);
                            GameManager.Rpc_BroadcastFollowSound(runner, "SUCCESS_SHOT", p.PlayerController.transform.position, 15f, 0.5f);
                        }
                        
                        // The flash runs on every peer for each target, whether or not the server
                        // applied the effect.
                        p.FlashPlayer(Color.blue);
                    }

                    // The decrement runs on every peer that receives the RPC, not only the server,
                    // and happens once per call after the loop.
                    player.PrimaryRolePowerRemainingUses -= 1;
                    player.ReduceMaterialAfterPowerUse();

                    // The translated effect name is placed into the notification shown on each
                    // client.
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_RITUAL_NOTIFICATION", 0.5f, 3f, new List<object>() { TranslationManager.Instance.GetTranslation(effect.GetTranslateKey()) });
                
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Ritualist_Ritual error: " + ex);
            }
        }

        /// <summary>
        /// Change callback for the Angel property; [Preserve] keeps it from being stripped. The
        /// screen flash and sound play only on a client whose camera is currently viewing the
        /// changed player.
        /// </summary>
        [Preserve]
        public static void AngelChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom behaviour = changed.Behaviour;
                if(behaviour.Ref == PlayerController.Local.LocalCameraHandler.PovPlayer.Ref)
                {
                    if (behaviour.Angel)
                    {
                        ColorAdjustmentManager.FlashScreen(Color.green);
                        AudioManager.Play("AngelHeal", AudioManager.MixerTarget.SFX, 0.4f, 1f);
                    }
                }
                // AlreadyAngeledToday is set when Angel turns on and is never cleared here.
                if (behaviour.Angel)
                {
                    behaviour.AlreadyAngeledToday = true;
                }
                // Visibility is refreshed both when Angel turns on and when it turns off.
                behaviour.UpdateVisibility();
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("AngelChanged error: " + ex);
            }
        }


        #region DetectiveIntel
        /// <summary>
        /// Each detective RPC builds a typed intel record stamped with the current day and appends
        /// it to the player's DetectiveIntelList on every peer. Only the owning client then opens
        /// the panel and calls UpdateCursor(false).
        /// </summary>
        [Rpc(RpcSources.InputAuthority | RpcSources.StateAuthority, RpcTargets.All)]
        public static void Rpc_Detective_Intel_One_Is_Evil(NetworkRunner runner, int playerIndex, int targetPlayerIndex1, int targetPlayerIndex2, int targetPlayerIndex3)
        {
            try
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);

                PlayerDetectiveIntelOneIsEvil playerDetectiveIntel = new PlayerDetectiveIntelOneIsEvil() { DayObtained = GameManagerCustom.Instance.CurrentDay };
                // An index of -1 marks an unused slot, so the record holds 0 to 3 refs. For
                // example, the arguments (4, -1, 7) give the refs of players 4 and 7, in that
                // order.
                if (targetPlayerIndex1 != -1) playerDetectiveIntel.PlayerRefs.Add(PlayerCustomRegistry.GetPlayer(targetPlayerIndex1).Ref);
                if (targetPlayerIndex2 != -1) playerDetectiveIntel.PlayerRefs.Add(PlayerCustomRegistry.GetPlayer(targetPlayerIndex2).Ref);
                if (targetPlayerIndex3 != -1) playerDetectiveIntel.PlayerRefs.Add(PlayerCustomRegistry.GetPlayer(targetPlayerIndex3).Ref);

                player.DetectiveIntelList.Add(playerDetectiveIntel);

                // Compares against the local player, not the camera's point-of-view player, so
                // spectators never get the panel.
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

        [Rpc(RpcSources.InputAuthority | RpcSources.StateAuthority, RpcTargets.All)]
        public static void Rpc_Detective_Intel_Different_Sides(NetworkRunner runner, int playerIndex, int targetPlayerIndex1, int targetPlayerIndex2)
        {
            try
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);

                PlayerDetectiveIntelDifferentSides playerDetectiveIntel = new PlayerDetectiveIntelDifferentSides() { DayObtained = GameManagerCustom.Instance.CurrentDay };
                // Same -1 convention as above, with at most two refs.
                if (targetPlayerIndex1 != -1) playerDetectiveIntel.PlayerRefs.Add(PlayerCustomRegistry.GetPlayer(targetPlayerIndex1).Ref);
                if (targetPlayerIndex2 != -1) playerDetectiveIntel.PlayerRefs.Add(PlayerCustomRegistry.GetPlayer(targetPlayerIndex2).Ref);

                player.DetectiveIntelList.Add(playerDetectiveIntel);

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

        [Rpc(RpcSources.InputAuthority | RpcSources.StateAuthority, RpcTargets.All)]
        public static void Rpc_Detective_Intel_Not_Wolf(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            try
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);

                // There is no -1 check here, so targetPlayerIndex must name a registered player or
                // the lookup fails and the error is logged.
                PlayerDetectiveIntelNotWolf playerDetectiveIntel = new PlayerDetectiveIntelNotWolf() { DayObtained = GameManagerCustom.Instance.CurrentDay, Target = PlayerCustomRegistry.GetPlayer(targetPlayerIndex).Ref };

                player.DetectiveIntelList.Add(playerDetectiveIntel);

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

        [Rpc(RpcSources.InputAuthority | RpcSources.StateAuthority, RpcTargets.All)]
        public static void Rpc_Detective_Intel_Transformations_And_Detransformations(NetworkRunner runner, int playerIndex, int transformations, int detransformations)
        {
            try
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);

                // The counts are stored exactly as the caller sends them; nothing is computed on
                // the receiving side.
                PlayerDetectiveIntelTransformationsAndDetransformations playerDetectiveIntel = new PlayerDetectiveIntelTransformationsAndDetransformations() { DayObtained = GameManagerCustom.Instance.CurrentDay, Transformations = transformations, Detransformations = detransformations};

                player.DetectiveIntelList.Add(playerDetectiveIntel);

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

        [Rpc(RpcSources.InputAuthority | RpcSources.StateAuthority, RpcTargets.All)]
        public static void Rpc_Detective_Intel_Wolves_And_Solo_Roles_Remaining(NetworkRunner runner, int playerIndex, int wolves, int soloRoles)
        {
            try
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);

                // As above, wolves and soloRoles are stored unchanged and tagged with the current
                // day.
                PlayerDetectiveIntelWolvesAndSoloRolesRemaining playerDetectiveIntel = new PlayerDetectiveIntelWolvesAndSoloRolesRemaining() { DayObtained = GameManagerCustom.Instance.CurrentDay, Wolves = wolves, SoloRoles = soloRoles };

                player.DetectiveIntelList.Add(playerDetectiveIntel);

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
        #endregion

        /// <summary>
        /// Only the input authority can send this, and only the server performs the drop; other
        /// peers do nothing.
        /// </summary>
        [Rpc(RpcSources.InputAuthority, RpcTargets.All)]
        public static void Rpc_Drop_Item(NetworkRunner runner, int playerIndex)
        {
            try
            {
                if (runner.IsServer)
                {
                    PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
                    PlayerController playerController = player.PlayerController;
                    if (playerController.Item != null)
                    {
                        // A held BulletItem is never dropped; the method returns early and leaves
                        // it in hand.
                        if (playerController.Item is BulletItem) return;
                        Item item = playerController.Item;
                        // The owner is cleared by writing the private _Owner backing field between
                        // the two copy calls, so the networked state picks up PlayerRef.None.
                        // Input authority is then released as well.
                        item.CopyStateToBackingFields();
                        Traverse.Create(item).Field("_Owner").SetValue(PlayerRef.None);
                        item.CopyBackingFieldsToState(true);
                        item.Object.AssignInputAuthority(PlayerRef.None);
                        playerController.Item = null;
                        // Unparenting detaches the item from the player before it is moved into
                        // world space.
                        item.transform.SetParent(null);
                        // The item is placed a third of a unit in front of the player, with its
                        // rotation reset.
                        item.transform.position = playerController.transform.position + playerController.transform.forward / 3f;
                        item.transform.rotation = Quaternion.identity;
                        // The private collider and mesh renderers are re-enabled through Traverse.
                        Traverse.Create(item).Field<Collider>("itemCollider").Value.enabled = true;
                        MeshRenderer[] meshRenderers = Traverse.Create(item).Field<MeshRenderer[]>("meshRenderers").Value;
                        for (int i = 0; i < meshRenderers.Length; i++)
                        {
                            meshRenderers[i].enabled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Drop_Item error: " + ex);
            }
        }

        /// <summary>
        /// Change callback for the Downed property. Entering the downed state freezes the movement
        /// animation, loops the stun animation, and restarts the downed particles; Clear before
        /// Play removes particles left from earlier.
        /// </summary>
        [Preserve]
        public static void DownedChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom behaviour = changed.Behaviour;
                if (behaviour.Downed)
                {
                    behaviour.PlayerController.CanMoveAnimation = false;
                    behaviour.PlayerAnimations.SetLoopAnimation("HumanM@Stun01", true);
                    foreach (ParticleSystem system in behaviour.DownedParticleSystem.GetComponentsInChildren<ParticleSystem>())
                    {
                        system.Clear();
                        system.Play();
                    }
                }
                else
                {
                    // On recovery the particles are stopped rather than cleared, so live particles
                    // finish fading.
                    foreach (ParticleSystem system in behaviour.DownedParticleSystem.GetComponentsInChildren<ParticleSystem>())
                    {
                        system.Stop();
                    }
                    // Movement and animation are restored only for living players, so a player who
                    // dies while downed keeps the stun pose.
                    if (!behaviour.PlayerController.IsDead)
                    {
                        behaviour.UpdateCanMoveAnimation();
                        // A recovered player goes into the question loop only during day
                        // discussion while voting is open and IdVoted equals -2. Otherwise the
                        // stun loop is turned off.
                        if (GameManager.LocalGameState == GameState.EGameState.DayDiscussion && GameManager.Instance.CanVote && behaviour.PlayerController.IdVoted == -2)
                        {
                            behaviour.PlayerAnimations.SetLoopAnimation("HumanM@Question01", true);
                        }
                        else
                        {
                            behaviour.PlayerAnimations.SetLoopAnimation("HumanM@Stun01", false);
                        }
                    }
                }
                // Color adjustment is refreshed only on the client whose camera is viewing this
                // player.
                if (behaviour.PlayerController == PlayerController.Local.LocalCameraHandler.PovPlayer)
                {
                    ColorAdjustmentManager.UpdateColorAdjustment();
                }
                // The private UpdateCollider method is called through Traverse for both states, so
                // the collider follows the new Downed value.
                Traverse.Create(behaviour.PlayerController).Method("UpdateCollider").GetValue();
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("DownedChanged error: " + ex);
            }
        }
    }
}
