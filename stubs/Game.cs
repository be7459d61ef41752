// Stand-in for the game's own classes (global namespace): called members only, with no game behind them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

public class StateMachine<T>
{
    public class State
    {
        public Action<T> onEnter;
    }

    private readonly Dictionary<T, State> states = new Dictionary<T, State>();

    public State this[T key]
    {
        get
        {
            if (!states.TryGetValue(key, out State state))
                states[key] = state = new State();
            return state;
        }
    }

    public T Current { get; private set; }

    public void ChangeState(T next)
    {
        T previous = Current;
        Current = next;
        this[next].onEnter?.Invoke(previous);
    }
}

public class GameState : NetworkBehaviour
{
    public enum EGameState
    {
        None,
        Pregame,
        Starting,
        InGame,
        Night,
        Meeting,
        End,
        Paused
    }

    private StateMachine<EGameState> StateMachine = new StateMachine<EGameState>();

    public override void Spawned()
    {
    }

    public EGameState Current => StateMachine.Current;

    public void ChangeState(EGameState next) => StateMachine.ChangeState(next);

    /// <summary>Changes the state at once: the stand-in does not wait out the delay.</summary>
    public void Server_DelaySetState(EGameState next, float delay) => ChangeState(next);
}

public class PlayerController : NetworkBehaviour
{
    public PlayerRef Ref => Object.InputAuthority;

    public PlayerEffectsManager PlayerEffectManager => GetComponent<PlayerEffectsManager>();

    [Networked] public Item Item { get; set; }

    private SkinnedMeshRenderer villagerMeshRenderer = new GameObject("VillagerMesh").AddComponent<SkinnedMeshRenderer>();
    private SkinnedMeshRenderer wolfMeshRenderer = new GameObject("WolfMesh").AddComponent<SkinnedMeshRenderer>();
    /// <summary>
    /// Built with new rather than added to a GameObject, this Animator has no engine object behind
    /// it, so Unity compares it equal to null and it animates nothing, unlike the game's character,
    /// whose animators drive its villager and wolf models.
    /// </summary>
    private Animator villagerAnimator = new Animator();
    private Animator wolfAnimator = new Animator();
    private ParticleSystem smokeParticleSystem = new GameObject("Smoke").AddComponent<ParticleSystem>();
    private Light shotLight = new GameObject("ShotLight").AddComponent<Light>();

    [Networked] private TickTimer WolfDelay { get; set; }

    [Networked] private int HatIndex { get; set; }

    private void UpdateCollider()
    {
    }

    public override void Spawned()
    {
        LocalCameraHandler.PovPlayer = this;
        LocalCameraHandler.LocalCamera = gameObject.AddComponent<Camera>();
        PlayerRegistry.Add(this);
        GameManager.Instance?.gameUI.AddPlayerDisplay(this);
    }

    public override void Despawned(NetworkRunner runner, bool hasState) => PlayerRegistry.Remove(this);

    public enum PlayerRole
    {
        None,
        Villager,
        Wolf,
        Hunter,
        Alchemist,
        Beast
    }

    public static PlayerController Local => PlayerRegistry.Players.FirstOrDefault(p => p.HasInputAuthority);

