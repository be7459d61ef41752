/*
 * Resolves what happens when a player's timed primary role action runs out, and also handles
 * starting and finishing sabotage and the change callbacks for the exorcised, sabotaging and
 * stinking flags. PrimaryRoleActionTimerExpired clears the action timer and branches on
 * NewPrimaryRole for Voodoo, Kidnapper and Cultist. It then stops the looping cast animations and,
 * if the player is still alive, branches on PrimaryRolePower. Role changes, cooldowns and network
 * spawns are mostly gated on Runner.IsServer, while sounds, UI messages and animations run on each
 * peer that executes the code. StartSabotage sets SabotageTimer and one of two sabotage flags, and
 * FinishSabotage clears them, which fires the Changed callbacks at the end that play the
 * completion sound and drive the gathering animation.
 */
using BepInEx.Logging;
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewEffects;
using LycansNewRoles.PowerObjects;
using LycansNewRoles.Stats;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Scripting;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Runs when PrimaryRoleActionTimer expires. Any early return inside a case exits the whole
        /// method, so the later switches that stop loop animations and apply the power are skipped
        /// in that case. Every exception is caught and logged, so a failure partway through leaves
        /// whatever state was already written.
        /// </summary>
        private void PrimaryRoleActionTimerExpired()
        {
            try
            {
                // Cleared first so that this expiry is handled once; the Deceiver branch below may
                // rearm it.
                PrimaryRoleActionTimer = TickTimer.None;
                // target is this player's own controller, not the victim; each case looks up the
                // victim separately from PrimaryRoleTargetRef.
                var target = this.PlayerController;

                switch (NewPrimaryRole)
                {
                    case PlayerNewPrimaryRole.Voodoo:
                        {
                            // Resets this player's movement state before any condition is checked,
                            // so it happens even when the raise does not go ahead.
                            UpdateCanMoveAnimation();
                            target.MovementAction = 0;

                            // The victim is the player whose ref is held in PrimaryRoleTargetRef.
                            var playerAttacked = PlayerCustomRegistry.GetPlayer(PrimaryRoleTargetRef);

                            // Voodoo acts only while the game is in play, the Voodoo is alive, and
                            // the target is dead, neither already a Zombie nor a wolf.
                            if (LycansUtility.GameActuallyInPlay && !target.IsDead && playerAttacked.PlayerController.IsDead && playerAttacked.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && !playerAttacked.PlayerController.IsWolf)
                            {
                                // Only the server changes roles, uses, cooldown and life state;
                                // the sounds and message after this block run on every peer that
                                // gets here.
                                if (Runner.IsServer)
                                {
                                    // Only an already dead player can be raised.
                                    if (!playerAttacked.PlayerController.IsDead)
                                        return;

                                    // Uses and cooldown are charged only after the dead check has
                                    // passed.
                                    PrimaryRolePowerRemainingUses -= 1;

                                    if (VoodooManager.Instance.VoodooActive)
                                    {
                                        // While VoodooActive is set, the cooldown is a fixed 600
                                        // seconds instead of the balanced value.
                                        PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(Runner, 600f);
                                    }
                                    else
                                    {
                                        // The zombie count is taken before the victim becomes a
                                        // Zombie on the next lines, so raising a third zombie
                                        // passes 2 here, together with the total player count.
                                        PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(Runner, BalancingValues.VoodooReanimationCooldown(PlayerCustomRegistry.CountWhere(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Zombie), PlayerRegistry.Count));
                                    }

                                    // The victim is reset to a plain villager and, after getting
                                    // the Zombie role, loses their power and secondary role, so
                                    // none of their old abilities carry over.
                                    playerAttacked.PlayerController.Role = PlayerController.PlayerRole.Villager;
                                    playerAttacked.GiveNewPrimaryRole(PlayerNewPrimaryRole.Zombie);
                                    playerAttacked.GivePrimaryRolePower(PlayerPrimaryRolePower.None);
                                    playerAttacked.GiveSecondaryRole(PlayerSecondaryRole.None);

                                    // Adds the role change to the victim's stats; the
                                    // translation's {0}, {1} and {2} placeholders are removed
                                    // rather than filled.
                                    playerAttacked.Stats.MainRoleChanges.Add(new PlayerStats.MainRoleChangeEvent(TranslationManager.Instance.GetTranslationForStats(UpdateRoleUtility.GetNewPrimaryRoleKey(playerAttacked.PlayerController, playerAttacked)).Replace("{0}", "").Replace("{1}", "").Replace("{2}", "")));

                                    // The body only gets up at night while BeastManager reports no
                                    // active Beast; otherwise the victim keeps the Zombie role but
                                    // stays dead.
                                    if (GameManager.LightingManager.IsNight && !BeastManager.Instance.BeastActive)
                                    {
                                        // Revival clears the dead, aiming and dead-channel flags
                                        // and refills hunger to GameManager's maximum.
                                        playerAttacked.PlayerController.IsDead = false;
                                        playerAttacked.PlayerController.IsAiming = false;
                                        playerAttacked.PlayerController.IsDeadChannel = false;
                                        playerAttacked.PlayerController.Hunger = GameManager.Instance.MaxHunger;
                                    }
                                }

                                // The caster's own client hears the success sound.
                                if (target.HasInputAuthority)
                                {
                                    PlaySuccessSound();
                                }

                                // PlayerController.Local is the player on this machine, so only
                                // the raised victim's client plays the rise sound and shows the
                                // zombie notification.
                                if (playerAttacked.Ref == PlayerController.Local.Ref)
                                {
                                    AudioManager.Play("VoodooRez", AudioManager.MixerTarget.Sfx, 0.7f);
                                    UIManager.ShowRedCenterMessage("ZENLERA_UI_ZOMBIE_NOTIFICATION");
                                }
                            }

                            break;
                        }

                    case PlayerNewPrimaryRole.Kidnapper:
                        {
                            // Aborts if the game is not in play or the Kidnapper is dead or
                            // currently a wolf, clearing the stored target so it does not linger.
                            if (!LycansUtility.GameActuallyInPlay || target.IsDead || target.IsWolf)
                            {
                                PrimaryRoleTargetRef = PlayerRef.None;
                                return;
                            }



                            var playerAttacked = PlayerCustomRegistry.GetPlayer(PrimaryRoleTargetRef);

                            // A victim who is dying, dead or a wolf cannot be taken; this also
                            // returns from the whole method and clears the target.
                            if (playerAttacked.Dying || playerAttacked.PlayerController.IsWolf || playerAttacked.PlayerController.IsDead)
                            {
                                PrimaryRoleTargetRef = PlayerRef.None;
                                return;
                            }

                            // Marks the victim as kidnapped and adds one to the Kidnapper's solo
                            // objective count.
                            playerAttacked.Kidnapped = true;
                            SoloRoleObjectiveCount += 1;

                            // A kidnapped victim's curse and bomb stop being dormant.
                            playerAttacked.CurseDormant = false;
                            playerAttacked.BombDormant = false;
                            // Broadcasts the sound through an RPC at the victim's position.
                            GameManager.Rpc_BroadcastFollowSound(Runner, "Isolation", playerAttacked.PlayerController.transform.position, 7f, 0.5f);

                            Rpc_Effect_On_Player(Runner, playerAttacked.Index, (int)EffectOnPlayer.KidnapperKidnap);

                            PrimaryRolePowerRemainingUses--;
                            // The cooldown is computed after the count was raised, so the first
                            // kidnap passes 1. It also uses the target amount for this player
                            // count, the number of living players and the total player count.
                            PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(Runner, BalancingValues.KidnapperFinalCooldown(SoloRoleObjectiveCount, BalancingValues.KidnapperTargetAmount(PlayerRegistry.Count), PlayerRegistry.CountWhere(o => !o.IsDead), PlayerRegistry.Count));

                            // The target is cleared on success as well, so the next action needs a
                            // new target.
                            PrimaryRoleTargetRef = PlayerRef.None;

                            break;
                        }

                    case PlayerNewPrimaryRole.Cultist:
                        {
                            // Resets this player's movement state whatever the outcome below.
                            UpdateCanMoveAnimation();
                            target.MovementAction = 0;

                            // Skull creation runs only on the server, and only while the Cultist
                            // is alive and the game is in play.
                            if (Runner.IsServer && LycansUtility.GameActuallyInPlay && !target.IsDead)
                            {
                                PrimaryRolePowerRemainingUses -= 1;
                                // The cooldown is set before the new skull is spawned and receives
                                // the current skull count plus one, so with two skulls already in
                                // AllSkulls it receives 3.
                                PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(Runner, BalancingValues.CultistSkullCreationCooldown(CultistSkull.AllSkulls.Count + 1));

                                var prefab = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectCultistSkull");

                                // The skull is placed 0.125 units above the Cultist's transform
                                // position.
                                var position = new Vector3(target.transform.position.x, target.transform.position.y + 0.125f, target.transform.position.z);

                                // The position is applied in onBeforeSpawned and again after Spawn
                                // returns, so the object is placed both before and after Fusion
                                // initialises it.
                                var obj = Runner.Spawn(prefab,
                                            position: position,
                                            rotation: Quaternion.identity,
                                            onBeforeSpawned: (_, no) =>
                                            {
                                                no.transform.position = position;
                                            });

                                obj.transform.position = position;

                                // Records the Cultist as the skull's creator.
                                obj.GetComponent<CultistSkull>().SetCreatorRef(target.Ref);
                            }

                            break;
                        }
                }

                // This switch and the next stop the looping cast animations for Necromancer,
                // Voodoo and Cultist in every outcome that did not return early above.
                switch (PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Necromancer:
                        PlayerAnimations.SetLoopAnimation("CastingLoop", false);
                        break;
                }

                switch (NewPrimaryRole)
                {
                    case PlayerNewPrimaryRole.Voodoo:
                        PlayerAnimations.SetLoopAnimation("CastingLoop", false);
                        break;

                    case PlayerNewPrimaryRole.Cultist:
                        PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
                        break;
                }

                // Powers take effect only if this player is still alive when the timer expires.
                if (!target.IsDead)
                {
                    switch (PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Warlock:
                            {
                                // The receiver is always this player, and the stored target only
                                // selects the mode. Targeting yourself removes the first active
                                // DisguisedEffect, and any other target applies a new Disguised
                                // effect to yourself.
                                UpdateCanMoveAnimation();

                                if (!LycansUtility.GameActuallyInPlay)
                                    return;

                                var receiver = this.PlayerController;
                                if (PrimaryRoleTargetRef == this.Ref)
                                {
                                    var disguise = receiver.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o is DisguisedEffect);
                                    if (disguise != null)
                                    {
                                        // The effect is removed by its network object id.
                                        receiver.PlayerEffectManager.RemoveEffect(disguise.Object.Id);
                                    }
                                }
                                else
                                {
                                    ApplyEffectToPlayer(receiver, "LycansNewRoles.EffectDisguised", Runner, 1);
                                }

                                break;
                            }

                        // Works in two stages keyed on NewPrimaryRoleUniqueBool. On the first
                        // expiry the flag is false: the target loses its new roles, gets the Wolf
                        // role, and the flag is set. On a later expiry the flag is true, and the
                        // server revives the target as an already transformed wolf unless they
                        // have Disappeared.
                        case PlayerPrimaryRolePower.Necromancer:
                            {
                                UpdateCanMoveAnimation();

                                if (!LycansUtility.GameActuallyInPlay)
                                    return;

                                var player = this.PlayerController;
                                if (player != null && !player.IsDead)
                                {
                                    // Both the controller and the custom component of the same ref
                                    // are needed: life and wolf state live on the controller,
                                    // while Disappeared, stats and new roles live on the custom
                                    // component.
                                    var necromancerTarget = PlayerRegistry.GetPlayer(PrimaryRoleTargetRef);
                                    var necromancerTargetCustom = PlayerCustomRegistry.GetPlayer(PrimaryRoleTargetRef);

                                    if (NewPrimaryRoleUniqueBool)
                                    {
                                        if (Runner.IsServer)
                                        {
                                            // A Disappeared target cannot be brought back; the
                                            // server returns before any state changes.
                                            if (necromancerTargetCustom.Disappeared)
                                                return;

                                            necromancerTarget.IsDead = false;
                                            necromancerTarget.IsAiming = false;
                                            necromancerTarget.IsDeadChannel = false;
                                            necromancerTarget.Hunger = GameManager.Instance.MaxHunger;

                                            // WolfDelay is set by reflection through Harmony's
                                            // Traverse, to the game's transformation time.
                                            if (Object.HasStateAuthority)
                                            {
                                                Traverse.Create(necromancerTarget).Property("WolfDelay").SetValue(TickTimer.CreateFromSeconds(Runner, GameManager.Instance.TransformationTime));
                                            }

                                            // Marks the target as transformed this night and a
                                            // wolf, and stops their movement, move animation and
                                            // zoom so the revived wolf starts still.
                                            necromancerTarget.TransformedNight = true;
                                            necromancerTarget.IsWolf = true;

                                            necromancerTarget.MovementAction = 0;
                                            necromancerTarget.CanMoveAnimation = false;
                                            necromancerTarget.IsZooming = false;

                                            ApplyEffectToPlayer(necromancerTarget, "LycansNewRoles.EffectResurrected", Runner, 1, 300);

                                            GameManager.Rpc_BroadcastFollowSound(Runner, "WOLF_TRANSFORM", necromancerTarget.transform.position, 30, 1);
                                            // Counts the revival as a transformation in
                                            // GameManagerCustom.
                                            GameManagerCustom.Instance.AddTransformation();
                                        }

                                        // The smoke particles are played outside the server check,
                                        // on every peer that reaches this stage.
                                        Traverse.Create(necromancerTarget).Field<ParticleSystem>("smokeParticleSystem").Value.Play();
                                    }
                                    else
                                    {
                                        // The first stage runs on every peer that executes it, so
                                        // the role change is applied locally everywhere; only the
                                        // stats entry is server-only.
                                        NewPrimaryRoleUniqueBool = true;
                                        necromancerTargetCustom.GiveNewPrimaryRole(PlayerNewPrimaryRole.None);
                                        necromancerTargetCustom.GivePrimaryRolePower(PlayerPrimaryRolePower.None);

                                        necromancerTarget.Role = PlayerController.PlayerRole.Wolf;
                                        necromancerTarget.IsWolf = true;

                                        if (Runner.IsServer)
                                        {
                                            necromancerTargetCustom.Stats.MainRoleChanges.Add(new PlayerStats.MainRoleChangeEvent(TranslationManager.Instance.GetTranslationForStats(UpdateRoleUtility.GetNewPrimaryRoleKey(necromancerTargetCustom.PlayerController, necromancerTargetCustom)).Replace("{0}", "").Replace("{1}", "").Replace("{2}", "")));
                                        }
                                    }

                                    // In both stages, only the target's own client hears the wolf
                                    // sound.
                                    if (necromancerTarget.HasInputAuthority)
                                    {
                                        AudioManager.Play("WOLF", AudioManager.MixerTarget.Sfx);
                                    }
                                }

                                break;
                            }

                        // Acts only at night and charges no use. The server spawns one illusion at
                        // a teleporter of the current map and one wolf illusion in front of a
                        // living, non-wolf, non-Zombie player who is still in the world. It then
                        // rearms the action timer, so the power repeats until an expiry finds it
                        // is no longer night or the Deceiver dead.
                        case PlayerPrimaryRolePower.Deceiver:
                            {
                                if (!LycansUtility.GameActuallyInPlay)
                                    return;

                                var player = this.PlayerController;
                                if (player != null && !player.IsDead && GameManager.LightingManager.IsNight)
                                {
                                    if (Runner.IsServer)
                                    {
                                        // Teleporters are filtered by MapID so that only the
                                        // current map's are used; if there are none, the
                                        // teleporter illusion is skipped but the wolf illusion is
                                        // still attempted.
                                        var teleporters = UnityEngine.Object.FindObjectsOfType<Teleporter>().Where(o => o.MapID == GameManager.Instance.MapID).ToList();
                                        if (teleporters.Any())
                                        {
                                            var prefab = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectDeceiverIllusion");

                                            // Grab(1) takes one teleporter from the filtered list.
                                            var chosenTeleporter = teleporters.Grab(1).FirstOrDefault();

                                            var obj = Runner.Spawn(prefab,
                                            position: chosenTeleporter.transform.position,
                                            rotation: Quaternion.identity,
                                            onBeforeSpawned: (_, no) =>
                                            {
                                                no.transform.position = chosenTeleporter.transform.position;
                                            });

                                            // The teleporter illusion's creator is the Deceiver.
                                            obj.GetComponent<DeceiverIllusionComponent>().SetCreatorRef(player.Ref);
                                        }

                                        // Zombies, wolves, dead players and players out of the
                                        // world are never chosen for the wolf illusion; if no one
                                        // qualifies, none is spawned.
                                        var players = PlayerCustomRegistry.Where(o => !o.PlayerController.IsDead && !o.IsOutOfTheWorld && !o.PlayerController.IsWolf && !(o.NewPrimaryRole == PlayerNewPrimaryRole.Zombie)).ToList();
                                        if (players.Any())
                                        {
                                            var chosenPlayer = players.Grab(1).First();

                                            // Two units along the chosen player's forward vector,
                                            // so the illusion appears in front of where they face.
                                            var position = chosenPlayer.transform.position + (chosenPlayer.transform.forward * 2);

                                            var prefab = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectWolfIllusion");

                                            var obj = GameManager.Instance.Runner.Spawn(prefab,
                                            position: position,
                                            rotation: Quaternion.identity,
                                            onBeforeSpawned: (_, no) =>
                                            {
                                                no.transform.position = position;
                                            });

                                            obj.transform.position = position;

                                            obj.GetComponent<WolfIllusion>().Init(3);

                                            // Unlike the teleporter illusion, this creator ref is
                                            // the chosen player, not the Deceiver.
                                            obj.GetComponent<WolfIllusion>().SetCreatorRef(chosenPlayer.Ref);
                                        }

                                        // Random.Range with floats returns a value from 15 to 30
                                        // inclusive, so the next illusion comes after 15 to 30
                                        // seconds.
                                        PrimaryRoleActionTimer = TickTimer.CreateFromSeconds(Runner, UnityEngine.Random.Range(15f, 30f));
                                    }
                                }

                                break;
                            }

                        // Clears the crouch animation, then looks for the first AcrobatSpot within
                        // 1 unit. The jump happens only if a spot is found and the player is
                        // currently a wolf, and this case has no game-in-play check.
                        case PlayerPrimaryRolePower.Acrobat:
                            {
                                this.PlayerController.UpdateAnimation(Animator.StringToHash("Crouching"), false);

                                var acrobatSpots = UnityEngine.Object.FindObjectsOfType<AcrobatSpot>();
                                var acrobatSpot = acrobatSpots.FirstOrDefault(o => Vector3.Distance(o.transform.position, this.PlayerController.transform.position) <= 1f);
                                if (acrobatSpot != null && this.PlayerController.IsWolf)
                                {
                                    // Snaps the player onto the spot so the jump starts from the
                                    // spot's exact position.
                                    this.PlayerController.transform.position = acrobatSpot.transform.position;

                                    // The jump effect lasts the spot's JumpDuration, and the
                                    // knockback pushes along the spot's direction with its power
                                    // and fall speed. The character controller's gravity is then
                                    // replaced by reflection with the spot's GravityDuringJump.
                                    ApplyEffectToPlayer(this.PlayerController, "LycansNewRoles.EffectJump", Runner, 1f, acrobatSpot.JumpDuration);
                                    this.PlayerController.GetComponent<KnockbackComponent>().Init(new Vector3(acrobatSpot.DirectionX, acrobatSpot.DirectionY, acrobatSpot.DirectionZ), acrobatSpot.KnockbackPower,
                                        new Vector3(0, acrobatSpot.FallSpeedDuringJump, 0), 10, false);
                                    Traverse.Create(this.PlayerController.CharacterMovementHandler).Field<NetworkCharacterControllerPrototypeCustom>("_networkCharacterControllerPrototypeCustom").Value.gravity = acrobatSpot.GravityDuringJump;
                                }

                                break;
                            }

                        // A use and materials are charged on every peer that runs this, while only
                        // the server spawns the detector.
                        case PlayerPrimaryRolePower.Exorcist:
                            {
                                UpdateCanMoveAnimation();

                                if (!LycansUtility.GameActuallyInPlay)
                                    return;

                                PrimaryRolePowerRemainingUses--;

                                ReduceMaterialAfterPowerUse();

                                if (Runner.IsServer)
                                {
                                    var prefab = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectExorcistDetector");

                                    var position = target.transform.position;

                                    var obj = Runner.Spawn(prefab,
                                    position: target.transform.position,
                                    rotation: Quaternion.identity,
                                    onBeforeSpawned: (_, no) =>
                                    {
                                        no.transform.position = position;
                                    });

                                    obj.transform.position = position;

                                    obj.GetComponent<ExorcistDetector>().SetCreatorRef(target.Ref);

                                    // Takes the current map's spawn point; mapSpawns is indexed by
                                    // MapID - 1, so MapID 1 uses element 0.
                                    var mapPos = Traverse.Create(GameManager.Instance).Field<Transform[]>("mapSpawns").Value[GameManager.Instance.MapID - 1].position;
                                    float distance = Vector3.Distance(mapPos, position);
                                    // InverseLerp clamps the distance into 0 to 1 over 0 to 80
                                    // units, and Lerp maps that onto 80 to 210, rounded. A
                                    // detector 40 units from the spawn gets 0.5 and so 145, one at
                                    // 80 units or more gets 210, and one at the spawn itself gets
                                    // 80.
                                    float normalizedDistance = Mathf.InverseLerp(0f, 80f, distance);
                                    int result = Mathf.RoundToInt(Mathf.Lerp(80f, 210f, normalizedDistance));

                                    obj.GetComponent<ExorcistDetector>().Init(result);
                                }

                                break;
                            }

                        // Charges a use and materials, then the server sets SurvivalistBuff;
                        // nothing is spawned.
                        case PlayerPrimaryRolePower.Survivalist:
                            {
                                UpdateCanMoveAnimation();

                                if (!LycansUtility.GameActuallyInPlay)
                                    return;

                                PrimaryRolePowerRemainingUses--;

                                ReduceMaterialAfterPowerUse();

                                if (Runner.IsServer)
                                {
                                    SurvivalistBuff = true;
                                }

                                break;
                            }

                        // Charges a use and materials on every peer that runs this, while only the
                        // server spawns the radar at the player's position.
                        case PlayerPrimaryRolePower.Scout:
                            {
                                UpdateCanMoveAnimation();

                                if (!LycansUtility.GameActuallyInPlay)
                                    return;

                                PrimaryRolePowerRemainingUses--;

                                ReduceMaterialAfterPowerUse();

                                if (Runner.IsServer)
                                {
                                    var prefab = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectScoutRadar");

                                    var position = target.transform.position;

                                    var obj = Runner.Spawn(prefab,
                                    position: target.transform.position,
                                    rotation: Quaternion.identity,
                                    onBeforeSpawned: (_, no) =>
                                    {
                                        no.transform.position = position;
                                    });

                                    obj.transform.position = position;

                                    obj.GetComponent<ScoutRadar>().SetCreatorRef(target.Ref);

                                    var mapPos = Traverse.Create(GameManager.Instance).Field<Transform[]>("mapSpawns").Value[GameManager.Instance.MapID - 1].position;
                                    float distance = Vector3.Distance(mapPos, position);
                                    // Same mapping as the Exorcist with a 60-unit range onto 70 to
                                    // 140: 30 units gives 0.5 and so 105, and 60 units or more
                                    // gives 140.
                                    float normalizedDistance = Mathf.InverseLerp(0f, 60f, distance);
                                    int result = Mathf.RoundToInt(Mathf.Lerp(70f, 140f, normalizedDistance));

                                    obj.GetComponent<ScoutRadar>().Init(result);
                                }

                                break;
                            }

                        // Charges no use. The server sets NewPrimaryRoleUniqueBool and takes 2000
                        // directly from PrimaryRolePowerCurrentMaterials instead of calling
                        // ReduceMaterialAfterPowerUse.
                        case PlayerPrimaryRolePower.Shadow:
                            {
                                UpdateCanMoveAnimation();

                                if (!LycansUtility.GameActuallyInPlay)
                                    return;

                                if (Runner.IsServer)
                                {
                                    NewPrimaryRoleUniqueBool = true;

                                    PrimaryRolePowerCurrentMaterials -= 2000;
                                }

                                break;
                            }

                        // The server spawns a rune at the player's position with this player as
                        // creator; no uses or materials are charged here.
                        case PlayerPrimaryRolePower.Runemaster:
                            {
                                UpdateCanMoveAnimation();

                                if (!LycansUtility.GameActuallyInPlay)
                                    return;

                                if (Runner.IsServer)
                                {
                                    var prefab = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectRunemasterRune");

                                    var position = target.transform.position;

                                    var obj = Runner.Spawn(prefab,
                                    position: target.transform.position,
                                    rotation: Quaternion.identity,
                                    onBeforeSpawned: (_, no) =>
                                    {
                                        no.transform.position = position;
                                    });

                                    obj.transform.position = position;

                                    obj.GetComponent<RunemasterRune>().SetCreatorRef(target.Ref);
                                }

                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("PrimaryRoleActionTimerExpired error: " + ex);
            }
        }

        /// <summary>
        /// Starts a timed sabotage on the object at index. It stops this player's movement, records
        /// the index and sets SabotageTimer to duration seconds. Exactly one of QuickSabotaging and
        /// SubtleSabotaging ends up true, chosen by subtly, and their change callbacks drive the
        /// animation and sound.
        /// </summary>
        public void StartSabotage(int index, float duration, bool subtly)
        {
            try
            {
                if (NewPrimaryRole == PlayerNewPrimaryRole.Traitor)
                {
                    duration *= 1f;
                }

                var player = PlayerController;
                player.MovementAction = 0;
                player.CanMoveAnimation = false;

                // FinishSabotage later reports this index to SabotageManager.
                SabotageObjectIndexTarget = index;
                SabotageTimer = TickTimer.CreateFromSeconds(Runner, duration);

                if (subtly)
                {
                    QuickSabotaging = false;
                    SubtleSabotaging = true;
                }
                else
                {
                    QuickSabotaging = true;
                    SubtleSabotaging = false;
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("StartSabotage error: " + ex);
            }
        }

        /// <summary>
        /// Ends the sabotage. The timer is cleared and movement restored on every peer, while the
        /// flags and the completion are handled on the server. The flags are cleared before the
        /// dead and Village Idiot checks, so those players also leave the sabotaging state. Only a
        /// living player who is not the Village Idiot completes the sabotage and gets a Sabotage
        /// action in their stats.
        /// </summary>
        public void FinishSabotage()
        {
            try
            {
                SabotageTimer = TickTimer.None;
                UpdateCanMoveAnimation();

                if (Runner.IsServer)
                {
                    QuickSabotaging = false;
                    SubtleSabotaging = false;

                    if (PlayerController.IsDead)
                    {
                        return;
                    }

                    if (NewPrimaryRole == PlayerNewPrimaryRole.VillageIdiot)
                    {
                        return;
                    }

                    SabotageManager.Instance.OnSabotageCompleted(SabotageObjectIndexTarget);
                    // If Stats is null, the sabotage still completes but no action is recorded.
                    if (this.Stats != null)
                    {
                        this.Stats.AddAction(new PlayerStats.PlayerAction { ActionType = "Sabotage" }, this.PlayerController.transform.position);
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("FinishSabotage error: " + ex);
            }
        }

        //WHEN THE VARIABLE CHANGES

        [Preserve]
        public static void ExorcisedChanged(Changed<PlayerCustom> changed)
        {
            // Change callback for Exorcised. It first calls UpdateAudition, then plays the
            // exorcised particles while the flag is true and stops them when it is false. The
            // Preserve attribute on these callbacks keeps Unity's code stripping from removing
            // them.
            try
            {
                var target = changed.Behaviour;

                target.UpdateAudition();

                if (target.Exorcised)
                {
                    target.ExorcisedParticleSystem.GetComponent<ParticleSystem>().Play();
                }
                else
                {
                    target.ExorcisedParticleSystem.GetComponent<ParticleSystem>().Stop();
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("ExorcisedChanged error: " + ex);
            }
        }

        /// <summary>
        /// Plays the KILL_2 sound when QuickSabotaging turns false on the sabotaging player's own
        /// client, but only if they are alive and not the Village Idiot, the same cases in which
        /// FinishSabotage completes the sabotage. On every peer, the Gathering01 loop animation
        /// follows the flag.
        /// </summary>
        [Preserve]
        public static void QuickSabotagingChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                var target = changed.Behaviour;

                if (!target.QuickSabotaging && target.HasInputAuthority && !target.PlayerController.IsDead && !(target.NewPrimaryRole == PlayerNewPrimaryRole.VillageIdiot))
                {
                    AudioManager.Play("KILL_2", AudioManager.MixerTarget.Sfx, 0.25f);
                }

                if (target.QuickSabotaging)
                {
                    target.PlayerAnimations.SetLoopAnimation("HumanM@Gathering01", true);
                }
                else
                {
                    target.PlayerAnimations.SetLoopAnimation("HumanM@Gathering01", false);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("SabotagingChanged error: " + ex);
            }
        }

        /// <summary>
        /// Applies the same sound rule as the quick variant to SubtleSabotaging, but plays no
        /// animation, so a subtle sabotage shows no gathering loop.
        /// </summary>
        [Preserve]
        public static void SubtleSabotagingChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                var target = changed.Behaviour;
                if (!target.SubtleSabotaging && target.HasInputAuthority && !target.PlayerController.IsDead && !(target.NewPrimaryRole == PlayerNewPrimaryRole.VillageIdiot))
                {
                    AudioManager.Play("KILL_2", AudioManager.MixerTarget.Sfx, 0.25f);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("SabotagingSubtlyChanged error: " + ex);
            }
        }

        /// <summary>
        /// When Stinking becomes true, the local stinking player sees a tutorial message once; the
        /// PlayerPrefs key stored after it keeps it from showing again on this machine. When
        /// Stinking becomes false, the stink particles are stopped, though they are not started
        /// here. Visibility is refreshed in both cases.
        /// </summary>
        [Preserve]
        public static void StinkingChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                var target = changed.Behaviour;
                if (target.Stinking)
                {
                    if (target.Ref == PlayerController.Local.Ref && !PlayerPrefs.HasKey("ZENLERA_TUTORIAL_EFFECT_STINKING"))
                    {
                        UIManager.ShowRedCenterMessage("ZENLERA_UI_TUTORIAL_EFFECT_STINKING", 0.4f, 6f);
                        PlayerPrefs.SetInt("ZENLERA_TUTORIAL_EFFECT_STINKING", 1);
                    }
                }
                else
                {
                    target.StinkingParticleSystem.GetComponent<ParticleSystem>().Stop();
                }

                target.UpdateVisibility();
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("StinkingChanged error: " + ex);
            }
        }
    }
}
