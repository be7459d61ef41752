/*
 * Assigns the new primary role and the primary role power, then reacts to networked changes. Both
 * assigners write PrimaryRolePowerRemainingUses, and the power's default branch reads
 * NewPrimaryRole. The RPCs look up a player by index through PlayerCustomRegistry, change game
 * state only when runner.IsServer is true, and log any exception to Plugin.Logger instead of
 * rethrowing it. The static Changed<PlayerCustom> callbacks run on each peer and refresh the HUD
 * timer, description status, loop animations, visibility, camera point of view, center messages
 * and audio. The HUD timer is updated only for the input-authority owner, and most role feedback
 * only when the player is currently played or observed. [Preserve] keeps these callbacks from
 * being stripped by Unity.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using Fusion;
using LycansNewRoles.NewItems;
using LycansNewRoles.Stats;
using TMPro;
using UnityEngine;
using UnityEngine.Scripting;
using static PlayerController;
using Random = UnityEngine.Random;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Stores the role and grants exactly one power use to VillageIdiot, Scientist, Beast,
        /// Voodoo, Kidnapper and Cultist. Any other role leaves PrimaryRolePowerRemainingUses as it
        /// was. For example, Cultist sets it to 1, while Spy keeps whatever count it already had.
        /// </summary>
        public void GiveNewPrimaryRole(PlayerNewPrimaryRole role)
        {
            NewPrimaryRole = role;
            switch (role)
            {
                // The two stacked labels share a single assignment, so VillageIdiot and Scientist
                // behave identically here.
                case PlayerNewPrimaryRole.VillageIdiot:
                case PlayerNewPrimaryRole.Scientist:
                    PrimaryRolePowerRemainingUses = 1;
                    break;
                case PlayerNewPrimaryRole.Beast:
                    PrimaryRolePowerRemainingUses = 1;
                    break;
                case PlayerNewPrimaryRole.Voodoo:
                    PrimaryRolePowerRemainingUses = 1;
                    break;
                case PlayerNewPrimaryRole.Kidnapper:
                    PrimaryRolePowerRemainingUses = 1;
                    break;
                case PlayerNewPrimaryRole.Cultist:
                    PrimaryRolePowerRemainingUses = 1;
                    break;
            }
        }
        /// <summary>
        /// Stores the power and then adjusts the use count. Hunter and Alchemist map onto the base
        /// PlayerController.Role and leave the use count untouched. Necromancer, Deceiver, Warlock
        /// and Predator set one use. Every other power falls into the default branch.
        /// </summary>
        public void GivePrimaryRolePower(PlayerPrimaryRolePower power)
        {
            PrimaryRolePower = power;
            switch (power)
            {
                case PlayerPrimaryRolePower.Hunter:
                    PlayerController.Role = PlayerRole.Hunter;
                    break;
                case PlayerPrimaryRolePower.Alchemist:
                    PlayerController.Role = PlayerRole.Alchemist;
                    break;
                case PlayerPrimaryRolePower.Necromancer:
                    PrimaryRolePowerRemainingUses = 1;
                    break;
                case PlayerPrimaryRolePower.Deceiver:
                    PrimaryRolePowerRemainingUses = 1;
                    break;
                case PlayerPrimaryRolePower.Warlock:
                    PrimaryRolePowerRemainingUses = 1;
                    break;
                case PlayerPrimaryRolePower.Predator:
                    PrimaryRolePowerRemainingUses = 1;
                    break;
                default:
                    // The default branch reads the current NewPrimaryRole, so calling
                    // GiveNewPrimaryRole first makes it see the role just given. A role that
                    // already holds its own single use keeps it. For example, Voodoo with the
                    // Shadow power stays at 1, while Spy with Shadow drops to 0.
                    if (NewPrimaryRole != PlayerNewPrimaryRole.VillageIdiot &&
                        NewPrimaryRole != PlayerNewPrimaryRole.Scientist &&
                        NewPrimaryRole != PlayerNewPrimaryRole.Beast &&
                        NewPrimaryRole != PlayerNewPrimaryRole.Voodoo &&
                        NewPrimaryRole != PlayerNewPrimaryRole.Kidnapper &&
                        NewPrimaryRole != PlayerNewPrimaryRole.Cultist)
                    {
                        PrimaryRolePowerRemainingUses = 0;
                    }
                    break;
            }
        }

        #region RPCS
        /// <summary>
        /// Handles a player's secondary item activation. Any peer may send it and every peer
        /// receives it, on the reliable channel. Only the server acts, and only during Play and
        /// while the player CanPerformActions. The server detonates that player's placed sleeping
        /// gas, if there is one, and records a UseGadget stat.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.All, Channel = RpcChannel.Reliable)]
        public static void Rpc_Activate_Item_Secondary(NetworkRunner runner, int playerIndex)
        {
            try
            {
                // Every receiver runs this method, so this check makes the detonation and the stat
                // happen once, on the server.
                if (runner.IsServer && GameManager.LocalGameState == GameState.EGameState.Play)
                {
                    PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
                    // This return leaves the whole RPC, so a player who cannot act triggers
                    // nothing.
                    if (!player.CanPerformActions) return;
                    // The gas is looked up by the player's PlayerRef. A null result means nothing
                    // is placed, and the call does nothing.
                    var sleepingGasPlaced = SleepingGasPlaced.FindPlayerPlacedSleepingGas(player.Ref);
                    if (sleepingGasPlaced != null)
                    {
                        sleepingGasPlaced.Detonate();
                        // Stats may be null, in which case nothing is recorded. The action stores
                        // the translated item name and the player's position at the moment of
                        // detonation.
                        if (player.Stats != null) player.Stats.AddAction(new PlayerStats.PlayerAction { ActionType = "UseGadget", ActionName = TranslationManager.Instance.GetTranslation("ZENLERA_ITEM_SLEEPING_GAS") }, player.PlayerController.transform.position);
                    }
                }
            }
            catch (System.Exception e)
            {
                // The exception is logged and then swallowed, so the error does not propagate out
                // of the RPC.
                Plugin.Logger.LogError($"Rpc_Activate_Item_Secondary error: {e}");
            }
        }

        /// <summary>
        /// Sent when the given player hits a Magician illusion. On the server, a wolf who is not
        /// already blind receives the blind effect with the arguments 1f and 2f. Non-wolves and
        /// already blind players are ignored.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.All)]
        public static void Rpc_Attack_Magician_Illusion(NetworkRunner runner, int playerIndex)
        {
            try
            {
                // The registry lookup runs on every receiver, before the server check. A failed
                // lookup is therefore logged on each peer.
                var player = PlayerCustomRegistry.GetPlayer(playerIndex);
                // Short-circuit order means IsWolf and Blind are read only on the server. The
                // Blind check stops the effect from being applied again while it is active.
                if (runner.IsServer && (bool)player.PlayerController.IsWolf && !player.Blind) ApplyEffectToPlayer(player.PlayerController, "LycansNewRoles.EffectBlind", runner, 1f, 2f);
            }
            catch (System.Exception e)
            {
                Plugin.Logger.LogError($"Rpc_Attack_Magician_Illusion error: {e}");
            }
        }

        /// <summary>
        /// Cancels whatever timed role action the player is doing. On the server during Play, each
        /// running timer is cleared and movement and target state are reset. Afterwards, on every
        /// peer and in any game state, the loop animations for the player's power, role and
        /// secondary role are stopped. This happens even when no timer was running.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.All)]
        public static void Rpc_Cancel_Current_Action(NetworkRunner runner, int playerIndex)
        {
            try
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
                PlayerController playerController = player.PlayerController;
                if (runner.IsServer && GameManager.LocalGameState == GameState.EGameState.Play)
                {
                    // Only a running primary timer is cleared. If neither timer is running, the
                    // server block changes nothing.
                    if (player.PrimaryRoleActionTimer.IsRunning)
                    {
                        // After the timer is cleared, both the role switch and the power switch
                        // below still run. A player with a listed role and a listed power gets
                        // both resets.
                        player.PrimaryRoleActionTimer = TickTimer.None;
                        switch (player.NewPrimaryRole)
                        {
                            case PlayerNewPrimaryRole.Voodoo:
                            case PlayerNewPrimaryRole.Cultist:
                                player.PrimaryRoleActionTimer = TickTimer.None;
                                player.UpdateCanMoveAnimation();
                                // Voodoo and Cultist forget their chosen target on cancel, so a
                                // later action has to pick one again.
                                player.PrimaryRoleTargetRef = PlayerRef.None;
                                playerController.MovementAction = MovementState.None;
                                break;
                        }
                        switch (player.PrimaryRolePower)
                        {
                            case PlayerPrimaryRolePower.Warlock:
                                player.UpdateCanMoveAnimation();
                                playerController.MovementAction = MovementState.None;
                                break;
                            case PlayerPrimaryRolePower.Acrobat:
                                player.UpdateCanMoveAnimation();
                                playerController.MovementAction = MovementState.None;
                                break;
                            case PlayerPrimaryRolePower.Exorcist:
                                player.UpdateCanMoveAnimation();
                                playerController.MovementAction = MovementState.None;
                                break;
                            case PlayerPrimaryRolePower.Survivalist:
                                player.UpdateCanMoveAnimation();
                                playerController.MovementAction = MovementState.None;
                                break;
                            case PlayerPrimaryRolePower.Scout:
                                player.UpdateCanMoveAnimation();
                                playerController.MovementAction = MovementState.None;
                                break;
                            case PlayerPrimaryRolePower.Necromancer:
                                player.UpdateCanMoveAnimation();
                                playerController.MovementAction = MovementState.None;
                                // Necromancer keeps its target while NewPrimaryRoleUniqueBool is
                                // set and clears it otherwise.
                                if (!player.NewPrimaryRoleUniqueBool)
                                    player.PrimaryRoleTargetRef = PlayerRef.None;
                                break;
                            case PlayerPrimaryRolePower.Runemaster:
                                player.UpdateCanMoveAnimation();
                                playerController.MovementAction = MovementState.None;
                                break;
                        }
                    }
                    // The secondary timer is checked on its own, so one call can cancel a primary
                    // and a secondary action together.
                    if (player.SecondaryRoleActionTimer.IsRunning)
                    {
                        player.SecondaryRoleActionTimer = TickTimer.None;
                        switch (player.SecondaryRole)
                        {
                            case PlayerSecondaryRole.BothTeleporter:
                                player.UpdateCanMoveAnimation();
                                playerController.MovementAction = MovementState.None;
                                break;
                            case PlayerSecondaryRole.BothMedium:
                                player.UpdateCanMoveAnimation();
                                playerController.MovementAction = MovementState.None;
                                // Medium also clears the Crouching animator flag. The hash is
                                // computed by Animator.StringToHash on each call.
                                playerController.UpdateAnimation(Animator.StringToHash("Crouching"), false);
                                break;
                            case PlayerSecondaryRole.BothScavenger:
                                player.UpdateCanMoveAnimation();
                                playerController.MovementAction = MovementState.None;
                                break;
                        }
                    }
                }

                //Stop animations based on powers
                //primary
                switch (player.PrimaryRolePower)
                {
                    // This part sits outside the server block, so each peer stops its local copy
                    // of the animation. Necromancer, Voodoo, Teleporter and Medium stop
                    // CastingLoop, while Cultist and Scavenger stop HumanM@Gathering02.
                    case PlayerPrimaryRolePower.Necromancer:
                        player.PlayerAnimations.SetLoopAnimation("CastingLoop", false);
                        break;
                }
                switch (player.NewPrimaryRole)
                {
                    case PlayerNewPrimaryRole.Voodoo:
                        player.PlayerAnimations.SetLoopAnimation("CastingLoop", false);
                        break;
                    case PlayerNewPrimaryRole.Cultist:
                        player.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
                        break;
                }

                //secondary
                switch (player.SecondaryRole)
                {
                    case PlayerSecondaryRole.BothScavenger:
                        player.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
                        break;
                    case PlayerSecondaryRole.BothTeleporter:
                        player.PlayerAnimations.SetLoopAnimation("CastingLoop", false);
                        break;
                    case PlayerSecondaryRole.BothMedium:
                        player.PlayerAnimations.SetLoopAnimation("CastingLoop", false);
                        break;
                }
            }
            catch (System.Exception e)
            {
                Plugin.Logger.LogError($"Rpc_Cancel_Current_Action error: {e}");
            }
        }
        #endregion RPCS
        #region ON CHANGED RENDER
        //Render
        [Preserve]
        public static void NewPrimaryRoleUniqueBoolChanged(Changed<PlayerCustom> changed)
        {
            // Runs on each peer when NewPrimaryRoleUniqueBool changes. The same flag is shared by
            // several powers and roles, and each case reads it in its own way. The power switch
            // runs first and the role switch second, so a player matching one case in each gets
            // both reactions.
            try
            {
                PlayerCustom playerCustom = changed.Behaviour;

                switch (playerCustom.PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Shadow:
                        // Looks up the player whose view the local camera currently shows, who may
                        // not be the local player when observing. If that player is a wolf, every
                        // other living player recomputes visibility.
                        PlayerCustom povPlayerInfo = PlayerCustomRegistry.GetPlayer(global::PlayerController.Local.LocalCameraHandler.PovPlayer.Ref);
                        if ((bool)povPlayerInfo.PlayerController.IsWolf)
                        {
                            foreach (PlayerCustom otherPlayer in PlayerCustomRegistry.Where(o => !o.PlayerController.IsDead && o.Ref != povPlayerInfo.Ref))
                            {
                                otherPlayer.UpdateVisibility();
                            }
                        }
                        break;
                    case PlayerPrimaryRolePower.Possessor:
                        //Need to update possessor local status. Update() (newer) of this class may do that but not for other players
                        if (playerCustom.IsCurrentlyPlayedOrObserved)
                        {
                            playerCustom.UpdateDescriptionStatusIfNeeded();

                            // The camera switches only once the current materials reach the
                            // requirement. For example, with RequiredMaterials 3 and 3 collected,
                            // a true flag moves the view to the target and a false flag returns it
                            // to the local player.
                            if (playerCustom.PrimaryRolePowerCurrentMaterials >= playerCustom.PowerMaterialsInfo.RequiredMaterials)
                            {
                                //need to switch pov here for local player (this was handled in update() but delayed so without this it will have delay)
                                if (playerCustom.NewPrimaryRoleUniqueBool)
                                {
                                    // PrimaryRoleTargetRef is resolved through PlayerRegistry
                                    // rather than PlayerCustomRegistry, because SwitchPov takes
                                    // the base player.
                                    global::PlayerController.Local.LocalCameraHandler.SwitchPov(PlayerRegistry.GetPlayer(playerCustom.PrimaryRoleTargetRef));
                                }
                                else
                                {
                                    global::PlayerController.Local.LocalCameraHandler.SwitchPov(global::PlayerController.Local);
                                }
                            }
                        }
                        break;
                    case PlayerPrimaryRolePower.Specter:
                        // Specter recomputes only its own visibility, on every peer, without the
                        // played-or-observed check.
                        playerCustom.UpdateVisibility();
                        break;
                    case PlayerPrimaryRolePower.Necromancer:
                    case PlayerPrimaryRolePower.Sneak:
                    case PlayerPrimaryRolePower.Tracker:
                        //display correct HUD activate / deactivate
                        if (playerCustom.IsCurrentlyPlayedOrObserved)
                            playerCustom.UpdateDescriptionStatusIfNeeded();
                        break;
                    case PlayerPrimaryRolePower.Avatar:
                        // Avatar refreshes the description status the same way as the Necromancer,
                        // Sneak and Tracker case.
                        if (playerCustom.IsCurrentlyPlayedOrObserved)
                            playerCustom.UpdateDescriptionStatusIfNeeded();
                        break;
                }

                switch (playerCustom.NewPrimaryRole)
                {
                    case PlayerNewPrimaryRole.Spy:
                        if (playerCustom.IsCurrentlyPlayedOrObserved)
                            playerCustom.UpdateDescriptionStatusIfNeeded();
                        break;
                    case PlayerNewPrimaryRole.Mercenary:
                        // Mercenary reacts only when the flag becomes true. The Mercenary's viewer
                        // sees the hunted message, and everyone else sees the hunt message. Their
                        // message takes the Ping input's display text, with " -" removed, as a
                        // parameter.
                        if (playerCustom.NewPrimaryRoleUniqueBool)
                        {
                            if (playerCustom.IsCurrentlyPlayedOrObserved)
                                UIManager.ShowRedCenterMessage("ZENLERA_UI_MERCENARY_HUNTED", 0.4f, 5);
                            else
                                UIManager.ShowRedCenterMessage("ZENLERA_UI_MERCENARY_HUNT", 0.4f, 5, new List<object> { LycansUtility.GetInputDisplayCustom(Managers.InputActionName.Ping).Replace(" -", "") });

                            // The alert sound plays on every peer, not only for the viewer.
                            AudioManager.Play("ScoutAlert", AudioManager.MixerTarget.Mechanism);
                        }
                        break;
                    case PlayerNewPrimaryRole.Kidnapper:
                        if (playerCustom.IsCurrentlyPlayedOrObserved)
                        {
                            // When the Kidnapper is played or observed, every player's CustomAudio
                            // volume is recomputed, not just the Kidnapper's own.
                            foreach (PlayerCustom player in PlayerCustomRegistry.AllPlayers)
                            {
                                player.CustomAudio.UpdateVolume();
                            }
                        }
                        break;
                    case PlayerNewPrimaryRole.Cultist:
                        // Cultist follows the Mercenary pattern, with one message for the
                        // Cultist's viewer and another for everyone else. Neither takes a
                        // parameter.
                        if (playerCustom.NewPrimaryRoleUniqueBool)
                        {
                            if (playerCustom.IsCurrentlyPlayedOrObserved)
                                UIManager.ShowRedCenterMessage("ZENLERA_UI_CULTIST_HUNT_CULTIST", 0.4f, 5);
                            else
                                UIManager.ShowRedCenterMessage("ZENLERA_UI_CULTIST_HUNT_OTHERS", 0.4f, 5);

                            AudioManager.Play("ScoutAlert", AudioManager.MixerTarget.Mechanism);
                        }
                        break;
                }
            }
            catch (System.Exception re)
            {
                Plugin.Logger.LogError($"NewPrimaryRoleUniqueBoolChanged error: {re}");
            }
            
        }
        /// <summary>
        /// Only the input-authority owner shows the sabotage timer in the HUD, passing the timer
        /// together with its Runner.
        /// </summary>
        [Preserve]
        public static void SabotageTimerChanged(Changed<PlayerCustom> changed)
        {

            try
            {
                PlayerCustom player = changed.Behaviour;
                if (player.HasInputAuthority) UIManager.UpdateTimer(player.SabotageTimer, player.Runner, "ZENLERA_UI_ACTION_SABOTAGE");
            }
            catch (System.Exception re)
            {
                Plugin.Logger.LogError($"SabotageTimerChanged error: {re}");
            }
        }
        /// <summary>
        /// The gathering loop animation mirrors TrapDisarmTimer.IsRunning on every peer, so other
        /// players see the disarm happening. Only the owner's HUD shows the timer.
        /// </summary>
        [Preserve]
        public static void TrapDisarmTimerChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom player = changed.Behaviour;
                if (player.TrapDisarmTimer.IsRunning)
                {
                    player.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", true);
                }
                else
                {
                    player.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
                }
                if (player.HasInputAuthority) UIManager.UpdateTimer(player.TrapDisarmTimer, player.Runner, "ZENLERA_UI_ACTION_DISARM");
            }
            catch (System.Exception re)
            {
                Plugin.Logger.LogError($"TrapDisarmTimerChanged error: {re}");
            }
        }
        /// <summary>
        /// Picks the HUD label for the owner's primary action timer. The power is checked first. A
        /// labelled case updates the timer and returns, and a bare return leaves the HUD untouched.
        /// A break or an unlisted power falls through to the role switch. If neither switch
        /// returns, the timer is hidden. For example, Saboteur with Voodoo shows the reanimate
        /// label, while Saboteur with Lover hides the timer.
        /// </summary>
        [Preserve]
        public static void PrimaryRoleActionTimerChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom player = changed.Behaviour;

                if (player.HasInputAuthority)
                {
                    switch (player.PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Necromancer:
                            UIManager.UpdateTimer(player.PrimaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_RESURRECT");
                            return;
                        case PlayerPrimaryRolePower.Warlock:
                            UIManager.UpdateTimer(player.PrimaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_SHAPESHIFT");
                            return;
                        case PlayerPrimaryRolePower.Acrobat:
                            UIManager.UpdateTimer(player.PrimaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_JUMP");
                            return;
                        case PlayerPrimaryRolePower.Exorcist:
                            UIManager.UpdateTimer(player.PrimaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_PLACE_DETECTOR");
                            return;
                        case PlayerPrimaryRolePower.Survivalist:
                            UIManager.UpdateTimer(player.PrimaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_SURVIVALIST_SELF_BUFF");
                            return;
                        case PlayerPrimaryRolePower.Scout:
                            UIManager.UpdateTimer(player.PrimaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_PLACE_RADAR");
                            return;
                        case PlayerPrimaryRolePower.Magician:
                            UIManager.UpdateTimer(player.PrimaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_PLACE_MAGICIAN_BEACON");
                            return;
                        case PlayerPrimaryRolePower.Runemaster:
                            UIManager.UpdateTimer(player.PrimaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_PLACE_RUNE");
                            return;
                        case PlayerPrimaryRolePower.Shadow:
                            UIManager.UpdateTimer(player.PrimaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_SHADOW_AURA");
                            return;
                        // Deceiver, and Ritualist below, return before the role is consulted, so
                        // their role never sets or hides the timer.
                        case PlayerPrimaryRolePower.Deceiver: return;
                        case PlayerPrimaryRolePower.Saboteur: break;
                        case PlayerPrimaryRolePower.Possessor: break;
                        case PlayerPrimaryRolePower.Bomber: break;
                        case PlayerPrimaryRolePower.Tracker: break;
                        case PlayerPrimaryRolePower.Ritualist: return;
                        case PlayerPrimaryRolePower.Fartmaster: break;
                        case PlayerPrimaryRolePower.Investigator: break;
                        case PlayerPrimaryRolePower.Priest: break;
                        case PlayerPrimaryRolePower.Hermit: break;
                    }
                    switch (player.NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.Agent: break;
                        case PlayerNewPrimaryRole.Voodoo:
                            UIManager.UpdateTimer(player.PrimaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_REANIMATE");
                            return;
                        case PlayerNewPrimaryRole.Cultist:
                            UIManager.UpdateTimer(player.PrimaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_PLACE_SKULL");
                            return;
                        // VillageIdiot, Spy and Scientist leave the HUD exactly as it is, which
                        // differs from Lover and Beast, whose timer gets hidden.
                        case PlayerNewPrimaryRole.VillageIdiot: return;
                        case PlayerNewPrimaryRole.Spy: return;
                        case PlayerNewPrimaryRole.Scientist: return;
                        case PlayerNewPrimaryRole.Lover: break;
                        case PlayerNewPrimaryRole.Beast: break;
                    }
                    // Reached only when no case returned, which also covers any power and role not
                    // listed in either switch.
                    UIManager.HideTimer();
                }
            }
            catch (System.Exception re)
            {
                Plugin.Logger.LogError($"PrimaryRoleActionTimerChanged error: {re}");
            }

        }
        /// <summary>
        /// Chooses the owner's HUD label for the secondary action. Scavenger's label depends on
        /// whether the player is a wolf when the callback runs. Merchant refreshes its description
        /// status instead of a timer. There is no HideTimer call here, so an unlisted secondary
        /// role leaves the HUD unchanged.
        /// </summary>
        [Preserve]
        public static void SecondaryRoleActionTimerChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom player = changed.Behaviour;

                if (player.HasInputAuthority)
                {
                    switch (player.SecondaryRole)
                    {
                        case PlayerSecondaryRole.BothTeleporter:
                            UIManager.UpdateTimer(player.SecondaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_TELEPORT");
                            break;
                        case PlayerSecondaryRole.BothMedium:
                            UIManager.UpdateTimer(player.SecondaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_CONSULT");
                            break;
                        case PlayerSecondaryRole.BothScavenger:
                            if ((bool)player.PlayerController.IsWolf)
                                UIManager.UpdateTimer(player.SecondaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_SCAVENGER_EAT");
                            else
                                UIManager.UpdateTimer(player.SecondaryRoleActionTimer, player.Runner, "ZENLERA_UI_ACTION_SCAVENGER_SEARCH");
                            break;
                        case PlayerSecondaryRole.BothMerchant:
                            player.UpdateDescriptionStatusIfNeeded();
                            break;
                    }
                }
            }
            catch (System.Exception re)
            {
                Plugin.Logger.LogError($"SecondaryRoleActionTimerChanged error: {re}");
            }

        }
        /// <summary>
        /// Only the input-authority owner sees the Survivalist save timer. Other peers ignore the
        /// change.
        /// </summary>
        [Preserve]
        public static void SurvivalistSaveTimerChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom player = changed.Behaviour;
                if (player.HasInputAuthority) UIManager.UpdateTimer(player.SurvivalistSaveTimer, player.Runner, "ZENLERA_UI_ACTION_SURVIVALIST_SAVE");
            }
            catch (System.Exception re)
            {
                Plugin.Logger.LogError($"SurvivalistSaveTimerChanged error: {re}");
            }
        }
        #endregion
    }
}