    [Networked] public PlayerRole Role { get; set; } = PlayerRole.Villager;
    [Networked] public NetworkBool IsWolf { get; set; }
    [Networked] public NetworkBool IsDead { get; set; }
    [Networked] public NetworkBool IsDeadChannel { get; set; }
    [Networked] public NetworkBool IsGunLoaded { get; set; }
    [Networked] public NetworkBool IsAiming { get; set; }
    [Networked] public NetworkBool IsZooming { get; set; }
    [Networked] public NetworkBool IsClimbing { get; set; }
    [Networked] public NetworkBool IsTalking { get; set; }
    [Networked] public NetworkBool IsTrapped { get; set; }
    [Networked] public NetworkBool IsMoving { get; set; }
    [Networked] public NetworkBool TransformedNight { get; set; }
    [Networked] public NetworkBool CanMove { get; set; } = true;
    [Networked] public NetworkBool CanMoveAnimation { get; set; } = true;
    [Networked] public float Hunger { get; set; } = 100f;
    [Networked] public int IdVoted { get; set; } = -1;
    [Networked] public PlayerRef Killer { get; set; }
    [Networked] public Effect.ActionType MovementAction { get; set; }
    [Networked] public NetworkPlayerData PlayerData { get; set; }
    public int Index => Ref.PlayerId;
    public LocalCameraHandler LocalCameraHandler { get; } = new LocalCameraHandler();
    public CharacterMovementHandler CharacterMovementHandler => GetComponent<CharacterMovementHandler>() ?? gameObject.AddComponent<CharacterMovementHandler>();
    public GameObject hats { get; } = new GameObject("hats");
    public GameObject hatsContainer { get; } = new GameObject("hatsContainer");
    private Transform villagerHandLeft = new GameObject("handLeft").transform;
    private Transform villagerHandRight = new GameObject("handRight").transform;
    private Transform villagerItem = new GameObject("item").transform;

    public Transform FindVillagerHandLeft() => villagerHandLeft;
    public Transform FindVillagerHandRight() => villagerHandRight;
    public Transform FindVillagerItem() => villagerItem;

    public bool IsStarving() => Hunger <= 0f;

    public void Feed(float amount) => Hunger = Mathf.Min(GameManager.Instance.MaxHunger, Hunger + amount);

    public bool CheckDoorRayCast() => true;

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void Rpc_Kill(PlayerRef killer)
    {
        Killer = killer;
        IsDead = true;
    }

    public void EnableInteractCollider(bool enabled)
    {
    }

    public void EnablePlayerHitBox(bool enabled)
    {
    }

    public void ShowThirdPersonModels(bool visible)
    {
    }

    public void UpdateAnimation(int hash, bool value = true)
    {
    }

    public void UpdateCameraAnchorOffset()
    {
    }

    public void UpdateIsMoving(bool moving)
    {
    }

    public void UpdateModel(bool wolf)
    {
    }

    public IEnumerator WaitAndResetAttackAnimation()
    {
        yield break;
    }
}

public class GameManager : NetworkBehaviour
{
    public static GameManager Instance { get; private set; }
    public static GameState State { get; private set; }
    public static GameState.EGameState LocalGameState => State != null ? State.Current : GameState.EGameState.None;
    public static LightingManager LightingManager { get; } = new LightingManager();
    public GameUI gameUI;
    [SerializeField] private Item[] spawnableItemPrefabs = { Prefab<LockItem>(), Prefab<TrapItem>(), Prefab<SmokeItem>(), Prefab<SpyglassItem>() };
    [SerializeField] private Potion potionPrefab = Prefab<Potion>();
    [SerializeField] private BulletItem bulletPrefab = Prefab<BulletItem>();
    [SerializeField] private Transform[] mapSpawns = new Transform[0];
    private List<Effect> _potionEffects = EffectManager.GetEffects();

    /// <summary>A prefab of the game: an inactive network object holding the component.</summary>
    internal static T Prefab<T>() where T : Component, new()
    {
        var prefab = new GameObject(typeof(T).Name);
        prefab.SetActive(false);
        prefab.AddComponent<NetworkObject>();
        return prefab.AddComponent<T>();
    }
    public PreviewCamera previewCamera = new PreviewCamera();
    public int MapID = 1;
    public float MaxHunger = 100f;
    public float DayDuration = 120f;
    public float NightDuration = 60f;
    public float TransformationTime = 5f;
    public float LootSpawnRate = 1f;
    public int Score;
    public bool ShowAlly = true;
    public bool CanVote = true;
    public bool IsFinished;

