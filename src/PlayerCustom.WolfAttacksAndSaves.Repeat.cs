/*
 * Drives the networked dying, saving and wolf-attack flow for players. The change callbacks run
 * when Paralyzed, Dying or PoliticianVictimAlltime change, and refresh each client's animation,
 * hit box, collider and colour adjustment. Rpc_Save runs on the server and stores a save target
 * and a tick timer on the saver: 4 seconds for a dying target, 2 for a captured one.
 * FinishSurvivalistSave later reads that target, clears it, and lifts the captured or dying state.
 * Rpc_Wolf_Attack checks an attack and then chooses priest protection, the mole delay, a dying
 * state for buffed survivalists, or a plain kill, adding feeding and other side effects.
 */
using System;
using System.Linq;
using BepInEx.Logging;
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewEffects;
using TMPro;
using UnityEngine;
using UnityEngine.Scripting;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Change callback for Paralyzed: it refreshes the movement animation, and updates the
        /// colour adjustment only on clients that are playing or watching this player. Exceptions
        /// are logged so they do not leave the callback.
        /// </summary>
        [PreserveAttribute]
        public static void ParalyzedChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                var self = changed.Behaviour;
                self.UpdateCanMoveAnimation();
                if (self.IsCurrentlyPlayedOrObserved)
                {
                    ColorAdjustmentManager.UpdateColorAdjustment();
                }
            }
            catch (System.Exception e)
            {
                Plugin.Logger.LogError("ParalyzedChanged error: " + e);
            }
        }

        /// <summary>
        /// Change callback for Dying, run on each peer that sees the change. It handles both
        /// entering and leaving the dying state, then refreshes the collider in either case.
        /// </summary>
        [PreserveAttribute]
        public static void DyingChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                var self = changed.Behaviour;
                self.UpdateVisibility();
                // The colour adjustment only matters for the player the local camera is following.
                if (self.PlayerController == PlayerController.Local.LocalCameraHandler.PovPlayer)
                {
                    ColorAdjustmentManager.UpdateColorAdjustment();
                }

                // Leaving the dying state with hunger under 25% of MaxHunger counts as not being
                // saved. With MaxHunger 100, a hunger of 9.5 (the value a buffed survivalist gets
                // on entering Dying) triggers the kill, while 39.5 (the value a finished save
                // sets) does not.
                if (!self.Dying)
                {
                    if (self.PlayerController.Hunger < GameManager.Instance.MaxHunger * 0.25f)
                    {
                        // Only the server records the death type; the flag and the kill RPC are
                        // issued wherever this callback runs.
                        if (self.Runner.IsServer)
                        {
                            self.Stats.UpdateDeathType("SURVIVALIST_NOT_SAVED");
                        }

                        self.DiedFromNotBeingSaved = true;
                        // The kill is credited to the stored Killer, which Rpc_Wolf_Attack sets to
                        // the attacking wolf before setting Dying.
                        self.PlayerController.Rpc_Kill(self.PlayerController.Killer);
                        GameManager.Instance.CheckForEndGame();
                    }
                }

                if (self.Dying)
                {
                    // While dying the player is frozen in the dead pose and their hit box is
                    // switched off.
                    self.PlayerController.CanMoveAnimation = false;
                    self.PlayerController.UpdateAnimation(Animator.StringToHash("Dead"), true);

                    self.PlayerController.EnablePlayerHitBox(false);
                    // The dying effect plays only for a non-wolf viewer, only when the viewer is
                    // not the dying player, and only within 40 units.
                    if (!PlayerController.Local.LocalCameraHandler.PovPlayer.IsWolf &&
                        self.PlayerController != PlayerController.Local.LocalCameraHandler.PovPlayer
                        && Vector3.Distance(PlayerController.Local.LocalCameraHandler.PovPlayer.transform.position,
                            self.PlayerController.transform.position) <= 40f)
                    {
                        self.PlayerController.GetComponent<PlayerDyingComponent>().PlayDyingEffect();
                    }

                    // A Shadow power that enters the dying state loses its unique flag.
                    if (self.PrimaryRolePower == PlayerPrimaryRolePower.Shadow && self.NewPrimaryRoleUniqueBool)
                    {
                        self.NewPrimaryRoleUniqueBool = false;
                    }
                }
                else if (self.PlayerController.IsDead == false)
                {
                    // When the player is alive again, movement, the normal pose and the hit box
                    // come back, and Killer is cleared so a later death is not credited to the
                    // earlier wolf.
                    self.UpdateCanMoveAnimation();
                    self.PlayerController.UpdateAnimation(Animator.StringToHash("Dead"), false);
                    self.PlayerController.EnablePlayerHitBox(true);
                    self.PlayerController.Killer = PlayerRef.None;
                }

                // UpdateCollider is called by name through Harmony's Traverse reflection, after
                // both branches.
                Traverse.Create(self.PlayerController).Method("UpdateCollider").GetValue();
            }
            catch (System.Exception e)
            {
                Plugin.Logger.LogError("DyingChanged error: " + e);
            }
        }

        /// <summary>
        /// Completes the save set up by Rpc_Save. If the saver has no target, or is dead, dying or
        /// captured, it returns and keeps the target and timer.
        /// </summary>
        public void FinishSurvivalistSave()
        {
            if (!SurvivalistSaveTargetPlayerRef.IsValid || PlayerController.IsDead || Dying == true ||
                CapturedByCultist == true) return;
            var playerCustom = PlayerCustomRegistry.GetPlayer(SurvivalistSaveTargetPlayerRef);
            var playerController = playerCustom.PlayerController;

            // Target and timer are cleared first, so the save cannot finish twice. Both loop
            // animations are stopped because the saver may be in either of them.
            SurvivalistSaveTargetPlayerRef = PlayerRef.None;
            SurvivalistSaveTimer = TickTimer.None;
            UpdateCanMoveAnimation();
            PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
            PlayerAnimations.SetLoopAnimation("CastingLoop", false);
            // If the target died during the save, only the saver's state is reset.
            if (playerController.IsDead) return;

            // A captured target is freed. The cultist capture count goes down only if a
            // CapturedEffect was actually found and removed.
            if (playerCustom.CapturedByCultist)
            {
                var capturedEffect = playerController.PlayerEffectManager.GetActiveEffects()
                    .FirstOrDefault(o => o is CapturedEffect);

                if (capturedEffect != null)
                {
                    playerController.PlayerEffectManager.RemoveEffect(capturedEffect.Object.Id);
                    CultistManager.Instance.CultistCaptures--;
                }
                playerController.MovementAction = default;
                playerCustom.UpdateCanMoveAnimation();
                return;
            }

            // A target that is neither captured nor dying by now gets nothing.
            if (!playerCustom.Dying) return;
            // 39.5% of MaxHunger is above the 25% line DyingChanged uses, so the saved player is
            // not killed. With MaxHunger 100 the value is 39.5.
            playerController.Hunger = (GameManager.Instance.MaxHunger * 0.395f);

            var dyingEffect = playerController.PlayerEffectManager.GetActiveEffects()
                .FirstOrDefault(o => o is DyingEffect);

            if (dyingEffect != null)
            {
                playerController.PlayerEffectManager.RemoveEffect(dyingEffect.Object.Id);
            }

            playerController.MovementAction = default;
            playerCustom.UpdateCanMoveAnimation();
        }

        /// <summary>
        /// Any peer can send this, but the body runs only on the server. If neither branch matches,
        /// the request is ignored.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public static void Rpc_Save(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            try
            {
                if (runner.IsServer)
                {
                    var savingPlayerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
                    var targetPlayerCustom = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);

                    var savingPlayerController = savingPlayerCustom.PlayerController;
                    var targetPlayerController = targetPlayerCustom.PlayerController;

                    // A dying target can be saved by anyone who is neither a wolf nor a Zombie.
                    // This branch is checked first, so a target that is both dying and captured
                    // gets the 4-second save.
                    if (targetPlayerCustom.Dying && !savingPlayerController.IsWolf &&
                        savingPlayerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                    {
                        savingPlayerCustom.SurvivalistSaveTargetPlayerRef = targetPlayerController.Ref;
                        savingPlayerCustom.SurvivalistSaveTimer = TickTimer.CreateFromSeconds(runner, 4);
                        savingPlayerController.CanMoveAnimation = false;
                        savingPlayerController.IsAiming = false;
                        savingPlayerCustom.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", true);

                        var dyingEffect = targetPlayerController.PlayerEffectManager.GetActiveEffects()
                            .FirstOrDefault(o => o is DyingEffect);

                        // If the target's dying effect has a normalized timer value of 0.8 or
                        // more, the dying effect is applied again with 6 as its duration argument.
                        if (dyingEffect != null && dyingEffect.EffectTimer.NormalizedValue(runner) >= 0.8f)
                        {
                            ApplyEffectToPlayer(targetPlayerController, "LycansNewRoles.EffectDying", runner, 1f, 6f);
                        }

                        return;
                    }

                    // A captured target only needs a saver who is not a Zombie; wolves are allowed
                    // here.
                    if (targetPlayerCustom.CapturedByCultist &&
                        savingPlayerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                    {
                        savingPlayerCustom.SurvivalistSaveTargetPlayerRef = targetPlayerController.Ref;
                        savingPlayerCustom.SurvivalistSaveTimer = TickTimer.CreateFromSeconds(runner, 2);
                        savingPlayerController.CanMoveAnimation = false;
                        savingPlayerController.IsAiming = false;
                        savingPlayerCustom.PlayerAnimations.SetLoopAnimation("CastingLoop", true);

                        return;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Save error: " + ex);
            }
        }

        /// <summary>
        /// Shows the politician-victim message only on the client of the affected player, and only
        /// when the flag becomes true.
        /// </summary>
        [PreserveAttribute]
        public static void PoliticianVictimAlltimeChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                var self = changed.Behaviour;
                if (PlayerController.Local.Ref == self.Ref && self.PoliticianVictimAlltime)
                {
                    UIManager.ShowRedCenterMessage("NALES_UI_POLITICIAN_VICTIM", 0.6f, 5f, null);
                }
            }
            catch (System.Exception e)
            {
                Plugin.Logger.LogError("PoliticianVictimAlltimeChanged error: " + e);
            }
        }

        /// <summary>
        /// The Predator component stays on only while this player is played or watched locally and
        /// has the Predator power; otherwise it is switched off.
        /// </summary>
        public void UpdatePredatorComponent()
        {
            PlayerController.GetComponent<PlayerPredatorComponent>().enabled =
                IsCurrentlyPlayedOrObserved && PrimaryRolePower == PlayerPrimaryRolePower.Predator;
        }

        /// <summary>
        /// The arrow component is told whether this player is played or watched locally.
        /// </summary>
        public void UpdateTargetArrowComponent()
        {
            PlayerController.GetComponent<PlayerTargetArrowComponent>()
                .UpdateState(IsCurrentlyPlayedOrObserved);
        }

        /// <summary>
        /// Runs on the server only. It first checks whether the attack is allowed, then applies
        /// exactly one outcome from the chain below.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public static void Rpc_Wolf_Attack(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            try
            {
                if (runner.IsServer)
                {
                    var playerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
                    var targetPlayerCustom = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);

                    var playerController = playerCustom.PlayerController;
                    var playerTargetController = targetPlayerCustom.PlayerController;
                    
                    var condition = false;

                    // During the beast phase any IsWolf attacker qualifies, and Sanctuary does not
                    // protect the target. Otherwise the attacker needs the Werewolf role, and the
                    // target must not be a Werewolf unless the attacker is a Lover and the target
                    // IsWolf. In both cases the attacker must be able to move and act, must not be
                    // giant or paralyzed, and the target must be alive and not dying, phasing or
                    // an angel.
                    if (BeastManager.Instance.BeastActive)
                    {
                        if (playerController.CanMove && playerCustom.CanPerformActions &&
                            playerTargetController.IsDead == false && playerController.IsWolf &&
                            !targetPlayerCustom.Dying &&
                            playerController.PlayerEffectManager.Giant == false &&
                            playerCustom.Paralyzed == false && !targetPlayerCustom.Phasing && 
                            !targetPlayerCustom.Angel)
                        {
                            condition = true;
                        }
                    }
                    else if (playerController.CanMove && playerCustom.CanPerformActions &&
                             playerTargetController.IsDead == false &&
                             playerController.Role == PlayerController.PlayerRole.Werewolf &&
                             (playerTargetController.Role != PlayerController.PlayerRole.Werewolf ||
                              (playerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Lover &&
                               playerTargetController.IsWolf)) &&
                             !targetPlayerCustom.Dying &&
                             playerController.PlayerEffectManager.Giant == false &&
                             playerCustom.Paralyzed == false && !targetPlayerCustom.Phasing &&
                             !targetPlayerCustom.Angel && !targetPlayerCustom.Sanctuary)
                    {
                        condition = true;
                    }

                    if (condition)
                    {
                        // Outside the beast phase, priest protection is used up instead of a
                        // death. The punch sound plays at the attacker, the wolf is still fed, and
                        // the target gets Sanctuary for 8 and hunger at 39.5% of MaxHunger.
                        if (targetPlayerCustom.ProtectedPriest && !BeastManager.Instance.BeastActive)
                        {
                            GameManager.Rpc_BroadcastFollowSound(runner, "PUNCH", playerController.transform.position,
                                BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID));

                            targetPlayerCustom.ProtectedPriest = false;

                            if (targetPlayerCustom.PrimaryRolePower == PlayerPrimaryRolePower.Avatar)
                            {
                                targetPlayerCustom.NewPrimaryRoleUniqueBool = true;
                            }

                            playerCustom.HealWolfAfterKill();

                            ApplyEffectToPlayer(playerTargetController, "LycansNewRoles.EffectSanctuary", runner, 1f,
                                8f);
                            playerTargetController.Hunger = (GameManager.Instance.MaxHunger * 0.395f);
                        }
                        else if (targetPlayerCustom.PrimaryRolePower == PlayerPrimaryRolePower.Mole &&
                                 !BeastManager.Instance.BeastActive)
                        {
                            // A Mole is put on a 3600 mole clock and the wolf recorded as killer.
                            // If a clock is already running, the attack does nothing at all, not
                            // even a sound.
                            var moleClockEffect = playerTargetController.PlayerEffectManager.GetActiveEffects()
                                .Any(o => o is MoleClockEffect);

                            if (!moleClockEffect)
                            {
                                ApplyEffectToPlayer(playerTargetController, "LycansNewRoles.EffectMoleClock", runner,
                                    1f, 3600f);
                                playerTargetController.Killer = playerController.Ref;
                                playerCustom.HealWolfAfterKill();
                            }
                        }
                        else
                        {
                            // Killing a Zombie never feeds. During the beast phase the wolf gets
                            // 15% of MaxHunger, rounded (MaxHunger 100 gives 15), and the beast
                            // kill count goes up. Otherwise the wolf is fed the full MaxHunger.
                            if (targetPlayerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                            {
                                if (BeastManager.Instance.BeastActive)
                                {
                                    playerController.Feed(
                                        Mathf.RoundToInt(0.15f * GameManager.Instance.MaxHunger));
                                    BeastManager.Instance.BeastKills++;
                                }
                                else
                                {
                                    playerCustom.HealWolfAfterKill();
                                }
                            }

                            GameManager.Rpc_BroadcastFollowSound(runner, "PUNCH",
                                playerTargetController.transform.position,
                                BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID));

                            // Outside the beast phase, a BothInfected target gives the wolf the
                            // Reverting effect. It is skipped if the wolf is a Possessor whose
                            // target is possessed, or if the wolf was resurrected by the
                            // Necromancer.
                            if (targetPlayerCustom.SecondaryRole == PlayerSecondaryRole.BothInfected &&
                                !BeastManager.Instance.BeastActive)
                            {
                                if (playerCustom.PrimaryRolePower == PlayerPrimaryRolePower.Possessor &&
                                    !playerCustom.PrimaryRoleTargetRef.IsNone &&
                                    PlayerCustomRegistry.GetPlayer(playerCustom.PrimaryRoleTargetRef).Possessed)
                                {
                                }
                                else if (!playerCustom.ResurrectedByNecromancer)
                                {
                                    ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectReverting", runner, 1f);
                                }
                            }

                            // Attacking a Stinking target poisons the wolf.
                            if (targetPlayerCustom.Stinking)
                            {
                                ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectPoisoned", runner, 1f);
                            }

                            if (targetPlayerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                            {
                                // Living Shadows within 30 units times the map multiplier of the
                                // attacker's position, not the target's, each get 10000 materials.
                                // Zombie kills are excluded.
                                var playerCustomList = PlayerCustomRegistry.Where(o =>
                                        o.PrimaryRolePower == PlayerPrimaryRolePower.Shadow &&
                                        !o.PlayerController.IsDead)
                                    .ToList();
                            
                                foreach (var target in playerCustomList)
                                {
                                    if (Vector3.Distance(target.PlayerController.transform.position, playerController.transform.position) <=
                                        30 * BalancingValues.DistanceMultiplierByMap(GameManager.Instance.MapID))
                                    {
                                        target.AddMaterials(10000);
                                    }
                                }
                            }
                            
                            if (playerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Lover && targetPlayerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Zombie) 
                            {
                                // A Lover wolf's partner who is not dying gains 40% of MaxHunger,
                                // capped at MaxHunger. With MaxHunger 100, a partner at 80 ends at
                                // 100, not 120.
                                var loverPartner = playerCustom.FindLoverPartner();
                                if (loverPartner != null && !loverPartner.Dying) 
                                {
                                    loverPartner.PlayerController.Hunger = Mathf.Min(GameManager.Instance.MaxHunger, loverPartner.PlayerController.Hunger + GameManager.Instance.MaxHunger * 0.4f);
                                }
                            }

                            // The survivalist buff is used up once, in place of death. Effects are
                            // cleared, Dying is set, and hunger drops to 9.5% of MaxHunger, below
                            // the 25% survival line. If no save finishes, DyingChanged kills the
                            // target and credits the Killer stored here. Elite villager powers get
                            // 35 on the dying timer instead of 50.
                            if (targetPlayerCustom.SurvivalistBuff && !BeastManager.Instance.BeastActive &&
                                targetPlayerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && !playerTargetController.IsWolf)
                            {
                                targetPlayerCustom.SurvivalistBuff = false;
                                playerTargetController.Killer = playerController.Ref;

                                playerTargetController.PlayerEffectManager.ClearEffects();
                                playerTargetController.IsClimbing = false;
                                targetPlayerCustom.Parasite = false;
                                targetPlayerCustom.Dying = true;
                                playerTargetController.Hunger = GameManager.Instance.MaxHunger * 0.095f;

                                ApplyEffectToPlayer(playerTargetController, "LycansNewRoles.EffectDying", runner, 1f,
                                    IsPrimaryRolePowerForEliteVillagers(targetPlayerCustom.PrimaryRolePower) ? 35f : 50f);
                            }
                            else
                            {
                                // Every other case records the death type for the current phase
                                // and kills the target, crediting the attacker.
                                targetPlayerCustom.Stats.UpdateDeathType(BeastManager.Instance.BeastActive
                                    ? "BY_BEAST"
                                    : "BY_WOLF");
                                playerTargetController.Rpc_Kill(playerController.Ref);
                            }

                            // Sent for every attack that reaches this branch, including Zombie
                            // kills and survivalist dying.
                            Rpc_Effect_On_Player(runner, playerCustom.Index, 10);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Wolf_Attack error: " + ex);
            }
        }

        /// <summary>
        /// Refills the wolf's hunger by a full MaxHunger.
        /// </summary>
        private void HealWolfAfterKill()
        {
            PlayerController.Feed(GameManager.Instance.MaxHunger);
        }
    }
}
