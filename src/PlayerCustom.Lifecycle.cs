/*
 * Keeps the life cycle of the per-player PlayerCustom component: registering it, resolving its
 * PlayerController and, on that first resolution, attaching every visual effect and helper
 * component the mod uses for that player. Spawned adds the instance to PlayerCustomRegistry,
 * creates its minimap blip and reports the mod version: the host sets its own, and a client sends
 * Rpc_Set_Validation so the server can record it and refresh the installation panel. The
 * trap-disarm RPC freezes a player on the server and arms TrapDisarmTimer, and
 * TrapDisarmTimerExpired then closes the trap on that player. The two cooldown-expiry handlers
 * give back power uses, reload a gun or restart recurring powers, but they do so only on the
 * server during a running game. Despawned undoes the registry entry and the minimap blip.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using BepInEx;
using Newtonsoft.Json;
using UnityEngine;
using System.Globalization;
using LycansNewRoles.NewMaps;
using LycansNewRoles.PowerObjects;
using System.Numerics;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;

namespace LycansNewRoles
{
    /// <summary>
    /// Adds to a GameObject with a PlayerController a custom component to handle two NetworkBool RPCs to validate the installation of the client mod and a client installation RPC
    /// </summary>
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Resolves the controller lazily and caches it in _playerController. The whole setup block
        /// runs only on the call where the lookup first succeeds. Later calls find the field set
        /// and return at once, so each effect and component is created once per PlayerCustom. If
        /// neither lookup finds a match, null is returned and the next access tries again.
        /// </summary>
        public PlayerController PlayerController { get
            {
                if (_playerController == null)
                {
                    // The registry is tried first. The fallback scans every loaded
                    // PlayerController for a matching Ref and yields null when none matches.
                    if (PlayerRegistry.HasPlayer(Ref))
                    {
                        _playerController = PlayerRegistry.GetPlayer(Ref);
                    } else {
                        _playerController = FindObjectsOfType<PlayerController>().FirstOrDefault(o => o.Ref == Ref);
                    }
                    // The field is already assigned at this point, so the this.PlayerController
                    // reads inside this block return the cached controller instead of re-entering
                    // the setup.
                    if (_playerController != null)
                    {
                        // The custom collider is parented to the controller and starts inactive
                        // until something enables it.
                        this.PlayerCustomCollider = Instantiate(PlayerCustomColliderPrefab, this.PlayerController.transform);
                        this.PlayerCustomCollider.SetActive(false);
                        // Effect objects are made active but their ParticleSystem is stopped, so a
                        // later Play shows the effect without having to toggle the GameObject.
                        StinkingParticleSystem = Instantiate(StinkingParticleSystemPrefab, this.PlayerController.transform);
                        StinkingParticleSystem.SetActive(true);
                        StinkingParticleSystem.GetComponent<ParticleSystem>().Stop();

                        // Component to manage status effect on players about bomb countdown of bomb object
                        _playerController.gameObject.AddComponent<PlayerBombTickingComponent>();
                        // Component to manage status effect on players about bomb countdown of bomb object
                        _playerController.gameObject.AddComponent<PlayerBombIconComponent>();
                        // Component to manage status effect on players about survivalist heartbeations before next time resource is due
                        _playerController.gameObject.AddComponent<PlayerSurvivalistHeartbeatComponent>();

                        // This prefab holds several particle systems, so each child is stopped. A
                        // single GetComponent call would only reach the root.
                        DownedParticleSystem = Instantiate(DownedParticleSystemPrefab, this.PlayerController.transform);
                        DownedParticleSystem.SetActive(true);
                        foreach (ParticleSystem DownedEffect in DownedParticleSystem.GetComponentsInChildren<ParticleSystem>())
                        {
                            DownedEffect.Stop();
                        }

                        // Component to describe the projectile trajectory on top of item for mercenary
                        _playerController.gameObject.AddComponent<PlayerMercenaryTargetIconComponent>();
                        // Component to describe if item is being held
                        _playerController.gameObject.AddComponent<PlayerHeldItemComponent>();
                        // Component to describe typing sounds for the predator
                        PlayerPredatorComponent PlayerPredatorComponent = _playerController.gameObject.AddComponent<PlayerPredatorComponent>();
                        // The predator component is added disabled, so Unity runs none of its
                        // update callbacks until it is enabled elsewhere.
                        PlayerPredatorComponent.enabled = false;
                        // Component to describe the spotting of angels
                        _playerController.gameObject.AddComponent<PlayerAngelIconComponent>();
                        _playerController.gameObject.AddComponent<PlayerResurrectedComponent>();

                        // Component for spotter light effect
                        _playerController.gameObject.AddComponent<PlayerSpotterLightComponent>();
                        // Component for drowned
                        _playerController.gameObject.AddComponent<PlayerDyingComponent>();
                        _playerController.gameObject.AddComponent<PlayerPhasingComponent>();

                        // For local player component needed for end of game and voted light touches (heartbeat)
                        if (PlayerController.Local != null && _playerController.Ref == PlayerController.Local.Ref)
                        {
                            this.PersonalComponent = _playerController.gameObject.AddComponent<PlayerLocalEachSecondTimerComponent>();
                            this.PersonalComponent.Init(this);
                        }
                        // Component to target arrow
                        PlayerTargetArrowComponent PlayerTargetArrowComponent = _playerController.gameObject.AddComponent<PlayerTargetArrowComponent>();
                        // The arrow component receives both the controller and this PlayerCustom,
                        // because it needs state from each.
                        PlayerTargetArrowComponent.Init(_playerController, this);

                        // Creating a custom audio source to be able to play sound over the show text
                        GameObject CustomAudioHead = _playerController.GetComponentInChildren<VoiceSpeaker>().gameObject;
                        this.CustomAudio = CustomAudioHead.AddComponent<PlayerCustomAudioComponent>();
                        this.CustomAudio.Init(this);

                        ChaosParticleSystem = Instantiate(ChaosParticleSystemPrefab, this.PlayerController.transform);
                        Vector3 ChaosPosition = this.ChaosParticleSystem.transform.position;
                        this.ChaosParticleSystem.transform.position = new Vector3(ChaosPosition.x, ChaosPosition.y, ChaosPosition.z);
                        ChaosParticleSystem.SetActive(true);
                        ChaosParticleSystem.GetComponent<ParticleSystem>().Stop();

                        ExorcisedParticleSystem = Instantiate(ExorcisedParticleSystemPrefab, this.PlayerController.transform);
                        Vector3 ExorcisedPosition = this.ExorcisedParticleSystem.transform.position;
                        this.ExorcisedParticleSystem.transform.position = new Vector3(ExorcisedPosition.x, ExorcisedPosition.y, ExorcisedPosition.z);
                        ExorcisedParticleSystem.SetActive(true);
                        ExorcisedParticleSystem.GetComponent<ParticleSystem>().Stop();

                        PriestShieldParticleSystem = Instantiate(PriestShieldParticleSystemPrefab, this.PlayerController.transform);
                        Vector3 PriestShieldPosition = this.PriestShieldParticleSystem.transform.position;
                        this.PriestShieldParticleSystem.transform.position = new Vector3(PriestShieldPosition.x, PriestShieldPosition.y, PriestShieldPosition.z);
                        PriestShieldParticleSystem.SetActive(true);
                        foreach (ParticleSystem PriestShieldEffect in PriestShieldParticleSystem.GetComponentsInChildren<ParticleSystem>())
                        {
                            PriestShieldEffect.Stop();
                        }

                        // Truesight is parented to the parent of hatsContainer rather than to the
                        // controller root, so it follows the head and hat rig.
                        TruesightParticleSystem = Instantiate(TruesightParticleSystemPrefab, this.PlayerController.hatsContainer.transform.parent);
                        Vector3 TruesightPosition = this.TruesightParticleSystem.transform.position;
                        this.TruesightParticleSystem.transform.position = new Vector3(TruesightPosition.x, TruesightPosition.y, TruesightPosition.z);
                        TruesightParticleSystem.SetActive(true);
                        foreach (ParticleSystem TruesightEffect in TruesightParticleSystem.GetComponentsInChildren<ParticleSystem>())
                        {
                            TruesightEffect.Stop();
                        }

                        // Midas is instantiated twice, once under each villager hand. Its
                        // localScale of 0.001 is relative to the hand transform, so its final size
                        // also depends on that bone's scale.
                        MidasParticleSystemHandLeft = Instantiate(MidasParticleSystemPrefab, this.PlayerController.FindVillagerHandLeft());
                        Vector3 MidasPositionLeft = this.MidasParticleSystemHandLeft.transform.position;
                        this.MidasParticleSystemHandLeft.transform.position = new Vector3(MidasPositionLeft.x, MidasPositionLeft.y, MidasPositionLeft.z);
                        this.MidasParticleSystemHandLeft.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
                        MidasParticleSystemHandLeft.SetActive(true);
                        foreach (ParticleSystem MidasEffect in MidasParticleSystemHandLeft.GetComponentsInChildren<ParticleSystem>())
                        {
                            MidasEffect.Stop();
                        }
                        MidasParticleSystemHandRight = Instantiate(MidasParticleSystemPrefab, this.PlayerController.FindVillagerHandRight());
                        Vector3 MidasPositionRight = this.MidasParticleSystemHandRight.transform.position;
                        this.MidasParticleSystemHandRight.transform.position = new Vector3(MidasPositionRight.x, MidasPositionRight.y, MidasPositionRight.z);
                        this.MidasParticleSystemHandRight.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
                        MidasParticleSystemHandRight.SetActive(true);
                        foreach (ParticleSystem MidasEffect in MidasParticleSystemHandRight.GetComponentsInChildren<ParticleSystem>())
                        {
                            MidasEffect.Stop();
                        }

                        // The vampire effect is placed under the player root, as the other body
                        // effects are.
                        VampireParticleSystem = Instantiate(VampireParticleSystemPrefab, this.PlayerController.transform);
                        Vector3 VampirePosition = this.VampireParticleSystem.transform.position;
                        // Raised 0.4 world units above its spawn point: spawned at y = 1.0, it
                        // ends at y = 1.4.
                        this.VampireParticleSystem.transform.position = new Vector3(VampirePosition.x, VampirePosition.y + 0.4f, VampirePosition.z);
                        VampireParticleSystem.SetActive(true);
                        foreach (ParticleSystem VampireEffect in VampireParticleSystem.GetComponentsInChildren<ParticleSystem>())
                        {
                            VampireEffect.Stop();
                        }

                        SpeedParticleSystem = Instantiate(SpeedParticleSystemPrefab, this.PlayerController.transform);
                        Vector3 SpeedPosition = this.SpeedParticleSystem.transform.position;
                        this.SpeedParticleSystem.transform.position = new Vector3(SpeedPosition.x, SpeedPosition.y, SpeedPosition.z);
                        SpeedParticleSystem.SetActive(true);
                        SpeedParticleSystem.GetComponent<ParticleSystem>().Stop();

                        HauntedParticleSystem = Instantiate(HauntedParticleSystemPrefab, this.PlayerController.transform);
                        Vector3 HauntedPosition = this.HauntedParticleSystem.transform.position;
                        this.HauntedParticleSystem.transform.position = new Vector3(HauntedPosition.x, HauntedPosition.y, HauntedPosition.z);
                        HauntedParticleSystem.SetActive(true);
                        foreach (ParticleSystem HauntedEffect in HauntedParticleSystem.GetComponentsInChildren<ParticleSystem>())
                        {
                            HauntedEffect.Stop();
                        }

                        AsleepParticleSystem = Instantiate(AsleepParticleSystemPrefab, this.PlayerController.transform);
                        Vector3 AsleepPosition = this.AsleepParticleSystem.transform.position;
                        // Shifted 0.25 units along world x and 1.5 units down: spawned at (2, 3,
                        // 5), it ends at (1.75, 1.5, 5).
                        this.AsleepParticleSystem.transform.position = new Vector3(AsleepPosition.x-0.25f, AsleepPosition.y-1.5f, AsleepPosition.z);
                        AsleepParticleSystem.SetActive(true);
                        AsleepParticleSystem.GetComponent<ParticleSystem>().Stop();

                        BanishedParticleSystem = Instantiate(BanishedParticleSystemPrefab, this.PlayerController.transform);
                        Vector3 BanishedPosition = this.BanishedParticleSystem.transform.position;
                        this.BanishedParticleSystem.transform.position = new Vector3(BanishedPosition.x, BanishedPosition.y, BanishedPosition.z);
                        BanishedParticleSystem.SetActive(true);
                        // The root system is stopped here and then again by the loop, which covers
                        // the root and all its children.
                        BanishedParticleSystem.GetComponent<ParticleSystem>().Stop();
                        foreach (ParticleSystem BanishedEffect in BanishedParticleSystem.GetComponentsInChildren<ParticleSystem>())
                        {
                            BanishedEffect.Stop();
                        }

                        MolotovBurnParticleSystem = Instantiate(MolotovBurnParticleSystemPrefab, this.PlayerController.transform);
                        MolotovBurnParticleSystem.SetActive(true);
                        MolotovBurnParticleSystem.GetComponent<ParticleSystem>().Stop();

                        PurifierBurnParticleSystem = Instantiate(PurifierBurnParticleSystemPrefab, this.PlayerController.transform);
                        PurifierBurnParticleSystem.SetActive(true);
                        PurifierBurnParticleSystem.GetComponent<ParticleSystem>().Stop();

                        ConfusedParticleSystem = Instantiate(ConfusedParticleSystemPrefab, this.PlayerController.transform);
                        ConfusedParticleSystem.SetActive(true);
                        foreach (ParticleSystem ConfusedEffect in ConfusedParticleSystem.GetComponentsInChildren<ParticleSystem>())
                        {
                            ConfusedEffect.ClearAndStop();
                        }

                        ForcedTransformParticleSystem = Instantiate(ForcedTransformParticleSystemPrefab, this.PlayerController.transform);
                        Vector3 ForcedTransformPosition = this.ForcedTransformParticleSystem.transform.position;
                        this.ForcedTransformParticleSystem.transform.position = new Vector3(ForcedTransformPosition.x, ForcedTransformPosition.y, ForcedTransformPosition.z);
                        ForcedTransformParticleSystem.SetActive(true);
                        ForcedTransformParticleSystem.GetComponent<ParticleSystem>().Stop();

                        // Component to manage knockback after swiss army knife ability
                        this.Knockback = _playerController.gameObject.AddComponent<KnockbackComponent>();
                        // Component to manage forced rotation after animal spooking
                        this.ForcedRotation = _playerController.gameObject.AddComponent<ForcedRotationComponent>();
                        // The rotation component needs its owning PlayerCustom before it can apply
                        // any forced rotation.
                        this.ForcedRotation.SetPlayer(this);

                        // Only the server updates the installation panel and adds
                        // GravityComponent. Clients never get a gravity component. It is placed on
                        // the CharacterMovementHandler's object rather than on the controller
                        // root.
                        if (_playerController.Runner.IsServer)
                        {
                            // Update all players installation status in UI
                            UIManager.ModInstallationPanel.AddOrUpdatePlayer(Ref);
                            // Component to handle gravity process of disappeared (and targetable) players
                            _playerController.CharacterMovementHandler.gameObject.AddComponent<GravityComponent>();
                        }

                        this.PlayerAnimations = _playerController.gameObject.AddComponent<PlayerNewAnimationsComponent>();

                        // Component to manage the glowing change
                        var glowingChanges = _playerController.gameObject.AddComponent<PlayerGlowingChangesComponent>();
                        // glowingLight is a private field of PlayerEffectManager, so Harmony's
                        // Traverse reads it by reflection and passes it to the component together
                        // with the manager.
                        glowingChanges.Init(this, _playerController.PlayerEffectManager, Traverse.Create(_playerController.PlayerEffectManager).Field("glowingLight").GetValue<Light>());

                        // Component to manage the heart beat
                        _playerController.gameObject.AddComponent<PlayerHeartSeethroughComponent>();

                        // This component goes on the PlayerCustom's own GameObject, unlike the
                        // others, which are added to the controller's object.
                        this.InventorDeviceInfo = base.gameObject.AddComponent<PlayerInventorDeviceComponent>();
                        this.InventorDeviceInfo.Init(this);

                        // Component to manage ask for speech icon display
                        _playerController.gameObject.AddComponent<PlayerAskForSpeechIconComponent>();

                        // We need that only for bots, because in online case, every player has each other's index saved in order to retrieve them, because otherwise they would all have the same predetermined index from host
                        if (((int)Ref >= 1000) && Runner.IsServer)
                        {
                            //Initializing skins and colors
                            SkinIndex = UnityEngine.Random.RandomRangeInt(0, Plugin.Skins.Count);
                            // Unity's integer random range excludes its upper bound, so colour
                            // indices run from 0 to 11. This block runs only on the server and
                            // only for refs of 1000 or more.
                            this.ColorIndex = UnityEngine.Random.RandomRangeInt(0, 12);
                            // The skin colour is drawn from the textures of the skin picked just
                            // above, so the skin must be chosen first. With an empty Plugin.Skins,
                            // SkinIndex comes out as 0 and the indexing here throws.
                            this.SkinColorIndex = UnityEngine.Random.RandomRangeInt(0, Plugin.Skins[SkinIndex].SkinTextures.Count);
                            this.PetIndex = UnityEngine.Random.RandomRangeInt(0, Plugin.PetNames.Count);
                            // Applies the randomly chosen cosmetics to the model once all four
                            // indices are set.
                            this.UpdateModelIfNeeded();
                        }
                    }
                }
                // Null when neither the registry nor the scene scan found a controller with this
                // Ref.
                return _playerController;
            }
        }

        /// <summary>
        /// Looked up once from the registry using the local controller's Ref, then cached and never
        /// refreshed here. Stays null while PlayerController.Local is null.
        /// </summary>
        public static PlayerCustom Local { get {
                if (_local == null && PlayerController.Local != null)
                {
                    LycansUtility.DebugLog("BUG2: set PlayerCustom.Local");
                    _local = PlayerCustomRegistry.GetPlayer(PlayerController.Local.Ref);
                }
                return _local;
            } }

        /// <summary>
        /// RPC to disarm trap from server
        /// </summary>
        /// <param name="runner"></param>
        /// <param name="playerIndex">The player that will disarm the trap</param>
        /// <param name="trapId">Reference to the trap to be disarmed</param>
        [Rpc(RpcSources.All, RpcTargets.All)]
        public static void Rpc_Disarm_Trap(NetworkRunner runner, int playerIndex, NetworkId trapId)
        {
            // The RPC goes from any peer to every peer. Each peer computes the disarm time, but
            // only the server stores state.
            try
            {
                PlayerCustom PlayerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
                PlayerController PlayerController = PlayerCustom.PlayerController;
                float TimeToDisarm = 2.5f;
                // Engineer is checked before the wolf case, so a wolf that is also an Engineer
                // disarms in 1 second rather than 5. Everyone else takes 2.5 seconds.
                if (PlayerCustom.SecondaryRole == PlayerSecondaryRole.BothEngineer)
                {
                    TimeToDisarm = 1f;
                }
                else if (PlayerController.IsWolf)
                {
                    TimeToDisarm = 5f;
                }

                if (runner.IsServer)
                {
                    // If trapId no longer resolves to an object with a Trap, this throws and the
                    // exception is logged below, with the player left unfrozen.
                    PlayerCustom.TrapToDisarm = runner.FindObject(trapId).GetComponent<Trap>();

                    // The player is frozen for the duration of the disarm: no movement action, no
                    // movement animation and no aiming.
                    PlayerController.MovementAction = 0;
                    PlayerController.CanMoveAnimation = false;
                    PlayerController.IsAiming = false;
                    // The timer is created from seconds on the server's runner.
                    // TrapDisarmTimerExpired later clears it and releases the player.
                    PlayerCustom.TrapDisarmTimer = TickTimer.CreateFromSeconds(runner, TimeToDisarm);
                    GameManager.Rpc_BroadcastFollowSound(runner, "TrapDisarm", PlayerCustom.TrapToDisarm.transform.position, 10f, 1f);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Disarm_Trap error: " + ex);
            }
        }

        /// <summary>
        /// Call when trap disarm timer is expired
        /// </summary>
        private void TrapDisarmTimerExpired()
        {
            try
            {
                PlayerController PlayerController = this.PlayerController;
                // The timer is reset to TickTimer.None, which never reports itself as expired, so
                // this expiry is handled only once.
                this.TrapDisarmTimer = TickTimer.None;
                PlayerController.MovementAction = 0;

                // Movement is re-evaluated by UpdateCanMoveAnimation rather than forced back on,
                // so any other effect still blocking movement keeps doing so.
                this.UpdateCanMoveAnimation();

                // The disarm succeeds only if the player is alive, the trap reference is still
                // set, the game is in progress and the trap itself allows it. Otherwise the player
                // is just released.
                if (!PlayerController.IsDead && this.TrapToDisarm != null && GameManager.LocalGameState == GameState.EGameState.InGame && this.TrapToDisarm.TrapCanBeDisarmed())
                {
                    // Disarming is carried out by closing the trap onto the disarming player: the
                    // private _TrappedPlayer field is set to that player and the animator's
                    // Closing flag is raised.
                    Traverse<PlayerRef> TrappedPlayer = Traverse.Create(this.TrapToDisarm).Field<PlayerRef>("_TrappedPlayer");
                    Traverse.Create(this.TrapToDisarm).Field<Animator>("animator").Value.SetBool("Closing", true);
                    TrappedPlayer.Value = PlayerController.Ref;
                    // Only the peer holding state authority over the trap broadcasts the closing
                    // sound.
                    if ((this.TrapToDisarm as NetworkBehaviour).HasStateAuthority)
                    {
                        GameManager.Rpc_BroadcastFollowSound((this.TrapToDisarm as NetworkBehaviour).Runner, "TRAP_CLOSING", this.TrapToDisarm.transform.position, 20f, 1f);
                    }
                    (this.TrapToDisarm  as NetworkBehaviour).CopyBackingFieldsToState(true);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("TrapDisarmTimerExpired error: " + ex);
            }
        }

        /// <summary>
        /// Call when primary role power cooldown timer has expired
        /// </summary>
        private void PrimaryRolePowerCooldownTimerExpired()
        {
            try
            {
                // The description is refreshed on every peer where this player is being played or
                // observed, before the server-only checks below.
                if (this.IsCurrentlyPlayedOrObserved)
                {
                    UpdateDescriptionStatusIfNeeded();
                }

                if (!Runner.IsServer)
                {
                    return;
                }

                // Outside a running game, the handler returns before the timer is cleared.
                if (GameManager.LocalGameState < GameState.EGameState.InGame || GameManager.LocalGameState == GameState.EGameState.End)
                {
                    return;
                }
                PrimaryRolePowerCooldownTimer = TickTimer.None;

                // Special case for angel
                if (PrimaryRolePower == PlayerPrimaryRolePower.Angel)
                {
                    // Angel gets its use back even while dead, because this check comes before the
                    // IsDead check.
                    PrimaryRolePowerRemainingUses += 1;
                    return;
                }

                if (this.PlayerController.IsDead)
                {
                    return;
                }

                // Special case for when you're not yet assigned villain but have secondary role activated
                if (NewPrimaryRole == PlayerNewPrimaryRole.VillageIdiot || NewPrimaryRole == PlayerNewPrimaryRole.Scientist || NewPrimaryRole == PlayerNewPrimaryRole.Beast || NewPrimaryRole == PlayerNewPrimaryRole.Voodoo || NewPrimaryRole == PlayerNewPrimaryRole.Kidnapper || NewPrimaryRole == PlayerNewPrimaryRole.Cultist)
                {
                    // This bonus is added on top of the switch below. For example, a Cultist whose
                    // power is Deceiver gains two uses from a single expiry.
                    PrimaryRolePowerRemainingUses += 1;
                }

                switch (PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Investigator:
                        // With no current target, there is a 60% chance of assigning a new one.
                        // Otherwise, including whenever a target already exists, a hint is
                        // created.
                        if (PrimaryRoleTargetRef == PlayerRef.None && UnityEngine.Random.value < 0.6f)
                        {
                            // Get new target
                            this.InvestigatorGiveNewTarget();
                        }
                        else
                        {
                            // Create hint
                            LycansNewRoles.PowerObjects.InvestigatorHint.CreateNewHint(Runner, this, new List<Teleporter>());
                        }

                        // Investigator and Hermit restart their own cooldown, so their powers
                        // repeat on their own rather than being counted in uses.
                        this.TriggerPrimaryRolePowerCooldown(Runner);
                        break;
                    case PlayerPrimaryRolePower.Hermit:
                        LycansNewRoles.PowerObjects.HermitHideout.CreateNewHideout(Runner, this, new List<Teleporter>());
                        this.TriggerPrimaryRolePowerCooldown(Runner);
                        break;
                    case PlayerPrimaryRolePower.Deceiver:
                    case PlayerPrimaryRolePower.Warlock:
                        // Deceiver and Warlock gain one stored use and do not restart the
                        // cooldown.
                        PrimaryRolePowerRemainingUses += 1;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("PrimaryRolePowerCooldownTimerExpired error: " + ex);
            }
        }

        /// <summary>
        /// Call when secondary role first power cooldown timer has expired
        /// </summary>
        private void SecondaryRolePowerCooldownTimerExpired()
        {
            try
            {
                // Unlike the primary handler, the timer is cleared before any check. Clients, dead
                // players and expiries outside a game therefore drop it without any reward.
                SecondaryRolePowerCooldownTimer = TickTimer.None;

                if (!Runner.IsServer)
                {
                    return;
                }

                if (this.PlayerController.IsDead)
                {
                    return;
                }

                if (GameManager.LocalGameState < GameState.EGameState.InGame || GameManager.LocalGameState == GameState.EGameState.End)
                {
                    return;
                }

                switch (SecondaryRole)
                {
                    case PlayerSecondaryRole.BothAlcoholic:
                    case PlayerSecondaryRole.BothSprinter:
                    case PlayerSecondaryRole.BothInfected:
                    case PlayerSecondaryRole.BothTeleporter:
                    case PlayerSecondaryRole.BothEngineer:
                    case PlayerSecondaryRole.BothMetabolic:
                    case PlayerSecondaryRole.BothIllusionist:
                    case PlayerSecondaryRole.BothSherif:
                    case PlayerSecondaryRole.BothGambler:
                    case PlayerSecondaryRole.BothAstral:
                    case PlayerSecondaryRole.BothScavenger:
                    case PlayerSecondaryRole.BothBlueMage:
                    case PlayerSecondaryRole.BothActor:
                    case PlayerSecondaryRole.BothScribe:
                    case PlayerSecondaryRole.BothForger:
                    case PlayerSecondaryRole.BothTinkerer:
                        // Each of these sixteen roles gets one more first-power use per expiry.
                        SecondaryRoleFirstRemainingUses += 1;
                        break;
                    case PlayerSecondaryRole.BothCarabineer:
                        // Carabineer gets a reloaded gun instead of a stored use.
                        this.PlayerController.IsGunLoaded = true;
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("SecondaryRolePowerCooldownTimerExpired error: " + ex);
            }
        }

        /// <summary>
        /// Call when something was spawned based on this NetworkBehaviour
        /// </summary>
        public override void Spawned()
        {
            base.Spawned();
            // Registration happens outside the try block, so the instance is findable in
            // PlayerCustomRegistry even if the rest of the setup throws. Local and the RPC
            // handlers depend on this.
            PlayerCustomRegistry.Add(this);
            try
            {
                // Only the peer controlling this player reports its version, so each player
                // reports once.
                if (this.HasInputAuthority)
                {
                    // That's in order to set the mod version for host player
                    if (Runner.IsServer)
                    {
                        // The invariant culture makes "." the decimal separator whatever the
                        // machine's locale.
                        ModVersion = float.Parse("0.372", CultureInfo.InvariantCulture.NumberFormat);
                    }
                    else // That's in order to set the mod version for client connecting to the host aka not-host connection request
                    {
                        // Called by the client toward the server asking to be validated AND to set the mod version for the client
                        Rpc_Set_Validation(Runner, Index, float.Parse("0.372", CultureInfo.InvariantCulture.NumberFormat));
                    }
                }

                // To handle the minimap blips
                GameObject minimapPlayer = Instantiate(MinimapPlayerComponent.MinimapPlayerPrefab);
                // Every peer creates its own minimap blip for every spawned player. Despawned
                // destroys it again.
                this.MinimapObject = minimapPlayer.GetComponent<MinimapPlayerComponent>();
                this.MinimapObject.gameObject.SetActive(true);
                this.MinimapObject.Init(this);

                LycansUtility.DebugLog("BUG2 spawned PlayerCustom with ref " + Ref + " and index " + Index);
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("PlayerCustom Spawned error: " + ex);
            }
        }

        /// <summary>
        /// Call when something was despawned based on this NetworkBehaviour
        /// </summary>
        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            base.Despawned(runner, hasState);
            // The instance is removed before the try block, so it is gone from the registry even
            // if the cleanup below throws. The kidnapee loop below therefore no longer sees it.
            PlayerCustomRegistry.Remove(this);

            try
            {
                if (this.MinimapObject != null)
                {
                    Destroy(this.MinimapObject.gameObject);
                }

                // Frees any remaining kidnapee that would remain flagged as so
                if (NewPrimaryRole == PlayerNewPrimaryRole.Kidnapper)
                {
                    // Kidnapped carries no link to a particular kidnapper, so when any kidnapper
                    // despawns, every registered player still flagged as kidnapped is released.
                    foreach (PlayerCustom kidnapee in PlayerCustomRegistry.Where(o => o.Kidnapped))
                    {
                        kidnapee.Kidnapped = false;
                    }
                }
                LycansUtility.DebugLog("BUG2 despawned PlayerCustom with ref " + Ref + " and index " + Index);
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("PlayerCustom Despawned error: " + ex);
            }
        }

        /// <summary>
        /// Called by the client toward the server asking to be validated AND to set the mod version for the client
        /// </summary>
        /// <param name="runner"></param>
        /// <param name="playerIndex">Index of platyer requesting connection</param>
        /// <param name="version"></param>
        [Rpc(RpcSources.All, RpcTargets.All)]
        public static void Rpc_Set_Validation(NetworkRunner runner, int playerIndex, float version)
        {
            try
            {
                // The server need to update the validation status of the player that made the request
                if (runner.IsServer)
                {
                    // Only the server acts. It looks the player up by the index the client sent
                    // and stores the version it reported.
                    PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
                    player.ModVersion = version;
                    // Update all other players installation status in UI
                    UIManager.ModInstallationPanel.AddOrUpdatePlayer(player.Ref);
                    UIOptionsDisplayPanel.SendRefreshToClients();
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Set_Validation error: " + ex);
            }
        }
    }
}