    /// <summary>Starts a game on the runner, as the game does when a session opens: its manager and its state.</summary>
    public static GameManager StartGame(NetworkRunner runner)
    {
        var prefab = new GameObject("GameManager");
        prefab.AddComponent<NetworkObject>();
        prefab.AddComponent<GameState>();
        prefab.AddComponent<GameManager>();
        GameManager game = runner.Spawn(prefab.GetComponent<NetworkObject>(), null, null, runner.LocalPlayer).GetComponent<GameManager>();
        Destroy(prefab);
        return game;
    }

    /// <summary>Spawns the character of a player who joins, as the game's player prefab holds it.</summary>
    public PlayerController SpawnPlayer(PlayerRef player, string username, string id)
    {
        var prefab = new GameObject("Player");
        prefab.AddComponent<NetworkObject>();
        prefab.AddComponent<PlayerEffectsManager>();
        prefab.AddComponent<CharacterMovementHandler>();
        new GameObject("Voice").AddComponent<VoiceSpeaker>().transform.SetParent(prefab.transform);
        prefab.AddComponent<PlayerController>();
        PlayerController spawned = Runner.Spawn(prefab.GetComponent<NetworkObject>(), Vector3.zero, Quaternion.identity, player,
            (_, no) => no.GetComponent<PlayerController>().PlayerData = new NetworkPlayerData { Username = username, ID = id }).GetComponent<PlayerController>();
        Destroy(prefab);
        return spawned;
    }

    public override void Spawned()
    {
        Instance = this;
        State = GetComponent<GameState>();
        gameUI = gameUI ?? FindObjectOfType<GameUI>() ?? new GameObject("GameUI").AddComponent<GameUI>();
        // The map's spawn (maps are numbered from 1) and its teleporters, as each of the game's maps holds a few.
        mapSpawns = new[] { new GameObject("MapSpawn").transform };
        mapSpawns[0].SetParent(transform);
        // Its doors, loot and lanterns.
        for (int i = 0; i < 2; i++)
        {
            Runner.Spawn<Door>(PlayerRef.None).transform.position = new Vector3(i * 20 - 10, 0, 10);
            Runner.Spawn<Loot>(PlayerRef.None).transform.position = new Vector3(i * 20 - 10, 0, -20);
            var lantern = new GameObject("Lantern").AddComponent<Lantern>();
            lantern.transform.position = new Vector3(i * 20 - 10, 3, -10);
            lantern.transform.SetParent(transform);
        }
        for (int i = 0; i < 4; i++)
        {
            var teleporter = new GameObject("Teleporter").AddComponent<Teleporter>();
            teleporter.MapID = MapID;
            teleporter.transform.position = new Vector3(i * 10 - 15, 0, 20);
            teleporter.transform.SetParent(transform);
        }
    }

    public void CheckForEndGame()
    {
    }

    public void GiveAlchemistPotions()
    {
    }

    public void LeaveGame()
    {
    }

    [Rpc]
    public static void Rpc_BroadcastFollowSound(NetworkRunner runner, string sound, Vector3 position, float range = 20f, float volume = 1f)
    {
    }

    [Rpc]
    public static void Rpc_DeletePlayer(NetworkRunner runner, PlayerRef player) => PlayerRegistry.GetPlayer(player)?.Runner.Despawn(PlayerRegistry.GetPlayer(player).Object);

    [Rpc]
    public static void Rpc_DisplayDeadPlayers(NetworkRunner runner)
    {
    }

    public void QuitGame()
    {
    }

}

public class GameUI : MonoBehaviour
{
    private LocalizeStringEvent role;
    private TextMeshProUGUI roleText;
    private LocalizeStringEvent roleDescription;
    private LocalizeStringEvent transition;
    private TextMeshProUGUI transitionText;
    private TextMeshProUGUI wolvesRecap;
    private readonly Dictionary<PlayerRef, PlayerDisplay> _playerDisplays = new Dictionary<PlayerRef, PlayerDisplay>();

    /// <summary>Adds the player to the list of players shown on screen.</summary>
    public void AddPlayerDisplay(PlayerController player) =>
        _playerDisplays[player.Ref] = new GameObject("PlayerDisplay").AddComponent<PlayerDisplay>();

