/*
 * Attaches a player's extra per-player objects and components to the game's controller, and reacts
 * to its timers, spawn, despawn and version reports. The PlayerController getter finds the
 * controller by Ref on first read, caches it, and in that one pass builds every particle effect
 * (left stopped), behaviour component and, on the server, random cosmetics. The private
 * *TimerExpired methods clear their TickTimer and, mostly only on the server in an active game
 * state, give back power uses or finish an action. Rpc_Disarm_Trap starts the disarm timer whose
 * expiry closes the trap in TrapDisarmTimerExpired. Spawned reports the mod version, which reaches
 * the server through Rpc_Set_Validation for non-host players.
 */
using System;
using System.Collections.Generic;
using Fusion;
using HarmonyLib;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LycansNewRoles;

public partial class PlayerCustom : NetworkBehaviour
{
    /// <summary>
    /// Resolves the controller lazily from PlayerRegistry by Ref. If the registry has no entry yet,
    /// nothing is cached or built and the next read tries again. Once it is found, the whole setup
    /// below runs in that same read.
    /// </summary>
    public PlayerController PlayerController
    {
        get
        {
            if (_playerController == null)
            {
                // The cache is assigned before the setup calls below. Those calls read the
                // PlayerController property again, and they get this cached value back without
                // entering the setup a second time.
                _playerController = PlayerRegistry.GetPlayer(Ref);
                if (_playerController != null)
                {
                    PlayerCustomCollider = Instantiate(PlayerCustomColliderPrefab, PlayerController.transform);
                    // The custom collider is created but stays inactive until other code turns it
                    // on.
                    PlayerCustomCollider.SetActive(false);

                    // Each effect below is instantiated under the player, activated, then stopped.
                    // The object exists and follows the player, and it can be played later without
                    // another Instantiate.
                    StinkingParticleSystem = Instantiate(StinkingParticleSystemPrefab, PlayerController.transform);
                    StinkingParticleSystem.SetActive(true);
                    StinkingParticleSystem.GetComponent<ParticleSystem>().Stop();

                    _playerController.gameObject.AddComponent<PlayerBombTickingComponent>();
                    _playerController.gameObject.AddComponent<PlayerBombIconComponent>();
                    _playerController.gameObject.AddComponent<PlayerSurvivalistHeartbeatComponent>();

                    DownedParticleSystem = Instantiate(DownedParticleSystemPrefab, PlayerController.transform);
                    DownedParticleSystem.SetActive(true);
                    // GetComponentsInChildren includes the root's own ParticleSystem, so every
                    // emitter in a multi-part prefab is stopped.
                    foreach (ParticleSystem ps in DownedParticleSystem.GetComponentsInChildren<ParticleSystem>())
                    {
                        ps.Stop();
                    }

                    _playerController.gameObject.AddComponent<PlayerMercenaryTargetIconComponent>();

                    _playerController.gameObject.AddComponent<PlayerHeldItemComponent>();


                    PlayerPredatorComponent predatorComponent = _playerController.gameObject.AddComponent<PlayerPredatorComponent>();
                    // The predator component is added disabled, so its Unity update callbacks do
                    // not run until something enables it.
                    predatorComponent.enabled = false;

                    _playerController.gameObject.AddComponent<PlayerAngelIconComponent>();
                    _playerController.gameObject.AddComponent<PlayerResurrectedComponent>();
                    _playerController.gameObject.AddComponent<PlayerSpotterLightComponent>();
                    _playerController.gameObject.AddComponent<PlayerDyingComponent>();

                    // Only the object of the local player gets the per-second timer component. The
                    // check on Local avoids a null dereference before the local controller is
                    // known.
                    if (PlayerController.Local != null && _playerController.Ref == PlayerController.Local.Ref)
                    {
                        PersonalComponent = _playerController.gameObject.AddComponent<PlayerLocalEachSecondTimerComponent>();
                        PersonalComponent.Init(this);
                    }

                    PlayerTargetArrowComponent arrowComp = _playerController.gameObject.AddComponent<PlayerTargetArrowComponent>();
                    arrowComp.Init(_playerController, this);

                    VoiceSpeaker voiceSpeaker = _playerController.GetComponentInChildren<VoiceSpeaker>();
                    // The custom audio component sits on the same GameObject as the player's
                    // VoiceSpeaker, not on the controller root.
                    CustomAudio = voiceSpeaker.gameObject.AddComponent<PlayerCustomAudioComponent>();
                    CustomAudio.Init(this);

                    // Environment Particles
                    ChaosParticleSystem = Instantiate(ChaosParticleSystemPrefab, PlayerController.transform);
                    Vector3 chaosParticlePos = ChaosParticleSystem.transform.position;
                    ChaosParticleSystem.transform.position = new Vector3(chaosParticlePos.x, chaosParticlePos.y, chaosParticlePos.z);
                    ChaosParticleSystem.SetActive(true);
                    ChaosParticleSystem.GetComponent<ParticleSystem>().Stop();

                    ExorcisedParticleSystem = Instantiate(ExorcisedParticleSystemPrefab, PlayerController.transform);
                    Vector3 exorcisedParticlePos = ExorcisedParticleSystem.transform.position;
                    ExorcisedParticleSystem.transform.position = new Vector3(exorcisedParticlePos.x, exorcisedParticlePos.y, exorcisedParticlePos.z);
                    ExorcisedParticleSystem.SetActive(true);
                    ExorcisedParticleSystem.GetComponent<ParticleSystem>().Stop();

                    PriestShieldParticleSystem = Instantiate(PriestShieldParticleSystemPrefab, PlayerController.transform);
                    Vector3 priestShieldParticlePos = PriestShieldParticleSystem.transform.position;
                    PriestShieldParticleSystem.transform.position = new Vector3(priestShieldParticlePos.x, priestShieldParticlePos.y, priestShieldParticlePos.z);
                    PriestShieldParticleSystem.SetActive(true);
                    foreach (ParticleSystem ps in PriestShieldParticleSystem.GetComponentsInChildren<ParticleSystem>())
                    {
                        ps.Stop();
                    }

                    // Truesight is parented to the parent of the hats container rather than to the
                    // controller root, so it follows that part of the model.
                    TruesightParticleSystem = Instantiate(TruesightParticleSystemPrefab, PlayerController.hatsContainer.transform.parent);
                    Vector3 truesightParticlePos = TruesightParticleSystem.transform.position;
                    TruesightParticleSystem.transform.position = new Vector3(truesightParticlePos.x, truesightParticlePos.y, truesightParticlePos.z);
                    TruesightParticleSystem.SetActive(true);
                    foreach (ParticleSystem ps in TruesightParticleSystem.GetComponentsInChildren<ParticleSystem>())
                    {
                        ps.Stop();
                    }

                    MidasParticleSystemHandLeft = Instantiate(MidasParticleSystemPrefab, PlayerController.FindVillagerHandLeft());
                    Vector3 midasParticlePos = MidasParticleSystemHandLeft.transform.position;
                    MidasParticleSystemHandLeft.transform.position = new Vector3(midasParticlePos.x, midasParticlePos.y, midasParticlePos.z);
                    // The scale is relative to the hand it is parented under, so the effect's
                    // final size is 0.001 of whatever scale that hand carries.
                    MidasParticleSystemHandLeft.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
                    MidasParticleSystemHandLeft.SetActive(true);
                    foreach (ParticleSystem ps in MidasParticleSystemHandLeft.GetComponentsInChildren<ParticleSystem>())
                    {
                        ps.Stop();
                    }

                    MidasParticleSystemHandRight = Instantiate(MidasParticleSystemPrefab, PlayerController.FindVillagerHandRight());
                    midasParticlePos = MidasParticleSystemHandRight.transform.position;
                    MidasParticleSystemHandRight.transform.position = new Vector3(midasParticlePos.x, midasParticlePos.y, midasParticlePos.z);
                    MidasParticleSystemHandRight.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
                    MidasParticleSystemHandRight.SetActive(true);
                    foreach (ParticleSystem ps in MidasParticleSystemHandRight.GetComponentsInChildren<ParticleSystem>())
                    {
                        ps.Stop();
                    }

                    VampireParticleSystem = Instantiate(VampireParticleSystemPrefab, PlayerController.transform);
                    Vector3 vampireParticlePos = VampireParticleSystem.transform.position;
                    // Raised 0.4 units on the world Y axis above the spawn position.
                    VampireParticleSystem.transform.position = new Vector3(vampireParticlePos.x, vampireParticlePos.y + 0.4f, vampireParticlePos.z);
                    VampireParticleSystem.SetActive(true);
                    foreach (ParticleSystem ps in VampireParticleSystem.GetComponentsInChildren<ParticleSystem>())
                    {
                        ps.Stop();
                    }

                    SpeedParticleSystem = Instantiate(SpeedParticleSystemPrefab, PlayerController.transform);
                    Vector3 speedParticlePos = SpeedParticleSystem.transform.position;
                    SpeedParticleSystem.transform.position = new Vector3(speedParticlePos.x, speedParticlePos.y, speedParticlePos.z);
                    SpeedParticleSystem.SetActive(true);
                    SpeedParticleSystem.GetComponent<ParticleSystem>().Stop();

                    HauntedParticleSystem = Instantiate(HauntedParticleSystemPrefab, PlayerController.transform);
                    Vector3 hauntedParticlePos = HauntedParticleSystem.transform.position;
                    HauntedParticleSystem.transform.position = new Vector3(hauntedParticlePos.x, hauntedParticlePos.y, hauntedParticlePos.z);
                    HauntedParticleSystem.SetActive(true);
                    foreach (ParticleSystem ps in HauntedParticleSystem.GetComponentsInChildren<ParticleSystem>())
                    {
                        ps.Stop();
                    }

                    AsleepParticleSystem = Instantiate(AsleepParticleSystemPrefab, PlayerController.transform);
                    Vector3 asleepParticlePos = AsleepParticleSystem.transform.position;
                    // Moved 0.25 units to negative X and 1.5 units down from the spawn position.
                    AsleepParticleSystem.transform.position = new Vector3(asleepParticlePos.x - 0.25f, asleepParticlePos.y - 1.5f, asleepParticlePos.z);
                    AsleepParticleSystem.SetActive(true);
                    AsleepParticleSystem.GetComponent<ParticleSystem>().Stop();

                    BanishedParticleSystem = Instantiate(BanishedParticleSystemPrefab, PlayerController.transform);
                    Vector3 banishedParticlePos = BanishedParticleSystem.transform.position;
                    BanishedParticleSystem.transform.position = new Vector3(banishedParticlePos.x, banishedParticlePos.y, banishedParticlePos.z);
                    BanishedParticleSystem.SetActive(true);
                    BanishedParticleSystem.GetComponent<ParticleSystem>().Stop();
                    foreach (ParticleSystem ps in BanishedParticleSystem.GetComponentsInChildren<ParticleSystem>())
                    {
                        ps.Stop();
                    }

                    MolotovBurnParticleSystem = Instantiate(MolotovBurnParticleSystemPrefab, PlayerController.transform);
                    MolotovBurnParticleSystem.SetActive(true);
                    MolotovBurnParticleSystem.GetComponent<ParticleSystem>().Stop();

                    PurifierBurnParticleSystem = Instantiate(PurifierBurnParticleSystemPrefab, PlayerController.transform);
                    PurifierBurnParticleSystem.SetActive(true);
                    PurifierBurnParticleSystem.GetComponent<ParticleSystem>().Stop();

                    ConfusedParticleSystem = Instantiate(ConfusedParticleSystemPrefab, PlayerController.transform);
                    ConfusedParticleSystem.SetActive(true);
                    foreach (ParticleSystem ps in ConfusedParticleSystem.GetComponentsInChildren<ParticleSystem>())
                    {
                        // The confused effect's emitters use ClearAndStop, unlike the plain Stop
                        // used for the other effects.
                        ps.ClearAndStop();
                    }

                    // Effect components
                    Knockback = _playerController.gameObject.AddComponent<KnockbackComponent>();
                    ForcedRotation = _playerController.gameObject.AddComponent<ForcedRotationComponent>();
                    // ForcedRotation needs this PlayerCustom before it can act on the player.
                    ForcedRotation.SetPlayer(this);

                    // Only the server registers the player in the mod installation panel and adds
                    // the GravityComponent to the movement handler's object.
                    if (_playerController.Runner.IsServer)
                    {
                        // Mod Version installed to synchronize between clients
                        UIManager.ModInstallationPanel.AddOrUpdatePlayer(Ref);
                        _playerController.CharacterMovementHandler.gameObject.AddComponent<LycansNewRoles.NewMaps.GravityComponent>();
                    }

                    PlayerAnimations = _playerController.gameObject.AddComponent<PlayerNewAnimationsComponent>();
                    
                    PlayerGlowingChangesComponent glowingChanges = _playerController.gameObject.AddComponent<PlayerGlowingChangesComponent>();
                    // Harmony's Traverse reads the private field named "glowingLight" from
                    // PlayerEffectManager. The string must match that field's name for a Light to
                    // be passed in.
                    glowingChanges.Init(this, _playerController.PlayerEffectManager, Traverse.Create(_playerController.PlayerEffectManager).Field<Light>("glowingLight").Value);
                    _playerController.gameObject.AddComponent<PlayerHeartSeethroughComponent>();

                    // Unlike the others, this component is added to the PlayerCustom's own
                    // GameObject, not to the controller's.
                    InventorDeviceInfo = gameObject.AddComponent<PlayerInventorDeviceComponent>();
                    InventorDeviceInfo.Init(this);

                    _playerController.gameObject.AddComponent<PlayerAskForSpeechIconComponent>();

                    // On the server, for refs of 1000 or more, cosmetics are picked at random.
                    // RandomRangeInt excludes its upper bound, so ColorIndex falls in 0..11 and
                    // SkinIndex is a valid index into Plugin.Skins. Skins and PetNames must be
                    // non-empty for the indexing to work.
                    if (Ref >= 1000 && Runner.IsServer)
                    {
                        SkinIndex = Random.RandomRangeInt(0, Plugin.Skins.Count);
                        ColorIndex = Random.RandomRangeInt(0, 12);
                        // Drawn after SkinIndex because the range is the texture count of the
                        // chosen skin. For example, a skin with 3 textures gives 0, 1 or 2.
                        SkinColorIndex = Random.RandomRangeInt(0, Plugin.Skins[SkinIndex].SkinTextures.Count);
                        PetIndex = Random.RandomRangeInt(0, Plugin.PetNames.Count);
                        UpdateModelIfNeeded();
                    }
                }
            }
            return _playerController;
        }
    }

