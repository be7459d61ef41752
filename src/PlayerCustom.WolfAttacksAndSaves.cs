/*
 * Runs the server side of wolf attacks and rescues, drops held items, and reacts on every peer
 * when networked state flags such as Downed, Paralyzed, Dying and PoliticianVictimAlltime change.
 * Rpc_Wolf_Attack checks range and eligibility, then picks one outcome: priest protection, the
 * mole clock, downing a survivalist-buffed target into Dying, or an outright kill, each with its
 * own side effects. Rpc_Save starts a timed rescue by storing SurvivalistSaveTargetPlayerRef and
 * SurvivalistSaveTimer, and FinishSurvivalistSave consumes both fields to lift the dying or
 * captured state. DyingChanged ties these together: when Dying ends while hunger is under a
 * quarter of the maximum, the player is killed, credited to the stored Killer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewEffects;
using UnityEngine;
using UnityEngine.Scripting;
using EffectActionType = Effect.ActionType;

namespace LycansNewRoles;

public partial class PlayerCustom : NetworkBehaviour
{
    /// <summary>
    /// Acts only on the server. A held BulletItem is never dropped. Ownership is cleared through
    /// reflection on the private _Owner field between CopyStateToBackingFields and
    /// CopyBackingFieldsToState, so the new owner is written back into networked state rather than
    /// overwritten. After that, input authority is removed from the item's object.
    /// </summary>
    [Rpc]
    public static void Rpc_Drop_Item(NetworkRunner runner, int playerIndex)
    {
        try
        {
            if (runner.IsServer)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
                PlayerController playerController = playerCustom.PlayerController;
                if (playerController.Item != null && !(playerController.Item is BulletItem))
                {
                    var item = playerController.Item;
                    item.CopyStateToBackingFields();
                    var t = Traverse.Create(item);
                    t.Field("_Owner").SetValue(global::Fusion.PlayerRef.None);
                    item.CopyBackingFieldsToState(true);
                    item.Object.AssignInputAuthority(PlayerRef.None);

                    // The item is detached and placed a third of a unit in front of the player,
                    // since forward is a unit vector. Its collider and every mesh renderer are
                    // re-enabled so it can be seen and picked up again.
                    playerController.Item = null;
                    item.transform.SetParent(null);
                    item.transform.position = playerController.transform.position +
                                              playerController.transform.forward / 3f;
                    item.transform.rotation = Quaternion.identity;
                    t.Field<Collider>("itemCollider").Value.enabled = true;
                    foreach (MeshRenderer meshRenderer in t.Field<MeshRenderer[]>("meshRenderers").Value)
                    {
                        meshRenderer.enabled = true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"Rpc_Drop_Item error: {ex}");
        }
    }

    /// <summary>
    /// Change callback for Downed. When set, it blocks movement animation, loops the stun pose and
    /// restarts the downed particles from empty (Clear before Play). When cleared, it stops the
    /// particles and, for a living player, restores movement and picks the idle loop.
    /// </summary>
    [PreserveAttribute]
    public static void DownedChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            PlayerCustom playerCustom = changed.Behaviour;
            if (playerCustom.Downed)
            {
                playerCustom.PlayerController.CanMoveAnimation = false;
                playerCustom.PlayerAnimations.SetLoopAnimation("HumanM@Stun01", true);
                foreach (ParticleSystem particleSystem in playerCustom.DownedParticleSystem
                             .GetComponentsInChildren<ParticleSystem>())
                {
                    particleSystem.Clear();
                    particleSystem.Play();
                }
            }
            else
            {
                foreach (ParticleSystem particleSystem in playerCustom.DownedParticleSystem
                             .GetComponentsInChildren<ParticleSystem>())
                {
                    particleSystem.Stop();
                }

                if (!playerCustom.PlayerController.IsDead)
                {
                    playerCustom.UpdateCanMoveAnimation();
                    // The question loop plays only in game, while voting is open and IdVoted is
                    // -2. In every other case the stun loop is simply switched off.
                    if (GameManager.LocalGameState == GameState.EGameState.InGame &&
                        GameManager.Instance.CanVote &&
                        playerCustom.PlayerController.IdVoted == -2)
                    {
                        playerCustom.PlayerAnimations.SetLoopAnimation("HumanM@Question01", true);
                    }
                    else
                    {
                        playerCustom.PlayerAnimations.SetLoopAnimation("HumanM@Stun01", false);
                    }
                }
            }

            // Colour grading is refreshed only when this player is the one the local camera is
            // viewing. ParalyzedChanged makes the same choice through IsCurrentlyPlayedOrObserved
            // instead.
            if (playerCustom.PlayerController == PlayerController.Local.LocalCameraHandler.PovPlayer)
            {
                ColorAdjustmentManager.UpdateColorAdjustment();
            }

            // UpdateCollider is private on PlayerController, so it is invoked through Traverse. It
            // runs after the Downed branches so the collider matches the new state.
            Traverse.Create(playerCustom.PlayerController).Method("UpdateCollider").GetValue();
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"DownedChanged error: {ex}");
        }
    }

    /// <summary>
    /// Change callback for Paralyzed. It only recomputes whether the player may move and refreshes
    /// colour grading for the observed player.
    /// </summary>
    [PreserveAttribute]
    public static void ParalyzedChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            PlayerCustom playerCustom = changed.Behaviour;
            playerCustom.UpdateCanMoveAnimation();
            
            // Update color adjustment if this is the POV player
            if (playerCustom.IsCurrentlyPlayedOrObserved)
            {
                ColorAdjustmentManager.UpdateColorAdjustment();
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"ParalyzedChanged error: {ex}");
        }
    }


    /// <summary>
    /// Change callback for Dying. Visibility and the viewer's colour grading are refreshed first in
    /// both directions. The kill check below then runs before the animation and hitbox updates.
    /// </summary>
    [PreserveAttribute]
    public static void DyingChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            PlayerCustom resultPlayerCustom = changed.Behaviour;
            resultPlayerCustom.UpdateVisibility();
            
            // Update color adjustment if this is the POV player
            if (resultPlayerCustom.PlayerController == PlayerController.Local.LocalCameraHandler.PovPlayer)
            {
                ColorAdjustmentManager.UpdateColorAdjustment();
            }
            
            if (!resultPlayerCustom.Dying)
            {
                // Dying ending with hunger below 25% of the maximum means the rescue never came.
                // For example, with MaxHunger 100 any value under 25 kills. A target downed by the
                // survivalist-buff branch of Rpc_Wolf_Attack starts at 9.5, while
                // FinishSurvivalistSave lifts hunger to 39.5 before removing the dying effect,
                // which clears this bar.
                if (resultPlayerCustom.PlayerController.Hunger < GameManager.Instance.MaxHunger * 0.25f)
                {
                    // Only the server records the death type. The flag, the kill call and the
                    // end-game check run wherever this callback fires.
                    if (resultPlayerCustom.Runner.IsServer)
                    {
                        resultPlayerCustom.Stats.UpdateDeathType("SURVIVALIST_NOT_SAVED");
                    }

                    resultPlayerCustom.DiedFromNotBeingSaved = true;
                    // The kill is credited to the stored Killer, which Rpc_Wolf_Attack set when
                    // the target was downed.
                    resultPlayerCustom.PlayerController.Rpc_Kill(resultPlayerCustom.PlayerController.Killer);
                    GameManager.Instance.CheckForEndGame();
                }
            }


            if (resultPlayerCustom.Dying)
            {
                resultPlayerCustom.PlayerController.CanMoveAnimation = false;
                resultPlayerCustom.PlayerController.UpdateAnimation(Animator.StringToHash("Dead"));
                resultPlayerCustom.PlayerController.EnablePlayerHitBox(false);
                // The dying effect plays only for a non-wolf viewer, never on the viewer's own
                // body, and only within 40 units of the dying player.
                if (PlayerController.Local.LocalCameraHandler.PovPlayer.IsWolf == false &&
                    resultPlayerCustom.PlayerController != PlayerController.Local.LocalCameraHandler.PovPlayer &&
                    Vector3.Distance(PlayerController.Local.LocalCameraHandler.PovPlayer.transform.position,
                        resultPlayerCustom.PlayerController.transform.position) <= 40f)
                {
                    resultPlayerCustom.PlayerController.GetComponent<PlayerDyingComponent>().PlayDyingEffect();
                }
                
                // A Shadow that enters Dying loses its NewPrimaryRoleUniqueBool.
                if (resultPlayerCustom.PrimaryRolePower == PlayerPrimaryRolePower.Shadow && resultPlayerCustom.NewPrimaryRoleUniqueBool)
                {
                    resultPlayerCustom.NewPrimaryRoleUniqueBool = false;
                }
            }
            else if (!resultPlayerCustom.PlayerController.IsDead)
            {
                resultPlayerCustom.UpdateCanMoveAnimation();
                resultPlayerCustom.PlayerController.UpdateAnimation(Animator.StringToHash("Dead"), false);
                resultPlayerCustom.PlayerController.EnablePlayerHitBox(true);
                resultPlayerCustom.PlayerController.Killer = PlayerRef.None;
            }

            Traverse.Create(resultPlayerCustom.PlayerController).Method("UpdateCollider").GetValue();
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"DyingChanged error: {ex}");
        }
    }

    /// <summary>
    /// Server-side start of a rescue. Nothing is removed yet; only the target ref and timer are
    /// stored, the rescuer is locked in a loop animation, and FinishSurvivalistSave does the rest.
    /// A Zombie can never rescue.
    /// </summary>
    [Rpc]
    public static void Rpc_Save(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
    {
        try
        {
            if (runner.IsServer)
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
                PlayerCustom target = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);

                PlayerController playerController = player.PlayerController;
                PlayerController targetController = target.PlayerController;

                // Reviving a dying target takes 4 seconds and is refused to wolves. Both checks
                // look only at the rescuer, not at the rescuer's own dying or captured state.
                if (target.Dying && !playerController.IsWolf &&
                    player.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                {
                    player.SurvivalistSaveTargetPlayerRef = targetController.Ref;
                    player.SurvivalistSaveTimer = TickTimer.CreateFromSeconds(runner, 4f);
                    playerController.CanMoveAnimation = false;
                    playerController.IsAiming = false;
                    player.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", true);
                    Effect effect = targetController.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o is DyingEffect);
                    // When the target's dying effect is at least 80% through its timer, the effect
                    // is applied again with 6, where downing uses 35 or 50.
                    if (effect != null && effect.EffectTimer.NormalizedValue(runner) >= 0.8f)
                    {
                        ApplyEffectToPlayer(targetController, "LycansNewRoles.EffectDying", runner, 1f, 6f);
                    }
                }
                else if (target.CapturedByCultist && player.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                {
                    player.SurvivalistSaveTargetPlayerRef = targetController.Ref;
                    player.SurvivalistSaveTimer = TickTimer.CreateFromSeconds(runner, 2f);
                    playerController.CanMoveAnimation = false;
                    playerController.IsAiming = false;
                    player.PlayerAnimations.SetLoopAnimation("CastingLoop", true);
                }
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"Rpc_Save error: {ex}");
        }
    }

    /// <summary>
    /// Completes a save started by Rpc_Save. If there is no target, or the rescuer is dead, dying
    /// or captured, it returns and leaves the ref and timer in place.
    /// </summary>
    public void FinishSurvivalistSave()
    {
        if (!SurvivalistSaveTargetPlayerRef.IsValid || PlayerController.IsDead || Dying || CapturedByCultist) return;
        PlayerCustom targetPlayer = PlayerCustomRegistry.GetPlayer(SurvivalistSaveTargetPlayerRef);
        PlayerController targetController = targetPlayer.PlayerController;
        // The ref and timer are cleared before any outcome, so a second call does nothing. Both
        // loop animations are stopped because either branch of Rpc_Save may have started one.
        SurvivalistSaveTargetPlayerRef = PlayerRef.None;
        SurvivalistSaveTimer = TickTimer.None;

        UpdateCanMoveAnimation();
        PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
        PlayerAnimations.SetLoopAnimation("CastingLoop", false);

        if (targetController.IsDead) return;

        // Capture takes precedence over dying here. CultistCaptures is decremented only when a
        // CapturedEffect was actually found and removed, so the counter is not lowered twice for
        // one capture.
        if (targetPlayer.CapturedByCultist)
        {
            Effect captureEffect = targetController.PlayerEffectManager.GetActiveEffects()
                .FirstOrDefault(o => o is CapturedEffect);
            if (captureEffect != null)
            {
                targetController.PlayerEffectManager.RemoveEffect(captureEffect.Object.Id);
                CultistManager.Instance.CultistCaptures--;
            }

            targetController.MovementAction = EffectActionType.None;

            targetPlayer.UpdateCanMoveAnimation();
        }
        else
        {
            // A target that stopped dying during the wait, or was never dying, is left untouched.
            if (!targetPlayer.Dying)
                return;

            // Hunger is set to 39.5% of the maximum before the dying effect is removed. With
            // MaxHunger 100 that is 39.5, above the 25 bar that DyingChanged uses to decide a
            // kill.
            targetController.Hunger = GameManager.Instance.MaxHunger * 0.395f;

            Effect dyingEffect = targetController.PlayerEffectManager.GetActiveEffects()
                .FirstOrDefault(o => o is DyingEffect);
            if (dyingEffect != null)
            {
                targetController.PlayerEffectManager.RemoveEffect(dyingEffect.Object.Id);
            }

            targetController.MovementAction = EffectActionType.None;
            targetPlayer.UpdateCanMoveAnimation();
        }
    }

    /// <summary>
    /// Shows the red centre message only on the victim's own client, and only when the flag becomes
    /// true.
    /// </summary>
    [PreserveAttribute]
    public static void PoliticianVictimAlltimeChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            PlayerCustom playerCustom = changed.Behaviour;
            if (PlayerController.Local.Ref == playerCustom.Ref && playerCustom.PoliticianVictimAlltime)
            {
                UIManager.ShowRedCenterMessage("NALES_UI_POLITICIAN_VICTIM");
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"PoliticianVictimAlltimeChanged error: {ex}");
        }
    }

    /// <summary>
    /// The predator component is enabled only while this player is played or observed and holds the
    /// Predator power; otherwise it is disabled.
    /// </summary>
    public void UpdatePredatorComponent() =>
        this.PlayerController.GetComponent<PlayerPredatorComponent>().enabled =
            this.IsCurrentlyPlayedOrObserved && this.PrimaryRolePower == PlayerPrimaryRolePower.Predator;

    public void UpdateTargetArrowComponent() =>
        this.PlayerController.GetComponent<PlayerTargetArrowComponent>().UpdateState(this.IsCurrentlyPlayedOrObserved);

    /// <summary>
    /// Server-side wolf attack. Out-of-range or ineligible attacks return without any effect.
    /// </summary>
    [Rpc]
    public static void Rpc_Wolf_Attack(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
    {
        try
        {
            if (!runner.IsServer)
                return;

            PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
            PlayerCustom target = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);

            PlayerController playerController = player.PlayerController;
            PlayerController targetController = target.PlayerController;

            bool canAttack = false;
            // Reach is 1.75, or 3 while the beast is active, plus one unit of slack. An attack
            // beyond 2.75 (or 4) is logged and dropped.
            float distance = BeastManager.Instance.BeastActive ? 3f : 1.75f;
            if (Vector3.Distance(playerController.transform.position, targetController.transform.position) >
                distance + 1)
            {
                LycansUtility.AddLogOnlyForMe("Wolf attack out of range: " +
                                              Vector3.Distance(playerController.transform.position,
                                                  targetController.transform.position) + ", wolf: " +
                                              playerController.PlayerData.Username.ToString());
                return;
            }

            if (BeastManager.Instance.BeastActive)
            {
                // In beast mode any IsWolf attacker may hit anyone, wolves included, and Sanctuary
                // does not shield.
                if (playerController.CanMove && player.CanPerformActions &&
                    !targetController.IsDead && playerController.IsWolf &&
                    !target.Dying && !playerController.PlayerEffectManager.Giant && !player.Paralyzed &&
                    !target.Phasing && !target.Angel)
                {
                    canAttack = true;
                }
            }
            else
            {
                // Normally the attacker's Role must be Wolf and the target's must not be, except
                // that a Lover may attack a target whose IsWolf is set. Sanctuary also shields in
                // this mode.
                if (playerController.CanMove && player.CanPerformActions &&
                    !targetController.IsDead &&
                    playerController.Role == PlayerController.PlayerRole.Wolf &&
                    ((targetController.Role != PlayerController.PlayerRole.Wolf) ||
                     (player.NewPrimaryRole == PlayerNewPrimaryRole.Lover && targetController.IsWolf)) &&
                    !target.Dying && !playerController.PlayerEffectManager.Giant && !player.Paralyzed && !target.Phasing
                    && !target.Angel && !target.Sanctuary)
                {
                    canAttack = true;
                }
            }

            if (canAttack == true)
            {
                // Priest protection absorbs the hit outside beast mode. The protection is
                // consumed, the wolf is still fed, and the target gets sanctuary and 39.5% hunger
                // instead of dying. The sound plays at the attacker here, but at the target in the
                // kill branch.
                if (target.ProtectedPriest && !BeastManager.Instance.BeastActive)
                {
                    GameManager.Rpc_BroadcastFollowSound(runner, "PUNCH", playerController.transform.position,
                        BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID));
                    target.ProtectedPriest = false;

                    if (target.PrimaryRolePower == PlayerPrimaryRolePower.Avatar)
                    {
                        target.NewPrimaryRoleUniqueBool = true;
                    }

                    player.HealWolfAfterKill();
                    ApplyEffectToPlayer(targetController, "LycansNewRoles.EffectSanctuary", runner, 1f, 8);
                    targetController.Hunger = GameManager.Instance.MaxHunger * 0.395f;
                }
                else if (target.PrimaryRolePower == PlayerPrimaryRolePower.Mole &&
                         !BeastManager.Instance.BeastActive)
                {
                    if (!targetController.PlayerEffectManager.GetActiveEffects().Any(o => o is MoleClockEffect))
                    {
                        // Only the first hit on a Mole starts the 3600 (60 * 60) clock and records
                        // the Killer. Hits while the clock is active do nothing at all, not even
                        // feed the wolf.
                        ApplyEffectToPlayer(targetController, "LycansNewRoles.EffectMoleClock", runner, 1f, 60 * 60);
                    
                        targetController.Killer = playerController.Ref;
                        player.HealWolfAfterKill();
                    }
                }
                else
                {
                    // Zombie victims never feed the attacker. In beast mode the wolf gains 15% of
                    // the maximum, rounded (15 for MaxHunger 100), and the beast kill count rises.
                    if (target.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                    {
                        if (BeastManager.Instance.BeastActive)
                        {
                            playerController.Feed(Mathf.RoundToInt(0.15f * GameManager.Instance.MaxHunger));
                            BeastManager.Instance.BeastKills++;
                        }
                        else
                        {
                            player.HealWolfAfterKill();
                        }
                    }

                    GameManager.Rpc_BroadcastFollowSound(runner, "PUNCH", targetController.transform.position,
                        BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID));
                    // Attacking an infected target reverts the wolf outside beast mode. The
                    // exceptions are a Possessor whose recorded target is possessed, and a wolf
                    // resurrected by the necromancer.
                    if (target.SecondaryRole == PlayerSecondaryRole.BothInfected && !BeastManager.Instance.BeastActive)
                    {
                        if (player.PrimaryRolePower == PlayerPrimaryRolePower.Possessor &&
                            !player.PrimaryRoleTargetRef.IsNone && PlayerCustomRegistry.GetPlayer(player.PrimaryRoleTargetRef).Possessed)
                        {

                        }
                        else if (!player.ResurrectedByNecromancer)
                        {
                            ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectReverting", runner);
                        }
                    }

                    if (target.Stinking)
                    {
                        ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectPoisoned", runner);
                    }

                    // Every living Shadow within 30 units, scaled by the map distance multiplier,
                    // of the attacking wolf gains 10000 materials.
                    if (target.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                    {
                        List<PlayerCustom> shadows = PlayerCustomRegistry.Where((o) =>
                                o.PrimaryRolePower == PlayerPrimaryRolePower.Shadow &&
                                !o.PlayerController.IsDead)
                            .ToList();
                        foreach (PlayerCustom o in shadows)
                        {
                            if (Vector3.Distance(o.PlayerController.transform.position,
                                    playerController.transform.position) <=
                                30 * BalancingValues.DistanceMultiplierByMap(GameManager.Instance.MapID))
                                o.AddMaterials(10000);
                        }
                    }

                    // A Lover wolf's non-dying partner gains 40% of the maximum, capped. With
                    // MaxHunger 100 and hunger 80, the result is 100, not 120.
                    if (player.NewPrimaryRole == PlayerNewPrimaryRole.Lover &&
                        target.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                    {
                        PlayerCustom partnerTarget = player.FindLoverPartner();
                        if (partnerTarget != null && !partnerTarget.Dying)
                        {
                            partnerTarget.PlayerController.Hunger = Mathf.Min(GameManager.Instance.MaxHunger,
                                partnerTarget.PlayerController.Hunger +
                                GameManager.Instance.MaxHunger * 0.4f);
                        }
                    }

                    // A survivalist buff turns the kill into Dying. The buff is consumed, effects
                    // are cleared, and hunger drops to 9.5%. Killer is recorded so the later
                    // not-saved kill in DyingChanged credits this wolf. The dying effect gets 35
                    // for elite villager powers, 50 otherwise.
                    if (target.SurvivalistBuff && !BeastManager.Instance.BeastActive &&
                        target.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && !targetController.IsWolf)
                    {
                        target.SurvivalistBuff = false;
                        targetController.Killer = playerController.Ref;
                        targetController.PlayerEffectManager.ClearEffects();
                        targetController.IsClimbing = false;
                        target.Parasite = false;
                        target.Dying = true;
                        targetController.Hunger = GameManager.Instance.MaxHunger * 0.095f;
                        ApplyEffectToPlayer(targetController, "LycansNewRoles.EffectDying", runner, 1f,
                            IsPrimaryRolePowerForEliteVillagers(target.PrimaryRolePower) ? 35f : 50f);
                    }
                    else
                    {
                        // The death type is set before Rpc_Kill so the stats carry it.
                        target.Stats.UpdateDeathType(BeastManager.Instance.BeastActive ? "BY_BEAST" : "BY_WOLF");
                        targetController.Rpc_Kill(playerController.Ref);
                    }

                    // The attack effect is broadcast only for this kill-or-down branch, not after
                    // priest protection or the mole clock.
                    Rpc_Effect_On_Player(runner, player.Index, (int)EffectOnPlayer.WolfAttack);
                }
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"Rpc_Wolf_Attack error: {ex}");
        }
    }

    /// <summary>
    /// With ChangeWolfHunger set, the wolf gains 40% of its missing hunger, rounded. With MaxHunger
    /// 100 and hunger 30 that is round(28) = 28. Otherwise it is fed the full maximum.
    /// </summary>
    private void HealWolfAfterKill()
    {
        if (Plugin.CustomConfig.ChangeWolfHunger)
        {
            int hungerGain = Mathf.RoundToInt((GameManager.Instance.MaxHunger - this.PlayerController.Hunger) * 0.4f);
            this.PlayerController.Feed(hungerGain);
        }
        else
        {
            this.PlayerController.Feed(GameManager.Instance.MaxHunger);
        }
    }
}