    private void Awake()
    {
        var transitionObject = new GameObject("Transition");
        transition = transitionObject.AddComponent<LocalizeStringEvent>();
        transitionText = transitionObject.AddComponent<TextMeshProUGUI>();
        wolvesRecap = new GameObject("WolvesRecap").AddComponent<TextMeshProUGUI>();
        var roleObject = new GameObject("Role");
        role = roleObject.AddComponent<LocalizeStringEvent>();
        roleObject.AddComponent<TextMeshProUGUI>();
        roleText = new GameObject("RoleText").AddComponent<TextMeshProUGUI>();
        var descriptionObject = new GameObject("RoleDescription");
        roleDescription = descriptionObject.AddComponent<LocalizeStringEvent>();
        descriptionObject.AddComponent<TextMeshProUGUI>();
    }

    /// <summary>The HUD's frame: the stand-in draws nothing.</summary>
    private void Update()
    {
    }

    public static Color VillagerColor = new Color(0.4f, 0.8f, 1f);
    public static Color WolfColor = new Color(0.9f, 0.2f, 0.2f);
    public static Color HunterColor = new Color(1f, 0.6f, 0.1f);
    public static Color AlchemistColor = new Color(0.6f, 0.3f, 0.9f);

    /// <summary>The game's own role line: the side's key and colour.</summary>
    public void UpdateRole(PlayerController.PlayerRole playerRole)
    {
        role.StringReference.SetReference("UI Text", "ROLE_" + playerRole.ToString().ToUpperInvariant());
        role.RefreshString();
        roleText.color = playerRole == PlayerController.PlayerRole.Wolf ? WolfColor : VillagerColor;
    }

    public void UpdateSpectatedUsername(string username, PlayerController.PlayerRole role)
    {
    }

    public void ShowWolvesRecap(bool show)
    {
    }

    public void UpdateWolvesRecap(string recap)
    {
    }

    public void StartFade(bool fadeIn)
    {
    }

    public void UpdateAlly(string ally)
    {
    }

    public void UpdateCursor(bool visible)
    {
    }

    public void UpdateDeadPlayer(PlayerRef player)
    {
    }

    public void UpdateTransitionText(string key, Color color, params object[] arguments)
    {
    }

    public List<Effect> DisplayedEffects { get; } = new List<Effect>();

    public void AddEffectDisplay(Effect effect) => DisplayedEffects.Add(effect);

}

/// <summary>A timed effect on a player: it lives as its own network object until its timer runs out.</summary>
public class Effect : NetworkBehaviour
{
    public enum EffectType
    {
        Positive,
        Negative,
        Both
    }

    public enum ActionType
    {
        None,
        Stop
    }

    [SerializeField] private float duration = 10f;
    [SerializeField] private string translateKey;
    [SerializeField] private EffectType effectType = EffectType.Both;
    private PlayerRef _EffectPlayer;

    public Effect()
    {
    }

    /// <summary>A kind of effect of the game: its translation key and whether it helps or harms.</summary>
    protected Effect(string translateKey, EffectType effectType)
    {
        this.translateKey = translateKey;
        this.effectType = effectType;
    }
    private CustomTickTimer _EffectTimer;

    [Networked] public PlayerRef EffectPlayer { get => _EffectPlayer; set => _EffectPlayer = value; }

    [Networked] public CustomTickTimer EffectTimer { get => _EffectTimer; set => _EffectTimer = value; }

    /// <summary>The id of the spawned effect; an effect's prefab, never spawned, has none.</summary>
    public NetworkId Id => Object != null ? Object.Id : default;

    public EffectType GetEffectType() => effectType;

    public string GetTranslateKey() => translateKey;

    /// <summary>What the effect does to its player once applied; the game's own effects do nothing more here.</summary>
    protected virtual void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
    {
    }

    public override void FixedUpdateNetwork()
    {
        if (HasStateAuthority && EffectTimer.Expired(Runner))
            PlayerRegistry.GetPlayer(EffectPlayer)?.PlayerEffectManager.RemoveEffect(Id);
    }
}

