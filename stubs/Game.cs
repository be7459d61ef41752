// Stand-in for the game's own classes (global namespace): called members only, with no game behind them.
using System;
using System.Collections.Generic;
using Fusion;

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
