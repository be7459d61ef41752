/*
 * Reacts to Fusion networked-property changes on PlayerCustom by refreshing local presentation for
 * the player concerned: visibility, camera point of view, description status, red center messages,
 * alert sounds, loop animations and the action timer in the UI. Which reaction runs is picked from
 * the player's PrimaryRolePower, NewPrimaryRole or SecondaryRole. Three static RPCs do server-side
 * work: detonating a placed sleeping gas, blinding a wolf that attacks a magician illusion, and
 * cancelling a running role action. The cancel RPC also stops loop animations on whichever peer
 * runs it. Two instance methods assign a new primary role or a primary role power and set
 * PrimaryRolePowerRemainingUses; the power method reads NewPrimaryRole, so the order in which they
 * are called changes the result.
 */
using System;
using System.Collections.Generic;
using Fusion;
using LycansNewRoles.Stats;
using UnityEngine;
using UnityEngine.Scripting;

namespace LycansNewRoles;

public partial class PlayerCustom : NetworkBehaviour
{
    /// <summary>
    /// Fusion change callback, kept from Unity code stripping by Preserve. The two switches are
    /// independent, so one change can fire both a power reaction and a new-role reaction for the
    /// same player.
    /// </summary>
    [Preserve]
    public static void NewPrimaryRoleUniqueBoolChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var behaviour = changed.Behaviour;
            switch (behaviour.PrimaryRolePower)
            {
                case PlayerPrimaryRolePower.Shadow:
                {
                    // The camera's point-of-view player is used rather than the local player. A
                    // client watching a wolf therefore gets the same refresh as that wolf's own
                    // client.
                    var povPlayerCustom = PlayerCustomRegistry.GetPlayer(PlayerController.Local.LocalCameraHandler.PovPlayer.Ref);
                    if (povPlayerCustom.PlayerController.IsWolf)
                    {
                        // Dead players and the viewed player are skipped; every other living
                        // player recomputes its visibility.
                        foreach (var playerCustom in PlayerCustomRegistry.Where(o => !o.PlayerController.IsDead && o.Ref != povPlayerCustom.Ref))
                        {
                            playerCustom.UpdateVisibility();
                        }
                    }
                    break;
                }
                case PlayerPrimaryRolePower.Possessor:
                {
                    if (behaviour.IsCurrentlyPlayedOrObserved)
                    {
                        behaviour.UpdateDescriptionStatusIfNeeded();
                        // Once PrimaryRolePowerCurrentMaterials reaches RequiredMaterials, the
                        // flag moves the local camera. With RequiredMaterials 3 and 2 collected,
                        // only the description is refreshed; with 3 collected, true switches the
                        // view to the player in PrimaryRoleTargetRef and false returns it to the
                        // local player.
                        if (!(behaviour.PrimaryRolePowerCurrentMaterials < behaviour.PowerMaterialsInfo.RequiredMaterials))
                        {
                            if (behaviour.NewPrimaryRoleUniqueBool)
                            {
                                PlayerController.Local.LocalCameraHandler.SwitchPov(PlayerRegistry.GetPlayer(behaviour.PrimaryRoleTargetRef));
                            }
                            else
                            {
                                PlayerController.Local.LocalCameraHandler.SwitchPov(PlayerController.Local);
                            }
                        }
                    }
                    break;
                }
                case PlayerPrimaryRolePower.Specter:
                    // Unlike the other cases, this refresh runs on every client, not only the one
                    // playing or observing this player.
                    behaviour.UpdateVisibility();
                    break;
                case PlayerPrimaryRolePower.Necromancer:
                case PlayerPrimaryRolePower.Sneak:
                case PlayerPrimaryRolePower.Tracker:
                case PlayerPrimaryRolePower.Avatar:
                {
                    // These powers change only the shown description, so clients not viewing this
                    // player skip the work.
                    if (behaviour.IsCurrentlyPlayedOrObserved)
                    {
                        behaviour.UpdateDescriptionStatusIfNeeded();
                    }
                    break;
                }
            }