/// <summary>Keeps the ids of the effects on one player.</summary>
public class PlayerEffectsManager : NetworkBehaviour
{
    public List<NetworkId> ActiveEffects { get; } = new List<NetworkId>();

    [Networked] public NetworkBool Audition { get; set; }
    [Networked] public NetworkBool BonusSpeed { get; set; }
    [Networked(OnChanged = nameof(GiantChanged))] public NetworkBool Giant { get; set; }
    [Networked] public NetworkBool Glowing { get; set; }
    [Networked(OnChanged = nameof(InvisibleChanged))] public NetworkBool Invisible { get; set; }
    [Networked] public NetworkBool NightVision { get; set; }
    [Networked] public NetworkBool Paranoia { get; set; }

    private PlayerController _playerController;

    public override void Spawned() => _playerController = GetComponent<PlayerController>();
    private Transform villager = new GameObject("Villager").transform;
    private Light glowingLight = new GameObject("GlowingLight").AddComponent<Light>();
    private Transform wolf = new GameObject("Wolf").transform;

    public static void GiantChanged(Changed<PlayerEffectsManager> changed)
    {
    }

    public static void InvisibleChanged(Changed<PlayerEffectsManager> changed)
    {
    }

    public void ClearEffects() => ActiveEffects.ToList().ForEach(RemoveEffect);

    public void ApplyEffect(Effect effect) => ActiveEffects.Add(effect.Object.Id);

    public IEnumerable<Effect> GetActiveEffects() =>
        ActiveEffects.Select(id => Runner.TryGetNetworkedBehaviourFromNetworkedObjectRef<Effect>(id)).Where(e => e != null).ToList();

    public void RemoveEffect(NetworkId id)
    {
        if (!ActiveEffects.Remove(id))
            return;
        NetworkObject effect = Runner.FindObject(id);
        if (effect != null)
            Runner.Despawn(effect);
    }
}

public class DraftManager : NetworkBehaviour
{
    public enum DraftPlayerMainRole
    {
        NormalVillager,
        EliteVillager,
        Traitor,
        Wolf,
        WolfPup
    }

}

public class Teleporter : NetworkBehaviour
{
    public int MapID;

}

public struct NetworkTeleportData
{
    public Vector3 Position;
    public Quaternion Rotation;
    public bool ResetLook;

    public NetworkTeleportData(Vector3 position, Quaternion rotation, bool resetLook)
    {
        Position = position;
        Rotation = rotation;
        ResetLook = resetLook;
    }

    public static NetworkTeleportData None => default;

    public bool IsNone => Equals(None);
}

public class LocalCameraHandler
{
    public PlayerController PovPlayer;

    public void SwitchPov(PlayerController player) => PovPlayer = player;
    /// <summary>The player's view, on the player's own object: it looks where the player faces.</summary>
    public Camera LocalCamera;
}

public class CharacterMovementHandler : MonoBehaviour
{
    /// <summary>
    /// A MonoBehaviour made with new belongs to no GameObject, so Unity compares it equal to null
    /// and gives it no Update or physics, unlike the game's movement handler, whose character
    /// controller is a component of the player.
    /// </summary>
    private NetworkCharacterControllerPrototypeCustom _networkCharacterControllerPrototypeCustom = new NetworkCharacterControllerPrototypeCustom();

    public NetworkTeleportData TeleportData;
}

public struct NetworkPlayerData
{
    public string Username;
    public string ID;

    public bool IsValid => !string.IsNullOrEmpty(ID);
}

public class LightingManager
{
    public bool IsNight;
    public bool IsTransition;

    public void UpdateWolfEffect(float amount)
    {
    }
}

public class PreviewCamera
{
    public bool IsPreviewCameraActive;
}

public class Trap : NetworkBehaviour
{
    /// <summary>
    /// Made with new, this Animator has no engine object behind it and Unity treats it as null, so
    /// the stub's trap plays no closing animation.
    /// </summary>
    private Animator animator = new Animator();

