/*
 * Holds per-player game logic for a networked player extension: healing through the hunger value,
 * deciding whether the local view shows this player, granting random potions or gadgets, resetting
 * all role state, and refreshing visuals such as the border color, pet and skin when networked
 * values change. Items and pets are created by spawning networked prefabs on the runner and then
 * handing ownership to this player's Ref. Several helpers read private fields of the game's
 * managers and controller through Harmony's Traverse reflection. Reset clears every field first
 * and only then calls the visual refresh methods, so they read the cleared state. The static
 * change callbacks marked Preserve log any exception instead of letting it escape.
 */
using HarmonyLib;
using Fusion;
using LycansNewRoles.NewItems;
using LycansNewRoles.NewItems.Accessories;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Scripting;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        #region Network

        /// <summary>
        /// Health is stored as PlayerController.Hunger: the amount is added and capped at
        /// GameManager.MaxHunger, so Hunger 90 plus 20 with a max of 100 gives 100. Nothing happens
        /// while Dying, or for a Lover whose base Role is still the default value.
        /// </summary>
        public void IncreaseHealth(float amount)
        {
            if (Dying || (NewPrimaryRole == PlayerNewPrimaryRole.Lover && PlayerController.Role == default(PlayerController.PlayerRole)))
                return;

            PlayerController.Hunger = Mathf.Min(GameManager.Instance.MaxHunger, PlayerController.Hunger + amount);
        }

        /// <summary>
        /// True in three cases: the local player is alive and is this player; the local player is
        /// dead and spectating this player; or the local player is kidnapped and this player is the
        /// Kidnapper.
        /// </summary>
        public bool IsCurrentlyPlayedOrObserved
        {
            get
            {
                return (!PlayerController.Local.IsDead && PlayerController.Local.Ref == Ref) || (PlayerController.Local.IsDead && PlayerController.Local.LocalCameraHandler.PovPlayer.Ref == Ref) || (Local.Kidnapped && NewPrimaryRole == PlayerNewPrimaryRole.Kidnapper);
            }
        }

        /// <summary>
        /// True while possessed or kidnapped, or while this player is a Cultist and the
        /// CultistManager reports the cultist as active.
        /// </summary>
        public bool IsOutOfTheWorld
        {
            get
            {
                return Possessed || Kidnapped || (CultistManager.Instance.CultistActive && NewPrimaryRole == PlayerNewPrimaryRole.Cultist);
            }
        }

        /// <summary>
        /// An alive, non-kidnapped local player only flags the role description for a refresh, and
        /// only when this is the local player. Otherwise, whether dead or kidnapped, the local
        /// player gets the spectated name and role refreshed, but only when this player is the
        /// camera's POV player.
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
            else
            {
                if (PlayerController.Local.LocalCameraHandler.PovPlayer.Ref == Ref)
                {
                    GameUI gameUI = GameManager.Instance.gameUI;
                    NetworkPlayerData netData = PlayerController.Local.LocalCameraHandler.PovPlayer.PlayerData;
                    gameUI.UpdateSpectatedUsername(netData.Username.ToString(), PlayerController.Local.LocalCameraHandler.PovPlayer.Role);
                }
            }
        }

        /// <summary>
        /// The held item is destroyed first, unless a backpack accessory is worn with nothing
        /// inside it, in which case the held item is kept. A coin flip then chooses between a
        /// potion and a gadget.
        /// </summary>
        public void GiveRandomItem()
        {
            try
            {
                // Destruction happens before any lookup below, so an exception later in this
                // method still leaves the old item gone.
                if (PlayerController.Item != null &&
                    (Accessory is not AccessoryBackpack || (Accessory as AccessoryBackpack).ItemInside != null))
                {
                    ItemCustom.DisableInventorScrap(PlayerController.Item);
                    PlayerController.Item.DestroyItem();
                }

                // Random.value above 0.5 gives a potion; anything else gives a gadget.
                if (UnityEngine.Random.value > 0.5f)
                {
                    // Both the potion prefab and the effect list are private fields of
                    // GameManager, read by reflection.
                    Potion potionPrefab = Traverse.Create(GameManager.Instance).Field<Potion>("potionPrefab").Value;
                    List<Effect> potionEffects = Traverse.Create(GameManager.Instance).Field<List<Effect>>("_potionEffects").Value;

                    if (potionEffects.Count <= 0)
                        return;

                    // One effect is taken with Grab(1); the potion's first Init argument is the
                    // index of the first list entry of the same type, and its second is the
                    // effect's global index from EffectManager.
                    Effect randomEffect = potionEffects.Select(e => e).ToList().Grab(1).First();
                    Effect localEffect = potionEffects.First(o => o.GetType() == randomEffect.GetType());
                    int localEffectIndex = potionEffects.IndexOf(localEffect);

                    if (randomEffect != null)
                    {
                        // Init runs inside onBeforeSpawned, so the potion carries its effect
                        // indexes from the moment it is spawned.
                        Potion potion = Runner.Spawn(potionPrefab, Vector3.zero, Quaternion.identity, onBeforeSpawned: (runner, no) =>
                        {
                            no.GetComponent<Potion>().Init(localEffectIndex, EffectManager.GetEffectIndex(randomEffect));
                        });

                        // Claiming with this player's Ref hands the spawned potion to this player.
                        potion.Rpc_ClaimItem(Ref);
                    }
                }
                else
                {
                    Item[] spawnableItemPrefabs = Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value;

                    // Only prefabs whose translate key is switched on in the config's
                    // GadgetsAvailability map are kept; a key missing from that map throws and is
                    // logged by the catch.
                    List<Item> gadgets = spawnableItemPrefabs.Where(o => Plugin.CustomConfig.GadgetsAvailability[ItemUtility.ItemToTranslateKey(o)]).ToList();

                    // If all gadgets are disabled, skip.
                    if (gadgets.Count <= 0)
                        return;

                    // Restricts the choice to these ten gadget types. If none of the enabled
                    // prefabs is one of them, First throws and the catch below logs the error.
                    Item randomItem = gadgets.Where(o => o is LockItem || o is TrapItem || o is SmokeItem || o is SpyglassItem
                            || o is MagicScrollItem || o is PhasingDiamondItem || o is GrenadeItem || o is SleepingGasItem
                            || o is MolotovItem
                            || o is RadarItem
                            )
                        .ToList()
                        .Grab(1)
                        .First();

                    Item item = ItemUtility.SpawnItem(randomItem, Vector3.zero, Quaternion.identity, Runner);
                    item.Rpc_ClaimItem(Ref);
                }
            }
            catch (Exception e)
            {
                // Errors are logged rather than thrown, so a failed grant gives the player nothing
                // new.
                Plugin.Logger.LogError("GiveRandomItem error: " + e);
            }
        }

        /// <summary>
        /// Uses the same availability filter as the gadget branch of GiveRandomItem, but picks only
        /// from smoke, grenade, sleeping gas and phasing diamond. It does not remove a held item
        /// first.
        /// </summary>
        public void GiveScientistGadget()
        {
            try
            {
                Item[] spawnableItemPrefabs = Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value;

                List<Item> gadgets = spawnableItemPrefabs.Where(o => Plugin.CustomConfig.GadgetsAvailability[ItemUtility.ItemToTranslateKey(o)]).ToList();

                // If all gadgets are disabled, skip.
                if (gadgets.Count <= 0)
                    return;

                Item randomItem = gadgets.Where(o => o is SmokeItem || o is GrenadeItem || o is SleepingGasItem || o is PhasingDiamondItem)
                    .ToList()
                    .Grab(1)
                    .First();

                Item item = ItemUtility.SpawnItem(randomItem, Vector3.zero, Quaternion.identity, Runner);
                item.Rpc_ClaimItem(Ref);
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("GiveScientistGadget error: " + e);
            }
        }

        /// <summary>
        /// Stores the player reference and the byte slot index handed over by the server.
        /// </summary>
        public void Server_Init(PlayerRef pRef, byte index)
        {
            Ref = pRef;
            Index = index;
        }

        /// <summary>
        /// Returns every role flag, target, timer, counter and per-role list to its default, then
        /// clears the three role enums and refreshes the model, visibility and scale from that
        /// state.
        /// </summary>
        public void Reset()
        {
            PrimaryRoleTargetRef = PlayerRef.None;
            SecondaryRoleTargetRef = PlayerRef.None;

            RoleDeathUniqueBool = false; // should work for almost all roles : reset at every transformation

            // Both use counters restart at 1, not 0.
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

            // Curses
            CurseDormant = false;
            CurseTimer = TickTimer.None;

            SecondaryRolePowerActive = false;

            SecondaryRoleTeleportData = NetworkTeleportData.None;

            NewPrimaryRoleUniqueBool = false;

            // saboteur

            SabotageTimer = TickTimer.None;
            QuickSabotaging = false;
            SubtleSabotaging = false;

            PrimaryRoleActionTimer = TickTimer.None;

            SecondaryRoleActionTimer = TickTimer.None;

            TrapDisarmTimer = TickTimer.None;

            // Exorcist and necro

            Petrified = false;
            Exorciser = PlayerRef.None;
            Exorcised = false;

            // Survivalist

            SurvivalistSaveTimer = TickTimer.None;
            SurvivalistSaveTargetPlayerRef = PlayerRef.None;
            SurvivalistBuff = false;

            // Vampire

            Vampire = false;

            // Priest

            ProtectedPriest = false;

            Dying = false;
            Scavenged = false;

            // Pyro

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

            // Oracle
            PrimaryRolePowerCurrentMaterials = 0;

            // Deceiver
            DeceiverTrickAllTime = false;
            DeceiverTrickThisMeeting = false;
            // Lists are cleared in place, so the same list instances stay in use.
            PrimaryRolePowerPlayersList.Clear();

            // Imitator
            IsImitator = false;
            ImitatorChoicesForToday.Clear();

            // Merchant
            CurrentMerchantOffers.Clear();

            // Detective
            DetectiveIntelList.Clear();

            // Mercenary
            MercenaryTargetsAlreadyHit.Clear();

            // Aubergine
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
            SoloRoleHalfDayProgress = 0.0f;
            SpellstormSecondsWithoutEffect = 0;
            Jump = false;
            Strengthened = false;
            HasZombieColor = false;
            InventorDeviceRef = PlayerRef.None;
            BombGiverRef = PlayerRef.None;
            RecuperateDisabled = false;
            TransformationTimer.Reset();
            AskForSpeechActive = false;
            AskForSpeechUsedThisMeeting = false;
            Tracked = false;
            HasSpecialSkinColor = false;

            // Roles are cleared after the per-role state, just before the visual refreshes that
            // read them.
            NewPrimaryRole = PlayerNewPrimaryRole.None;
            SecondaryRole = PlayerSecondaryRole.None;
            PrimaryRolePower = PlayerPrimaryRolePower.None;

            // Clears the Dead animation flag and resets the controller model so a dead player
            // shows as alive again.
            PlayerController.UpdateAnimation(Animator.StringToHash("Dead"), false);
            PlayerController.UpdateModel(false);

            PlayerController.GetComponent<PlayerResurrectedComponent>().UpdateState();
            PlayerController.GetComponent<PlayerSpotterLightComponent>().UpdateState();

            UpdateTargetArrowComponent();

            // Any astral spirit is despawned through the network runner.
            if (AstralSpirit != null)
            {
                Runner.Despawn(AstralSpirit.GetComponent<NetworkObject>());
            }

            // An empty list clears every special player color, but only when this player is the
            // one the local view is showing.
            if (IsCurrentlyPlayedOrObserved)
            {
                UpdatePlayersWithSpecificColor(new List<PlayerRef>());
            }

            // The accessory is destroyed and its reference cleared, so later checks see no
            // accessory.
            if (Accessory != null)
            {
                Accessory.DestroyItem();
                Accessory = null;
            }

            // These run last so that they compute from the fully reset fields and roles.
            UpdateModelIfNeeded();
            UpdateVisibility();
            UpdateScaleAndPitch();
        }

        public void ResetGravity()
        {
            // Sets gravity on the private character controller to -40 times the map's multiplier;
            // a multiplier of 0.5 gives -20.
            Traverse.Create(PlayerController.CharacterMovementHandler).Field<NetworkCharacterControllerPrototypeCustom>("_networkCharacterControllerPrototypeCustom").Value.gravity = -40 * BalancingValues.GravityMultiplier(GameManager.Instance.MapID);
        }

        /// <summary>
        /// Preserve keeps this static change callback from being stripped, as it is only reached
        /// through the network change system.
        /// </summary>
        [Preserve]
        static public void ColorIndexChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                // Behaviour is the instance whose networked color index changed; both the border
                // color and the skin colors are refreshed.
                PlayerCustom player = changed.Behaviour;

                player.UpdateDisplayColor();
                player.UpdateModelIfNeeded();
            }
            catch(Exception e)
            {
                Plugin.Logger.LogError("ColorIndexChanged error: " + e);
            }
        }

        #region NetworkMethods

        /// <summary>
        /// Looks up this player's display in the game UI's private dictionary and colors its border
        /// from ColorIndex. A player with no display is skipped.
        /// </summary>
        public void UpdateDisplayColor()
        {
            PlayerController playerController = PlayerController;
            Dictionary<PlayerRef, PlayerDisplay> _playerDisplays = Traverse.Create(GameManager.Instance.gameUI).Field<Dictionary<PlayerRef, PlayerDisplay>>("_playerDisplays").Value;
            if (_playerDisplays.ContainsKey(playerController.Ref))
            {
                PlayerDisplay playerDisplay = _playerDisplays[playerController.Ref];
                Traverse.Create(playerDisplay).Field<Image>("borderColor").Value.color = ColorManager.GetColor(ColorIndex);
            }
        }

        #endregion

        /// <summary>
        /// The player with input authority saves PetIndex as their favorite pet in PlayerPrefs. The
        /// server then despawns any current pet and spawns the new one.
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

                // 0 == No pet
                if (PetIndex > 0)
                {
                    // The pet appears 0.8 units behind the player.
                    Vector3 position = PlayerController.transform.position - (PlayerController.transform.forward * 0.8f);

                    // An index past the end of PetNames is logged and the method returns, after
                    // the old pet was already despawned.
                    if (PetIndex > Plugin.PetNames.Count)
                    {
                        Plugin.Logger.LogError("Player " + PlayerController.PlayerData.Username + " has incorrect pet!");
                        return;
                    }

                    NetworkPrefabId pet = NetworkObjectService.Instance.GetNetworkObject(Plugin.PetNames[PetIndex - 1]);
                    NetworkObject networkObject = Runner.Spawn(pet, position, Quaternion.identity);
                    networkObject.GetComponent<PlayerPetComponent>().Init(Ref, PetIndex);

                    // Position is set again on the spawned object, and the pet component is kept
                    // so the next call can despawn it.
                    networkObject.transform.position = position;
                    CurrentPet = networkObject.GetComponent<PlayerPetComponent>();
                }
            }
        }

        /// <param name="shaderType">Force change the mesh renderer to change.</param>
        public void UpdateModelIfNeeded(ShaderType? shaderType = null)
        {
            // A shader type passed in replaces the stored one before any skin is chosen.
            if (shaderType != null)
            {
                CurrentShaderType = shaderType.Value;
            }

            // Looks are taken from the player returned by PlayerVisualToShowForPovPlayer, which
            // may not be this player.
            PlayerCustom playerToUse = PlayerVisualToShowForPovPlayer();

            // Camouflage always uses skin 0, whatever skin the shown player has.
            int skinIndex = CurrentShaderType == ShaderType.Camouflage ? 0 : playerToUse.SkinIndex;
            // The mesh is swapped only when the skin index changes; the renderer returned by the
            // swap is the one recolored, and the stored color indexes are updated along with it.
            if (skinIndex != CurrentSkinIndex)
            {
                SkinnedMeshRenderer renderer = Traverse.Create(PlayerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value;
                SkinnedMeshRenderer newRenderer = LycansUtility.UpdateVillagerSkin(renderer, skinIndex, PlayerController);
                CurrentSkinIndex = skinIndex;

                LycansUtility.UpdateVillagerSkinColor(newRenderer, skinIndex, playerToUse.SkinColorIndex, playerToUse.ColorIndex, this);
                CurrentSkinColorIndex = playerToUse.SkinColorIndex;
                CurrentColorIndex = playerToUse.ColorIndex;

                UpdateModelCustom();
                // Third-person models are hidden for the player the local view is showing, unless
                // the preview camera is active.
                PlayerController.ShowThirdPersonModels(!IsCurrentlyPlayedOrObserved || GameManager.Instance.previewCamera.IsPreviewCameraActive);
            }

            // Petrified, zombie and poison states each give a special skin color.
            bool hasSpecialSkinColor = Petrified || HasZombieColor || Poison;

            // Skin color update.
            if (CurrentSkinColorIndex is not null && CurrentColorIndex is not null
                && playerToUse.SkinColorIndex == (int)CurrentSkinColorIndex && playerToUse.ColorIndex == (int)CurrentColorIndex
                && FlashingTimer.ElapsedMilliseconds < 100
                && hasSpecialSkinColor == HasSpecialSkinColor)
            {
                // Nothing is recolored when both color indexes match, fewer than 100 ms have
                // passed since the last recolor, and the special color state has not changed. A
                // call 50 ms after a recolor with no changes returns here, while one at 120 ms
                // recolors. Null indexes from the first call always recolor.
                return;
            }

            LycansUtility.UpdateVillagerSkinColor
            (
               Traverse.Create(PlayerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value,
               skinIndex, playerToUse.SkinColorIndex, playerToUse.ColorIndex,
               this
            );

            CurrentSkinColorIndex = playerToUse.SkinColorIndex;
            CurrentColorIndex = playerToUse.ColorIndex;
            // Restarting the timer starts a new 100 ms window.
            FlashingTimer.Reset();
            HasSpecialSkinColor = hasSpecialSkinColor;
        }

        /// <summary>
        /// For the player the local view is showing, this refreshes the description and plays the
        /// PowerAvailable sound at 0.35 volume when uses are above zero during Play or Night. Only
        /// the listed roles and powers play the sound.
        /// </summary>
        [Preserve]
        static public void PrimaryRolePowerRemainingUsesChanged(Changed<PlayerCustom> changed)
        {
            try
            {
                PlayerCustom player = changed.Behaviour;
                PlayerController playerController = player.PlayerController;

                if (player.IsCurrentlyPlayedOrObserved)
                {
                    player.UpdateDescriptionStatusIfNeeded();

                    switch (player.NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.Scientist:
                        case PlayerNewPrimaryRole.Beast:
                            if (player.PrimaryRolePowerRemainingUses > 0 && (GameManager.LocalGameState == GameState.EGameState.Play || GameManager.LocalGameState == GameState.EGameState.Night))
                            {
                                AudioManager.Play("PowerAvailable", AudioManager.MixerTarget.Master, 0.35f);
                            }
                            break;
                    }

                    switch (player.PrimaryRolePower)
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
                            if (player.PrimaryRolePowerRemainingUses > 0 && (GameManager.LocalGameState == GameState.EGameState.Play || GameManager.LocalGameState == GameState.EGameState.Night))
                            {
                                AudioManager.Play("PowerAvailable", AudioManager.MixerTarget.Master, 0.35f);
                            }
                            break;
                        // These powers play no sound when their use count changes.
                        case PlayerPrimaryRolePower.Saboteur:
                            break;
                        case PlayerPrimaryRolePower.Possessor:
                            break;
                        case PlayerPrimaryRolePower.Predator:
                            break;
                        case PlayerPrimaryRolePower.Sneak:
                            break;
                        case PlayerPrimaryRolePower.Host:
                            break;
                        case PlayerPrimaryRolePower.Acrobat:
                            break;
                        case PlayerPrimaryRolePower.Tracker:
                            break;
                        case PlayerPrimaryRolePower.Investigator:
                            break;
                    }
                }

                // The Angel sound depends only on being the local player with uses left; it is not
                // tied to the viewed player or the game state.
                if (Local.Ref == player.Ref && player.PrimaryRolePower == PlayerPrimaryRolePower.Angel && player.PrimaryRolePowerRemainingUses > 0)
                {
                    AudioManager.Play("PowerAvailable", AudioManager.MixerTarget.Master, 0.35f);
                }
            }
            catch(Exception e)
            {
                Plugin.Logger.LogError("PrimaryRolePowerRemainingUsesChanged error: " + e);
            }
        }

        /// <summary>
        /// Negative value to reduce material.<br/>
        /// Automatically set to not exceed the maximum materials allowed to gain.<br/>
        /// Sets to zero if exceed the minimum materials allowed to reduce.
        /// </summary>
        public void AddMaterials(int amount)
        {
            // A positive amount is capped at round(RequiredMaterials ×
            // MaximumMaterialsPercentage): with 10 and 1.5 the cap is 15, so 12 + 5 gives 15, and
            // at 15 or above the value is left unchanged. A zero or negative amount uses the floor
            // branch: 3 + (-5) gives 0.
            if (amount > 0)
            {
                int maximumMaterialsAllowed = Mathf.RoundToInt(PowerMaterialsInfo.RequiredMaterials * PowerMaterialsInfo.MaximumMaterialsPercentage);

                // Prevent gaining more materials once it reached the maximum allowed.
                if (PrimaryRolePowerCurrentMaterials < maximumMaterialsAllowed)
                {
                    PrimaryRolePowerCurrentMaterials = Math.Min(PrimaryRolePowerCurrentMaterials + amount, maximumMaterialsAllowed);
                }
            }
            else
            {
                PrimaryRolePowerCurrentMaterials = Math.Max(0, PrimaryRolePowerCurrentMaterials + amount);
            }
        }

        /// <summary>
        /// Reduce player's materials count using <see cref="PowerMaterialsInfo.RequiredMaterials"/>
        /// </summary>
        public void ReduceMaterialAfterPowerUse()
        {
            // There is no floor here: 15 - 10 leaves 5, and a count below RequiredMaterials goes
            // negative.
            PrimaryRolePowerCurrentMaterials -= PowerMaterialsInfo.RequiredMaterials;
        }

        #endregion
    }
}
