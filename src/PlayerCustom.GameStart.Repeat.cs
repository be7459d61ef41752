/*
 * Sets up a player's role-specific state and starting gear for a networked game, and recomputes
 * what the local view shows. GiveSecondaryRole runs when a secondary role is assigned and sets
 * first-use counters and role data; InitForGameStart then applies timers, materials, objectives
 * and spawned items for the primary role, new primary role, power and secondary role. The cooldown
 * properties read this same state (SecondaryRole, SecondaryRoleUniqueInt, Accessory,
 * PrimaryRolePower) and feed TickTimer creation. InitStats records the resulting role names in the
 * session stats, and UpdateVisibility decides per frame whether this player and its spirit are
 * drawn for the camera's point-of-view player.
 */
using BepInEx.Logging;
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewEffects;
using LycansNewRoles.NewItems;
using LycansNewRoles.NewItems.Accessories;
using LycansNewRoles.PowerObjects;
using LycansNewRoles.Stats;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Stores the role, grants one first use to the listed roles and zero to the rest, then
        /// applies role-specific setup. Only the BlueMage, Tinkerer, Carabineer and Imitator
        /// branches go beyond the first-use count.
        /// </summary>
        public void GiveSecondaryRole(PlayerSecondaryRole role)
        {
            SecondaryRole = role;
            switch (role)
            {
                case PlayerSecondaryRole.BothAlcoholic:
                case PlayerSecondaryRole.BothSprinter:
                case PlayerSecondaryRole.BothInfected:
                case PlayerSecondaryRole.BothTeleporter:
                case PlayerSecondaryRole.BothEngineer:
                case PlayerSecondaryRole.BothPolitician:
                case PlayerSecondaryRole.BothMetabolic:
                case PlayerSecondaryRole.BothIllusionist:
                case PlayerSecondaryRole.BothGambler:
                case PlayerSecondaryRole.BothMedium:
                case PlayerSecondaryRole.BothAstral:
                case PlayerSecondaryRole.BothScavenger:
                case PlayerSecondaryRole.BothBlueMage:
                case PlayerSecondaryRole.BothActor:
                case PlayerSecondaryRole.BothScribe:
                case PlayerSecondaryRole.BothForger:
                case PlayerSecondaryRole.BothTinkerer:
                    SecondaryRoleFirstRemainingUses = 1;
                    break;
                default:
                    SecondaryRoleFirstRemainingUses = 0;
                    break;
            }

            if (role == PlayerSecondaryRole.BothBlueMage)
            {
                // Picks one effect from the six allowed types through Grab(1). First throws if
                // nothing is returned, so at least one of these effects must be registered. The
                // effect's index is kept so SecondaryRolePowerCooldown can later read that
                // effect's BlueMage cooldown.
                Effect effect = EffectManager.GetEffects().Where(o => o is AuditionEffect or NightVision or StinkingEffect or HauntedEffect or FlatulenceEffect or DeafnessEffect).ToList().Grab(1).First();
                SecondaryRoleUniqueInt = EffectManager.GetEffectIndex(effect);
            }

            // The Accessory check means a Tinkerer who already holds an accessory gets no extra
            // one here.
            if (role == PlayerSecondaryRole.BothTinkerer && Accessory == null)
            {
                // The availability dictionary is indexed by each accessory's translate key, so
                // every spawnable accessory needs an entry or the indexer throws.
                List<Accessory> accessories = GameManagerCustom.SpawnableAccessories.Where(o => Plugin.CustomConfig.AccessoriesAvailability[ItemUtility.ItemToTranslateKey(o)]).ToList();
                if (accessories.Count > 0)
                {
                    Item prefab = accessories.ToList().Grab(1).First();
                    Item newAccessory = ItemUtility.SpawnItem(prefab, Vector3.zero, Quaternion.identity, Runner);
                    // The spawned accessory is claimed for this player's Ref.
                    newAccessory.Rpc_ClaimItem(Ref);
                }
            }

            if (role == PlayerSecondaryRole.BothCarabineer)
            {
                PlayerController.IsGunLoaded = true;
            }

            if (role == PlayerSecondaryRole.BothImitator)
            {
                IsImitator = true;
            }
        }

        /// <summary>
        /// Nullable.Value throws when the current primary power has no cooldown, so this is only
        /// valid for powers with a configured cooldown.
        /// </summary>
        public void TriggerPrimaryRolePowerCooldown(NetworkRunner runner)
        {
            PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, PrimaryRolePowerCooldown.Value);
        }

        /// <summary>
        /// Scribe and Forger pass secondCooldown to use their second cooldown; for any other role
        /// that property is null and .Value throws.
        /// </summary>
        private void TriggerSecondaryRolePowerCooldown(NetworkRunner runner, bool secondCooldown = false)
        {
            SecondaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, secondCooldown ? SecondaryRolePowerSecondCooldown.Value : SecondaryRolePowerCooldown.Value);
        }

        public PowerMaterialsInfo PowerMaterialsInfo => BalancingValues.GetMaterialsInfoForPrimaryRolePower(PrimaryRolePower);
        public int? SecondaryRolePowerCastTime => BalancingValues.GetCastTimeForSecondaryRole(SecondaryRole);
        /// <summary>
        /// The full cycle length is passed to the balancing lookup; for example a 120-second day
        /// and a 60-second night give 180.
        /// </summary>
        public int? PrimaryRolePowerCooldown => BalancingValues.GetCooldownForPrimaryRolePower(PrimaryRolePower, GameManager.Instance.DayDuration + GameManager.Instance.NightDuration);
        public int? SecondaryRolePowerCooldown
        {
            get
            {
                if (SecondaryRole == PlayerSecondaryRole.BothBlueMage)
                {
                    // The cooldown comes from the effect whose index GiveSecondaryRole stored in
                    // SecondaryRoleUniqueInt.
                    return BalancingValues.GetModifiedEffectData(EffectManager.GetEffect(SecondaryRoleUniqueInt)).BlueMageCooldownSeconds;
                }
                else if (SecondaryRole == PlayerSecondaryRole.BothTinkerer)
                {
                    // A Tinkerer without an accessory has no cooldown at all (null).
                    return Accessory == null ? null : Accessory.TinkererPowerCooldown;
                }
                else return BalancingValues.GetCooldownForSecondaryRole(SecondaryRole, GameManager.Instance.DayDuration + GameManager.Instance.NightDuration);
            }
        }
        /// <summary>
        /// Only Scribe and Forger have a second cooldown; every other role returns null.
        /// </summary>
        public int? SecondaryRolePowerSecondCooldown
        {
            get
            {
                switch (SecondaryRole)
                {
                    case PlayerSecondaryRole.BothScribe:
                    case PlayerSecondaryRole.BothForger:
                        return BalancingValues.GetSecondCooldownForSecondaryRole(SecondaryRole, GameManager.Instance.DayDuration + GameManager.Instance.NightDuration);
                }
                return null;
            }
        }

        /// <summary>
        /// Chooses the role banner from this player's controller. With ShowAlly on, the ally view
        /// is used for a wolf when more than one wolf exists, or for a Traitor; otherwise the plain
        /// role is shown. Items are refreshed afterwards so they reflect the current role.
        /// </summary>
        public void UpdatePrimaryRole()
        {
            PlayerController localPlayer = PlayerController;
            bool allie = false;
            if (GameManager.Instance.ShowAlly)
            {
                int countWolf = PlayerRegistry.Where(p => p.Role == PlayerController.PlayerRole.Wolf).Count();
                if (localPlayer.Role == PlayerController.PlayerRole.Wolf && countWolf > 1)
                {
                    allie = true;
                }
                if (NewPrimaryRole == PlayerNewPrimaryRole.Traitor)
                {
                    allie = true;
                }
            }
            if (allie)
            {
                GameManager.Instance.gameUI.UpdateAlly("");
            }
            else
            {
                GameManager.Instance.gameUI.UpdateRole(localPlayer.Role);
            }

            ItemCustom.UpdateAllItems();
        }

        /// <summary>
        /// The switches run in this order: materials, held item, secondary role, new primary role,
        /// then power. Because of that order, later branches overwrite earlier values.
        /// </summary>
        public void InitForGameStart()
        {

            // Powers that use materials start with none left and a floored share of the required
            // materials. For example, 10 required at 0.35 gives floor(3.5) = 3.
            if (PowerMaterialsInfo != null)
            {
                PrimaryRolePowerRemainingUses = 0;
                PrimaryRolePowerCurrentMaterials = Mathf.FloorToInt(PowerMaterialsInfo.RequiredMaterials * PowerMaterialsInfo.StartingMaterialsPercentage);
            }

            // Any held item is cancelled, its scrap handling disabled and then destroyed, so the
            // player starts without an item.
            if (PlayerController.Item != null)
            {
                PlayerController.Item.Cancel();
                ItemCustom.DisableInventorScrap(PlayerController.Item);
                PlayerController.Item.DestroyItem();
            }

            switch (SecondaryRole)
            {
                case PlayerSecondaryRole.BothSherif:
                    // A non-wolf Sheriff starts on a 240-second cooldown, while a wolf Sheriff
                    // instead gets one first use.
                    if (PlayerController.Role != PlayerController.PlayerRole.Wolf)
                    {
                        SecondaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(Runner, 240);
                    }
                    else
                    {
                        SecondaryRoleFirstRemainingUses = 1;
                    }
                    break;
                case PlayerSecondaryRole.BothScavenger:
                    Item[] items = Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value;
                    // Keeps prefabs that are a lock, phasing diamond or grenade and are also
                    // enabled in the gadget config. The pattern's "or" binds before "&&", so the
                    // config check applies to all three types.
                    List<Item> availableItems = items.Where(o => o is LockItem or PhasingDiamondItem or GrenadeItem && Plugin.CustomConfig.GadgetsAvailability[ItemUtility.ItemToTranslateKey(o)]).ToList();
                    // With no eligible gadget the Scavenger simply gets nothing.
                    if (availableItems.Count() == 0) break;
                    Item prefab = availableItems.ToList().Grab(1).First();
                    Item item = ItemUtility.SpawnItem(prefab, Vector3.zero, Quaternion.identity, Runner);
                    item.Rpc_ClaimItem(Ref);
                    break;
                case PlayerSecondaryRole.BothBlueMage:
                    // The BlueMage receives the first spellbook accessory prefab, if one is
                    // registered.
                    Accessory accessorySpellbook = GameManagerCustom.SpawnableAccessories.Where(o => o is AccessorySpellbook).FirstOrDefault();
                    if (accessorySpellbook != null)
                    {
                        Item newSpellbook = ItemUtility.SpawnItem(accessorySpellbook, Vector3.zero, Quaternion.identity, Runner);
                        newSpellbook.Rpc_ClaimItem(Ref);
                    }
                    else break;
                    break;
                case PlayerSecondaryRole.BothScribe:
                    // The scroll prefab is read from the game manager's private spawnable prefab
                    // array through Harmony's Traverse.
                    Item scrollItem = Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value.Where(o => o is MagicScrollItem).FirstOrDefault();
                    if (scrollItem == null) break;
                    Item newScroll = ItemUtility.SpawnItem(scrollItem, Vector3.zero, Quaternion.identity, Runner);
                    // The scroll is claimed with the controller's Ref, while the other branches
                    // use this object's Ref.
                    newScroll.Rpc_ClaimItem(PlayerController.Ref);
                    break;
                case PlayerSecondaryRole.BothMerchant:
                    MerchantCoin.CreateCoinsOnNewDay(Runner, this);
                    // The value is set before GenerateMerchantOffers runs, so that call already
                    // sees it.
                    SecondaryRoleUniqueInt = 10;
                    GenerateMerchantOffers();
                    break;
                case PlayerSecondaryRole.BothTinkerer:
                    List<Accessory> accessories = GameManagerCustom.SpawnableAccessories.Where(o => Plugin.CustomConfig.AccessoriesAvailability[ItemUtility.ItemToTranslateKey(o)]).ToList();
                    if (accessories.Count > 0)
                    {
                        Item prefab2 = accessories.ToList().Grab(1).First();
                        Item newAccessory = ItemUtility.SpawnItem(prefab2, Vector3.zero, Quaternion.identity, Runner);
                        newAccessory.Rpc_ClaimItem(Ref);
                    }
                    else
                    {
                        break;
                    }
                    break;
                case PlayerSecondaryRole.BothActor:
                    break;
                case PlayerSecondaryRole.BothCarabineer:
                    break;
                case PlayerSecondaryRole.BothForger:
                    break;
                case PlayerSecondaryRole.BothImitator:
                    break;
            }

            switch (NewPrimaryRole)
            {
                case PlayerNewPrimaryRole.VillageIdiot:
                    // The target is chosen by the first power present among all players, checked
                    // in the order Warlock (0), Bomber (1), Saboteur (2). When none is present, a
                    // random 0, 1 or 2 is picked, since the upper bound 3 is excluded.
                    if (PlayerCustomRegistry.Any(o => o.PrimaryRolePower == PlayerPrimaryRolePower.Warlock))
                    {
                        SoloRoleObjectiveTarget = 0;
                    }
                    else if (PlayerCustomRegistry.Any(o => o.PrimaryRolePower == PlayerPrimaryRolePower.Bomber))
                    {
                        SoloRoleObjectiveTarget = 1;
                    }
                    else if (PlayerCustomRegistry.Any(o => o.PrimaryRolePower == PlayerPrimaryRolePower.Saboteur))
                    {
                        SoloRoleObjectiveTarget = 2;
                    }
                    else SoloRoleObjectiveTarget = UnityEngine.Random.RandomRangeInt(0, 3);
                    break;
                case PlayerNewPrimaryRole.Mercenary:
                    // The config percentage is converted to a fraction before use, so 50 becomes
                    // 0.5.
                    SoloRoleObjectiveTarget = BalancingValues.MercenaryTotalObjective(GameManager.Instance.LootSpawnRate, Plugin.CustomConfig.MercenaryPercentage * 0.01f, GameManager.Instance.DayDuration + GameManager.Instance.NightDuration, GameManagerCustom.Instance.SoloRoleDifficulty);
                    // The power stays locked for two days; with a 120-second day that is 240
                    // seconds. The gun also starts unloaded.
                    int time = 2 * GameManager.Instance.DayDuration;
                    PlayerController.IsGunLoaded = false;
                    PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(Runner, time);
                    break;
                case PlayerNewPrimaryRole.Kidnapper:
                    PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(Runner, 45f);
                    PrimaryRolePowerRemainingUses = 0;
                    break;
            }

            switch (PrimaryRolePower)
            {
                case PlayerPrimaryRolePower.Investigator:
                    // This runs after the materials setup above, so the Investigator always starts
                    // at 50 regardless of that calculation.
                    PrimaryRolePowerCurrentMaterials = 50;
                    LycansNewRoles.PowerObjects.InvestigatorHint.CreateHintsOnNewDay(Runner, this);
                    InvestigatorGiveNewTarget();
                    break;
                case PlayerPrimaryRolePower.Hermit:
                    LycansNewRoles.PowerObjects.HermitHideout.CreateHideoutsOnNewDay(Runner, this);
                    break;
                case PlayerPrimaryRolePower.Sneak:
                    List<DiscipleAnchor> discipleAnchors = FindObjectsOfType<DiscipleAnchor>().ToList();
                    // An anchor is spawned only if none exists with this player as creator, so
                    // running this again does not create duplicates.
                    if (!discipleAnchors.Any(o => o.CreatorRef == Ref))
                    {
                        // Picks a teleporter on the current map through Grab(1). First throws if
                        // the map has none.
                        Teleporter teleporter = FindObjectsOfType<Teleporter>().Where(o => o.MapID == GameManager.Instance.MapID).ToList().Grab(1).First();
                        Vector3 position = teleporter.transform.position;

                        NetworkPrefabId networkPrefabId = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectDiscipleAnchor");
                        // The position is set both before spawn and on the spawned object, so the
                        // anchor is placed at the teleporter in both places.
                        NetworkObject netObj = Runner.Spawn(networkPrefabId, position, Quaternion.identity, onBeforeSpawned: (_, no) => {
                            no.transform.position = position;
                        });
                        netObj.transform.position = position;
                        netObj.GetComponent<DiscipleAnchor>().SetCreatorRef(Ref);
                    }
                    break;
                case PlayerPrimaryRolePower.Tracker:
                    NewPrimaryRoleUniqueBool = true;
                    break;
            }
        }

        /// <summary>
        /// Builds a stats record from this player's identity, translated role names and color, then
        /// adds it to the current game. Any exception is logged instead of thrown, and in that case
        /// the record is not added.
        /// </summary>
        public void InitStats()
        {
            try
            {
                Stats = new PlayerStats
                {
                    PlayerRef = Ref,
                    ID = PlayerController.PlayerData.ID.ToString(),
                    Username = PlayerController.PlayerData.Username.ToString(),
                    MainRoleInitial = TranslationManager.Instance.GetTranslationForStats(UpdateRoleUtility.GetNewPrimaryRoleKey(PlayerController, this)).Replace("{0}", "").Replace("{1}", "").Replace("{2}", ""),
                    Power = PrimaryRolePower == 0 ? null : TranslationManager.Instance.GetTranslationForStats(UpdateRoleUtility.GetPrimaryRolePowerKey(PrimaryRolePower)),
                    SecondaryRole = SecondaryRole == 0 ? null : IsImitator ? TranslationManager.Instance.GetTranslationForStats("ZENLERA_ROLE_IMITATOR") : TranslationManager.Instance.GetTranslationForStats(UpdateRoleUtility.GetSecondaryRoleKey(SecondaryRole)),
                };
                
                // Indices 0 to 11 map to fixed color names; any other index is stored as its
                // number.
                switch (ColorIndex)
                {
                    case 0:
                        Stats.Color = "Bleu foncé";
                        break;
                    case 1:
                        Stats.Color = "Vert foncé";
                        break;
                    case 2:
                        Stats.Color = "Jaune";
                        break;
                    case 3:
                        Stats.Color = "Rouge";
                        break;
                    case 4:
                        Stats.Color = "Turquoise";
                        break;
                    case 5:
                        Stats.Color = "Rose";
                        break;
                    case 6:
                        Stats.Color = "Orange";
                        break;
                    case 7:
                        Stats.Color = "Gris";
                        break;
                    case 8:
                        Stats.Color = "Violet";
                        break;
                    case 9:
                        Stats.Color = "Marron";
                        break;
                    case 10:
                        Stats.Color = "Vert pomme";
                        break;
                    case 11:
                        Stats.Color = "Bleu royal";
                        break;
                    default:
                        Stats.Color = ColorIndex.ToString();
                        break;
                }

                SessionStats.Stats.CurrentGame.AddPlayerStats(Stats);
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("New player stats error: " + ex?.ToString());
            }
        }

        /// <summary>
        /// The count always grows by amount, but half-day progress only grows when a goal is given,
        /// as a fraction of it. For example, amount 3 with goal 12 adds 0.25.
        /// </summary>
        public void AddSoloRoleProgress(int amount, int? goal)
        {
            SoloRoleObjectiveCount += amount;
            if (goal != null)
            {
                // The cast to float keeps the fraction; integer division would make 3/12 zero.
                SoloRoleHalfDayProgress += (amount / (float)goal.Value);
            }
        }

        /// <summary>
        /// Decides visibility from the point of view of the player the local camera follows. It
        /// returns early if there is no POV player or no matching PlayerCustom.
        /// </summary>
        public void UpdateVisibility()
        {
            PlayerController playerPov = PlayerController.Local.LocalCameraHandler.PovPlayer;
            if (playerPov == null) return;
            PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(playerPov.Ref);
            if (playerCustom == null) return;

            PlayerController playerCustomPlayerController = PlayerController;
            // A summoned spirit is hidden from its linked local player. A Ghost's spirit shows
            // except on the end-game screens, a Specter's only when the POV player is dead, and a
            // Cultist's is always shown, overriding both.
            if (SummonedSpirit != null)
            {
                bool visible = true;
                if (SummonedSpirit.Ref == PlayerController.Local.Ref) visible = false;
                else
                {
                    switch (PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Ghost:
                            visible = GameManager.LocalGameState != GameState.EGameState.EndGameScoreScreen && GameManager.LocalGameState != GameState.EGameState.EndGame;
                            break;
                        case PlayerPrimaryRolePower.Specter:
                            visible = playerPov.IsDead;
                            break;
                    }
                    switch (NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.Cultist:
                            visible = true;
                            break;
                    }
                }
                SummonedSpirit.SetVisible(visible);
            }
            // For other players, the first matching condition wins, so the order matters. For
            // example, night vision reveals invisible or sneaky players but not disappeared,
            // phasing, isolated or hidden-by-possession ones.
            if (playerCustomPlayerController != playerPov)
            {
                // A disappeared or phasing player is hidden. An isolated player is hidden unless
                // the POV player is a wolf or a Zombie.
                if ((Disappeared || Phasing) || (Isolation && !playerPov.IsWolf && playerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Zombie))
                {
                    UpdateVisible(false);
                }
                else if (playerCustom.Isolation && !PlayerController.IsWolf && NewPrimaryRole != PlayerNewPrimaryRole.Zombie)
                {
                    UpdateVisible(false);
                }
                else if (playerCustom.Phasing || Local.Possessed)
                {
                    UpdateVisible(false);
                }
                else if (playerPov.PlayerEffectManager.NightVision)
                {
                    UpdateVisible(true);
                }
                else if (PlayerController.PlayerEffectManager.Invisible || Sneaky)
                {
                    UpdateVisible(false);
                }
                else if (Hidden && playerPov.IsWolf)
                {
                    UpdateVisible(false);
                }
                else if (Sanctuary && playerPov.IsWolf)
                {
                    UpdateVisible(false);
                }
                else UpdateVisible(true);
            }
            else
            {
                // The player's own model is drawn only while AstralSpirit is set.
                if (AstralSpirit != null)
                {
                    UpdateVisible(true);
                }
                else
                {
                    UpdateVisible(false);
                }
            }
        }
    }
}