    [Networked] public PlayerRef Owner { get; set; }

    private PlayerRef _TrappedPlayer;

    [Networked] public PlayerRef TrappedPlayer { get => _TrappedPlayer; set => _TrappedPlayer = value; }

    [Networked] public NetworkBool Closed { get; set; }

    public void Init(PlayerRef owner) => Owner = owner;

    public bool TrapCanBeDisarmed() => !Closed;

}

/// <summary>An item a player holds: used by its owner, with a quantity and a delay between uses.</summary>
public class Item : NetworkBehaviour
{
    [SerializeField] private float resetDelay = 1f;

    private PlayerRef _Owner;

    [Networked] public PlayerRef Owner { get => _Owner; set => _Owner = value; }

    [Networked] public int ItemQuantity { get; set; } = 1;

    [Networked] public TickTimer ItemTimer { get; set; }

    [Networked] public TickTimer TriggerTimer { get; set; }

    [Networked] public TickTimer AnimationTimer { get; set; }

    [SerializeField] private string translateKey;

    public string ItemToTranslateKey() => translateKey ?? GetType().Name;

    public override void Spawned()
    {
    }

    public Item SpawnItem(Vector3 position, Quaternion rotation, NetworkRunner runner) => runner.Spawn(this, position, rotation);

    public void Cancel()
    {
        TriggerTimer = TickTimer.None;
        AnimationTimer = TickTimer.None;
        ItemCancelled();
    }

    /// <summary>Networked values live in the properties themselves here: nothing to copy.</summary>
    public void CopyStateToBackingFields()
    {
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void Rpc_ClaimItem(PlayerRef player)
    {
        PlayerController owner = PlayerRegistry.GetPlayer(player);
        if (owner == null)
            return;
        Owner = player;
        owner.Item = this;
        ItemCollected();
    }

    /// <summary>The owner uses the item: it fires when it can be used and is not cooling down.</summary>
    public void Use()
    {
        if (!ItemTimer.IsRunning && CanUseItem())
            ItemTriggered();
    }

    public void StartDelayTimer(float delay) => ItemTimer = TickTimer.CreateFromSeconds(Runner, delay);

    public override void FixedUpdateNetwork()
    {
        if (ItemTimer.Expired(Runner))
            ItemTimer = TickTimer.None;
    }

    public void DestroyItem()
    {
        PlayerController owner = PlayerRegistry.GetPlayer(Owner);
        if (owner != null && owner.Item == this)
            owner.Item = null;
        Runner.Despawn(Object);
    }

    protected virtual void ItemCollected()
    {
    }

    protected virtual bool CanUseItem() => true;

    protected virtual void ItemTriggered()
    {
    }

    protected virtual void ItemCancelled()
    {
    }

    protected virtual void AnimationStarted()
    {
    }

    protected virtual void AnimationCancelled()
    {
    }

    protected virtual void AnimationEnded()
    {
    }
}

/// <summary>The game's players, filled as their controllers spawn.</summary>
public static class PlayerRegistry
{
    private static readonly List<PlayerController> players = new List<PlayerController>();

    public static IEnumerable<PlayerController> Players => players.ToList();

    public static int Count => players.Count;

    public static PlayerController GetPlayer(PlayerRef player) => players.FirstOrDefault(p => p.Ref == player);

    public static bool HasPlayer(PlayerRef player) => players.Any(p => p.Ref == player);

    public static void ForEach(Action<PlayerController> action) => players.ToList().ForEach(action);

    public static bool Any(Func<PlayerController, bool> predicate) => players.Any(predicate);

    public static int CountWhere(Func<PlayerController, bool> predicate) => players.Count(predicate);

    public static IEnumerable<PlayerController> Where(Func<PlayerController, bool> predicate) => players.Where(predicate).ToList();

    internal static void Add(PlayerController player) => players.Add(player);