    /// <summary>
    /// Finds the local PlayerCustom by the local controller's Ref and caches it. It returns null
    /// while no local controller exists, and it retries on later reads while the registry lookup
    /// returns null.
    /// </summary>
    public static PlayerCustom Local
    {
        get
        {
            if (_local == null && PlayerController.Local != null)
            {
                LycansUtility.DebugLog("BUG2: set PlayerCustom.Local");
                _local = PlayerCustomRegistry.GetPlayer(PlayerController.Local.Ref);
            }
            return _local;
        }
    }

    /// <summary>
    /// Runs the duration logic wherever the RPC executes, but only the server stores the trap,
    /// freezes the player and starts TrapDisarmTimer. Any exception is logged and not rethrown.
    /// </summary>
    [Rpc]
    public static void Rpc_Disarm_Trap(NetworkRunner runner, int playerIndex, NetworkId trapId)
    {
        try
        {
            PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
            PlayerController playerController = player.PlayerController;

            float disarmTimer = 2.5f;
            // Engineer is tested first, so a wolf with the Engineer role gets 1 s, not 5 s. Other
            // players get the default 2.5 s.
            if (player.SecondaryRole == PlayerSecondaryRole.BothEngineer)
            {
                disarmTimer = 1f;
            }
            else if (playerController.IsWolf)
            {
                disarmTimer = 5f;
            }

            if (runner.IsServer)
            {
                player.TrapToDisarm = runner.FindObject(trapId).GetComponent<Trap>();
                // Movement, movement animation and aiming are all cleared so the player stays
                // still during the disarm.
                playerController.MovementAction = MovementAction.None;
                playerController.CanMoveAnimation = false;
                playerController.IsAiming = false;
                // Converts the chosen seconds into a tick-based timer on this runner.
                player.TrapDisarmTimer = TickTimer.CreateFromSeconds(runner, disarmTimer);
                GameManager.Rpc_BroadcastFollowSound(runner, "TrapDisarm", player.TrapToDisarm.transform.position, 10f);
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"Rpc_Disarm_Trap error: {ex}");
        }
    }

