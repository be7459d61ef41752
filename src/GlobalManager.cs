/*
 * Defines the string identifiers the mod uses for its network objects, custom effects, spawned
 * game objects, items and accessories, each as a public constant whose value starts with
 * "LycansNewRoles.". Effect classes hand these constants back as their identifiers; for example,
 * TournamentLoser.CustomEffectName returns TournamentLoserEffectName, so one string links a type
 * to its name. The class holds no state and has no methods, so reading its constants is the only
 * way to use it. C# copies const strings into every calling site at compile time, so code built
 * against an old value keeps that value until it is recompiled.
 */
namespace LycansNewRoles
{
    /// <summary>
    /// The class is static and cannot be instantiated. Categories exist only as comments, so a
    /// constant's group follows from where it sits and from the word after the prefix in its value.
    /// </summary>
    public static class GlobalManager
    {
        // Network objects
        public const string GlobalManagerName = "LycansNewRoles.GlobalManager";
        /// <summary>
        /// Network object values, like GlobalManagerName above, carry no category word after the
        /// prefix, whereas effects use "Effect", game objects "GameObject", items "Item" and
        /// accessories "Accessory". ItemCustomName sits in this group even though its value also
        /// begins with "Item", so filtering on the prefix would place it wrongly.
        /// </summary>
        public const string SabotageManagerName = "LycansNewRoles.SabotageManager";
        public const string SabotageSingleName = "LycansNewRoles.SabotageSingle";
        public const string SabotageObjectName = "LycansNewRoles.SabotageObject";
        public const string BeastManagerName = "LycansNewRoles.BeastManager";
        public const string CultistManagerName = "LycansNewRoles.CultistManager";
        public const string VoodooManagerName = "LycansNewRoles.VoodooManager";
        public const string DraftManagerName = "LycansNewRoles.DraftManager";
        public const string GameManagerCustomName = "LycansNewRoles.GameManagerCustom";
        public const string PlayerCustomRegistryName = "LycansNewRoles.PlayerCustomRegistry";
        public const string PlayerCustomName = "LycansNewRoles.PlayerCustom";
        public const string ItemCustomName = "LycansNewRoles.ItemCustom";
        public const string LanternCustomName = "LycansNewRoles.LanternCustom";