    internal static void Remove(PlayerController player) => players.Remove(player);
}

public class TranslationManager
{
    public static TranslationManager Instance { get; } = new TranslationManager();

    private readonly Dictionary<string, string> translations = new Dictionary<string, string>();

    public void Add(string key, string text) => translations[key] = text;

    /// <summary>The text of a key as the stats record it: the same text as shown.</summary>
    public string GetTranslationForStats(string key) => GetTranslation(key);

    /// <summary>The text of a key, or the key itself when it has none.</summary>
    public string GetTranslation(string key) => key != null && translations.TryGetValue(key, out string text) ? text : key;
}

/// <summary>The game's tick timer, which also tells how far through its span it is.</summary>
public struct CustomTickTimer
{
    private int _start;
    private int _target;

    public static CustomTickTimer None => default;

    public bool IsRunning => _target > 0;

    public static CustomTickTimer CreateFromTicks(NetworkRunner runner, int ticks) =>
        new CustomTickTimer { _start = runner.Tick, _target = runner.Tick + Math.Max(ticks, 1) };

    public bool Expired(NetworkRunner runner) => IsRunning && runner.Tick >= _target;

    public float NormalizedValue(NetworkRunner runner) =>
        IsRunning ? Mathf.Clamp01((float)(runner.Tick - _start) / (_target - _start)) : 0f;
}

public static class AudioManager
{
    public enum MixerTarget
    {
        Sfx,
        Foley
    }

    public static void Play(string sound, MixerTarget target = MixerTarget.Sfx, float volume = 1f, float pitch = 1f)
    {
    }

    public static void PlayPosition(string sound, Vector3 position, MixerTarget target, float range, float volume)
    {
    }

    public static void PlayAndFollow(string sound, Transform follow, MixerTarget target, float range, float volume)
    {
    }
}

/// <summary>The game's table of its effect prefabs, the potions' effects among them.</summary>
public class EffectManager
{
    private static EffectManager _instance = new EffectManager();
    private static readonly List<Effect> effects = new[]
        {
            typeof(SpeedEffect), typeof(InvisibilityEffect), typeof(GiantEffect), typeof(NightVision), typeof(AuditionEffect),
            typeof(FlatulenceEffect), typeof(ParanoiaEffect), typeof(GlowingEffect)
        }
        .Select(type =>
        {
            var prefab = new GameObject(type.Name);
            prefab.SetActive(false);
            prefab.AddComponent<NetworkObject>();
            return (Effect)prefab.AddComponent(type);
        })
        .ToList();

    /// <summary>How far the wolves' music is heard from a wolf.</summary>
    private float WolfMusicDistance(PlayerController wolf) => 30f;

    public static List<Effect> GetEffects() => effects.ToList();

    public static Effect GetEffect(int index) => index >= 0 && index < effects.Count ? effects[index] : null;

    public static int GetEffectIndex(Effect effect) => effects.IndexOf(effect);
}

public static class ColorAdjustmentManager
{
    public static void FlashScreen(Color color)
    {
    }

    public static void UpdateColorAdjustment()
    {
    }
}

public static class ColorManager
{
    private static readonly Color[] colors = { Color.red, Color.blue, Color.green, Color.yellow, Color.cyan, Color.magenta, Color.white, Color.gray };

    public static Color GetColor(int index) => colors[Math.Abs(index) % colors.Length];
}

public static class SkinPicker
{
    public static int SkinsLength = 8;
}

public class ExtraSettings
{
    public static ExtraSettings Instance { get; } = new ExtraSettings();

    public bool DisableLivingVoicesWhenInDeadChannel;
}

public static class Managers
{
    public enum InputActionName
    {
        Ability1,
        Ability2,
        Ability2Hold
    }
}

public class PlayerSoundEffect
{
    public enum EGamePlayerEffect
    {
        Break
    }
}

public class Potion : Item
{
    /// <summary>The colours a potion's flask can take; the last is the alchemist's.</summary>
    private static Color[] PotionColors = { Color.red, Color.green, Color.blue, Color.magenta };
    [Networked] public int ColorIndex { get; set; }
    [Networked] public int EffectIndex { get; set; }

