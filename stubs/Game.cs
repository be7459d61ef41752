// Stand-in for the game's own classes (global namespace): called members only, with no game behind them.
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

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
        Pregame,
        InGame
    }

    private StateMachine<EGameState> StateMachine = new StateMachine<EGameState>();

    public override void Spawned()
    {
    }

    public void ChangeState(EGameState next) => StateMachine.ChangeState(next);
}

public class PlayerController : NetworkBehaviour
{
    public PlayerRef Ref => Object.InputAuthority;

    public PlayerEffectsManager PlayerEffectManager => GetComponent<PlayerEffectsManager>();

    [Networked] public Item Item { get; set; }

    public override void Spawned() => PlayerRegistry.Add(this);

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

    public enum MovementActionType
    {
        None,
        Stop
    }

    public bool CheckDoorRayCast() => true;
}

public class GameManager : NetworkBehaviour
{
    public void QuitGame()
    {
    }

}

public class GameUI : MonoBehaviour
{
    public void UpdateRole(PlayerController.PlayerRole playerRole)
    {
    }

    public void AddEffectDisplay(Effect effect)
    {
    }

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
        None
    }

    [SerializeField] private float duration = 10f;
    [SerializeField] private string translateKey;
    [SerializeField] private EffectType effectType = EffectType.Both;
    private PlayerRef _EffectPlayer;
    private CustomTickTimer _EffectTimer;

    [Networked] public PlayerRef EffectPlayer { get => _EffectPlayer; set => _EffectPlayer = value; }

    [Networked] public CustomTickTimer EffectTimer { get => _EffectTimer; set => _EffectTimer = value; }

    public NetworkId Id => Object.Id;

    public EffectType GetEffectType() => effectType;

    public string GetTranslateKey() => translateKey;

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
}

public struct NetworkTeleportData
{
}

public class Trap : NetworkBehaviour
{
}

/// <summary>An item a player holds: used by its owner, with a quantity and a delay between uses.</summary>
public class Item : NetworkBehaviour
{
    [SerializeField] private float resetDelay = 1f;

    [Networked] public PlayerRef Owner { get; set; }

    [Networked] public int ItemQuantity { get; set; } = 1;

    [Networked] public TickTimer ItemTimer { get; set; }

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

    internal static void Add(PlayerController player) => players.Add(player);

    internal static void Remove(PlayerController player) => players.Remove(player);
}

public class TranslationManager
{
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
