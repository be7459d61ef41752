/*
 * Plays networked visual, audio and gameplay effects on players, forces wolf transformations, and
 * reacts to changes in networked PlayerCustom state. Rpc_Effect_On_Player turns an effect index
 * into an EffectOnPlayer case and runs it on each client that gets the call. Branches that change
 * game state (knockback, nausea, spirit shifting) run only on the server, while sounds, particles
 * and tints run locally. The static Changed<PlayerCustom> callbacks recompute visibility,
 * movement, audition, descriptions and end-game checks, and spawn or despawn astral spirits.
 * FlashPlayer and UpdateWolfColor write colours into the player's mesh materials, which they reach
 * through Harmony Traverse on private fields.
 */
using Fusion;
using HarmonyLib;
using System;
using System.Linq;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Effects are passed as plain ints and cast to EffectOnPlayer, so a value that matches no
        /// case falls through the switch and does nothing.
        /// </summary>
        [Rpc]
        public static void Rpc_Effect_On_Player(NetworkRunner runner, int playerIndex, int effectIndex)
        {
            try
            {
                // If the lookup yields null, the property access below throws, and the catch at
                // the bottom logs it instead of letting it escape the RPC.
                var playerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
                var playerController = playerCustom.PlayerController;
                switch ((EffectOnPlayer)effectIndex)
                {
                    // Shield tints the model blue and restarts every particle system under the
                    // priest shield object. Clear before Play makes a repeated shield start from
                    // empty rather than adding to particles still alive.
                    case EffectOnPlayer.ShieldEffect:
                        playerCustom.FlashPlayer(Color.blue);
                        foreach (var particleSystem in playerCustom.PriestShieldParticleSystem.GetComponentsInChildren<ParticleSystem>())
                        {
                            particleSystem.Clear();
                            particleSystem.Play();
                        }
                        // IsCurrentlyPlayedOrObserved limits full-screen flashes to the client
                        // whose view follows this player; everyone else only sees the model tint.
                        if (playerCustom.IsCurrentlyPlayedOrObserved)
                        {
                            ColorAdjustmentManager.FlashScreen(Color.blue);
                        }
                        break;
                    case EffectOnPlayer.FlashScreenBlue:
                        if (playerCustom.IsCurrentlyPlayedOrObserved)
                        {
                            ColorAdjustmentManager.FlashScreen(Color.blue);
                        }
                        break;
                    case EffectOnPlayer.FlashScreenRed:
                        if (playerCustom.IsCurrentlyPlayedOrObserved)
                        {
                            ColorAdjustmentManager.FlashScreen(Color.red);
                        }
                        break;
                    case EffectOnPlayer.FlashPlayerBlue:
                        playerCustom.FlashPlayer(Color.blue);
                        break;
                    // Knockback and nausea change game state, so only the server applies them. The
                    // sound and particle effect after this block run on every client.
                    case EffectOnPlayer.Megafart:
                        if (runner.IsServer)
                        {
                            // Wolves get smaller first two knockback arguments (15 and 8) than
                            // humans (25 and 10); the remaining arguments are the same.
                            if (playerController.IsWolf)
                            {
                                playerController.GetComponent<KnockbackComponent>().Init(playerController.transform.forward, 15f, 8f, 9, true);
                            }
                            else
                            {
                                playerController.GetComponent<KnockbackComponent>().Init(playerController.transform.forward, 25f, 10f, 9, true);
                            }
                            // Targets every other player who is in the world, alive and within 5
                            // units of the farting player. For example, a player 4.9 units away is
                            // nauseated and one at 5.1 is not. The Ref comparison excludes the
                            // source player.
                            foreach (PlayerCustom player in PlayerCustomRegistry.Where(o => o.Ref != playerController.Ref && !o.IsOutOfTheWorld && !o.PlayerController.IsDead && Vector3.Distance(playerController.transform.position, o.PlayerController.transform.position) <= 5f))
                            {
                                ApplyEffectToPlayer(player.PlayerController, "LycansNewRoles.EffectNauseated", runner, 1f, 4f);
                            }
                        }
                        AudioManager.PlayPosition("MegaFart", playerController.transform.position, AudioManager.MixerTarget.Effect, 200f);
                        // A fresh particle instance is spawned at the player's position,
                        // activated, and given a SelfDestroyingObjectComponent initialised with 4.
                        var megaFart = UnityEngine.Object.Instantiate(MegaFartParticleSystemPrefab, playerController.transform.position, Quaternion.identity);
                        megaFart.SetActive(true);
                        var megaFartSelfDestroy = megaFart.AddComponent<SelfDestroyingObjectComponent>();
                        megaFartSelfDestroy.Init(4f);
                        break;
                    case EffectOnPlayer.HearHauntedSound:
                        if (playerCustom.IsCurrentlyPlayedOrObserved)
                        {
                            // Random.value splits the sound into three roughly equal bands. For
                            // example, 0.8 gives a wolf transform sound, 0.5 a long shot, and 0.2
                            // a punch.
                            var value = UnityEngine.Random.value;
                            if (value > 0.66f)
                            {
                                var farAwayPos = playerController.transform.position;
                                // X and Z are offset separately, so the sound lands somewhere in a
                                // square up to 30 units out on each axis, with height unchanged.
                                farAwayPos.x += 30f * UnityEngine.Random.Range(-1f, 1f);
                                farAwayPos.z += 30f * UnityEngine.Random.Range(-1f, 1f);
                                AudioManager.PlayPosition("WOLF_TRANSFORM", farAwayPos, AudioManager.MixerTarget.Effect, 30f, 0.25f);
                            }
                            else if (value > 0.33f)
                            {
                                var farAwayPos = playerController.transform.position;
                                // The shot uses a wider square (up to 100 units on each axis) and
                                // a much larger range argument (500), so it can still be heard
                                // from farther away.
                                farAwayPos.x += 100f * UnityEngine.Random.Range(-1f, 1f);
                                farAwayPos.z += 100f * UnityEngine.Random.Range(-1f, 1f);
                                AudioManager.PlayPosition("SHOT_LONG", farAwayPos, AudioManager.MixerTarget.Effect, 500f, 0.25f);
                            }
                            else
                            {
                                var farAwayPos = playerController.transform.position;
                                farAwayPos.x += 30f * UnityEngine.Random.Range(-1f, 1f);
                                farAwayPos.z += 30f * UnityEngine.Random.Range(-1f, 1f);
                                AudioManager.PlayPosition("PUNCH", farAwayPos, AudioManager.MixerTarget.Effect, 30f, 0.4f);
                            }
                        }
                        break;
                    case EffectOnPlayer.ChaosEffect:
                        // Clear then Play restarts the chaos particles even if a previous burst is
                        // still running.
                        playerCustom.ChaosParticleSystem.GetComponent<ParticleSystem>().Clear();
                        playerCustom.ChaosParticleSystem.GetComponent<ParticleSystem>().Play();
                        break;
                    case EffectOnPlayer.Shift:
                        // Shifting spirits changes networked objects, so only the server does it.
                        // If both spirits exist, both are shifted.
                        if (runner.IsServer)
                        {
                            if (playerCustom.AstralSpirit != null)
                            {
                                playerCustom.AstralSpirit.Shift();
                            }
                            if (playerCustom.SummonedSpirit != null)
                            {
                                playerCustom.SummonedSpirit.Shift();
                            }
                        }
                        break;
                    case EffectOnPlayer.ParasiteExplosion:
                        // The parasite explosion is spawned at the player's position and its
                        // self-destroy component is initialised with 1.5.
                        var parasiteExplosion = UnityEngine.Object.Instantiate(PowerObjects.HostParasite.ParasiteExplosionParticleSystemPrefab, playerCustom.PlayerController.transform.position, Quaternion.identity);
                        parasiteExplosion.SetActive(true);
                        var parasiteExplosionComponent = parasiteExplosion.AddComponent<SelfDestroyingObjectComponent>();
                        parasiteExplosionComponent.Init(1.5f);
                        break;
                    case EffectOnPlayer.KilledByCrystalBallGuess:
                        AudioManager.PlayPosition("SeerCorrectGuessSound", playerController.transform.position, AudioManager.MixerTarget.Effect, 200f);
                        var crystalBallGuess = UnityEngine.Object.Instantiate(KilledByCrystalBallGuessParticleSystemPrefab, playerController.transform.position, Quaternion.identity);
                        crystalBallGuess.SetActive(true);
                        var crystalBallGuessComponent = crystalBallGuess.AddComponent<SelfDestroyingObjectComponent>();
                        // The lifetime is the particle system's main duration plus 2. For example,
                        // a 3-second system is initialised with 5, which lets the last particles
                        // finish.
                        crystalBallGuessComponent.Init(crystalBallGuess.GetComponent<ParticleSystem>().main.duration + 2f);
                        break;
                    case EffectOnPlayer.WolfAttack:
                        // The attack animation is started by hash, and the controller's own
                        // coroutine is started by name.
                        playerController.UpdateAnimation(Animator.StringToHash("Attacking"), true);
                        playerController.StartCoroutine("WaitAndResetAttackAnimation");
                        // The punch sound and minimap death icon appear only when the player the
                        // local camera follows has Audition. The 1000 range makes the punch
                        // audible across the map.
                        if (global::PlayerController.Local.LocalCameraHandler.PovPlayer.PlayerEffectManager.Audition)
                        {
                            AudioManager.PlayPosition("PUNCH", playerController.transform.position, AudioManager.MixerTarget.Effect, 1000f);
                            Plugin.Minimap.AddDeathPositionIcon(playerController.transform.position);
                        }
                        // During the Vengeance event, any wolf attack sets the event's shared
                        // flag.
                        if (GameManagerCustom.Instance.EventsManager.CurrentEvent == EventsManager.EventType.Vengeance)
                        {
                            GameManagerCustom.Instance.EventsManager.CurrentEventUniqueBool = true;
                        }
                        break;
                    case EffectOnPlayer.BombExplosion:
                        AudioManager.PlayPosition("BombExplosion", playerController.transform.position, AudioManager.MixerTarget.Effect, 60f);
                        // The explosion is raised 0.5 units above the player's position.
                        var positionAboveGround = new Vector3(playerController.transform.position.x, playerController.transform.position.y + 0.5f, playerController.transform.position.z);
                        var bombExplosion = UnityEngine.Object.Instantiate(BombExplosionParticleSystemPrefab, positionAboveGround, Quaternion.identity);
                        bombExplosion.SetActive(true);
                        var bombExplosionComponent = bombExplosion.AddComponent<SelfDestroyingObjectComponent>();
                        // As with the crystal ball effect, the instance lasts the particle
                        // duration plus 2.
                        bombExplosionComponent.Init(bombExplosion.GetComponent<ParticleSystem>().main.duration + 2f);
                        break;
                    case EffectOnPlayer.SoundSuccess:
                        if (playerCustom.IsCurrentlyPlayedOrObserved)
                        {
                            PlaySuccessSound();
                        }
                        break;
                    case EffectOnPlayer.DiscipleAnchorActivation:
                        var discipleAnchorActivation = UnityEngine.Object.Instantiate(PowerObjects.DiscipleAnchor.ActivationParticleSystemPrefab, playerCustom.PlayerController.transform.position, Quaternion.identity);
                        discipleAnchorActivation.SetActive(true);
                        var discipleAnchorActivationComponent = discipleAnchorActivation.AddComponent<SelfDestroyingObjectComponent>();
                        discipleAnchorActivationComponent.Init(2f);
                        break;
                    case EffectOnPlayer.HauntedLanternsFlicker:
                        // FindObjectsOfType scans the whole scene on each call. Lanterns within 30
                        // units of the player flicker with argument 20, and farther ones are left
                        // alone.
                        var lanternCustoms = UnityEngine.Object.FindObjectsOfType<LanternCustom>().ToList();
                        foreach (var lanternCustom in lanternCustoms)
                        {
                            if (Vector3.Distance(playerCustom.PlayerController.transform.position, lanternCustom.transform.position) <= 30f)
                            {
                                lanternCustom.StartFlicker(20);
                            }
                        }
                        break;
                    case EffectOnPlayer.KidnapperKidnap:
                        // The kidnap effect is raised 0.75 units. Unlike the other timed effects,
                        // its lifetime is exactly the particle duration, with no extra margin.
                        var kidnapperKidnapPosition = new Vector3(playerController.transform.position.x, playerController.transform.position.y + 0.75f, playerController.transform.position.z);
                        var kidnapperKidnap = UnityEngine.Object.Instantiate(KidnapperKidnapParticleSystemPrefab, kidnapperKidnapPosition, Quaternion.identity);
                        kidnapperKidnap.SetActive(true);
                        var kidnapperKidnapComponent = kidnapperKidnap.AddComponent<SelfDestroyingObjectComponent>();
                        kidnapperKidnapComponent.Init(kidnapperKidnap.GetComponent<ParticleSystem>().main.duration);
                        break;
                    case EffectOnPlayer.ForceTransform:
                        // Calls TransformClass's prefix and then its postfix directly on this
                        // controller, in that order.
                        TransformClass.TransformPrefix(playerController);
                        TransformClass.TransformPostfix(playerController);
                        break;
                    case EffectOnPlayer.InventorDeviceActivation:
                        // Only the client whose local player's Ref equals this player's
                        // InventorDeviceRef hears the activation sound.
                        if (playerCustom.InventorDeviceRef == Local.Ref)
                        {
                            AudioManager.PlayPosition("InventorDeviceActivation", playerCustom.PlayerController.transform.position, AudioManager.MixerTarget.Effect, 500f);
                        }
                        break;
                    case EffectOnPlayer.FlashScreenWhite:
                        if (playerCustom.IsCurrentlyPlayedOrObserved)
                        {
                            ColorAdjustmentManager.FlashScreen(Color.white);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a failing effect never propagates out of the
                // RPC handler.
                Plugin.Logger.LogError("Rpc_Effect_On_Player error: " + e);
            }
        }

        /// <summary>
        /// Forces a wolf transformation, but not while the beast, cultist or voodoo modes are
        /// active; in those cases nothing happens. A transformType of 0 also adds a curse timer and
        /// a warning message.
        /// </summary>
        [Rpc]
        public static void Rpc_Forced_Transform(NetworkRunner runner, int playerIndex, int transformType)
        {
            try
            {
                if (!BeastManager.Instance.BeastActive && !CultistManager.Instance.CultistActive && !VoodooManager.Instance.VoodooActive)
                {
                    var playerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
                    var playerController = playerCustom.PlayerController;
                    // Networked timers are only written by the state authority. WolfDelay is set
                    // through Traverse to GameManager's TransformationTime, and type 0 adds a
                    // CurseTimer picked at random between 30 and 60 seconds.
                    if (playerCustom.Object.HasStateAuthority)
                    {
                        Traverse.Create(playerController).Property("WolfDelay", null).SetValue(TickTimer.CreateFromSeconds(runner, GameManager.Instance.TransformationTime));
                        if (transformType == 0)
                        {
                            playerCustom.CurseTimer = TickTimer.CreateFromSeconds(runner, UnityEngine.Random.Range(30f, 60f));
                        }
                    }
                    // Every client applies the local transformation state: wolf flag on, movement
                    // stopped, move animation and zoom off, a following transform sound, smoke
                    // particles from the controller's private field, and one more counted
                    // transformation.
                    playerController.IsWolf = true;
                    playerController.MovementAction = PlayerController.MovementActions.Stop;
                    playerController.CanMoveAnimation = false;
                    playerController.IsZooming = false;
                    AudioManager.PlayAndFollow("WOLF_TRANSFORM", playerController.transform, AudioManager.MixerTarget.Effect, 30f);
                    Traverse.Create(playerController).Field("smokeParticleSystem").GetValue<ParticleSystem>().Play();
                    GameManagerCustom.Instance.AddTransformation();
                    // Only the transforming player's own client sees the curse message, and only
                    // for type 0.
                    if (playerController.HasInputAuthority && transformType == 0)
                    {
                        UIManager.ShowRedCenterMessage("NALES_UI_WARLOCK_CURSE", 0.4f, 4f);
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("Rpc_Forced_Transform error: " + e);
            }
        }

        /// <summary>
        /// Change callback that recomputes visibility for the changed player only.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void UpdatePlayerVisibility(Changed<PlayerCustom> changed)
        {
            try
            {
                var behaviour = changed.Behaviour;
                behaviour.UpdateVisibility();
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("UpdatePlayerVisibility error: " + e);
            }
        }

        /// <summary>
        /// The changed behaviour is ignored here. Instead, every player in AllPlayers has its
        /// visibility recomputed.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void UpdateOthersVisibility(Changed<PlayerCustom> changed)
        {
            try
            {
                foreach (var player in PlayerCustomRegistry.AllPlayers)
                {
                    player.UpdateVisibility();
                }
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("UpdateOthersVisibility error: " + e);
            }
        }

        /// <summary>
        /// Runs when Phasing changes. The phasing component is activated only when Phasing turns
        /// on; nothing here deactivates it. Move speed, audition, hitbox (off while phasing) and
        /// collider are refreshed in both directions.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void PhasingChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                var behaviour = changed.Behaviour;
                if (behaviour.Phasing)
                {
                    behaviour.PlayerController.GetComponent<PlayerPhasingComponent>().Activate();
                }
                behaviour.UpdateMoveSpeed();
                behaviour.UpdateAudition();
                behaviour.PlayerController.EnablePlayerHitBox(!behaviour.Phasing);
                // UpdateCollider is called by name through Traverse and its result discarded.
                Traverse.Create(behaviour.PlayerController).Method("UpdateCollider").GetValue();
                // When the phasing player is the one the local camera follows, every player's
                // visibility is recomputed, because the viewer's state changed. The final call
                // then refreshes the phasing player itself.
                if (behaviour.Ref == global::PlayerController.Local.LocalCameraHandler.PovPlayer.Ref)
                {
                    foreach (var allplaya in PlayerCustomRegistry.AllPlayers)
                    {
                        allplaya.UpdateVisibility();
                    }
                }
                behaviour.UpdateVisibility();
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("PhasingChanged error: " + ex);
            }
        }

        /// <summary>
        /// Skipped for dead players. Skin index 0 sets the villager material colour directly. Other
        /// skins use the _ColorEffect shader property with _IntensityColorEffect set to 1. The wolf
        /// mesh is always tinted, and FlashingTimer is restarted.
        /// </summary>
        public void FlashPlayer(Color color)
        {
            var playerController = this.PlayerController;
            if (playerController.IsDead)
            {
                return;
            }
            if (CurrentSkinIndex == 0)
            {
                Traverse.Create(playerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value.material.color = color;
            }
            else
            {
                Traverse.Create(playerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value.material.SetColor("_ColorEffect", color);
                Traverse.Create(playerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value.material.SetFloat("_IntensityColorEffect", 1f);
            }
            Traverse.Create(playerController).Field<SkinnedMeshRenderer>("wolfMeshRenderer").Value.material.color = color;
            this.FlashingTimer.Restart();
        }
        /// <summary>
        /// Writes WolfColor into the wolf mesh material, overwriting any tint FlashPlayer left
        /// there.
        /// </summary>
        public void UpdateWolfColor()
        {
            Traverse.Create(this.PlayerController).Field<SkinnedMeshRenderer>("wolfMeshRenderer").Value.material.color = this.WolfColor;
        }

        /// <summary>
        /// The description is refreshed only on the client viewing this player. The server asks for
        /// an end-game check only when the count is above 0, so a change down to 0 triggers no
        /// check.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void SoloRoleObjectiveCountChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                var playerCustom = changed.Behaviour;
                if (playerCustom.IsCurrentlyPlayedOrObserved)
                {
                    playerCustom.UpdateDescriptionStatusIfNeeded();
                }
                if (playerCustom.Runner.IsServer)
                {
                    if (playerCustom.SoloRoleObjectiveCount > 0)
                    {
                        GameManager.Instance.CheckForEndGame();
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("SoloRoleObjectiveCountChanged error: " + e);
            }
        }

        /// <summary>
        /// Only the BothAstral and BothActor secondary roles react to this flag; any other role
        /// falls through the switch unchanged.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void SecondaryRolePowerActiveChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                var playerCustom = changed.Behaviour;
                var player = playerCustom.PlayerController;
                switch (playerCustom.SecondaryRole)
                {
                    case PlayerSecondaryRole.BothAstral:
                        // Activating astral projection freezes the body in place: movement stops,
                        // move animation is disabled and moving is set to false.
                        if (playerCustom.SecondaryRolePowerActive)
                        {
                            player.MovementAction = PlayerController.MovementActions.Stop;
                            player.CanMoveAnimation = false;
                            player.UpdateIsMoving(false);
                            if (playerCustom.Runner.IsServer)
                            {
                                var netObj = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectAstralSpirit");
                                // The spirit is placed one forward step from the player, using
                                // only the X and Z of the forward vector and keeping the player's
                                // height. For example, a player at (10, 0, 5) facing +X spawns it
                                // at (11, 0, 5).
                                var pos = new Vector3(player.transform.position.x + player.transform.forward.x, player.transform.position.y, player.transform.position.z + player.transform.forward.z);
                                // The position is set both in the before-spawn callback and again
                                // after Spawn returns. Ref then links the spirit back to its
                                // owner.
                                var spirit = playerCustom.Runner.Spawn(netObj, pos, Quaternion.identity, null, (r, no) =>
                                {
                                    no.transform.position = pos;
                                });
                                spirit.transform.position = pos;
                                spirit.GetComponent<PlayerAstralSpiritComponent>().Ref = player.Ref;
                            }
                        }
                        else
                        {
                            // Deactivating stops movement and lets UpdateCanMoveAnimation decide
                            // whether animation resumes. The server despawns the spirit's
                            // NetworkObject only if one exists.
                            player.MovementAction = PlayerController.MovementActions.Stop;
                            playerCustom.UpdateCanMoveAnimation();
                            if (playerCustom.Runner.IsServer)
                            {
                                if (playerCustom.AstralSpirit != null)
                                {
                                    playerCustom.Runner.Despawn(playerCustom.AstralSpirit.GetComponent<NetworkObject>());
                                }
                            }
                        }
                        // Visibility is recomputed whether the power turned on or off.
                        playerCustom.UpdateVisibility();
                        break;
                    case PlayerSecondaryRole.BothActor:
                        // The colour adjustment is refreshed only on the client whose camera
                        // follows this actor.
                        if (playerCustom.PlayerController == global::PlayerController.Local.LocalCameraHandler.PovPlayer)
                        {
                            ColorAdjustmentManager.UpdateColorAdjustment();
                        }
                        if (playerCustom.SecondaryRolePowerActive)
                        {
                            player.MovementAction = PlayerController.MovementActions.Stop;
                            playerCustom.UpdateCanMoveAnimation();
                            // While the power is active, the actor plays the Dead animation
                            // without being dead.
                            playerCustom.PlayerController.UpdateAnimation(Animator.StringToHash("Dead"), true);
                        }
                        else
                        {
                            player.MovementAction = PlayerController.MovementActions.Stop;
                            // The fake death pose is cleared only for players who are not really
                            // dead, so a player who died meanwhile keeps the pose.
                            if (!player.IsDead)
                            {
                                playerCustom.UpdateCanMoveAnimation();
                                playerCustom.PlayerController.UpdateAnimation(Animator.StringToHash("Dead"), false);
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("SecondaryRolePowerActiveChanged error: " + e);
            }
        }

        /// <summary>
        /// This handler has no try block of its own. For BothBlueMage, the description is refreshed
        /// for the viewer, and the server may reset the cooldown. For BothMerchant, the viewer
        /// hears the success sound and sees an updated description.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void SecondaryRoleUniqueIntChanged(Changed<PlayerCustom> changed)
        {
            var playerCustom = changed.Behaviour;
            switch (changed.Behaviour.SecondaryRole)
            {
                case PlayerSecondaryRole.BothBlueMage:
                    if (playerCustom.IsCurrentlyPlayedOrObserved)
                    {
                        playerCustom.UpdateDescriptionStatusIfNeeded();
                    }
                    if (playerCustom.Runner.IsServer)
                    {
                        // The cooldown is reset when it isn't running or has under 10 seconds
                        // left; first remaining uses is then zeroed and the cooldown set to 10.
                        // For example, 4 seconds left resets it to 10, while 25 seconds left
                        // leaves it unchanged.
                        if (!playerCustom.SecondaryRolePowerCooldownTimer.IsRunning || playerCustom.SecondaryRolePowerCooldownTimer.RemainingTime(playerCustom.Runner).Value < 10f)
                        {
                            playerCustom.SecondaryRoleFirstRemainingUses = 0;
                            playerCustom.SecondaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(playerCustom.Runner, 10f);
                        }
                    }
                    break;
                case PlayerSecondaryRole.BothMerchant:
                    if (changed.Behaviour.IsCurrentlyPlayedOrObserved)
                    {
                        PlaySuccessSound();
                        playerCustom.UpdateDescriptionStatusIfNeeded();
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