            switch (behaviour.NewPrimaryRole)
            {
                case PlayerNewPrimaryRole.Spy:
                    if (behaviour.IsCurrentlyPlayedOrObserved)
                    {
                        behaviour.UpdateDescriptionStatusIfNeeded();
                    }
                    break;

                case PlayerNewPrimaryRole.Mercenary:
                    // The Mercenary reacts only when the flag turns true; clearing it shows
                    // nothing and plays no sound.
                    if (behaviour.NewPrimaryRoleUniqueBool)
                    {
                        // The played or observed mercenary sees the hunted message. All other
                        // clients see the hunt message.
                        if (behaviour.IsCurrentlyPlayedOrObserved)
                        {
                            UIManager.ShowRedCenterMessage("ZENLERA_UI_MERCENARY_HUNTED", 0.4f, 5f);
                        }
                        else
                        {
                            // The hunt message receives the Ability2Hold key display as an
                            // argument, with every " -" removed.
                            UIManager.ShowRedCenterMessage("ZENLERA_UI_MERCENARY_HUNT", 0.4f, 5f, new List<object>()
                            {
                                LycansUtility.GetInputDisplayCustom(Managers.InputActionName.Ability2Hold).Replace(" -","")
                            });
                        }

                        // The alert plays in both branches, so every client hears it.
                        AudioManager.Play("ScoutAlert");
                    }

                    break;

                case PlayerNewPrimaryRole.Kidnapper:
                    if (behaviour.IsCurrentlyPlayedOrObserved)
                    {
                        // Any change of the flag on a kidnapper being played or observed makes
                        // every player's custom audio recompute its volume.
                        foreach (var playerCustom in PlayerCustomRegistry.AllPlayers)
                        {
                            playerCustom.CustomAudio.UpdateVolume();
                        }
                    }
                    break;

                case PlayerNewPrimaryRole.Cultist:
                    // Same pattern as the Mercenary: only a true flag reacts. The cultist being
                    // played or observed gets one message, every other client gets the other, and
                    // all hear the alert.
                    if (behaviour.NewPrimaryRoleUniqueBool)
                    {
                        if (behaviour.IsCurrentlyPlayedOrObserved)
                        {
                            UIManager.ShowRedCenterMessage("ZENLERA_UI_CULTIST_HUNT_CULTIST", 0.4f, 5f);
                        }
                        else
                        {
                            UIManager.ShowRedCenterMessage("ZENLERA_UI_CULTIST_HUNT_OTHERS", 0.4f, 5f);
                        }

                        AudioManager.Play("ScoutAlert");
                    }

                    break;
            }
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed so one failing reaction does not break the callback
            // chain.
            Plugin.Logger.LogError("NewPrimaryRoleUniqueBoolChanged error: " + e);
        }
    }

    [Preserve]
    public static void SabotageTimerChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var behaviour = changed.Behaviour;
            // Only the client with input authority over this player shows the timer. Other clients
            // ignore the change.
            if (behaviour.HasInputAuthority)
            {
                UIManager.UpdateTimer(behaviour.SabotageTimer, behaviour.Runner, "ZENLERA_UI_ACTION_SABOTAGE");
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("SabotageTimerChanged error: " + e);
        }
    }

    [Preserve]
    public static void TrapDisarmTimerChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var behaviour = changed.Behaviour;
            // The gathering loop follows the timer on every client, so all peers see the disarm
            // animation. The UI timer below is still limited to input authority.
            if (behaviour.TrapDisarmTimer.IsRunning)
            {
                behaviour.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02");
            }
            else
            {
                behaviour.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
            }

            if (behaviour.HasInputAuthority)
            {
                UIManager.UpdateTimer(behaviour.TrapDisarmTimer, behaviour.Runner, "ZENLERA_UI_ACTION_DISARM");
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("TrapDisarmTimerChanged error: " + e);
        }
    }

    [Preserve]
    public static void PrimaryRoleActionTimerChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var behaviour = changed.Behaviour;

            // The primary power is checked first. A player whose power has a label never reaches
            // the NewPrimaryRole check.
            if (behaviour.HasInputAuthority)
            {
                switch (behaviour.PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Necromancer:
                        UIManager.UpdateTimer(behaviour.PrimaryRoleActionTimer, behaviour.Runner,
                            "ZENLERA_UI_ACTION_RESURRECT");
                        break;

                    case PlayerPrimaryRolePower.Warlock:
                        UIManager.UpdateTimer(behaviour.PrimaryRoleActionTimer, behaviour.Runner,
                            "ZENLERA_UI_ACTION_SHAPESHIFT");
                        break;

                    case PlayerPrimaryRolePower.Acrobat:
                        UIManager.UpdateTimer(behaviour.PrimaryRoleActionTimer, behaviour.Runner,
                            "ZENLERA_UI_ACTION_JUMP");
                        break;

                    case PlayerPrimaryRolePower.Exorcist:
                        UIManager.UpdateTimer(behaviour.PrimaryRoleActionTimer, behaviour.Runner,
                            "ZENLERA_UI_ACTION_PLACE_DETECTOR");
                        break;

                    case PlayerPrimaryRolePower.Survivalist:
                        UIManager.UpdateTimer(behaviour.PrimaryRoleActionTimer, behaviour.Runner,
                            "ZENLERA_UI_ACTION_SURVIVALIST_SELF_BUFF");
                        break;

                    case PlayerPrimaryRolePower.Scout:
                        UIManager.UpdateTimer(behaviour.PrimaryRoleActionTimer, behaviour.Runner,
                            "ZENLERA_UI_ACTION_PLACE_RADAR");
                        break;

                    case PlayerPrimaryRolePower.Magician:
                        UIManager.UpdateTimer(behaviour.PrimaryRoleActionTimer, behaviour.Runner,
                            "ZENLERA_UI_ACTION_PLACE_MAGICIAN_BEACON");
                        break;

                    case PlayerPrimaryRolePower.Runemaster:
                        UIManager.UpdateTimer(behaviour.PrimaryRoleActionTimer, behaviour.Runner,
                            "ZENLERA_UI_ACTION_PLACE_RUNE");
                        break;

                    case PlayerPrimaryRolePower.Shadow:
                        UIManager.UpdateTimer(behaviour.PrimaryRoleActionTimer, behaviour.Runner,
                            "ZENLERA_UI_ACTION_SHADOW_AURA");
                        break;

                    // Deceiver and Ritualist leave the timer display as it is. This is unlike the
                    // default path, which can hide it.
                    case PlayerPrimaryRolePower.Deceiver:
                    case PlayerPrimaryRolePower.Ritualist:
                        break;
                    default:
                        // Powers without a case here fall back to the new primary role. Voodoo and
                        // Cultist get their own labels.
                        switch (behaviour.NewPrimaryRole)
                        {
                            case PlayerNewPrimaryRole.Voodoo:
                                UIManager.UpdateTimer(behaviour.PrimaryRoleActionTimer, behaviour.Runner,
                                    "ZENLERA_UI_ACTION_REANIMATE");
                                break;

                            case PlayerNewPrimaryRole.Cultist:
                                UIManager.UpdateTimer(behaviour.PrimaryRoleActionTimer, behaviour.Runner,
                                    "ZENLERA_UI_ACTION_PLACE_SKULL");
                                break;
                            // These roles also leave the display untouched.
                            case PlayerNewPrimaryRole.VillageIdiot:
                            case PlayerNewPrimaryRole.Scientist:
                            case PlayerNewPrimaryRole.Spy:
                                break;
                            default:
                                // Every other combination hides the timer. For example, a player
                                // with no listed power and no listed new role hides it on any
                                // timer change.
                                UIManager.HideTimer();
                                break;
                        }

                        break;
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("PrimaryRoleActionTimerChanged error: " + e);
        }
    }

    [Preserve]
    public static void SecondaryRoleActionTimerChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var behaviour = changed.Behaviour;

            if (behaviour.HasInputAuthority)
            {
                switch (behaviour.SecondaryRole)
                {
                    case PlayerSecondaryRole.BothTeleporter:
                        UIManager.UpdateTimer(behaviour.SecondaryRoleActionTimer, behaviour.Runner,
                            "ZENLERA_UI_ACTION_TELEPORT");
                        break;

                    case PlayerSecondaryRole.BothMedium:
                        UIManager.UpdateTimer(behaviour.SecondaryRoleActionTimer, behaviour.Runner,
                            "ZENLERA_UI_ACTION_CONSULT");
                        break;

                    case PlayerSecondaryRole.BothScavenger:
                        // The Scavenger label is chosen from IsWolf at the moment of the change:
                        // wolves see the eat action, others the search action.
                        if (behaviour.PlayerController.IsWolf)
                        {
                            UIManager.UpdateTimer(behaviour.SecondaryRoleActionTimer, behaviour.Runner,
                                "ZENLERA_UI_ACTION_SCAVENGER_EAT");
                        }
                        else
                        {
                            UIManager.UpdateTimer(behaviour.SecondaryRoleActionTimer, behaviour.Runner,
                                "ZENLERA_UI_ACTION_SCAVENGER_SEARCH");
                        }

                        break;

                    case PlayerSecondaryRole.BothMerchant:
                        // The Merchant refreshes its description instead of showing a timer.
                        // Secondary roles not listed cause no UI change.
                        behaviour.UpdateDescriptionStatusIfNeeded();
                        break;
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("SecondaryRoleActionTimerChanged error: " + e);
        }
    }

    [Preserve]
    public static void SurvivalistSaveTimerChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var behaviour = changed.Behaviour;
            if (behaviour.HasInputAuthority)
            {
                // Only the client with input authority displays the survivalist save countdown.
                UIManager.UpdateTimer(behaviour.SurvivalistSaveTimer, behaviour.Runner, "ZENLERA_UI_ACTION_SURVIVALIST_SAVE");
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("SurvivalistSaveTimerChanged error: " + e);
        }
    }

    [Rpc]
    public static void Rpc_Activate_Item_Secondary(NetworkRunner runner, int playerIndex)
    {
        try
        {
            // Only the server acts, and only during InGame. Other peers and other game states do
            // nothing.
            if (runner.IsServer && GameManager.LocalGameState == GameState.EGameState.InGame)
            {
                var playerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
                // A player who cannot currently perform actions is ignored before any gas lookup.
                if (!playerCustom.CanPerformActions)
                {
                    return;
                }

                // Finds the sleeping gas placed by this player's Ref. A null result means none is
                // placed, so nothing is detonated and no stat is recorded.
                var gasPlaced = NewItems.SleepingGasPlaced.FindPlayerPlacedSleepingGas(playerCustom.Ref);
                if (gasPlaced != null)
                {
                    gasPlaced.Detonate();
                    // Stats may be null. When present, the gadget use is recorded with the
                    // translated item name at the player's current position.
                    if (playerCustom.Stats != null)
                    {
                        playerCustom.Stats.AddAction(new PlayerStats.PlayerAction()
                        {
                            ActionType = "UseGadget",
                            ActionName = TranslationManager.Instance.GetTranslation("ZENLERA_ITEM_SLEEPING_GAS")
                        }, playerCustom.PlayerController.transform.position);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("Rpc_Activate_Item_Secondary error: " + e);
        }
    }

    [Rpc]
    public static void Rpc_Attack_Magician_Illusion(NetworkRunner runner, int playerIndex)
    {
        try
        {
            // The player lookup runs on every peer that receives the call, before the server
            // check.
            var playerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
            // Only the server applies the effect, and only to a wolf not already blind. A blind
            // wolf or a non-wolf attacker gets nothing.
            if (runner.IsServer && playerCustom.PlayerController.IsWolf && !playerCustom.Blind)
            {
                ApplyEffectToPlayer(playerCustom.PlayerController, "LycansNewRoles.EffectBlind", runner, 1f, 2f);
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("Rpc_Attack_Magician_Illusion error: " + e);
        }
    }

    [Rpc]
    public static void Rpc_Cancel_Current_Action(NetworkRunner runner, int playerIndex)
    {
        try
        {
            // The player is looked up before the server check because the animation stops near the
            // end run on every peer.
            var player = PlayerCustomRegistry.GetPlayer(playerIndex);
            var playerController = player.PlayerController;

            if (runner.IsServer && GameManager.LocalGameState == GameState.EGameState.InGame)
            {
                // Each action timer is handled only if it is running. A call with no running timer
                // changes no networked state.
                if (player.PrimaryRoleActionTimer.IsRunning)
                {
                    // The primary timer is cleared before the role-specific resets below.
                    player.PrimaryRoleActionTimer = TickTimer.None;

                    switch (player.NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.Voodoo:
                        // Voodoo and Cultist also drop their target and reset MovementAction to 0.
                        case PlayerNewPrimaryRole.Cultist:
                            player.PrimaryRoleActionTimer = TickTimer.None;
                            player.UpdateCanMoveAnimation();
                            player.PrimaryRoleTargetRef = PlayerRef.None;
                            playerController.MovementAction = 0;
                            break;
                    }

                    // This switch runs after the NewPrimaryRole one and is independent of it, so
                    // both can apply to the same player.
                    switch (player.PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Warlock:
                        case PlayerPrimaryRolePower.Acrobat:
                        case PlayerPrimaryRolePower.Exorcist:
                        case PlayerPrimaryRolePower.Survivalist:
                        case PlayerPrimaryRolePower.Scout:
                        case PlayerPrimaryRolePower.Runemaster:
                            player.UpdateCanMoveAnimation();
                            playerController.MovementAction = 0;
                            break;
                        case PlayerPrimaryRolePower.Necromancer:
                            player.UpdateCanMoveAnimation();
                            playerController.MovementAction = 0;
                            // The Necromancer keeps its target while NewPrimaryRoleUniqueBool is
                            // true and drops it only when the flag is false.
                            if (!player.NewPrimaryRoleUniqueBool)
                            {
                                player.PrimaryRoleTargetRef = PlayerRef.None;
                            }

                            break;
                    }
                }

                if (player.SecondaryRoleActionTimer.IsRunning)
                {
                    // The secondary timer is handled separately, so a single call can cancel both
                    // a primary and a secondary action.
                    player.SecondaryRoleActionTimer = TickTimer.None;
                    switch (player.SecondaryRole)
                    {
                        case PlayerSecondaryRole.BothTeleporter:
                        case PlayerSecondaryRole.BothScavenger:
                            player.UpdateCanMoveAnimation();
                            playerController.MovementAction = 0;
                            break;
                        case PlayerSecondaryRole.BothMedium:
                            player.UpdateCanMoveAnimation();
                            playerController.MovementAction = 0;
                            // The Medium also clears the Crouching animator flag that the other
                            // secondary roles do not touch.
                            playerController.UpdateAnimation(Animator.StringToHash("Crouching"), false);
                            break;
                    }
                }
            }

            // From here on nothing depends on IsServer or game state. Every peer running the RPC
            // stops the matching loop animations, even if no timer was running.
            if (player.PrimaryRolePower == PlayerPrimaryRolePower.Necromancer)
            {
                player.PlayerAnimations.SetLoopAnimation("CastingLoop", false);
            }

            // Voodoo uses the casting loop and Cultist the gathering loop, matching the loops
            // stopped for the Necromancer and the secondary roles.
            switch (player.NewPrimaryRole)
            {
                case PlayerNewPrimaryRole.Voodoo:
                    player.PlayerAnimations.SetLoopAnimation("CastingLoop", false);
                    break;
                case PlayerNewPrimaryRole.Cultist:
                    player.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
                    break;
            }

            // Secondary-role loops are stopped independently, so a player with both a primary and
            // a secondary role may have two loops turned off.
            switch (player.SecondaryRole)
            {
                case PlayerSecondaryRole.BothScavenger:
                    player.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
                    break;
                case PlayerSecondaryRole.BothTeleporter:
                case PlayerSecondaryRole.BothMedium:
                    player.PlayerAnimations.SetLoopAnimation("CastingLoop", false);
                    break;
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("Rpc_Cancel_Current_Action error: " + e);
        }
    }

    /// <summary>
    /// Sets NewPrimaryRole. The six listed roles start with one use; any other role leaves
    /// PrimaryRolePowerRemainingUses unchanged.
    /// </summary>
    public void GiveNewPrimaryRole(PlayerNewPrimaryRole role)
    {
        NewPrimaryRole = role;
        switch (role)
        {
            case PlayerNewPrimaryRole.VillageIdiot:
            case PlayerNewPrimaryRole.Scientist:
            case PlayerNewPrimaryRole.Beast:
            case PlayerNewPrimaryRole.Voodoo:
            case PlayerNewPrimaryRole.Kidnapper:
            case PlayerNewPrimaryRole.Cultist:
                PrimaryRolePowerRemainingUses = 1;
                break;
        }
    }

    /// <summary>
    /// Sets PrimaryRolePower and adjusts uses. Hunter and Alchemist also change
    /// PlayerController.Role, unless it is already Beast, and leave the use count alone.
    /// Necromancer, Deceiver, Warlock and Predator get one use.
    /// </summary>
    public void GivePrimaryRolePower(PlayerPrimaryRolePower power)
    {
        PrimaryRolePower = power;
        switch (power)
        {
            case PlayerPrimaryRolePower.Hunter:
                // A Beast keeps its Beast role even when it receives the Hunter power.
                if (this.PlayerController.Role != PlayerController.PlayerRole.Beast)
                {
                    this.PlayerController.Role = PlayerController.PlayerRole.Hunter;
                }
                break;
            case PlayerPrimaryRolePower.Alchemist:
                if (this.PlayerController.Role != PlayerController.PlayerRole.Beast)
                {
                    this.PlayerController.Role = PlayerController.PlayerRole.Alchemist;
                }
                break;
            case PlayerPrimaryRolePower.Necromancer:
            case PlayerPrimaryRolePower.Deceiver:
            case PlayerPrimaryRolePower.Warlock:
            case PlayerPrimaryRolePower.Predator:
                PrimaryRolePowerRemainingUses = 1;
                break;
            default:
                // Any other power resets uses to 0, except when NewPrimaryRole is one of the six
                // roles that GiveNewPrimaryRole gives a use. Calling GiveNewPrimaryRole(Cultist)
                // first and then giving a non-listed power keeps 1 use; with Spy the count becomes
                // 0. This list matches the one in GiveNewPrimaryRole, and both must be changed
                // together.
                if (NewPrimaryRole is not (PlayerNewPrimaryRole.VillageIdiot or
                    PlayerNewPrimaryRole.Scientist or PlayerNewPrimaryRole.Beast or PlayerNewPrimaryRole.Voodoo or
                    PlayerNewPrimaryRole.Kidnapper or PlayerNewPrimaryRole.Cultist))
                {
                    PrimaryRolePowerRemainingUses = 0;
                }

                break;
        }
    }
}