        // Effects
        public const string ChasingEffectName = "LycansNewRoles.EffectChasing";
        /// <summary>
        /// Each value in this group has the form "LycansNewRoles.Effect" plus a word. The word is
        /// not always the constant's name without its suffix.
        /// </summary>
        public const string SprintingEffectName = "LycansNewRoles.EffectSprinting";
        public const string RevertingEffectName = "LycansNewRoles.EffectReverting";
        public const string DisorientedEffectName = "LycansNewRoles.EffectDisoriented";
        /// <summary>
        /// The value ends in "Stealthing", not "Camouflage". Code that matches on the string has to
        /// use the value. The constant can be renamed without changing the identifier.
        /// </summary>
        public const string CamouflageEffectName = "LycansNewRoles.EffectStealthing";
        public const string UndetectedEffectName = "LycansNewRoles.EffectUndetected";
        public const string DeafnessEffectName = "LycansNewRoles.EffectDeafness";
        public const string StarvationActiveEffectName = "LycansNewRoles.EffectStarvationActive";
        public const string BlindEffectName = "LycansNewRoles.EffectBlind";
        public const string IllusionEffectName = "LycansNewRoles.EffectIllusion";
        public const string DisguisedEffectName = "LycansNewRoles.EffectDisguised";
        public const string DiseasedEffectName = "LycansNewRoles.EffectDiseased";
        public const string PossessedEffectName = "LycansNewRoles.EffectPossessed";
        public const string MidasEffectName = "LycansNewRoles.EffectMidas";
        public const string VampireEffectName = "LycansNewRoles.EffectVampire";
        public const string VampireTargetEffectName = "LycansNewRoles.EffectVampireTarget";
        public const string TinyEffectName = "LycansNewRoles.EffectTiny";
        public const string HauntedEffectName = "LycansNewRoles.EffectHaunted";
        public const string NearsightedEffectName = "LycansNewRoles.EffectNearsighted";
        public const string AssassinEffectName = "LycansNewRoles.EffectAssassin";
        public const string DownedEffectName = "LycansNewRoles.EffectDowned";
        /// <summary>
        /// WoundedEffect returns this constant as its CustomEffectName.
        /// </summary>
        public const string WoundedEffectName = "LycansNewRoles.EffectWounded";
        public const string PoisonedEffectName = "LycansNewRoles.EffectPoisoned";
        public const string EmpoweredEffectName = "LycansNewRoles.EffectEmpowered";
        /// <summary>
        /// The value carries an "Active" suffix that the constant's name lacks.
        /// </summary>
        public const string ExorcismEffectName = "LycansNewRoles.EffectExorcismActive";
        public const string TelepathyEffectName = "LycansNewRoles.EffectTelepathy";
        public const string StinkingEffectName = "LycansNewRoles.EffectStinking";
        public const string NauseatedEffectName = "LycansNewRoles.EffectNauseated";
        public const string MuteEffectName = "LycansNewRoles.EffectMute";
        public const string PhasingEffectName = "LycansNewRoles.EffectPhasing";
        public const string DyingEffectName = "LycansNewRoles.EffectDying";
        public const string BombEffectName = "LycansNewRoles.EffectBomb";
        public const string PanicEffectName = "LycansNewRoles.EffectPanic";
        public const string FleeingEffectName = "LycansNewRoles.EffectFleeing";
        public const string AngelEffectName = "LycansNewRoles.EffectAngel";
        public const string TrackingEffectName = "LycansNewRoles.EffectTracking";
        public const string ClairvoyanceEffectName = "LycansNewRoles.EffectClairvoyance";
        public const string ParalyzedEffectName = "LycansNewRoles.EffectParalyzed";
        public const string ConfusedEffectName = "LycansNewRoles.EffectConfused";
        public const string ChaosEffectName = "LycansNewRoles.EffectChaos";
        public const string ResistanceEffectName = "LycansNewRoles.EffectResistance";
        public const string ResurrectedEffectName = "LycansNewRoles.EffectResurrected";
        public const string PredatorEffectName = "LycansNewRoles.EffectPredator";
        public const string PetrifiedEffectName = "LycansNewRoles.EffectPetrified";
        public const string PortalEffectName = "LycansNewRoles.EffectPortal";
        public const string WeakenedEffectName = "LycansNewRoles.EffectWeakened";
        public const string TrapResistanceEffectName = "LycansNewRoles.EffectTrapResistance";
        public const string SpiritResistanceEffectName = "LycansNewRoles.EffectSpiritResistance";
        public const string SleepyEffectName = "LycansNewRoles.EffectSleepy";
        public const string AsleepEffectName = "LycansNewRoles.EffectAsleep";
        public const string IsolationEffectName = "LycansNewRoles.EffectIsolation";
        public const string SneakyEffectName = "LycansNewRoles.EffectSneaky";
        public const string EnergizedEffectName = "LycansNewRoles.EffectEnergized";
        public const string ResilienceEffectName = "LycansNewRoles.EffectResilience";
        public const string EnduranceEffectName = "LycansNewRoles.EffectEndurance";
        public const string EscapingEffectName = "LycansNewRoles.EffectEscaping";
        public const string TransformationEffectName = "LycansNewRoles.EffectTransformation";
        public const string BanishedEffectName = "LycansNewRoles.EffectBanished";
        public const string RecuperatingEffectName = "LycansNewRoles.EffectRecuperating";
        public const string BurningEffectName = "LycansNewRoles.EffectBurning";
        public const string TenacityEffectName = "LycansNewRoles.EffectTenacity";
        public const string HubrisEffectName = "LycansNewRoles.EffectHubris";
        public const string SpotterEffectName = "LycansNewRoles.EffectSpotter";
        public const string PurifierBurnEffectName = "LycansNewRoles.EffectPurifierBurn";
        public const string DetectedEffectName = "LycansNewRoles.EffectDetected";
        public const string KidnapperSilenceEffectName = "LycansNewRoles.EffectKidnapperSilence";
        public const string CapturedEffectName = "LycansNewRoles.EffectCaptured";
        public const string HiddenEffectName = "LycansNewRoles.EffectHidden";
        public const string ImmuneEffectName = "LycansNewRoles.EffectImmune";
        /// <summary>
        /// TournamentWinner and TournamentLoser return these two constants as their
        /// CustomEffectName.
        /// </summary>
        public const string TournamentWinnerEffectName = "LycansNewRoles.EffectTournamentWinner";
        public const string TournamentLoserEffectName = "LycansNewRoles.EffectTournamentLoser";
        public const string MoleClockEffectName = "LycansNewRoles.EffectMoleClock";
        public const string JumpEffectName = "LycansNewRoles.EffectJump";
        public const string StrengthenedEffectName = "LycansNewRoles.EffectStrengthened";
        public const string SanctuaryEffectName = "LycansNewRoles.EffectSanctuary";
        
