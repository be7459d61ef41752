/*
 * Manages a player's mod-specific role state on a Fusion NetworkBehaviour. GiveSecondaryRole
 * records the secondary role, its first-use count and any pick tied to that role. InitForGameStart
 * then resets materials, removes the held item, hands out starting items and sets up primary-role
 * and power state, reading the shared player registry, the game manager and the mod config.
 * Cooldown properties get their durations from balancing tables and the day-plus-night cycle
 * length, and the trigger methods turn those durations into tick timers. UpdateVisibility uses the
 * flags of the viewpoint player and of this player to decide whether this player and their
 * summoned spirit are shown.
 */
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewEffects;
using LycansNewRoles.NewItems;
using LycansNewRoles.NewItems.Accessories;
using LycansNewRoles.PowerObjects;
using LycansNewRoles.Stats;
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Sets the secondary role and its starting state. The role is stored first, so every later
        /// step, and the cooldown properties, read the new value.
        /// </summary>
        public void GiveSecondaryRole(PlayerSecondaryRole role)
        {
            SecondaryRole = role;

            // Roles in this list start with one first-time use. Every other role is reset to zero,
            // so an earlier grant does not carry over.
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

            // The Blue Mage keeps one effect, picked from the six listed effect types. Its index
            // in EffectManager is stored in SecondaryRoleUniqueInt, and SecondaryRolePowerCooldown
            // later reads it back to find that effect's cooldown.
            if ((role == PlayerSecondaryRole.BothBlueMage))
            {
                var effect = EffectManager.GetEffects()
                    .Where(o => o is AuditionEffect || o is NightVision || o is StinkingEffect || o is HauntedEffect || o is FlatulenceEffect || o is DeafnessEffect)
                    .ToList().Grab(1).First();
                SecondaryRoleUniqueInt = EffectManager.GetEffectIndex(effect);
            }

            // A Tinkerer is only given an accessory here when it has none yet. Candidates are
            // limited to accessories enabled in the config, and when none are enabled nothing is
            // spawned.
            if ((role == PlayerSecondaryRole.BothTinkerer) && (Accessory == null))
            {
                var spawnable = GameManagerCustom.SpawnableAccessories
                    .Where(o => Plugin.CustomConfig.AccessoriesAvailability[ItemUtility.ItemToTranslateKey(o)])
                    .ToList();

                if (spawnable.Count > 0)
                {
                    var prefab = spawnable.Grab(1).First();
                    // The item is spawned at the origin, and Rpc_ClaimItem then gives it to this
                    // player.
                    var item = ItemUtility.SpawnItem(prefab, Vector3.zero, Quaternion.identity, this.Runner);
                    item.Rpc_ClaimItem(this.Ref);
                }
            }

            if (role == PlayerSecondaryRole.BothCarabineer)
            {
                PlayerController.IsGunLoaded = true;
            }

            if(role == PlayerSecondaryRole.BothImitator)
            {
                IsImitator = true;
            }
        }

        /// <summary>
        /// Precondition: PrimaryRolePowerCooldown must have a value, because calling .Value on a
        /// null int? throws InvalidOperationException.
        /// </summary>
        public void TriggerPrimaryRolePowerCooldown(NetworkRunner runner)
        {
            PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, PrimaryRolePowerCooldown.Value);
        }

        /// <summary>
        /// Uses the second cooldown when secondCooldown is true, and the normal one otherwise. The
        /// chosen duration must not be null, or .Value throws.
        /// </summary>
        private void TriggerSecondaryRolePowerCooldown(NetworkRunner runner, bool secondCooldown = false)
        {
            SecondaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner,
                secondCooldown ? SecondaryRolePowerSecondCooldown.Value : SecondaryRolePowerCooldown.Value);
        }

        /// <summary>
        /// Null when the current power uses no materials; InitForGameStart then skips the materials
        /// setup.
        /// </summary>
        public PowerMaterialsInfo PowerMaterialsInfo
        {
            get
            {
                return BalancingValues.GetMaterialsInfoForPrimaryRolePower(this.PrimaryRolePower);
            }
        }

        public int? SecondaryRolePowerCastTime
        {
            get
            {
                return BalancingValues.GetCastTimeForSecondaryRole(SecondaryRole);
            }
        }

        /// <summary>
        /// The cooldown depends on the length of a full cycle, the day duration plus the night
        /// duration.
        /// </summary>
        public int? PrimaryRolePowerCooldown
        {
            get
            {
                return BalancingValues.GetCooldownForPrimaryRolePower(PrimaryRolePower,
                    GameManager.Instance.DayDuration + GameManager.Instance.NightDuration);
            }
        }

        public int? SecondaryRolePowerCooldown
        {
            get
            {
                // For the Blue Mage, the cooldown comes from the effect chosen in
                // GiveSecondaryRole. For the Tinkerer, it comes from the held accessory, and it is
                // null while no accessory is held. For any other role, it comes from the balancing
                // table.
                if (SecondaryRole == PlayerSecondaryRole.BothBlueMage)
                {
                    return BalancingValues.GetModifiedEffectData(EffectManager.GetEffect(SecondaryRoleUniqueInt)).BlueMageCooldownSeconds;
                }
                else if (SecondaryRole == PlayerSecondaryRole.BothTinkerer)
                {
                    return Accessory == null ? (int?)null : Accessory.TinkererPowerCooldown;
                }
                else
                {
                    return BalancingValues.GetCooldownForSecondaryRole(SecondaryRole,
                    GameManager.Instance.DayDuration + GameManager.Instance.NightDuration);
                }
            }
        }

        public int? SecondaryRolePowerSecondCooldown
        {
            get
            {
                // Only the Scribe and the Forger have a second cooldown; every other role gets
                // null.
                switch (SecondaryRole)
                {
                    case PlayerSecondaryRole.BothScribe:
                    case PlayerSecondaryRole.BothForger:
                        return BalancingValues.GetSecondCooldownForSecondaryRole(SecondaryRole,
                    GameManager.Instance.DayDuration + GameManager.Instance.NightDuration);

                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Updates the local role display. When allies are shown and this player either is one of
        /// at least two wolves or is a Traitor, the ally view is shown instead of the role view. It
        /// then refreshes all items.
        /// </summary>
        public void UpdatePrimaryRole()
        {
            var playerController = this.PlayerController;

            bool alreadyAlly = false;

            if (GameManager.Instance.ShowAlly)
            {
                // Counts the wolves among all registered players. For example, with two wolves the
                // count is 2, so a wolf sees the ally view; a lone wolf, with a count of 1, sees
                // the plain role view.
                int indexAlly = PlayerCustomRegistry.CountWhere(o => o.PlayerController.Role == PlayerController.PlayerRole.Wolf);
                if ((playerController.Role == PlayerController.PlayerRole.Wolf) && (indexAlly > 1))
                {
                    alreadyAlly = true;
                }

                if (this.NewPrimaryRole == PlayerNewPrimaryRole.Traitor)
                {
                    alreadyAlly = true;
                }
            }

            if (alreadyAlly)
            {
                GameManager.Instance.gameUI.UpdateAlly("");
            }
            else
            {
                GameManager.Instance.gameUI.UpdateRole(playerController.Role);
            }

            ItemCustom.UpdateAllItems();
        }

        /// <summary>
        /// Runs the start-of-game setup in three passes: secondary role, new primary role, then
        /// primary power. A return in any case ends the whole method, so the passes after it do not
        /// run. This happens for a Scavenger with no enabled gadget, a Scribe with no scroll
        /// prefab, and a Sneak that already has an anchor.
        /// </summary>
        public void InitForGameStart()
        {
            if (this.PowerMaterialsInfo != null)
            {
                PrimaryRolePowerRemainingUses = 0;
                // The starting materials are a share of the required amount, rounded down. For
                // example, 10 required × 0.35 = 3.5, which gives 3.
                PrimaryRolePowerCurrentMaterials = Mathf.FloorToInt(this.PowerMaterialsInfo.RequiredMaterials * this.PowerMaterialsInfo.StartingMaterialsPercentage);
            }

            // Any item held from before is cancelled and its inventor scrap state is turned off
            // before the item is destroyed, so the player starts empty-handed.
            if (this.PlayerController.Item != null)
            {
                this.PlayerController.Item.Cancel();
                ItemCustom.DisableInventorScrap(this.PlayerController.Item);
                this.PlayerController.Item.DestroyItem();
            }

            switch (SecondaryRole)
            {
                case PlayerSecondaryRole.BothSherif:
                    // A Sherif who is not a wolf starts with a 240-second cooldown. A wolf Sherif
                    // has no timer set here and gets one first-time use instead.
                    if (this.PlayerController.Role != PlayerController.PlayerRole.Wolf)
                    {
                        SecondaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(this.Runner, 240f);
                    }
                    else
                    {
                        SecondaryRoleFirstRemainingUses = 1;
                    }
                    break;

                case PlayerSecondaryRole.BothScavenger:
                    // The game manager's private spawnableItemPrefabs field is read through
                    // Harmony's Traverse. Only lock, phasing diamond and grenade items that are
                    // enabled in the config are kept as candidates.
                    var items = HarmonyLib.Traverse.Create(GameManager.Instance)
                        .Field("spawnableItemPrefabs").GetValue<Item[]>();

                    var spawnable = items.Where(o => ((o is LockItem) || (o is PhasingDiamondItem) || (o is GrenadeItem)) && Plugin.CustomConfig.GadgetsAvailability[ItemUtility.ItemToTranslateKey(o)]).ToList();
                    if (spawnable.Count == 0) break;
                    var prefab = spawnable.Grab(1).First();
                    var item = ItemUtility.SpawnItem(prefab, Vector3.zero, Quaternion.identity, this.Runner);
                    item.Rpc_ClaimItem(this.Ref);
                    break;

                case PlayerSecondaryRole.BothBlueMage:
                    // The Blue Mage gets the spellbook accessory when it is among the spawnable
                    // accessories; otherwise nothing is given.
                    var accessory = GameManagerCustom.SpawnableAccessories.FirstOrDefault(o => o is AccessorySpellbook);
                    if (accessory != null)
                    {
                        var spellbook = ItemUtility.SpawnItem(accessory, Vector3.zero, Quaternion.identity, this.Runner);
                        spellbook.Rpc_ClaimItem(this.Ref);
                    }
                    break;

                case PlayerSecondaryRole.BothScribe:
                    var scribeItems = HarmonyLib.Traverse.Create(GameManager.Instance)
                        .Field("spawnableItemPrefabs").GetValue<Item[]>();

                    // The Scribe gets the magic scroll prefab; when it is missing, no item is
                    // given.
                    var scrollPrefab = scribeItems.FirstOrDefault(o => o is MagicScrollItem);
                    if (scrollPrefab == null) break;
                    var scroll = ItemUtility.SpawnItem(scrollPrefab, Vector3.zero, Quaternion.identity, this.Runner);
                    scroll.Rpc_ClaimItem(this.PlayerController.Ref);
                    break;

                case PlayerSecondaryRole.BothMerchant:
                    MerchantCoin.CreateCoinsOnNewDay(Runner, this);
                    // SecondaryRoleUniqueInt is set to 10 after the coins are created and before
                    // GenerateMerchantOffers is called.
                    SecondaryRoleUniqueInt = 10;
                    GenerateMerchantOffers();
                    break;

                case PlayerSecondaryRole.BothTinkerer:
                    // The Tinkerer gets another enabled accessory here, without the held-accessory
                    // check done in GiveSecondaryRole.
                    var enabledAccessories = GameManagerCustom.SpawnableAccessories
                        .Where(o => Plugin.CustomConfig.AccessoriesAvailability[ItemUtility.ItemToTranslateKey(o)])
                        .ToList();

                    if (enabledAccessories.Count > 0)
                    {
                        var accessoryPrefab = enabledAccessories.Grab(1).First();
                        var tinkererAccessory = ItemUtility.SpawnItem(accessoryPrefab, Vector3.zero, Quaternion.identity, this.Runner);
                        tinkererAccessory.Rpc_ClaimItem(this.Ref);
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

            switch (this.NewPrimaryRole)
            {
                case PlayerNewPrimaryRole.VillageIdiot:
                    // The Village Idiot's target is the first power found among players, checked
                    // in order: Warlock gives 0, Bomber 1, Saboteur 2. For example, with a Bomber
                    // and a Saboteur but no Warlock, the target is 1. With none of the three,
                    // RandomRangeInt(0, 3) picks 0, 1 or 2, since its upper bound is excluded.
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
                    else
                    {
                        SoloRoleObjectiveTarget = UnityEngine.Random.RandomRangeInt(0, 3);
                    }
                    break;

                case PlayerNewPrimaryRole.Mercenary:
                    // The Mercenary's total objective comes from the loot spawn rate, the config
                    // percentage turned into a fraction (for example, 50 becomes 0.5), the cycle
                    // length and the solo difficulty.
                    SoloRoleObjectiveTarget = BalancingValues.MercenaryTotalObjective(GameManager.Instance.LootSpawnRate, Plugin.CustomConfig.MercenaryPercentage * 0.01f,
                            GameManager.Instance.DayDuration + GameManager.Instance.NightDuration, GameManagerCustom.Instance.SoloRoleDifficulty);
                    // The first power cooldown lasts twice the day duration, and the gun starts
                    // unloaded.
                    var halfDay = 2 * GameManager.Instance.DayDuration;
                    PlayerController.IsGunLoaded = false;
                    PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(this.Runner, halfDay);
                    break;

                case PlayerNewPrimaryRole.Kidnapper:
                    // A Kidnapper starts with no uses and a 45-second cooldown.
                    PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(this.Runner, 45f);
                    PrimaryRolePowerRemainingUses = 0;
                    break;
            }

            switch (PrimaryRolePower)
            {
                case PlayerPrimaryRolePower.Investigator:
                    PrimaryRolePowerCurrentMaterials = 50;
                    InvestigatorHint.CreateHintsOnNewDay(Runner, this);
                    InvestigatorGiveNewTarget();
                    break;

                case PlayerPrimaryRolePower.Hermit:
                    HermitHideout.CreateHideoutsOnNewDay(Runner, this);
                    break;

                case PlayerPrimaryRolePower.Sneak:
                    var allAnchors = UnityEngine.Object.FindObjectsOfType<DiscipleAnchor>().ToList();
                    // At most one anchor is created per player: when an anchor made by this player
                    // already exists, the method ends here.
                    if (allAnchors.Any(o => o.CreatorRef == this.Ref)) return;
                    // A teleporter on the current map is chosen, and the anchor is spawned at its
                    // position.
                    var teleporter = UnityEngine.Object.FindObjectsOfType<Teleporter>().ToList()
                        .Where(o => o.MapID == GameManager.Instance.MapID).ToList().Grab(1).First();
                    var teleporterPosition = teleporter.transform.position;
                    var objectToCreate = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectDiscipleAnchor");
                    // The position is set in onBeforeSpawned and again after the spawn. The
                    // creator is then recorded so the check above finds this anchor next time.
                    var anchorObject = Runner.Spawn(objectToCreate, teleporterPosition, Quaternion.identity, onBeforeSpawned: (_, no) =>
                    {
                        no.transform.position = teleporterPosition;
                    });
                    anchorObject.transform.position = teleporterPosition;
                    anchorObject.GetComponent<DiscipleAnchor>().SetCreatorRef(this.Ref);
                    break;

                case PlayerPrimaryRolePower.Tracker:
                    NewPrimaryRoleUniqueBool = true;
                    break;
            }
        }

        /// <summary>
        /// Builds this player's stats record and adds it to the current game's session stats. Any
        /// exception is logged and does not propagate, so a failure here does not stop the caller.
        /// </summary>
        public void InitStats()
        {
            try
            {
                // The {0}, {1} and {2} placeholders are removed from the translated main-role
                // name. Power is null when the player has no power. Secondary role is null when
                // there is none, and an imitator is recorded under the imitator key instead of the
                // role's own key.
                Stats = new LycansNewRoles.Stats.PlayerStats() { PlayerRef = this.Ref, ID = PlayerController.PlayerData.ID.ToString(), Username = PlayerController.PlayerData.Username.ToString(),
                 MainRoleInitial = TranslationManager.Instance.GetTranslationForStats(UpdateRoleUtility.GetNewPrimaryRoleKey(PlayerController, this))
                 .Replace("{0}", "").Replace("{1}", "").Replace("{2}", ""), 
                 Power = PrimaryRolePower == PlayerPrimaryRolePower.None ? null : TranslationManager.Instance.GetTranslationForStats(UpdateRoleUtility.GetPrimaryRolePowerKey(PrimaryRolePower)),
                 SecondaryRole = SecondaryRole == PlayerSecondaryRole.None ? null : (IsImitator ? TranslationManager.Instance.GetTranslationForStats("ZENLERA_ROLE_IMITATOR") : TranslationManager.Instance.GetTranslationForStats(UpdateRoleUtility.GetSecondaryRoleKey(SecondaryRole)))};

                // Indexes 0 to 11 map to fixed color names. Any other index is stored as its
                // number, for example "12".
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
                Plugin.Logger.LogError("New player stats error: " + ex);
            }
        }

        /// <summary>
        /// The count always increases by amount. The fractional progress only changes when a goal
        /// is given: for example, amount 3 with goal 12 adds 0.25.
        /// </summary>
        public void AddSoloRoleProgress(int amount, int? goal)
        {
            SoloRoleObjectiveCount += amount;

            if (goal.HasValue)
            {
                SoloRoleHalfDayProgress += (float)amount / goal.Value;
            }
        }

        /// <summary>
        /// Decides whether this player is drawn for the player the local camera is viewing. Rules
        /// are checked in order and the first match wins. The method returns early if there is no
        /// viewpoint player or it is not registered.
        /// </summary>
        public void UpdateVisibility()
        {
            var playerController = PlayerController.Local.LocalCameraHandler.PovPlayer;
            if(playerController == null) return;
            PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(playerController.Ref);
            if (playerCustom == null) return;
            var myPlayer = this.PlayerController;

            // A summoned spirit is hidden from the local player it refers to. Otherwise, a Ghost
            // power shows it outside the OUTGAME and PAUSE states, a Specter power shows it only
            // to dead viewers, and a Cultist always shows it, which overrides the power rule.
            if (SummonedSpirit != null)
            {
                var show = true;
                if(SummonedSpirit.Ref == PlayerController.Local.Ref)
                {
                    show = false;
                }
                else
                {
                    switch (PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Ghost:
                            show = GameManager.LocalGameState != GameState.EGameState.Pregame && GameManager.LocalGameState != GameState.EGameState.Paused;
                            break;
                        case PlayerPrimaryRolePower.Specter:
                            show = playerController.IsDead;
                            break;
                    }

                    switch (NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.Cultist:
                            show = true;
                            break;
                    }
                }

                SummonedSpirit.SetVisible(show);
            }

            if(myPlayer != playerController)
            {
                // This player is hidden when they have disappeared or are phasing. They are also
                // hidden when they are isolated and the viewer is neither a wolf nor a Zombie.
                if((Disappeared || Phasing) || (Isolation && (!playerController.IsWolf) && ((playerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Zombie))))
                {
                    UpdateVisible(false);
                }
                else if(playerCustom.Isolation && (!myPlayer.IsWolf) && ((NewPrimaryRole != PlayerNewPrimaryRole.Zombie)))
                {
                    UpdateVisible(false);
                }
                else if(playerCustom.Phasing || Local.Possessed)
                {
                    UpdateVisible(false);
                }
                else if(playerController.PlayerEffectManager.NightVision)
                {
                    UpdateVisible(true);
                }
                else if((myPlayer.PlayerEffectManager.Invisible) || Sneaky)
                {
                    UpdateVisible(false);
                }
                else if(Hidden && playerController.IsWolf)
                {
                    UpdateVisible(false);
                }
                else if(Sanctuary && playerController.IsWolf)
                {
                    UpdateVisible(false);
                }
                else UpdateVisible(true);
            }
            else
            {
                // When this player is the viewpoint player, they are drawn only while an astral
                // spirit exists.
                if(AstralSpirit != null)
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
