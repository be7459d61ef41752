/*
 * Holds per-player game logic for a Fusion networked behaviour: it clamps health gains, hands out
 * potions and gadgets, clears all round state and refreshes visuals, pets and sounds. Private
 * fields of GameManager, the UI and the player controller are read and written through Harmony's
 * Traverse. Reset clears the networked fields first and then calls the visual update methods,
 * which read those fields. UpdateModelIfNeeded caches the skin and colour indices it last applied,
 * so mesh and colour work only reruns when they differ. Two static change callbacks react to
 * replicated values by refreshing colours or playing a power-ready sound.
 */
using Fusion;
using UnityEngine;
using System.Linq;
using TMPro;
using System.Collections.Generic;
using BepInEx;
using System;
using Object = UnityEngine.Object;
using LycansNewRoles.NewItems;
using HarmonyLib;
using LycansNewRoles.NewItems.Accessories;
using UnityEngine.Scripting;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Adds to Hunger, which this method treats as health, capped at GameManager.MaxHunger;
        /// with a max of 100, Hunger 90 and amount 20 the result is 100, not 110. A negative amount
        /// is not floored here.
        /// </summary>
        public void IncreaseHealth(float amount)
        {
            // && binds tighter than ||, so this returns when the player is dying, or when they are
            // a Lover whose base PlayerRole is still None.
            if (Dying || NewPrimaryRole == PlayerNewPrimaryRole.Lover && PlayerController.Role == PlayerController.PlayerRole.None)
                return;
            
            PlayerController.Hunger = Mathf.Min(GameManager.Instance.MaxHunger, PlayerController.Hunger + amount);
        }

        /// <summary>
        /// True in three cases: the local player is dead and spectating this player, the local
        /// player is alive and is this player, or the local player is kidnapped and this player is
        /// the Kidnapper.
        /// </summary>
        public bool IsCurrentlyPlayedOrObserved => 
            PlayerController.Local.IsDead && PlayerController.Local.LocalCameraHandler.PovPlayer.Ref == Ref
            || !PlayerController.Local.IsDead && PlayerController.Local.Ref == Ref 
            || Local.Kidnapped && NewPrimaryRole == PlayerNewPrimaryRole.Kidnapper;

        /// <summary>
        /// The Cultist check only counts while CultistManager reports the cultist as active.
        /// </summary>
        public bool IsOutOfTheWorld => Possessed || Kidnapped || CultistManager.Instance.CultistActive && NewPrimaryRole == PlayerNewPrimaryRole.Cultist;

        /// <summary>
        /// A living, free local player only flags its own role description for refresh. A dead or
        /// kidnapped local player instead refreshes the spectated name and role, but only if this
        /// player is the current camera target.
        /// </summary>
        public void UpdateDescriptionStatusIfNeeded()
        {
            if (!PlayerController.Local.IsDead && !Local.Kidnapped)
            {
                if (PlayerController.Local.Ref == Ref)
                {
                    ShowRoleDescriptionPatch.NeedsUpdate = true;
                }
            }
            else if (PlayerController.Local.LocalCameraHandler.PovPlayer.Ref == Ref)
            {
                GameUI gameUI = GameManager.Instance.gameUI;
                NetworkPlayerData playerData = PlayerController.Local.LocalCameraHandler.PovPlayer.PlayerData;
                gameUI.UpdateSpectatedUsername(playerData.Username.ToString(), PlayerController.Local.LocalCameraHandler.PovPlayer.Role);
            }
        }

        /// <summary>
        /// Picks between a potion and a gadget on a coin flip, spawns it at the origin and claims
        /// it for this player. Any exception in selection or spawning is caught below and only
        /// logged.
        /// </summary>
        public void GiveRandomItem()
        {
            try
            {
                // The held item is destroyed first unless the player wears a backpack whose
                // ItemInside is null; in that case the current item is kept.
                if (PlayerController.Item != null && (!(Accessory is AccessoryBackpack) || (Accessory as AccessoryBackpack).ItemInside != null)) 
                {
                    ItemCustom.DisableInventorScrap(PlayerController.Item);
                    PlayerController.Item.DestroyItem();
                }
                // UnityEngine.Random.value lies in [0, 1], so about half the calls take the potion
                // branch.
                if (UnityEngine.Random.value > 0.5f)
                {
                    // Both the prefab and the effect list are private GameManager fields read by
                    // reflection; an empty effect list ends the method with no item given.
                    var prefab = Traverse.Create(GameManager.Instance).Field<Potion>("potionPrefab").Value;
                    var allEffects = Traverse.Create(GameManager.Instance).Field<List<Effect>>("_potionEffects").Value;
                    if (allEffects.Count == 0) return;
                    var randomEffect = allEffects.Select(e => e).ToList().Grab(1).First();
                    // The index passed on is that of the first effect with the same runtime type
                    // as the chosen one. With effects [A, B, A2] where A2 shares A's type,
                    // choosing A2 still yields index 0.
                    var localEffect = allEffects.First(o => o.GetType() == randomEffect!.GetType());
                    var localEffectIndex = allEffects.IndexOf(localEffect);

                    if (randomEffect != null)
                    {
                        // Fusion runs the beforeSpawned callback before the object finishes
                        // spawning, so the potion's effect is set through Init before it is
                        // claimed.
                        var spawnedItem = Runner.Spawn(prefab, Vector3.zero, Quaternion.identity, onBeforeSpawned: (runner, no) =>
                        {
                            no.GetComponent<Potion>().Init(localEffectIndex, EffectManager.GetEffectIndex(randomEffect));
                        });

                        // The RPC hands the spawned item to this player's PlayerRef.
                        spawnedItem.Rpc_ClaimItem(Ref);
                    }
                }
                else
                {
                    var itemPrefabs = Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value;
                    // Only prefabs whose translate key is enabled in the gadget availability
                    // config are considered.
                    var items = itemPrefabs.Where(o => Plugin.CustomConfig.GadgetsAvailability[o.ItemToTranslateKey()]).ToList();
                    if (items.Count == 0) return;
                    // Restricted to ten gadget types. If no enabled prefab matches, First throws
                    // and the catch logs it.
                    var randomItem = items.Where(o => o is LockItem || o is TrapItem || o is SmokeItem || o is SpyglassItem || o is MagicScrollItem || o is PhasingDiamondItem || o is GrenadeItem || o is SleepingGasItem || o is MolotovItem || o is RadarItem).ToList().Grab(1).First();
                    var spawnedItem = ItemUtility.SpawnItem(randomItem, Vector3.zero, Quaternion.identity, Runner);
                    spawnedItem.Rpc_ClaimItem(Ref);
                }

            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("GiveRandomItem error: " + e);
            }
        }

        /// <summary>
        /// Same flow as the gadget branch above, limited to smoke, grenade, sleeping gas and
        /// phasing diamond. It never destroys the current item first.
        /// </summary>
        public void GiveScientistGadget()
        {
            try
            {
                var itemPrefabs = Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value;
                var items = itemPrefabs.Where(o => Plugin.CustomConfig.GadgetsAvailability[o.ItemToTranslateKey()]).ToList();
                if (items.Count == 0) return;
                var randomItem = items.Where(o => o is SmokeItem || o is GrenadeItem || o is SleepingGasItem || o is PhasingDiamondItem).ToList().Grab(1).First();
                var spawnedItem = ItemUtility.SpawnItem(randomItem, Vector3.zero, Quaternion.identity, Runner);
                spawnedItem.Rpc_ClaimItem(Ref);
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("GiveScientistGadget error: " + e);
            }
        }

        /// <summary>
        /// Binds this behaviour to its owning player and a byte slot index.
        /// </summary>
        public void Server_Init(PlayerRef pRef, byte index)
        {
            Ref = pRef;
            Index = index;
        }

        /// <summary>
        /// Returns every role, status, timer and counter to its neutral value, then rebuilds
        /// visuals from the cleared state. The visual calls at the end must stay after the field
        /// resets, because they read Petrified, the roles, the accessory and similar fields.
        /// </summary>
        public void Reset()
        {
            PrimaryRoleTargetRef = PlayerRef.None;
            SecondaryRoleTargetRef = PlayerRef.None;
            RoleDeathUniqueBool = false;
            // Use counts restart at one rather than zero.
            PrimaryRolePowerRemainingUses = 1;
            SecondaryRoleFirstRemainingUses = 1;
            PrimaryRolePowerCooldownTimer = TickTimer.None;
            SecondaryRolePowerCooldownTimer = TickTimer.None;
            SoloRoleObjectiveCount = 0;
            Disappeared = false;
            PoliticianVictimAlltime = false;
            StarvationDormant = false;
            StarvationActive = false;
            IllusionTarget = PlayerRef.None;
            ResurrectedByNecromancer = false;
            CurseDormant = false;
            CurseTimer = TickTimer.None;
            SecondaryRolePowerActive = false;
            SecondaryRoleTeleportData = NetworkTeleportData.None;
            NewPrimaryRoleUniqueBool = false;
            SabotageTimer = TickTimer.None;
            QuickSabotaging = false;
            SubtleSabotaging = false;
            PrimaryRoleActionTimer = TickTimer.None;
            SecondaryRoleActionTimer = TickTimer.None;
            TrapDisarmTimer = TickTimer.None;
            Petrified = false;
            Exorciser = PlayerRef.None;
            Exorcised = false;
            SurvivalistSaveTimer = TickTimer.None;
            SurvivalistSaveTargetPlayerRef = PlayerRef.None;
            SurvivalistBuff = false;
            Vampire = false;
            ProtectedPriest = false;
            Dying = false;
            Scavenged = false;
            BombDormant = false;
            BombActive = false;
            Panic = false;
            Fleeing = false;
            Downed = false;
            Predator = false;
            Empowered = false;
            Portal = false;
            BombTimer = TickTimer.None;
            BeastMark = false;
            Asleep = false;
            Isolation = false;
            PrimaryRolePowerCurrentMaterials = 0;
            DeceiverTrickAllTime = false;
            DeceiverTrickThisMeeting = false;
            // The collections are cleared in place rather than replaced, so they keep the same
            // instances.
            PrimaryRolePowerPlayersList.Clear();
            IsImitator = false;
            ImitatorChoicesForToday.Clear();
            CurrentMerchantOffers.Clear();
            DetectiveIntelList.Clear();
            MercenaryTargetsAlreadyHit.Clear();
            IsWolfPup = false;
            MayorVoteTarget = PlayerRef.None;
            PlacedSleepingGas = null;
            DiedFromNotBeingSaved = false;
            Banished = false;
            Burning = false;
            GainEmpoweredOnEachTransformation = false;
            SleepStacks = 0;
            LootCorpseTimer = TickTimer.None;
            LootCorpseTarget = PlayerRef.None;
            PurifierBurn = false;
            Detected = false;
            Kidnapped = false;
            CapturedByCultist = false;
            Hidden = false;
            Parasite = false;
            Immune = false;
            AlreadyAngeledToday = false;
            LootCollectedTodayDuringDay = 0;
            MoleWarningIssued = false;
            SoloRoleHalfDayProgress = 0f;
            SpellstormSecondsWithoutEffect = 0;
            Jump = false;
            Strengthened = false;
            HasZombieColor = false;
            InventorDeviceRef = PlayerRef.None;
            BombGiverRef = PlayerRef.None;
            TransformationTimer.Reset();
            AskForSpeechTimer.Reset();
            AskForSpeechUsedThisMeeting = false;
            Tracked = false;
            HasSpecialSkinColor = false;
            WolfDaysWithoutTransformation = 0;
            ForcedTransformation = false;
            // Roles are cleared last among the fields; the helpers below then see a roleless
            // player.
            NewPrimaryRole = PlayerNewPrimaryRole.None;
            SecondaryRole = PlayerSecondaryRole.None;
            PrimaryRolePower = PlayerPrimaryRolePower.None;

            // Clears the Dead animator flag so a player killed last round stands again.
            PlayerController.UpdateAnimation(Animator.StringToHash("Dead"), false);
            PlayerController.UpdateModel(false);
            PlayerController.GetComponent<PlayerResurrectedComponent>().UpdateState();
            PlayerController.GetComponent<PlayerSpotterLightComponent>().UpdateState();
            UpdateTargetArrowComponent();
            // Only the networked object is despawned; the AstralSpirit reference itself is not
            // reset here.
            if (AstralSpirit != null)
            {
                Runner.Despawn(AstralSpirit.GetComponent<NetworkObject>());
            }
            // The empty list clears any player-specific colour highlighting, done only when the
            // local client plays or watches this player.
            if (IsCurrentlyPlayedOrObserved)
            {
                UpdatePlayersWithSpecificColor(new List<PlayerRef>());
            }
            // The accessory is destroyed and the reference nulled, so later checks such as the
            // backpack test in GiveRandomItem see no accessory.
            if (Accessory != null)
            {
                Accessory.DestroyItem();
                Accessory = null;
            }
            UpdateModelIfNeeded();
            UpdateVisibility();
            UpdateScaleAndPitch();
        }
        /// <summary>
        /// Sets the controller's gravity to -40 scaled by the map's multiplier; a multiplier of 0.5
        /// gives -20, and 1 gives -40.
        /// </summary>
        public void ResetGravity()
        {
            Traverse.Create(PlayerController.CharacterMovementHandler).Field<NetworkCharacterControllerPrototypeCustom>("_networkCharacterControllerPrototypeCustom").Value.gravity = -40 * BalancingValues.GravityMultiplier(GameManager.Instance.MapID);
        }

        /// <summary>
        /// Fusion invokes this when ColorIndex replicates, and [Preserve] keeps Unity's code
        /// stripping from removing it. The catch keeps one failing refresh from propagating.
        /// </summary>
        [Preserve]
        public static void ColorIndexChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom playerCustom = changed.Behaviour;
                playerCustom.UpdateDisplayColor();
                playerCustom.UpdateModelIfNeeded();
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("ColorIndexChanged error: " + e);
            }
        }

        /// <summary>
        /// Recolours this player's border in the private UI display map; a player with no entry in
        /// that map is skipped.
        /// </summary>
        public void UpdateDisplayColor()
        {
            PlayerController pController = PlayerController;
            Dictionary<PlayerRef, PlayerDisplay> dictionary = Traverse.Create(GameManager.Instance.gameUI).Field<Dictionary<PlayerRef, PlayerDisplay>>("_playerDisplays").Value;
            if (dictionary.ContainsKey(pController.Ref))
            {
                PlayerDisplay display = dictionary[pController.Ref];
                Traverse.Create(display).Field<UnityEngine.UI.Image>("borderColor").Value.color = ColorManager.GetColor(ColorIndex);
            }
        }

        /// <summary>
        /// The input-authority client saves PetIndex as its favourite. Only the server despawns the
        /// old pet and spawns the new one.
        /// </summary>
        public void UpdatePet()
        {
            if (PlayerController.HasInputAuthority)
            {
                PlayerPrefs.SetInt("FavoritePet", PetIndex);
            }
            if (Runner.IsServer)
            {
                if (CurrentPet != null)
                {
                    Runner.Despawn(CurrentPet.GetComponent<NetworkObject>());
                }
                // PetIndex is 1-based, and 0 means no pet; PetIndex 3 loads PetNames[2]. An index
                // past the list length is logged and leaves the player with no pet, since the old
                // one is already gone.
                if (PetIndex > 0)
                {
                    if (PetIndex > Plugin.PetNames.Count)
                    {
                        Plugin.Logger.LogError("Player " + PlayerController.PlayerData.Username + " has incorrect pet!");
                        return;
                    }
                    // The pet spawns 0.8 units behind the player, and its position is set again
                    // after spawning.
                    var pos = PlayerController.transform.position - PlayerController.transform.forward * 0.8f;
                    var prefab = NetworkObjectService.Instance.GetNetworkObject(Plugin.PetNames[PetIndex - 1]);
                    var spawnedPet = Runner.Spawn(prefab, pos, Quaternion.identity);
                    spawnedPet.GetComponent<PlayerPetComponent>().Init(Ref, PetIndex);
                    spawnedPet.transform.position = pos;
                    CurrentPet = spawnedPet.GetComponent<PlayerPetComponent>();
                }
            }
        }

        /// <summary>
        /// Works in two stages: a mesh swap when the shown skin index changes, then a colour
        /// refresh when any colour input changes. The passed shader type persists in
        /// CurrentShaderType for later calls made without one.
        /// </summary>
        public void UpdateModelIfNeeded(ShaderType? shaderType = null)
        {
            if (shaderType.HasValue)
            {
                CurrentShaderType = shaderType.Value;
            }
            // The look shown comes from the PlayerCustom returned here, which may be another
            // player's, while the results are cached on this one.
            PlayerCustom playerCustom = PlayerVisualToShowForPovPlayer();
            // Camouflage forces skin 0 regardless of the shown player's skin.
            int skinIndex = CurrentShaderType == ShaderType.Camouflage ? 0 : playerCustom.SkinIndex;
            if (skinIndex != CurrentSkinIndex)
            {
                SkinnedMeshRenderer currentRenderer = Traverse.Create(PlayerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value;
                var newRenderer = LycansUtility.UpdateVillagerSkin(currentRenderer, skinIndex, PlayerController);
                CurrentSkinIndex = skinIndex;
                LycansUtility.UpdateVillagerSkinColor(newRenderer, skinIndex, playerCustom.SkinColorIndex, playerCustom.ColorIndex, this);
                CurrentSkinColorIndex = playerCustom.SkinColorIndex;
                CurrentColorIndex = playerCustom.ColorIndex;
                UpdateModelCustom();
                // Third-person models are hidden for the player the local client plays or watches,
                // unless the preview camera is active.
                PlayerController.ShowThirdPersonModels(!IsCurrentlyPlayedOrObserved || GameManager.Instance.previewCamera.IsPreviewCameraActive);
            }
            // Petrified, zombie colour and poison all count as a special colour, and toggling any
            // of them forces a recolour.
            bool specialSkinColor = Petrified || HasZombieColor || Poison;
            // A recolour also runs when no colour has been cached yet, when either index differs,
            // or every 100 ms of FlashingTimer, which is then reset below.
            if (!CurrentSkinColorIndex.HasValue || !CurrentColorIndex.HasValue || playerCustom.SkinColorIndex != CurrentSkinColorIndex || playerCustom.ColorIndex != CurrentColorIndex || FlashingTimer.ElapsedMilliseconds >= 100 || specialSkinColor != HasSpecialSkinColor)
            {
                LycansUtility.UpdateVillagerSkinColor(Traverse.Create(PlayerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value, skinIndex, playerCustom.SkinColorIndex, playerCustom.ColorIndex, this);
                CurrentSkinColorIndex = playerCustom.SkinColorIndex;
                CurrentColorIndex = playerCustom.ColorIndex;
                FlashingTimer.Reset();
                HasSpecialSkinColor = specialSkinColor;
            }
        }
        
        /// <summary>
        /// Runs when PrimaryRolePowerRemainingUses replicates; it refreshes the description and
        /// plays a cue while uses remain.
        /// </summary>
        [Preserve]
        public static void PrimaryRolePowerRemainingUsesChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom playerCustom = changed.Behaviour;
                PlayerController pController = playerCustom.PlayerController;
                if (playerCustom.IsCurrentlyPlayedOrObserved)
                {
                    playerCustom.UpdateDescriptionStatusIfNeeded();
                    // For the played or observed player, the cue plays only in the Game or
                    // Night states. Scientist and Beast are matched on the primary role, and
                    // the list below on the role power.
                    switch (playerCustom.NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.Scientist:
                        case PlayerNewPrimaryRole.Beast:
                            if (playerCustom.PrimaryRolePowerRemainingUses > 0 && (GameManager.LocalGameState == GameState.EGameState.InGame || GameManager.LocalGameState == GameState.EGameState.Night))
                            {
                                AudioManager.Play("PowerAvailable", AudioManager.MixerTarget.Sfx, 0.35f);
                            }
                            break;
                    }
                    switch (playerCustom.PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Deceiver:
                        case PlayerPrimaryRolePower.Warlock:
                        case PlayerPrimaryRolePower.Bomber:
                        case PlayerPrimaryRolePower.Ritualist:
                        case PlayerPrimaryRolePower.Fartmaster:
                        case PlayerPrimaryRolePower.Exorcist:
                        case PlayerPrimaryRolePower.Survivalist:
                        case PlayerPrimaryRolePower.Priest:
                        case PlayerPrimaryRolePower.Scout:
                        case PlayerPrimaryRolePower.Runemaster:
                            if (playerCustom.PrimaryRolePowerRemainingUses > 0 && (GameManager.LocalGameState == GameState.EGameState.InGame || GameManager.LocalGameState == GameState.EGameState.Night))
                            {
                                AudioManager.Play("PowerAvailable", AudioManager.MixerTarget.Sfx, 0.35f);
                            }
                            break;
                    }
                }
                // The Angel cue plays only for the local player's own behaviour and has no
                // game-state check.
                if (Local.Ref == playerCustom.Ref)
                {
                    if (playerCustom.PrimaryRolePower == PlayerPrimaryRolePower.Angel && playerCustom.PrimaryRolePowerRemainingUses > 0)
                    {
                        AudioManager.Play("PowerAvailable", AudioManager.MixerTarget.Sfx, 0.35f);
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("PrimaryRolePowerRemainingUsesChanged error: " + e);
            }
        }

        /// <summary>
        /// Gains are capped at RequiredMaterials times MaximumMaterialsPercentage, rounded. With 10
        /// and 1.5 the cap is 15, so 13 plus 5 gives 15.
        /// </summary>
        public void AddMaterials(int amount)
        {
            if (amount > 0)
            {
                int maxMaterial = Mathf.RoundToInt(PowerMaterialsInfo.RequiredMaterials * PowerMaterialsInfo.MaximumMaterialsPercentage);
                // A count already at or above the cap is left untouched rather than lowered.
                if (PrimaryRolePowerCurrentMaterials < maxMaterial)
                {
                    PrimaryRolePowerCurrentMaterials = Math.Min(PrimaryRolePowerCurrentMaterials + amount, maxMaterial);
                }
            }
            else
            {
                // Zero or negative amounts land here; the count is floored at 0, so 3 minus 5
                // gives 0.
                PrimaryRolePowerCurrentMaterials = Math.Max(0, PrimaryRolePowerCurrentMaterials + amount);
            }
        }

        /// <summary>
        /// Subtracts one full power cost with no floor, so callers are expected to hold at least
        /// RequiredMaterials first.
        /// </summary>
        public void ReduceMaterialAfterPowerUse()
        {
            this.PrimaryRolePowerCurrentMaterials -= PowerMaterialsInfo.RequiredMaterials;
        }
    }
}