        // GameObjects
        public const string DeceiverIllusionName = "LycansNewRoles.GameObjectDeceiverIllusion";
        /// <summary>
        /// Values in this group begin with "LycansNewRoles.GameObject".
        /// </summary>
        public const string AstralSpiritName = "LycansNewRoles.GameObjectAstralSpirit";
        public const string ExorcistDetectorName = "LycansNewRoles.GameObjectExorcistDetector";
        public const string SummonedSpiritName = "LycansNewRoles.GameObjectSummonedSpirit";
        /// <summary>
        /// SpiritSpell is the only constant in this group without a Name suffix, so a search for
        /// names ending in Name misses it.
        /// </summary>
        public const string SpiritSpell = "LycansNewRoles.GameObjectSpiritSpell";
        public const string MerchantCoinName = "LycansNewRoles.GameObjectMerchantCoin";
        public const string ScoutRadarName = "LycansNewRoles.GameObjectScoutRadar";
        public const string InvestigatorHintName = "LycansNewRoles.GameObjectInvestigatorHint";
        public const string SurvivalistHintName = "LycansNewRoles.GameObjectSurvivalistHint";
        public const string DiscipleAnchorName = "LycansNewRoles.GameObjectDiscipleAnchor";
        /// <summary>
        /// This value and the next both keep the word "Name" inside the string itself. The
        /// identifier therefore ends in "BeaconName" or "IllusionName", not "Beacon" or "Illusion".
        /// </summary>
        public const string MagicianBeaconName = "LycansNewRoles.GameObjectMagicianBeaconName";
        public const string MagicianIllusionName = "LycansNewRoles.GameObjectMagicianIllusionName";
        public const string CultistSkullName = "LycansNewRoles.GameObjectCultistSkull";
        public const string CultistSkullSpiritName = "LycansNewRoles.GameObjectCultistSkullSpirit";
        public const string SpecterName = "LycansNewRoles.GameObjectSpecter";
        public const string CultistSpiritName = "LycansNewRoles.GameObjectCultistSpirit";
        public const string HermitHideoutName = "LycansNewRoles.GameObjectHermitHideout";
        public const string HostParasiteName = "LycansNewRoles.GameObjectHostParasite";
        public const string RunemasterRuneName = "LycansNewRoles.GameObjectRunemasterRune";
        public const string AcrobatSpotName = "LycansNewRoles.GameObjectAcrobatSpot";
        public const string InventorSmokeName = "LycansNewRoles.GameObjectInventorSmoke";
        public const string InventorScrapName = "LycansNewRoles.GameObjectInventorScrap";
        public const string WolfIllusionName = "LycansNewRoles.GameObjectWolfIllusion";
        
        // Items
        public const string ItemMagicScrollName = "LycansNewRoles.ItemMagicScroll";
        /// <summary>
        /// Pairs such as ItemGrenadeName and ItemGrenadeNameActive give each stage of an item its
        /// own identifier. The suffixes Active, Placed and Fire tell the stages apart.
        /// </summary>
        public const string ItemPhasingDiamondName = "LycansNewRoles.ItemPhasingDiamond";
        public const string ItemGrenadeName = "LycansNewRoles.ItemGrenade";
        public const string ItemGrenadeNameActive = "LycansNewRoles.ItemGrenadeActive";
        public const string ItemSleepingGasName = "LycansNewRoles.ItemSleepingGas";
        public const string ItemSleepingGasNamePlaced = "LycansNewRoles.ItemSleepingGasPlaced";
        /// <summary>
        /// The detonator has no base constant in this group, and its only value already ends in
        /// "Active".
        /// </summary>
        public const string ItemDetonatorName = "LycansNewRoles.ItemDetonatorActive";
        public const string ItemMolotovName = "LycansNewRoles.ItemMolotove";
        public const string ItemMolotovNameActive = "LycansNewRoles.ItemMolotovActive";
        public const string ItemMolotovNameFire = "LycansNewRoles.ItemMolotovFire";
        /// <summary>
        /// The purifier has only Active and Fire identifiers here, with no base item constant.
        /// </summary>
        public const string ItemPurifierNameActive = "LycansNewRoles.ItemPurifierActive";
        public const string ItemPurifierNameFire = "LycansNewRoles.ItemPurifierFire";
        public const string ItemRadarName = "LycansNewRoles.ItemRadar";
        public const string ItemRadarNameActive = "LycansNewRoles.ItemRadarActive";

        // Accessories
        public const string AccessoryBootsName = "LycansNewRoles.AccessoryBoots";
        public const string AccessoryHornName = "LycansNewRoles.AccessoryHorns";
        public const string AccessoryRingName = "LycansNewRoles.AccessoryRing";
        public const string AccessoryMagnifierName = "LycansNewRoles.AccessoryMagnifier";
        public const string AccessoryCrystalBallName = "LycansNewRoles.AccessoryCrystalBall";
        public const string AccessoryBackpackName = "LycansNewRoles.AccessoryBackpack";
        public const string AccessorySpellbookName = "LycansNewRoles.AccessorySpellbook";
    }
}