    /// <summary>
    /// Finishes a disarm once its timer ends. It clears the timer and restores movement first, so
    /// those happen even when a check below aborts the close.
    /// </summary>
    private void TrapDisarmTimerExpired()
    {
        try
        {
            PlayerController playerController = PlayerController;

            // Cleared at the start so the expiry is handled once, even if a later step returns or
            // throws.
            TrapDisarmTimer = TickTimer.None;

            playerController.MovementAction = MovementAction.None;

            // Recomputes the movement-animation flag that Rpc_Disarm_Trap set to false, instead of
            // forcing it back to true.
            UpdateCanMoveAnimation();

            // Stops if the disarming player died, no trap is stored, or the local game state is no
            // longer InGame.
            if (playerController.IsDead || TrapToDisarm == null || GameManager.LocalGameState != GameState.EGameState.InGame)
            {
                return;
            }

            if (!TrapToDisarm.TrapCanBeDisarmed())
            {
                return;
            }

            // Harmony reflection reaches the trap's private "_TrappedPlayer" and "animator"
            // fields, so both names must match the Trap type.
            Traverse<PlayerRef> trappedPlayerTraverse = Traverse.Create(TrapToDisarm).Field<PlayerRef>("_TrappedPlayer");
            Animator animator = Traverse.Create(TrapToDisarm).Field<Animator>("animator").Value;

            animator.SetBool(Animator.StringToHash("Closing"), true);
            // Records the disarming player's ref as the trap's trapped player while the animator's
            // "Closing" flag closes it.
            trappedPlayerTraverse.Value = playerController.Ref;

            // To prevent double sounds
            if (TrapToDisarm.HasStateAuthority)
            {
                GameManager.Rpc_BroadcastFollowSound(TrapToDisarm.Runner, "TRAP_CLOSING", TrapToDisarm.transform.position, 20f);
            }

            // The write went straight into the backing field through reflection. Copying the
            // backing fields into networked state lets that change reach the network.
            TrapToDisarm.CopyBackingFieldsToState(true);
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"TrapDisarmTimerExpired error: {ex}");
        }
    }

    /// <summary>
    /// Updates the power's description on every peer that shows this player, and then, on the
    /// server only, restores or re-arms the primary power.
    /// </summary>
    private void PrimaryRolePowerCooldownTimerExpired()
    {
        try
        {
            // Update Icon
            if (IsCurrentlyPlayedOrObserved)
            {
                UpdateDescriptionStatusIfNeeded();
            }

            // Clients stop here, so uses and hints change only on the server.
            if (!Runner.IsServer)
            {
                return;
            }

            GameState.EGameState gameState = GameManager.LocalGameState;
            if (gameState == GameState.EGameState.None ||
                gameState == GameState.EGameState.InLobby ||
                gameState == GameState.EGameState.OutroWitchesWin)
            {
                // In these states the method returns before clearing the timer.
                return;
            }

            PrimaryRolePowerCooldownTimer = TickTimer.None;

            if (PrimaryRolePower == PlayerPrimaryRolePower.Angel)
            {
                // Angel gains its use before the death check, so a dead Angel still recovers one.
                PrimaryRolePowerRemainingUses++;
                return;
            }

            if (PlayerController.IsDead)
            {
                return;
            }

            // Role being reloadable - by default reloadable now due to reloadable spawns
            switch (NewPrimaryRole)
            {
                case PlayerNewPrimaryRole.VillageIdiot:
                case PlayerNewPrimaryRole.Scientist:
                case PlayerNewPrimaryRole.Beast:
                case PlayerNewPrimaryRole.Voodoo:
                case PlayerNewPrimaryRole.Kidnapper:
                case PlayerNewPrimaryRole.Cultist:
                    PrimaryRolePowerRemainingUses++;
                    break;
            }

            switch (PrimaryRolePower)
            {
                case PlayerPrimaryRolePower.Investigator:
                    // With no current target, Random.value in [0, 1] is below 0.6 about 60% of the
                    // time and picks a new target. Otherwise a hint is created.
                    if (PrimaryRoleTargetRef == PlayerRef.None && Random.value < 0.6f)
                    {
                        InvestigatorGiveNewTarget();
                    }
                    else
                    {
                        PowerObjects.InvestigatorHint.CreateNewHint(Runner, this, new List<Teleporter>());
                    }
                    // Restarting the cooldown makes Investigator, and Hermit below, repeat every
                    // cooldown period instead of stopping after one expiry.
                    TriggerPrimaryRolePowerCooldown(Runner);
                    break;
                case PlayerPrimaryRolePower.Hermit:
                    PowerObjects.HermitHideout.CreateNewHideout(Runner, this, new List<Teleporter>());
                    TriggerPrimaryRolePowerCooldown(Runner);
                    break;
                case PlayerPrimaryRolePower.Deceiver:
                case PlayerPrimaryRolePower.Warlock:
                    PrimaryRolePowerRemainingUses++;
                    break;
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"PrimaryRolePowerCooldownTimerExpired error: {ex}");
        }
    }

    /// <summary>
    /// Clears the secondary cooldown on every peer, unlike the primary handler. Then, on the
    /// server, it restores a use or reloads the gun.
    /// </summary>
    private void SecondaryRolePowerCooldownTimerExpired()
    {
        try
        {
            SecondaryRolePowerCooldownTimer = TickTimer.None;

            if (!Runner.IsServer)
            {
                return;
            }

            if (PlayerController.IsDead)
            {
                return;
            }

            GameState.EGameState gameState = GameManager.LocalGameState;
            if (gameState == GameState.EGameState.None ||
                gameState == GameState.EGameState.InLobby ||
                gameState == GameState.EGameState.OutroWitchesWin)
            {
                return;
            }

            // The sixteen roles listed gain one first-power use. Carabineer reloads its gun
            // instead. Any other role only has its timer cleared.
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
                    SecondaryRoleFirstRemainingUses++;
                    break;
                case PlayerSecondaryRole.BothCarabineer:
                    PlayerController.IsGunLoaded = true;
                    break;
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"SecondaryRolePowerCooldownTimerExpired error: {ex}");
        }
    }

    /// <summary>
    /// Sets up the per-player minimap marker on every peer. Only the peer with input authority
    /// reports its mod version.
    /// </summary>
    public override void Spawned()
    {
        base.Spawned();
        try
        {
            if (HasInputAuthority)
            {
                if (Runner.IsServer)
                {
                    // The invariant culture parses "0.362" with a dot decimal separator, whatever
                    // the machine's locale. The host writes ModVersion directly, while a client
                    // sends it to the server through Rpc_Set_Validation along with its Index.
                    ModVersion = float.Parse("0.362", System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                }
                else
                {
                    Rpc_Set_Validation(Runner, Index, float.Parse("0.362", System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                }
            }

            // A minimap marker is created for each PlayerCustom on each peer and bound to this
            // player through Init.
            GameObject minimapPlayerObject = Instantiate(LycansNewRoles.NewMaps.MinimapPlayerComponent.MinimapPlayerPrefab);
            MinimapObject = minimapPlayerObject.GetComponent<LycansNewRoles.NewMaps.MinimapPlayerComponent>();
            MinimapObject.gameObject.SetActive(true);
            MinimapObject.Init(this);

            LycansUtility.DebugLog("BUG2 spawned PlayerCustom with ref " + Ref.ToString() + " and index " + Index.ToString());
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"PlayerCustom Spawned error: {ex}");
        }
    }

    /// <summary>
    /// Removes the minimap marker that Spawned created. If this player is a Kidnapper, it also
    /// clears the Kidnapped flag.
    /// </summary>
    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        base.Despawned(runner, hasState);
        try
        {
            if (MinimapObject != null)
            {
                Destroy(MinimapObject.gameObject);
            }

            // unset kidnapped players
            if (NewPrimaryRole == PlayerNewPrimaryRole.Kidnapper)
            {
                // Every player whose Kidnapped flag is set is released, not only players linked to
                // this kidnapper.
                foreach (PlayerCustom player in PlayerCustomRegistry.Where(o => o.Kidnapped))
                {
                    player.Kidnapped = false;
                }
            }

            LycansUtility.DebugLog("BUG2 despawned PlayerCustom with ref " + Ref.ToString() + " and index " + Index.ToString());
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"PlayerCustom Despawned error: {ex}");
        }
    }

    /// <summary>
    /// Only the server acts. It stores the reported version on the player at playerIndex, updates
    /// the installation panel, and sends refreshed options to the clients.
    /// </summary>
    [Rpc]
    public static void Rpc_Set_Validation(NetworkRunner runner, int playerIndex, float version)
    {
        try
        {
            if (runner.IsServer)
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
                player.ModVersion = version;
                // Mod Version installed to synchronize between clients
                UIManager.ModInstallationPanel.AddOrUpdatePlayer(player.Ref);
                UIOptionsDisplayPanel.SendRefreshToClients();
            }
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"Rpc_Set_Validation error: {ex}");
        }
    }
}
