/*
 * Carries out the targeted role powers through two Fusion RPCs, both of which look up the caster
 * and the target from player indices. Rpc_Activate_Primary_Role_Power_With_Target changes game
 * state only on the host, in two switches: one on the caster's NewPrimaryRole and one on its
 * PrimaryRolePower. Any peer that runs it then starts looping cast animations and, for a played or
 * observed caster, flashes the target in a colour. Many branches only store a target ref and start
 * PrimaryRoleActionTimer, leaving the rest of the action to the code that watches that timer.
 * Rpc_Shapeshift uses the same pattern, but without the host check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using HarmonyLib;
using LycansNewRoles;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Static Fusion RPC. On the host it validates and applies the caster's targeted power; on
        /// every peer that runs it, it plays animations and flashes. Inside the try block, any
        /// return ends the whole call, so the later switches, including the animation and flash
        /// ones, are skipped on that path. A break only leaves the current switch.
        /// </summary>
        [Rpc]
        public static void Rpc_Activate_Primary_Role_Power_With_Target(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            // Any exception from the lookups, components or effects below goes to the catch, which
            // logs it; the call then ends without rethrowing.
            try
            {
                // Both players are resolved from the indices passed over the network. Neither
                // lookup is checked, so a failed lookup surfaces in the catch block.
                PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(playerIndex);
                PlayerCustom targetCustomPlayer = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);
                PlayerController player = customPlayer.PlayerController;
                PlayerController targetPlayer = targetCustomPlayer.PlayerController;
                
                // Verify that this only works on the host to avoid host/client desync
                if (runner.IsServer)
                {
                    // Role and power are independent fields, so both this switch and the power
                    // switch below can act on the same call. This one handles the solo and neutral
                    // roles.
                    switch (customPlayer.NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.VillageIdiot:
                            // The use count, the wolf forms of both players and a dead target are
                            // checked before the objective sub-switch. A failure returns and skips
                            // all later processing.
                            if (customPlayer.PrimaryRolePowerRemainingUses <= 0 ||
                                targetPlayer.IsWolf || player.IsWolf || targetPlayer.IsDead)
                                return;

                            // SoloRoleObjectiveTarget picks the Village Idiot's tool: 0 curses, 1
                            // plants a bomb, 2 sabotages the held item. Any other value changes
                            // nothing.
                            switch (customPlayer.SoloRoleObjectiveTarget)
                            {
                                case 0:
                                {
                                    if (targetPlayer.Role != PlayerController.PlayerRole.WOLF)
                                    {
                                        targetCustomPlayer.CurseDormant = true;
                                    }

                                    // The use and cooldown are spent whether or not the curse
                                    // landed. The bomb and trap branches each set their own
                                    // BalancingValues cooldown.
                                    customPlayer.PrimaryRolePowerRemainingUses--;
                                    customPlayer.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, BalancingValues.VillageIdiotCurseCooldown);
                                    break;
                                }
                                case 1:
                                {
                                    // BombGiverRef records the Village Idiot as the bomb's owner,
                                    // in the same way as the Bomber power below.
                                    targetCustomPlayer.BombDormant = true;
                                    targetCustomPlayer.BombGiverRef = customPlayer.Ref;
                                    customPlayer.PrimaryRolePowerRemainingUses--;
                                    customPlayer.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, BalancingValues.VillageIdiotBombCooldown);
                                    break;
                                }
                                case 2:
                                {
                                    // A use is spent only when the target holds an item whose
                                    // ItemCustom is not yet sabotaged. Otherwise the call ends
                                    // with nothing consumed.
                                    if (targetPlayer.Item != null && !targetPlayer.Item.GetComponentInChildren<ItemCustom>().Sabotaged)
                                    {
                                        targetPlayer.Item.GetComponentInChildren<ItemCustom>().Sabotaged = true;
                                        customPlayer.PrimaryRolePowerRemainingUses--;
                                        customPlayer.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, BalancingValues.VillageIdiotTrapItemCooldown);
                                    }
                                    break;
                                }
                            }
                            
                            break;
                        
                        case PlayerNewPrimaryRole.Agent:
                            // Agents can kill only another Agent, and only at night, with both
                            // alive, the target neither invisible nor petrified, and the caster
                            // not under Paranoia.
                            if (targetCustomPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Agent &&
                                GameManager.LightingManager.IsNight &&
                                !customPlayer.PlayerController.IsDead && !targetPlayer.IsDead &&
                                !targetPlayer.PlayerEffectManager.Invisible && 
                                !player.PlayerEffectManager.Paranoia &&
                                !targetCustomPlayer.Petrified)
                            {
                                // The death type is recorded before Rpc_Kill, with the caster's
                                // ref passed as killer, so the stats show an agent kill.
                                targetCustomPlayer.Stats.UpdateDeathType("OTHER_AGENT");
                                targetPlayer.Rpc_Kill(player.Ref);
                                // After a successful kill the caster receives the Sneaky effect
                                // with 8 as its last argument.
                                ApplyEffectToPlayer(customPlayer.PlayerController, "LycansNewRoles.EffectSneaky", runner, 1f, 8f);
                            }
                            
                            break;
                        
                        // Beast
                        case PlayerNewPrimaryRole.Beast:
                            // An active cooldown ends the whole RPC. Unlike most branches, this
                            // one does not check PrimaryRolePowerRemainingUses.
                            if (customPlayer.PrimaryRolePowerCooldownTimer.IsRunning)
                                return;

                            // The mark needs daytime game state, a living caster in human form and
                            // a target not in wolf form.
                            if (GameManager.LocalGameState == GameState.EGameState.Day && !player.IsDead && !player.IsWolf && !targetPlayer.IsWolf)
                            {
                                // The target's PlayerCustom is fetched again by its ref, and the
                                // mark is set on that object.
                                PlayerCustom targetCustom = PlayerCustomRegistry.GetPlayer(targetPlayer.Ref);
                                targetCustom.BeastMark = true;
                                customPlayer.PrimaryRolePowerRemainingUses--;
                                customPlayer.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, BalancingValues.BeastMarkCooldown);
                            }
                            
                            break;
                        
                        // Voodoo
                        case PlayerNewPrimaryRole.Voodoo:
                            // First branch: a dead, non-wolf target that is not a Zombie and has
                            // not Disappeared, while the game is in play and at least one use
                            // remains.
                            if (LycansUtility.GameActuallyInPlay && customPlayer.PrimaryRolePowerRemainingUses >= 1 &&
                                targetPlayer.IsDead && !targetPlayer.IsWolf &&
                                targetCustomPlayer.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && !targetCustomPlayer.Disappeared)
                            {
                                // Only the target and a 2 second action timer are stored here; the
                                // effect follows when the timer is handled elsewhere. Movement
                                // animation and aiming are stopped for the cast.
                                customPlayer.PrimaryRoleTargetRef = targetCustomPlayer.Ref;
                                customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2f);
                                
                                player.CanMoveAnimation = false;
                                player.IsAiming = false;
                                // This return ends the RPC, so on the host the Voodoo CastingLoop
                                // at the end of the method is not reached on this path.
                                return;
                            }
                            
                            // Second branch: a living Zombie that is not in wolf form and not yet
                            // Strengthened gets the Strengthened effect (40) and the Zombie visual
                            // effect, which is sent to everyone by RPC.
                            if (!targetPlayer.IsDead && targetCustomPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Zombie &&
                                !targetPlayer.IsWolf && !targetCustomPlayer.Strengthened)
                            {
                                ApplyEffectToPlayer(targetCustomPlayer.PlayerController, "LycansNewRoles.EffectStrengthened", runner, 1f, 40f);
                                Rpc_Effect_On_Player(runner, targetCustomPlayer.Index, (int) LycansNewRoles.VisualEffects.VisualEffects.Zombie);
                            }
                            
                            break;
                        
                        // Zombie
                        case PlayerNewPrimaryRole.Zombie:
                            // Zombies ignore Voodoo and other Zombies entirely. The return skips
                            // the power switch as well.
                            if (targetCustomPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo || 
                                targetCustomPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
                                return;
                            
                            // Attacking a wolf backfires. The wolf is downed, pushed away and
                            // given resilience, and the Zombie dies.
                            if (targetPlayer.IsWolf)
                            {
                                ApplyEffectToPlayer(targetPlayer, "LycansNewRoles.EffectDowned", targetPlayer.Runner, 1f, 6f);
                                // The knockback direction is the Zombie's facing with its y
                                // component zeroed, so the wolf is pushed horizontally.
                                Vector3 forward = customPlayer.PlayerController.transform.forward.normalized;
                                targetPlayer.GetComponent<KnockbackComponent>().Init(new Vector3(forward.x, 0f, forward.z), 7f, 7f, 9, true);
                                targetCustomPlayer.GrantResilience(18f);
                                // PlayerRef.None is passed, so no player is recorded as the
                                // Zombie's killer.
                                player.Rpc_Kill(PlayerRef.None);
                            }
                            else
                            {
                                // A non-wolf target is killed with the BY_ZOMBIE death type and
                                // the Zombie's ref as killer.
                                targetCustomPlayer.Stats.UpdateDeathType("BY_ZOMBIE");
                                targetPlayer.Rpc_Kill(player.Ref);
                                
                                player.UpdateAnimation(Animator.StringToHash("Attacking"), networked: true);
                                // nameof ties the string-based StartCoroutine call to the method,
                                // so renaming WaitAndResetAttackAnimation keeps this call working.
                                player.StartCoroutine(nameof(player.WaitAndResetAttackAnimation));
                                
                                // Both sounds follow the Zombie's position, and their range is the
                                // wolf kill range for the current map.
                                GameManager.Rpc_BroadcastFollowSound(targetPlayer.Runner, "ZombieAttack", player.transform.position, BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID), 1f);
                                GameManager.Rpc_BroadcastFollowSound(targetPlayer.Runner, "PUNCH", player.transform.position, BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID), 1f);
                                
                                // Each Zombie kill shortens a running Voodoo cooldown to 30% of
                                // what is left, with at least 1 second. Example: 10 s left becomes
                                // 3 s, and 2 s left becomes max(1, 0.6) = 1 s.
                                PlayerCustom voodoo = PlayerCustomRegistry.GetSpecificNewPrimaryRole(PlayerNewPrimaryRole.Voodoo);
                                if (voodoo.PrimaryRolePowerCooldownTimer.IsRunning)
                                {
                                    // If RemainingTime returns null, 0 is used, which the Max
                                    // below raises to 1 second.
                                    float remainingTime = voodoo.PrimaryRolePowerCooldownTimer.RemainingTime(targetPlayer.Runner) ?? 0f; 
                                    voodoo.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(targetPlayer.Runner, Mathf.Max(1f, remainingTime * 0.3f));
                                }

                                // Every living Shadow within 30 units of the victim, scaled by the
                                // map's distance multiplier, gains 10000 materials.
                                List<PlayerCustom> shadows = PlayerCustomRegistry.Where(o => o.PrimaryRolePower == PlayerPrimaryRolePower.Shadow && !o.PlayerController.IsDead).ToList();
                                foreach (PlayerCustom shadow in shadows)
                                {
                                    if (Vector3.Distance(shadow.PlayerController.transform.position, targetPlayer.transform.position) <= 30f * BalancingValues.DistanceMultiplierByMap(GameManager.Instance.MapID))
                                    {
                                        shadow.AddMaterials(10000);
                                    }
                                }
                            }
                            
                            break;
                        
                        // Kidnapper
                        case PlayerNewPrimaryRole.Kidnapper:
                            // A Kidnapper can hold only one target at a time, so
                            // PrimaryRoleTargetRef must still be None. The target must be alive,
                            // human, not dying and not already kidnapped, and it must be day.
                            if (customPlayer.PrimaryRolePowerRemainingUses > 0 &&
                                customPlayer.PrimaryRoleTargetRef == PlayerRef.None &&
                                !targetCustomPlayer.Kidnapped &&
                                !player.IsWolf && !targetPlayer.IsDead && !targetPlayer.IsWolf && !targetCustomPlayer.Dying &&
                                GameManager.LocalGameState == GameState.EGameState.Day)
                            {
                                // Only the target and a 3 second action timer are set here; the
                                // kidnapping itself is resolved where that timer is handled.
                                customPlayer.PrimaryRoleTargetRef = targetPlayer.Ref;
                                customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 3f);
                            }
                            
                            break;
                    }
                    
                    // Second dispatch, on the caster's power. It is reached only if nothing in the
                    // role switch returned.
                    switch (customPlayer.PrimaryRolePower)
                    {
                        // Necromancer
                        case PlayerPrimaryRolePower.Necromancer:
                            // NewPrimaryRoleUniqueBool gates the whole Necromancer action. While
                            // it is true, the call changes nothing.
                            if (!customPlayer.NewPrimaryRoleUniqueBool)
                            {
                                if (targetCustomPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
                                    return;

                                // A running action timer means a cast is already underway, so a
                                // second call during those 2 seconds does not restart it or change
                                // the target.
                                if (!customPlayer.PrimaryRoleActionTimer.IsRunning)
                                {
                                    customPlayer.PrimaryRoleTargetRef = targetCustomPlayer.Ref;
                                    customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2f);
                                
                                    player.CanMoveAnimation = false;
                                }    
                            }
                            
                            break;
                        
                        // Deceiver
                        case PlayerPrimaryRolePower.Deceiver:
                            // Both flags are set: the per-meeting one and the lasting one. A use
                            // is spent, and the shared power cooldown helper starts the cooldown.
                            if (customPlayer.PrimaryRolePowerRemainingUses <= 0)
                                return;
                            
                            targetCustomPlayer.DeceiverTrickThisMeeting = true;
                            targetCustomPlayer.DeceiverTrickAllTime = true;
                            customPlayer.PrimaryRolePowerRemainingUses--;
                            customPlayer.TriggerPrimaryRolePowerCooldown(runner);
                            
                            break;
                        
                        // Warlock
                        case PlayerPrimaryRolePower.Warlock:
                            // This is the same curse as the Village Idiot's case 0. The only
                            // difference is the cooldown, which comes from
                            // TriggerPrimaryRolePowerCooldown instead of a fixed BalancingValues
                            // entry.
                            if (customPlayer.PrimaryRolePowerRemainingUses <= 0 ||
                                targetPlayer.IsWolf || player.IsWolf)
                                return;

                            if (targetPlayer.Role != PlayerController.PlayerRole.WOLF)
                            {
                                targetCustomPlayer.CurseDormant = true;
                            }

                            customPlayer.PrimaryRolePowerRemainingUses--;
                            customPlayer.TriggerPrimaryRolePowerCooldown(runner);
                            
                            break;
                        
                        // Saboteur
                        case PlayerPrimaryRolePower.Saboteur:
                            // Saboteur runs on materials rather than uses. The call does nothing
                            // until the required amount is reached.
                            if (customPlayer.PrimaryRolePowerCurrentMaterials < customPlayer.PowerMaterialsInfo.RequiredMaterials)
                                return;
                            
                            // Materials are reduced only if a sabotage actually happened. An empty
                            // hand or an already sabotaged item costs nothing.
                            if (targetPlayer.Item != null && !targetPlayer.Item.GetComponentInChildren<ItemCustom>().Sabotaged)
                            {
                                targetPlayer.Item.GetComponentInChildren<ItemCustom>().Sabotaged = true;
                                customPlayer.ReduceMaterialAfterPowerUse();
                            }
                            
                            break;
                        
                        // Possessor
                        case PlayerPrimaryRolePower.Possessor:
                            // A target already marked AlreadyPossessed is refused. Otherwise the
                            // target is stored, materials are reset to 0 and the unique flag is
                            // raised for the possession logic.
                            if (targetCustomPlayer.AlreadyPossessed)
                                return;
                            
                            customPlayer.PrimaryRoleTargetRef = targetPlayer.Ref;
                            customPlayer.PrimaryRolePowerCurrentMaterials = 0;
                            customPlayer.NewPrimaryRoleUniqueBool = true;
                            
                            break;
                        
                        // Bomber
                        case PlayerPrimaryRolePower.Bomber:
                            // A target that already carries a dormant bomb is refused, so one
                            // target cannot hold two bombs at once.
                            if (customPlayer.PrimaryRolePowerRemainingUses <= 0 || targetCustomPlayer.BombDormant)
                                return;
                            
                            targetCustomPlayer.BombDormant = true;
                            targetCustomPlayer.BombGiverRef = customPlayer.Ref;
                            customPlayer.PrimaryRolePowerRemainingUses--;
                            // Bomber spends both a use and materials on each placement.
                            customPlayer.ReduceMaterialAfterPowerUse();
                            
                            break;
                        
                        // Predator
                        case PlayerPrimaryRolePower.Predator:
                            // The prey is chosen once: only when no target is stored, outside
                            // night and on a living target. Later calls leave the stored target
                            // unchanged.
                            if (customPlayer.PrimaryRoleTargetRef == PlayerRef.None && !GameManager.LightingManager.IsNight && !targetPlayer.IsDead)
                            {
                                customPlayer.PrimaryRoleTargetRef = targetPlayer.Ref;
                            }

                            break;
                        
                        // Host
                        case PlayerPrimaryRolePower.Host:
                            // Host ignores the chosen target and detonates every player with the
                            // Parasite flag, in any location.
                            List<PlayerCustom> playersWithParasite = PlayerCustomRegistry.Where(o => o.Parasite).ToList();
                            foreach (PlayerCustom playerWithParasite in playersWithParasite)
                            {
                                Rpc_Effect_On_Player(runner, playerWithParasite.Index, (int) LycansNewRoles.VisualEffects.VisualEffects.Parasite);
                                GameManager.Rpc_BroadcastFollowSound(runner, "Parasite", playerWithParasite.transform.position, 15f, 0.8f);
                                
                                // The carrier itself, when not in wolf form, loses 10% of max
                                // hunger (floored at 0) and gets poison (20) and disorientation
                                // (5).
                                if (!playerWithParasite.PlayerController.IsWolf)
                                {
                                    playerWithParasite.PlayerController.Hunger = Mathf.Max(0f,
                                        playerWithParasite.PlayerController.Hunger - 0.1f * GameManager.Instance.MaxHunger);
                                    ApplyEffectToPlayer(playerWithParasite.PlayerController, "LycansNewRoles.EffectPoisoned", runner, 1f, 20f);
                                    ApplyEffectToPlayer(playerWithParasite.PlayerController, "LycansNewRoles.EffectDisoriented", runner, 1f, 5f);
                                }

                                // Nearby victims are non-wolves other than the carrier, strictly
                                // under 15 units away. Other parasite carriers are included too.
                                List<PlayerCustom> humansNearby = PlayerCustomRegistry
                                    .Where(o => o.Ref != playerWithParasite.Ref && 
                                                !o.PlayerController.IsWolf && 
                                                Vector3.Distance(playerWithParasite.PlayerController.transform.position, o.PlayerController.transform.position) < 15f)
                                    .ToList();
                                foreach (PlayerCustom humanNearby in humansNearby)
                                {
                                    float distance = Vector3.Distance(playerWithParasite.PlayerController.transform.position, humanNearby.PlayerController.transform.position);
                                    // InverseLerp(15, 0, d) gives 1 at distance 0 and falls
                                    // linearly to 0 at 15. Example: d = 6 gives 0.6, so 6% of max
                                    // hunger is lost, with poison 12 and disorientation 3.
                                    float falloff = Mathf.InverseLerp(15f, 0f, distance);

                                    humanNearby.PlayerController.Hunger = Mathf.Max(0f,
                                        humanNearby.PlayerController.Hunger - 0.1f * GameManager.Instance.MaxHunger * falloff);

                                    float poisonDuration = 20f * falloff;
                                    // Weak doses are skipped. At d = 14, falloff is about 0.067:
                                    // poison 1.33 is applied, but disorientation 0.33 is below 0.5
                                    // and is dropped.
                                    if (poisonDuration >= 1)
                                    {
                                        ApplyEffectToPlayer(humanNearby.PlayerController, "LycansNewRoles.EffectPoisoned", runner, 1f, poisonDuration);
                                    }
                                                                    
                                    float disorientedDuration = 5f * falloff;
                                    if (disorientedDuration >= 0.5f)
                                    {
                                        ApplyEffectToPlayer(humanNearby.PlayerController, "LycansNewRoles.EffectDisoriented", runner, 1f, disorientedDuration);
                                    }
                                }
                                
                                // The flag is cleared after processing, so each carrier goes off
                                // once per Host activation.
                                playerWithParasite.Parasite = false;
                            }
                            
                            break;
                        
                        // Tracker
                        case PlayerPrimaryRolePower.Tracker:
                            // The caster cannot track itself, and a wolf-form caster cannot track
                            // at all. Repeating the call on the same valid target toggles Tracked
                            // off and on.
                            if (targetPlayer.Ref != player.Ref && !player.IsWolf && !targetPlayer.IsWolf && !targetPlayer.IsDead && !targetCustomPlayer.Dying)
                            {
                                if (targetCustomPlayer.Tracked)
                                {
                                    targetCustomPlayer.Tracked = false;
                                }
                                else
                                {
                                    targetCustomPlayer.Tracked = true;
                                }
                            }
                            
                            break;
                        
                        // Investigator
                        case PlayerPrimaryRolePower.Investigator:
                            // Materials are credited only when the chosen player matches the
                            // stored PrimaryRoleTargetRef and is human. A mismatch ends the call.
                            if (customPlayer.PrimaryRoleTargetRef != targetPlayer.Ref || targetPlayer.IsWolf)
                            {
                                return;
                            }
                            
                            // Each confirmed investigation adds 35 materials and clears the stored
                            // target, so the same target cannot be credited twice in a row.
                            customPlayer.PrimaryRolePowerCurrentMaterials += 35;
                            customPlayer.PrimaryRoleTargetRef = PlayerRef.None;
                            
                            break;
                        
                        // Survivalist
                        case PlayerPrimaryRolePower.Survivalist:
                            // The buff, the use and the material cost are applied without checking
                            // the target's state.
                            if (customPlayer.PrimaryRolePowerRemainingUses <= 0)
                                return;
                            
                            targetCustomPlayer.SurvivalistBuff = true;
                            customPlayer.PrimaryRolePowerRemainingUses--;
                            customPlayer.ReduceMaterialAfterPowerUse();
                            
                            break;
                        
                        // Priest
                        case PlayerPrimaryRolePower.Priest:
                            // Priest protection is refused at night and when no uses remain.
                            if (customPlayer.PrimaryRolePowerRemainingUses <= 0 || GameManager.LightingManager.IsNight)
                                return;
                            
                            targetCustomPlayer.ProtectedPriest = true;
                            customPlayer.PrimaryRolePowerRemainingUses--;
                            customPlayer.ReduceMaterialAfterPowerUse();
                            
                            break;
                        
                        // Magician
                        case PlayerPrimaryRolePower.Magician:
                            // Magician ignores the target. Each MagicianBeacon in the scene whose
                            // CreatorRef is this caster makes an illusion.
                            IEnumerable<MagicianBeacon> beacons = UnityEngine.Object.FindObjectsOfType<MagicianBeacon>().Where(o => o.CreatorRef == customPlayer.Ref);
                            foreach (MagicianBeacon beacon in beacons)
                            {
                                beacon.CreateIllusion();
                            }
                            
                            break;
                        
                        // Inventor
                        case PlayerPrimaryRolePower.Inventor:
                            // The Inventor needs enough materials and must be able to move. The
                            // device is registered on the target's InventorDeviceInfo, with the
                            // caster's ref as owner.
                            if (customPlayer.PrimaryRolePowerCurrentMaterials < customPlayer.PowerMaterialsInfo.RequiredMaterials ||
                                !player.CanMove)
                                return;
                            
                            targetCustomPlayer.InventorDeviceInfo.PlaceDevice(customPlayer.Ref);
                            customPlayer.ReduceMaterialAfterPowerUse();
                            
                            break;
                        
                        // Angel
                        case PlayerPrimaryRolePower.Angel:
                            // Angel works only by day with uses left. No use is spent if neither
                            // branch below applies.
                            if (customPlayer.PrimaryRolePowerRemainingUses <= 0 || GameManager.LocalGameState != GameState.EGameState.Day)
                                return;
                            
                            // EffectManager's singleton is read through its private static
                            // _instance field using Harmony's Traverse, because the wolf music
                            // distance lives on that object.
                            EffectManager effectManager = Traverse.Create(typeof(EffectManager)).Field("_instance").GetValue<EffectManager>();
                            
                            // The help branch needs an ordinary human (Role not WOLF, no new role)
                            // not yet angeled today and not dying, who is either at 25% of max
                            // hunger or below, or closer to some wolf than that wolf's
                            // WolfMusicDistance.
                            if (targetPlayer.Role != PlayerController.PlayerRole.WOLF &&
                                targetCustomPlayer.NewPrimaryRole == PlayerNewPrimaryRole.None &&
                                !targetCustomPlayer.AlreadyAngeledToday && !targetCustomPlayer.Dying &&
                                (targetPlayer.Hunger <= GameManager.Instance.MaxHunger * 0.25f ||
                                PlayerRegistry.Any(o => o.IsWolf && Vector3.Distance(targetPlayer.transform.position, o.transform.position) <
                                    Traverse.Create(effectManager).Method("WolfMusicDistance", new[] { typeof(PlayerController) }).GetValue<float>(o))))
                            {
                                // Hunger rises by 20% of max and is capped at max. Example: with
                                // max 100, hunger 90 becomes 100 and hunger 20 becomes 40.
                                targetPlayer.Hunger = Mathf.Min(GameManager.Instance.MaxHunger,
                                    targetPlayer.Hunger + GameManager.Instance.MaxHunger * 0.2f);
                                ApplyEffectToPlayer(targetPlayer, "LycansNewRoles.EffectAngel", targetPlayer.Runner, 1f, null);
                                customPlayer.PrimaryRolePowerRemainingUses--;
                                customPlayer.TriggerPrimaryRolePowerCooldown(targetPlayer.Runner);
                            }
                            else if (targetPlayer.Role == PlayerController.PlayerRole.WOLF && targetPlayer.IsWolf)
                            {
                                List<string> effects = new() { "LycansNewRoles.EffectNearsighted", "LycansNewRoles.EffectDeafness" };
                                // The applied effect is the first element returned by Grab(1) from
                                // the two listed effects.
                                string chosen = effects.Grab(1).First();
                            
                                ApplyEffectToPlayer(targetPlayer, chosen, runner, 1f, 12f);
                                customPlayer.PrimaryRolePowerRemainingUses--;
                                customPlayer.TriggerPrimaryRolePowerCooldown(targetPlayer.Runner);
                            }
                            
                            break;
                        
                        // Ritualist
                        case PlayerPrimaryRolePower.Ritualist:
                            // These powers have empty cases: this method makes no host-side change
                            // for them, and control continues to the animation and flash code.
                            break;
                        
                        // Sneak
                        case PlayerPrimaryRolePower.Sneak:
                            break;
                        
                        // Acrobat
                        case PlayerPrimaryRolePower.Acrobat:
                            break;
                        
                        // Fartmaster
                        case PlayerPrimaryRolePower.Fartmaster:
                            break;
                        
                        // Exorcist
                        case PlayerPrimaryRolePower.Exorcist:
                            break;
                        
                        // Scout
                        case PlayerPrimaryRolePower.Scout:
                            break;
                        
                        // Shadow
                        case PlayerPrimaryRolePower.Shadow:
                            break;
                        
                        // Hermit
                        case PlayerPrimaryRolePower.Hermit:
                            break;
                        
                        // Runemaster
                        case PlayerPrimaryRolePower.Runemaster:
                            break;
                    }
                }
                
                // This and the following blocks run on every peer that runs the RPC, not only the
                // host, so the animations start everywhere. Necromancer's CastingLoop starts even
                // when the host rejected the cast.
                switch (customPlayer.PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Necromancer:
                        customPlayer.PlayerAnimations.SetLoopAnimation("CastingLoop", play: true);
                        break;
                }
                
                // Voodoo and Cultist get looping animations keyed by their role. Cultist has no
                // host-side case in this method.
                switch (customPlayer.NewPrimaryRole)
                {
                    case PlayerNewPrimaryRole.Voodoo:
                        customPlayer.PlayerAnimations.SetLoopAnimation("CastingLoop", play: true);
                        break;
                    
                    case PlayerNewPrimaryRole.Cultist:
                        customPlayer.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", play: true);
                        break;
                }

                // The flash is shown only where IsCurrentlyPlayedOrObserved is true for the
                // caster, giving that viewer a colour cue on the target for Deceiver, Warlock and
                // Priest.
                if (customPlayer.IsCurrentlyPlayedOrObserved)
                {
                    switch (customPlayer.PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Deceiver:
                            targetCustomPlayer.FlashPlayer(Color.black);
                            break;
                        
                        case PlayerPrimaryRolePower.Warlock:
                            targetCustomPlayer.FlashPlayer(Color.gray);
                            break;
                        
                        case PlayerPrimaryRolePower.Priest:
                            targetCustomPlayer.FlashPlayer(Color.green);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                Plugin.Logger.LogError("Rpc_Activate_Primary_Role_Power_With_Target error: " + exception);
            }
        }
        
        /// <summary>
        /// Static RPC that begins a shapeshift. There is no IsServer check or try/catch, so it runs
        /// on each peer that receives it, and a failed lookup throws.
        /// </summary>
        [Rpc]
        public static void Rpc_Shapeshift(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(playerIndex);
            PlayerCustom targetCustomPlayer = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);
            PlayerController player = customPlayer.PlayerController;
            PlayerController targetPlayer = targetCustomPlayer.PlayerController;
            
            // While an action timer is running, further calls are ignored, so the first target
            // picked during that 1 second is kept.
            if (!customPlayer.PrimaryRoleActionTimer.IsRunning)
            {
                customPlayer.PrimaryRoleTargetRef = targetPlayer.Ref;
                customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 1f);
                            
                // Movement input is zeroed and movement animation stopped for the 1 second cast.
                // The actual shapeshift follows where the action timer is handled.
                player.MovementAction = 0;
                player.CanMoveAnimation = false;
            }
        }
    }
}
