/*
 * Handles a player's primary role power when it is aimed at another player, sent as a networked
 * RPC carrying the caster's and target's registry indices. On the server, the caster's new primary
 * role is handled first and then the caster's primary role power, each in its own switch; these
 * change shared networked state such as remaining uses, cooldown timers, action timers, stored
 * target refs and flags on the target. Every peer then runs the local presentation steps: loop
 * animations for some roles, and colour flashes that only the caster's own or observing client
 * sees. Any early return in the server part also skips those presentation steps on the server. A
 * second RPC, Rpc_Shapeshift, only records a target and starts a short action timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using HarmonyLib;
using UnityEngine;
using LycansNewRoles.PowerObjects;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {

        #region PlayerPrimaryRolePowers
        /// <summary>
        /// Both indices are looked up in PlayerCustomRegistry, and the whole body is wrapped in
        /// try/catch, so a failed lookup or any other exception is logged and swallowed rather than
        /// thrown back into the RPC.
        /// </summary>
        [Rpc]
        public static void Rpc_Activate_Primary_Role_Power_With_Target(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            try
            {
                // The caster is resolved before anything else because its role and power decide
                // how targetPlayerIndex is read: either as a player index or, for the Impostor, as
                // a power value.
                PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(playerIndex);
                PlayerController player = customPlayer.PlayerController;
                // For an Impostor, targetPlayerIndex does not name a player at all; it carries the
                // numeric value of the power being copied, so no target is looked up on this path.
                if (customPlayer.PrimaryRolePower == PlayerPrimaryRolePower.Impostor)
                {
                    //  Impostor targetting has been edited to save a network packet  //
                    if (runner.IsServer)
                    {
                        // The integer is turned into text and parsed back as the enum, so a number
                        // with no matching enum member is still accepted and turned into that enum
                        // value.
                        PlayerPrimaryRolePower impostorPower = (PlayerPrimaryRolePower)Enum.Parse(typeof(PlayerPrimaryRolePower), targetPlayerIndex.ToString());
                        customPlayer.GivePrimaryRolePower(impostorPower);
                        // Powers that have material info start empty of uses and partly charged.
                        // For example, RequiredMaterials 100 with StartingMaterialsPercentage 0.35
                        // gives FloorToInt(35.0) = 35 materials.
                        if (customPlayer.PowerMaterialsInfo != null)
                        {
                            customPlayer.PrimaryRolePowerRemainingUses = 0;    
                            customPlayer.PrimaryRolePowerCurrentMaterials = Mathf.FloorToInt(customPlayer.PowerMaterialsInfo.RequiredMaterials * customPlayer.PowerMaterialsInfo.StartingMaterialsPercentage);
                        }
                        else
                        {
                            // Only powers without material info come here; among those, only
                            // Hunter needs extra setup, which is a loaded gun.
                            switch (impostorPower)
                            {
                                case PlayerPrimaryRolePower.Hunter:
                                    customPlayer.PlayerController.IsGunLoaded = true;
                                    break;
                            }
                        }
                        // The Alchemist check is separate from the materials branch, so potions
                        // are handed out whichever branch ran.
                        if (impostorPower == PlayerPrimaryRolePower.Alchemist)
                            GameManager.Instance.GiveAlchemistPotions();
                    }
                    // Runs on every peer, but the sound only plays on the client that controls the
                    // caster.
                    if (customPlayer.Ref == PlayerController.Local.Ref)
                        PlaySuccessSound();
                }
                else
                {
                    // From here on targetPlayerIndex really is a player index, and both the caster
                    // and the target are taken as found in the registry.
                    PlayerCustom targetPlayerCustom = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);
                    PlayerController targetPlayer = targetPlayerCustom.PlayerController;
                    if (runner.IsServer)
                    {
                        // The first server-side switch works on the caster's new primary role. The
                        // power switch below still runs afterwards unless a case returns.
                        switch (customPlayer.NewPrimaryRole)
                        {   
                            case PlayerNewPrimaryRole.VillageIdiot:
                                // A charge is needed and neither side may be a wolf; a dead target
                                // also makes this return, which skips the local animation steps on
                                // the server.
                                if (customPlayer.PrimaryRolePowerRemainingUses > 0 && !targetPlayer.IsWolf && !player.IsWolf && !targetPlayer.IsDead)
                                {
                                    // SoloRoleObjectiveTarget picks which of the three effects
                                    // this Village Idiot uses. Any other value matches no case, so
                                    // nothing is spent.
                                    switch (customPlayer.SoloRoleObjectiveTarget)
                                    {
                                        case 0: //  Curse
                                            // IsWolf was already excluded above; this extra Role
                                            // check skips the curse for players whose Role is Wolf
                                            // even when IsWolf is false, yet the charge and
                                            // cooldown below are still spent.
                                            if (targetPlayer.Role != PlayerController.PlayerRole.Wolf)
                                                targetPlayerCustom.CurseDormant = true;

                                            customPlayer.PrimaryRolePowerRemainingUses--;
                                            customPlayer.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, BalancingValues.VillageIdiotCurseCooldown);
                                            break;
                                        // The grenade records who gave it in BombGiverRef
                                        // alongside the dormant flag, so the bomb can be tied back
                                        // to this caster.
                                        case 1: //  Grenade
                                            targetPlayerCustom.BombDormant = true;
                                            targetPlayerCustom.BombGiverRef = customPlayer.Ref;
                                            customPlayer.PrimaryRolePowerRemainingUses--;
                                            customPlayer.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, BalancingValues.VillageIdiotBombCooldown);
                                            break;
                                        // A charge and the cooldown are spent only when the target
                                        // holds an item that is not already sabotaged; otherwise
                                        // the action does nothing.
                                        case 2: //  Trap
                                            if (targetPlayer.Item != null && !targetPlayer.Item.GetComponentInChildren<ItemCustom>().Sabotaged )
                                            {
                                                targetPlayer.Item.GetComponentInChildren<ItemCustom>().Sabotaged = true;
                                                customPlayer.PrimaryRolePowerRemainingUses--;
                                                customPlayer.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, BalancingValues.VillageIdiotTrapItemCooldown);
                                            }
                                            break;
                                    }
                                }
                                else
                                    return;
                                break;
                            case PlayerNewPrimaryRole.Agent:
                                // Agents can only kill other Agents, and only at night. Both must
                                // be alive, the target must not be invisible or petrified, and the
                                // caster must not be under Paranoia.
                                if (targetPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Agent && GameManager.LightingManager.IsNight && !customPlayer.PlayerController.IsDead && !targetPlayer.IsDead && !targetPlayer.PlayerEffectManager.Invisible && !player.PlayerEffectManager.Paranoia && !targetPlayerCustom.Petrified)
                                {
                                    // The death type is set before Rpc_Kill so the kill is
                                    // recorded as an agent kill.
                                    targetPlayerCustom.Stats.UpdateDeathType("OTHER_AGENT");
                                    targetPlayer.Rpc_Kill(player.Ref);
                                    // The surviving Agent gets the Sneaky effect straight away;
                                    // the extra arguments are passed as given, with 8f as the last
                                    // value.
                                    ApplyEffectToPlayer(customPlayer.PlayerController, "LycansNewRoles.EffectSneaky", runner, 1.0f, 8f);
                                }
                                break;
                            case PlayerNewPrimaryRole.Beast:
                            {
                                // A running cooldown ends the whole call here, so the power switch
                                // and the animation steps are skipped on the server.
                                if (customPlayer.PrimaryRolePowerCooldownTimer.IsRunning)
                                    return;
                                if (GameManager.LocalGameState == GameState.EGameState.InGame && !player.IsDead && !player.IsWolf && !targetPlayer.IsWolf)
                                {
                                    // The target's custom entry is fetched again by Ref, even
                                    // though targetPlayerCustom already holds it; both calls go
                                    // through the same registry.
                                    PlayerCustom targetCustomPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer.Ref);
                                    targetCustomPlayer.BeastMark = true;
                                    customPlayer.PrimaryRolePowerRemainingUses--;
                                    customPlayer.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, BalancingValues.BeastMarkCooldown);
                                }

                                break;
                            }
                            case PlayerNewPrimaryRole.Voodoo:
                                // The revive path needs the game to be in play, a charge, and a
                                // dead target that is not a wolf, not already a Zombie and not
                                // disappeared.
                                if (LycansUtility.GameActuallyInPlay && customPlayer.PrimaryRolePowerRemainingUses >= 1 && targetPlayer.IsDead && !targetPlayer.IsWolf && targetPlayerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && targetPlayerCustom.Disappeared == false)
                                {
                                    // The revive is not done here. The target and a 2-second
                                    // action timer are stored, and the caster is frozen and stops
                                    // aiming. The return also skips the power switch and the local
                                    // animation on the server.
                                    customPlayer.PrimaryRoleTargetRef = targetPlayerCustom.Ref;
                                    customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2f);
                                    player.CanMoveAnimation = false;
                                    player.IsAiming = false;
                                    return;
                                }
                                else if (!targetPlayer.IsDead && targetPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Zombie && !targetPlayer.IsWolf && !targetPlayerCustom.Strengthened)
                                {
                                    ApplyEffectToPlayer(targetPlayerCustom.PlayerController, "LycansNewRoles.EffectStrengthened", runner, specificBaseDuration: 40f);
                                    Rpc_Effect_On_Player(runner, targetPlayerCustom.Index, (int)EffectOnPlayer.FlashPlayerBlue);
                                }
                                break;
                            case PlayerNewPrimaryRole.Zombie:
                                // Zombies ignore Voodoo and other Zombies, returning at once.
                                if (targetPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo || targetPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
                                    return;
                                // When a Zombie touches a wolf, the wolf is downed for 6 seconds,
                                // knocked back along the Zombie's facing flattened to the
                                // horizontal, and given 18 seconds of resilience. The Zombie
                                // itself is killed, and no killer ref is given.
                                if (targetPlayer.IsWolf)
                                {
                                    ApplyEffectToPlayer(targetPlayer, "LycansNewRoles.EffectDowned", targetPlayer.Runner, specificBaseDuration: 6f);
                                    var dir = customPlayer.PlayerController.transform.forward.normalized;
                                    targetPlayer.GetComponent<KnockbackComponent>().Init(new Vector3(dir.x, 0, dir.z), 7f, 7f, 9);
                                    targetPlayerCustom.GrantResilience(18f);
                                    player.Rpc_Kill(PlayerRef.None);
                                }
                                else
                                {
                                    // Against anyone else who is not a wolf, the Zombie kills the
                                    // target, plays its attack animation and sends two follow
                                    // sounds whose range depends on the map.
                                    targetPlayerCustom.Stats.UpdateDeathType("BY_ZOMBIE");
                                    targetPlayer.Rpc_Kill(player.Ref);
                                    player.UpdateAnimation(Animator.StringToHash("Attacking"), true);
                                    player.StartCoroutine(nameof(PlayerController.WaitAndResetAttackAnimation));
                                    GameManager.Rpc_BroadcastFollowSound(targetPlayer.Runner, "ZombieAttack", player.transform.position, BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID));
                                    GameManager.Rpc_BroadcastFollowSound(targetPlayer.Runner, "PUNCH", player.transform.position, BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID));
                                    // Each Zombie kill cuts the Voodoo's running cooldown to 30%
                                    // of what is left, but to no less than 1 second. For example,
                                    // 10 s remaining becomes 3 s, and 2 s remaining becomes max(1,
                                    // 0.6) = 1 s.
                                    var voodooGuy = PlayerCustomRegistry.GetSpecificNewPrimaryRole(PlayerNewPrimaryRole.Voodoo);
                                    if (voodooGuy.PrimaryRolePowerCooldownTimer.IsRunning)
                                    {
                                        float time = (float) voodooGuy.PrimaryRolePowerCooldownTimer.RemainingTime(targetPlayer.Runner);
                                        voodooGuy.PrimaryRolePowerCooldownTimer =
                                            TickTimer.CreateFromSeconds(targetPlayer.Runner, Mathf.Max(1f, time * 0.3f));
                                    }

                                    // Every living Shadow within 30 units (scaled by the map's
                                    // distance multiplier) of the victim gets 10000 materials
                                    // added.
                                    var shadows =
                                        PlayerCustomRegistry.Where(o => o.PrimaryRolePower == PlayerPrimaryRolePower.Shadow && !o.PlayerController.IsDead).ToList();
                                    foreach (PlayerCustom shadow in shadows)
                                        if (Vector3.Distance(shadow.PlayerController.transform.position, targetPlayer.transform.position) <= 30f * BalancingValues.DistanceMultiplierByMap(GameManager.Instance.MapID))
                                        {
                                            shadow.AddMaterials(10000);
                                        }
                                }

                                break;
                            case PlayerNewPrimaryRole.Kidnapper:
                                // A kidnap starts only if the Kidnapper has a charge and no
                                // current target, is not a wolf, and the game state is InGame. The
                                // target must be alive, not a wolf, not dying and not already
                                // kidnapped.
                                if (customPlayer.PrimaryRolePowerRemainingUses > 0 && customPlayer.PrimaryRoleTargetRef == PlayerRef.None && !targetPlayerCustom.Kidnapped && !player.IsWolf && !targetPlayer.IsDead && !targetPlayer.IsWolf && !targetPlayerCustom.Dying && GameManager.LocalGameState == GameState.EGameState.InGame)
                                {
                                    // Only the target and a 3-second action timer are set here; no
                                    // charge is spent at this point.
                                    customPlayer.PrimaryRoleTargetRef = targetPlayer.Ref;
                                    customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 3f);
                                }

                                break;
                        }
                        
                        // The second server-side switch works on the caster's primary role power,
                        // which is held separately from NewPrimaryRole, so both switches can act
                        // on one call.
                        switch (customPlayer.PrimaryRolePower)
                        {
                            case PlayerPrimaryRolePower.Necromancer:
                                // While NewPrimaryRoleUniqueBool is set, the Necromancer's
                                // targeted power does nothing. Zombie targets are refused with a
                                // return, and a timer that is already running is never restarted.
                                if (!customPlayer.NewPrimaryRoleUniqueBool)
                                {
                                    if (targetPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
                                        return;
                                    
                                    if (!customPlayer.PrimaryRoleActionTimer.IsRunning)
                                    {
                                        customPlayer.PrimaryRoleTargetRef = targetPlayerCustom.Ref;
                                        customPlayer.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 2f);
                                        player.CanMoveAnimation = false;
                                    }
                                }

                                break;
                            case PlayerPrimaryRolePower.Deceiver:
                                // A player can be tricked only once across the whole game, tracked
                                // by DeceiverTrickAllTime, while DeceiverTrickThisMeeting marks
                                // the current meeting.
                                if (customPlayer.PrimaryRolePowerRemainingUses > 0 && !targetPlayerCustom.DeceiverTrickAllTime)
                                {
                                    targetPlayerCustom.DeceiverTrickThisMeeting = true;
                                    targetPlayerCustom.DeceiverTrickAllTime = true;
                                    customPlayer.PrimaryRolePowerRemainingUses--;
                                    customPlayer.TriggerPrimaryRolePowerCooldown(runner);
                                }
                                else
                                    return;
                                break;
                            case PlayerPrimaryRolePower.Warlock:
                                // Works like the Village Idiot curse, except that this cooldown
                                // comes from the power's own trigger and not from a fixed
                                // balancing value.
                                if (customPlayer.PrimaryRolePowerRemainingUses > 0 && !targetPlayer.IsWolf && !player.IsWolf)
                                {
                                    if (targetPlayer.Role != PlayerController.PlayerRole.Wolf)
                                        targetPlayerCustom.CurseDormant = true;

                                    customPlayer.PrimaryRolePowerRemainingUses--;
                                    customPlayer.TriggerPrimaryRolePowerCooldown(runner);
                                }
                                else
                                    return;

                                break;
                            case PlayerPrimaryRolePower.Saboteur:
                                // With too few materials the call returns. With enough materials
                                // but no item to sabotage, nothing is spent and the call goes on
                                // to the local steps.
                                if (customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials)
                                {
                                    if (targetPlayer.Item != null && !targetPlayer.Item.GetComponentInChildren<ItemCustom>().Sabotaged )
                                    {
                                        targetPlayer.Item.GetComponentInChildren<ItemCustom>().Sabotaged = true;
                                        customPlayer.ReduceMaterialAfterPowerUse();
                                    }
                                }
                                else
                                    return;

                                break;
                            case PlayerPrimaryRolePower.Possessor:
                                // A player who has already been possessed cannot be chosen again.
                                // Choosing a target empties the Possessor's materials and sets
                                // NewPrimaryRoleUniqueBool.
                                if (!targetPlayerCustom.AlreadyPossessed)
                                {
                                    customPlayer.PrimaryRoleTargetRef = targetPlayer.Ref;
                                    customPlayer.PrimaryRolePowerCurrentMaterials = 0;
                                    customPlayer.NewPrimaryRoleUniqueBool = true;
                                }
                                else
                                    return;
                                
                                break;
                            case PlayerPrimaryRolePower.Bomber:
                                // A target that already carries a dormant bomb is refused, so
                                // bombs never stack. Each use costs both a charge and materials.
                                if (customPlayer.PrimaryRolePowerRemainingUses > 0 && !targetPlayerCustom.BombDormant)
                                {
                                    targetPlayerCustom.BombDormant = true;
                                    targetPlayerCustom.BombGiverRef = customPlayer.Ref;
                                    customPlayer.PrimaryRolePowerRemainingUses--;
                                    customPlayer.ReduceMaterialAfterPowerUse();
                                }
                                else
                                    return;
                                break;
                            case PlayerPrimaryRolePower.Predator:
                                // The Predator can lock only one target at a time, and only by day
                                // and on a living target. If one is already set, the call does
                                // nothing.
                                if (customPlayer.PrimaryRoleTargetRef == PlayerRef.None)
                                {
                                    if (!GameManager.LightingManager.IsNight && !targetPlayer.IsDead)
                                    {
                                        customPlayer.PrimaryRoleTargetRef = targetPlayer.Ref;
                                    }
                                }
                                break;
                            case PlayerPrimaryRolePower.Host:
                                // The Host ignores the chosen target and sets off every parasite
                                // in play, wherever the carriers are.
                                List<PlayerCustom> playersWithParasite = PlayerCustomRegistry.Where(o => o.Parasite).ToList();
                                foreach (PlayerCustom playerWithParasite in playersWithParasite)
                                {
                                    Rpc_Effect_On_Player(runner, playerWithParasite.Index, (int)EffectOnPlayer.ParasiteExplosion);
                                    
                                    //  Add exploding parasite sound
                                    GameManager.Rpc_BroadcastFollowSound(runner, "Parasite", playerWithParasite.transform.position, 15f, 0.8f);
                                    if (!playerWithParasite.PlayerController.IsWolf)
                                    {
                                        // A carrier who is not a wolf loses 10% of MaxHunger, with
                                        // hunger floored at 0, and gets 20 s of poison and 5 s of
                                        // disorientation.
                                        playerWithParasite.PlayerController.Hunger = Mathf.Max(0, playerWithParasite.PlayerController.Hunger - (0.1f*GameManager.Instance.MaxHunger));
                                        ApplyEffectToPlayer(playerWithParasite.PlayerController, "LycansNewRoles.EffectPoisoned", runner, 1, 20f);
                                        ApplyEffectToPlayer(playerWithParasite.PlayerController, "LycansNewRoles.EffectDisoriented", runner, 1, 5f);
                                    }

                                    //  Grab all players close to parasitized player
                                    List<PlayerCustom> targetsInRadius = PlayerCustomRegistry.Where(o => o.Ref != playerWithParasite.Ref && !o.PlayerController.IsWolf && Vector3.Distance(playerWithParasite.PlayerController.transform.position, o.PlayerController.transform.position) < 15f).ToList();
                                    foreach (var target in targetsInRadius)
                                    {
                                        var distance = Vector3.Distance(playerWithParasite.PlayerController.transform.position, target.PlayerController.transform.position);
                                        // InverseLerp(15, 0, d) is 1 at contact and 0 at 15 units.
                                        // At 7.5 units the multiplier is 0.5, giving a 5%
                                        // MaxHunger loss, 10 s of poison and 2.5 s of
                                        // disorientation.
                                        var multiplier = Mathf.InverseLerp(15f, 0f, distance);
                                        target.PlayerController.Hunger = Mathf.Max(0, target.PlayerController.Hunger - (0.1f*GameManager.Instance.MaxHunger) * multiplier);
                                        var poisonDuration = 20f * multiplier;
                                        // Short effects are dropped. At 14 units the multiplier is
                                        // about 0.067, so poison lasts about 1.33 s and is
                                        // applied, while disorientation of about 0.33 s falls
                                        // below 0.5 and is skipped.
                                        if ( poisonDuration >= 1)
                                            ApplyEffectToPlayer(target.PlayerController, "LycansNewRoles.EffectPoisoned", runner, 1, poisonDuration);
                                        var disorientedDuration = 5f * multiplier;
                                        if ( disorientedDuration >= 0.5f)
                                            ApplyEffectToPlayer(target.PlayerController, "LycansNewRoles.EffectDisoriented", runner, 1, disorientedDuration);
                                    }

                                    // The parasite is cleared after it bursts, so each carrier
                                    // explodes only once per infection.
                                    playerWithParasite.Parasite = false;
                                }

                                break;
                            case PlayerPrimaryRolePower.Tracker:
                                // Tracking toggles: aiming again at an already tracked player
                                // removes the mark. The caster cannot track itself, and wolves,
                                // dead players and dying players are excluded.
                                if (targetPlayer.Ref != player.Ref && !player.IsWolf && !targetPlayer.IsWolf && !targetPlayer.IsDead && !targetPlayerCustom.Dying)
                                {
                                    if (targetPlayerCustom.Tracked)
                                    {
                                        targetPlayerCustom.Tracked = false;
                                    }
                                    else
                                    {
                                        targetPlayerCustom.Tracked = true;
                                    }
                                }

                                break;
                            case PlayerPrimaryRolePower.Investigator:
                                // The reward is given only when the aimed player is the one stored
                                // in PrimaryRoleTargetRef and is not a wolf. It adds a flat 35
                                // materials and clears the stored target.
                                if (customPlayer.PrimaryRoleTargetRef == targetPlayer.Ref && !targetPlayer.IsWolf)
                                {
                                    customPlayer.PrimaryRolePowerCurrentMaterials += 35;
                                    customPlayer.PrimaryRoleTargetRef = PlayerRef.None;
                                }
                                else
                                    return;

                                break;
                            case PlayerPrimaryRolePower.Survivalist:
                                // Survivalist and Priest spend both a charge and materials per
                                // use; the Priest may only act by day.
                                if (customPlayer.PrimaryRolePowerRemainingUses > 0)
                                {
                                    targetPlayerCustom.SurvivalistBuff = true;
                                    customPlayer.PrimaryRolePowerRemainingUses--;
                                    customPlayer.ReduceMaterialAfterPowerUse();
                                }
                                else
                                    return;

                                break;
                            case PlayerPrimaryRolePower.Priest:
                                if (customPlayer.PrimaryRolePowerRemainingUses > 0 && !GameManager.LightingManager.IsNight)
                                {
                                    targetPlayerCustom.ProtectedPriest = true;
                                    customPlayer.PrimaryRolePowerRemainingUses--;
                                    customPlayer.ReduceMaterialAfterPowerUse();
                                }
                                else
                                    return;

                                break;
                            case PlayerPrimaryRolePower.Magician:
                                // The target is not used; every MagicianBeacon in the scene whose
                                // CreatorRef is the caster creates an illusion.
                                IEnumerable<MagicianBeacon> beacons = FindObjectsOfType<MagicianBeacon>().Where(o => o.CreatorRef == customPlayer.Ref);
                                foreach (MagicianBeacon beacon in beacons)
                                {
                                    beacon.CreateIllusion();
                                }

                                break;
                            case PlayerPrimaryRolePower.Inventor:
                                // The device is placed through the target's InventorDeviceInfo,
                                // tagged with the caster's ref. The caster must be able to move
                                // and have enough materials.
                                if (customPlayer.PrimaryRolePowerCurrentMaterials >= customPlayer.PowerMaterialsInfo.RequiredMaterials && player.CanMove)
                                {
                                    targetPlayerCustom.InventorDeviceInfo.PlaceDevice(customPlayer.Ref);
                                    customPlayer.ReduceMaterialAfterPowerUse();
                                }
                                else
                                    return;

                                break;
                            case PlayerPrimaryRolePower.Angel:
                                if (customPlayer.PrimaryRolePowerRemainingUses > 0 && GameManager.LocalGameState == GameState.EGameState.InGame)
                                {
                                    // Harmony's Traverse reads the private static _instance of
                                    // EffectManager, because the wolf music distance is only
                                    // reachable through its private WolfMusicDistance method.
                                    EffectManager effectManager = Traverse.Create(typeof(EffectManager)).Field("_instance").GetValue<EffectManager>();
                                    // A helped villager must be a plain villager with no new role,
                                    // not dying and not helped yet today, and either at 25% hunger
                                    // or less, or within any transformed wolf's music distance.
                                    if (targetPlayer.Role != PlayerController.PlayerRole.Wolf && targetPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.None && !targetPlayerCustom.AlreadyAngeledToday && !targetPlayerCustom.Dying && (targetPlayer.Hunger <= GameManager.Instance.MaxHunger * 0.25f || 
                                                                                                                                  PlayerCustomRegistry.Any(o => o.PlayerController.IsWolf && Vector3.Distance(targetPlayer.transform.position, o.PlayerController.transform.position) < Traverse.Create(effectManager).Method("WolfMusicDistance", new List<Type>{typeof(PlayerController)}.ToArray()).GetValue<float>(o.PlayerController))))
                                    {
                                        // Adds 20% of MaxHunger, capped at the maximum. For
                                        // example, with MaxHunger 100, hunger 20 becomes 40, and
                                        // hunger 90 becomes 100.
                                        targetPlayer.Hunger = Mathf.Min(GameManager.Instance.MaxHunger, targetPlayer.Hunger + GameManager.Instance.MaxHunger * 0.2f);
                                        ApplyEffectToPlayer(targetPlayer, "LycansNewRoles.EffectAngel", targetPlayer.Runner);
                                        customPlayer.PrimaryRolePowerRemainingUses--;
                                        customPlayer.TriggerPrimaryRolePowerCooldown(targetPlayer.Runner);
                                    }
                                    else if (targetPlayer.Role == PlayerController.PlayerRole.Wolf && targetPlayer.IsWolf)
                                    {
                                        var effectList = new List<string>()
                                            {"LycansNewRoles.EffectNearsighted", "LycansNewRoles.EffectDeafness"};
                                        var effect = effectList.Grab(1).First();
                                        ApplyEffectToPlayer(targetPlayer, effect, runner, specificBaseDuration: 12f);
                                        customPlayer.PrimaryRolePowerRemainingUses--;
                                        customPlayer.TriggerPrimaryRolePowerCooldown(targetPlayer.Runner);
                                    }
                                }
                                else
                                    return;

                                break;
                            // These powers do nothing when aimed at a player; their cases only
                            // make the server pass end without effect.
                            case PlayerPrimaryRolePower.Ritualist:
                                break;
                            case PlayerPrimaryRolePower.Sneak:
                                break;
                            case PlayerPrimaryRolePower.Acrobat:
                                break;
                            case PlayerPrimaryRolePower.Fartmaster:
                                break;
                            case PlayerPrimaryRolePower.Impostor:
                                break;
                            case PlayerPrimaryRolePower.Exorcist:
                                break;
                            case PlayerPrimaryRolePower.Scout:
                                break;
                            case PlayerPrimaryRolePower.Shadow:
                                break;
                            case PlayerPrimaryRolePower.Hermit:
                                break;
                            case PlayerPrimaryRolePower.Runemaster:
                                break;
                        }
                    }
                
                    // The presentation steps below run on every peer, not just the server, so all
                    // clients show the casting loop for the caster.
                    switch (customPlayer.PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Necromancer:
                            customPlayer.PlayerAnimations.SetLoopAnimation("CastingLoop");
                        break;
                    }
                    // The loop animation follows the new primary role. On the server, a Voodoo
                    // revive reaches this point only on clients, because that path returned
                    // earlier.
                    switch (customPlayer.NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.Voodoo:
                            customPlayer.PlayerAnimations.SetLoopAnimation("CastingLoop");
                            break;
                        case PlayerNewPrimaryRole.Cultist:
                            customPlayer.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02");
                            break;
                    }
            
                    // The flashes are seen only by the caster's client or an observer of the
                    // caster, and the colour tells which power hit the target.
                    if (customPlayer.IsCurrentlyPlayedOrObserved)
                    {    
                        switch (customPlayer.PrimaryRolePower)
                        {
                            case PlayerPrimaryRolePower.Deceiver:
                                targetPlayerCustom.FlashPlayer(Color.black);
                                break;
                            case PlayerPrimaryRolePower.Warlock:
                                targetPlayerCustom.FlashPlayer(Color.gray);
                                break;
                            case PlayerPrimaryRolePower.Priest:
                                targetPlayerCustom.FlashPlayer(Color.green);
                                break; 
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logging here keeps a failed activation from escaping the RPC; any changes
                // already made to state before the failure stay in place.
                Plugin.Logger.LogError("Rpc_Activate_Primary_Role_Power_With_Target error: " + e);
            }
        }

        /// <summary>
        /// Rpc_Shapeshift has no server check and no try/catch, so every peer that receives it
        /// makes the same changes, and a failed registry lookup is not caught here.
        /// </summary>
        [Rpc]
        public static void Rpc_Shapeshift(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
            PlayerCustom targetPlayerCustom = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);
            PlayerController player = playerCustom.PlayerController;
            PlayerController targetPlayer = targetPlayerCustom.PlayerController;
            // A shapeshift already in progress is not restarted. Otherwise, the target and a
            // 1-second action timer are recorded, and the caster's movement action and movement
            // animation are both stopped.
            if (!playerCustom.PrimaryRoleActionTimer.IsRunning)
            {
                playerCustom.PrimaryRoleTargetRef = targetPlayer.Ref;
                playerCustom.PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(runner, 1f);
                player.MovementAction = 0;
                player.CanMoveAnimation = false;
            }
        }
        #endregion PlayerPrimaryRolePowers
    }
}