    public void Init(int colorIndex, int effectIndex)
    {
        ColorIndex = colorIndex;
        EffectIndex = effectIndex;
    }
}

public class SmokeItem : Item
{
    [SerializeField] private GameObject smokePrefab = GameManager.Prefab<Smoke>().gameObject;
}

public class TrapItem : Item
{
    [SerializeField] private Trap trapPrefab = GameManager.Prefab<Trap>();
}

public class SpyglassItem : Item
{
}

public class BulletItem : Item
{
}

public class LockItem : Item
{
}

public class Smoke : NetworkBehaviour
{
    [Networked] public TickTimer SmokeTimer { get; set; }

    public void Init(Vector3 position) => transform.position = position;
}

public class Loot : NetworkBehaviour
{
    [Networked] public NetworkBool Available { get; set; } = true;
}

/// <summary>A lantern of the map.</summary>
public class Lantern : MonoBehaviour
{
}

public class Door : NetworkBehaviour
{
    /// <summary>
    /// Made with new, this Animator has no engine object behind it and Unity treats it as null, so
    /// the stub's door only flips IsOpen and plays no opening animation.
    /// </summary>
    private Animator _animator = new Animator();

    [Networked] public NetworkBool IsOpen { get; set; }
    [Networked] public NetworkBool IsLocked { get; set; }
    [Networked] public NetworkBool IsMoving { get; set; }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void Rpc_Interact(PlayerRef player)
    {
        if (!IsLocked)
            IsOpen = !IsOpen;
    }
}

public class VoiceSpeaker : MonoBehaviour
{
    public float Pitch { get; private set; } = 1f;

    public void UpdatePitch(float pitch) => Pitch = pitch;
}

public class PlayerDisplay : MonoBehaviour
{
    private TextMeshProUGUI username = new GameObject("Username").AddComponent<TextMeshProUGUI>();
    private UnityEngine.UI.Image deadIcon = new GameObject("DeadIcon").AddComponent<UnityEngine.UI.Image>();
    private UnityEngine.UI.Image borderColor = new GameObject("Border").AddComponent<UnityEngine.UI.Image>();
    private bool _isDead;
}

public class NetworkCharacterControllerPrototypeCustom : MonoBehaviour
{
    public float gravity = -20f;
    public float maxSpeed = 6f;
}

public class FlatulenceEffect : Effect
{
    public FlatulenceEffect() : base("EFFECT_FLATULENCE", EffectType.Negative)
    {
    }
}

public class ParanoiaEffect : Effect
{
    public ParanoiaEffect() : base("EFFECT_PARANOIA", EffectType.Negative)
    {
    }
}

public class GlowingEffect : Effect
{
    public GlowingEffect() : base("EFFECT_GLOWING", EffectType.Negative)
    {
    }
}

public class SpeedEffect : Effect
{
    public SpeedEffect() : base("EFFECT_SPEED", EffectType.Positive)
    {
    }
}

public class InvisibilityEffect : Effect
{
    public InvisibilityEffect() : base("EFFECT_INVISIBILITY", EffectType.Positive)
    {
    }
}

public class GiantEffect : Effect
{
    public GiantEffect() : base("EFFECT_GIANT", EffectType.Positive)
    {
    }
}

public class NightVision : Effect
{
    public NightVision() : base("EFFECT_NIGHT_VISION", EffectType.Positive)
    {
    }
}

public class AuditionEffect : Effect
{
    public AuditionEffect() : base("EFFECT_AUDITION", EffectType.Positive)
    {
    }
}

public static class ItemUtility
{
    public static Item SpawnItem(Item prefab, Vector3 position, Quaternion rotation, NetworkRunner runner) =>
        runner.Spawn(prefab, position, rotation);

    public static string ItemToTranslateKey(Item item) => item.ItemToTranslateKey();
}
