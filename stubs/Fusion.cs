// Stand-in for Photon Fusion: network behaviours and a runner that spawns, ticks and despawns them locally,
// raises the change callbacks of [Networked] properties after each tick and runs [Rpc] methods where they are called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Fusion
{
    public struct PlayerRef : IEquatable<PlayerRef>
    {
        private int raw;

        public static PlayerRef None => default;

        public int PlayerId { get => raw - 1; set => raw = value + 1; }

        public bool IsNone => raw == 0;

        public bool IsValid => raw > 0;

        public static PlayerRef FromIndex(int index) => new PlayerRef { PlayerId = index };

        public bool Equals(PlayerRef other) => raw == other.raw;
        public override bool Equals(object obj) => obj is PlayerRef p && Equals(p);
        public override int GetHashCode() => raw;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a.raw == b.raw;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a.raw != b.raw;
        public static implicit operator int(PlayerRef player) => player.PlayerId;

        public override string ToString() => IsNone ? "[Player:None]" : $"[Player:{PlayerId}]";
    }

    public struct NetworkBool : IEquatable<NetworkBool>
    {
        private readonly bool value;

        public NetworkBool(bool value) => this.value = value;

        public static implicit operator bool(NetworkBool b) => b.value;
        public static implicit operator NetworkBool(bool b) => new NetworkBool(b);
        public bool Equals(NetworkBool other) => value == other.value;
        public override bool Equals(object obj) => obj is NetworkBool b && Equals(b);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }

    public struct NetworkId : IEquatable<NetworkId>
    {
        public uint Raw;

        public bool IsValid => Raw != 0;

        public bool Equals(NetworkId other) => Raw == other.Raw;
        public override bool Equals(object obj) => obj is NetworkId id && Equals(id);
        public override int GetHashCode() => (int)Raw;
        public static bool operator ==(NetworkId a, NetworkId b) => a.Raw == b.Raw;
        public static bool operator !=(NetworkId a, NetworkId b) => a.Raw != b.Raw;
        public override string ToString() => $"[Id:{Raw}]";
    }

    public struct NetworkPrefabId : IEquatable<NetworkPrefabId>
    {
        public uint RawValue;

        public bool IsValid => RawValue != 0;

        public bool Equals(NetworkPrefabId other) => RawValue == other.RawValue;
        public override bool Equals(object obj) => obj is NetworkPrefabId id && Equals(id);
        public override int GetHashCode() => (int)RawValue;
    }

    /// <summary>A timer counted in simulation ticks.</summary>
    public struct TickTimer : IEquatable<TickTimer>
    {
        private int target;

        public static TickTimer None => default;

        public bool IsRunning => target > 0;

        public int? TargetTick => IsRunning ? target : (int?)null;

        public static TickTimer CreateFromTicks(NetworkRunner runner, int ticks) => new TickTimer { target = runner.Tick + Math.Max(ticks, 1) };

        public static TickTimer CreateFromSeconds(NetworkRunner runner, float seconds) =>
            CreateFromTicks(runner, (int)Math.Ceiling(seconds * runner.Config.Simulation.TickRate));

        public bool Expired(NetworkRunner runner) => IsRunning && runner != null && runner.Tick >= target;

        public bool ExpiredOrNotRunning(NetworkRunner runner) => !IsRunning || Expired(runner);

        public float? RemainingTime(NetworkRunner runner) => IsRunning ? Math.Max(target - runner.Tick, 0) * runner.DeltaTime : (float?)null;

        public int? RemainingTicks(NetworkRunner runner) => IsRunning ? Math.Max(target - runner.Tick, 0) : (int?)null;

        public bool Equals(TickTimer other) => target == other.target;
        public override bool Equals(object obj) => obj is TickTimer t && Equals(t);
        public override int GetHashCode() => target;
    }

    /// <summary>What a change callback of a [Networked] property receives.</summary>
    public class Changed<T> where T : NetworkBehaviour
    {
        /// <summary>
        /// This stub's Changed&lt;T&gt; carries only the behaviour, so a callback reads the current
        /// values. Fusion's Changed&lt;T&gt; also has LoadOld and LoadNew, which switch the
        /// behaviour between its previous and its new state.
        /// </summary>
        public T Behaviour { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NetworkedAttribute : Attribute
    {
        public string OnChanged { get; set; }
    }

    [Flags]
    public enum RpcSources
    {
        StateAuthority = 1,
        InputAuthority = 2,
        Proxies = 4,
        All = StateAuthority | InputAuthority | Proxies
    }

    [Flags]
    public enum RpcTargets
    {
        StateAuthority = 1,
        InputAuthority = 2,
        Proxies = 4,
        All = StateAuthority | InputAuthority | Proxies
    }

    public enum RpcChannel
    {
        Reliable,
        Unreliable
    }

    /// <summary>Marks a remote procedure call; with one local peer, calling the method runs it.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute()
        {
        }

        public RpcAttribute(RpcSources sources, RpcTargets targets)
        {
            Sources = sources;
            Targets = targets;
        }

        /// <summary>
        /// In this stub, Sources and Targets are stored but never checked, and the method body just
        /// runs where it is called. Fusion sends the call over the network to the listed targets
        /// and accepts it only from the listed sources.
        /// </summary>
        public RpcSources Sources { get; }
        public RpcTargets Targets { get; }
        public RpcChannel Channel { get; set; }
        public bool InvokeLocal { get; set; } = true;
    }

    public enum SimulationStages
    {
        Forward,
        Resimulate
    }

    public class SimulationConfig
    {
        public int TickRate = 60;
    }

    public class NetworkProjectConfig
    {
        public SimulationConfig Simulation = new SimulationConfig();
    }

    public class Simulation
    {
        public int Tick { get; internal set; } = 1;
    }

    public class SimulationBehaviour : MonoBehaviour
    {
        public NetworkRunner Runner { get; internal set; }

        public virtual void FixedUpdateNetwork()
        {
        }
    }

    public class NetworkBehaviour : SimulationBehaviour
    {
        internal Dictionary<PropertyInfo, object> snapshot;

        public NetworkObject Object { get; internal set; }

        public bool HasStateAuthority => Object != null && Object.HasStateAuthority;

        public bool HasInputAuthority => Object != null && Object.HasInputAuthority;

        public virtual void Spawned()
        {
        }

        public virtual void Despawned(NetworkRunner runner, bool hasState)
        {
        }

        /// <summary>Networked values live in the properties themselves here: nothing to copy.</summary>
        public void CopyBackingFieldsToState(bool firstTime)
        {
        }
    }

    public class NetworkObject : Behaviour
    {
        public NetworkRunner Runner { get; internal set; }
        public NetworkId Id { get; internal set; }
        public PlayerRef InputAuthority { get; internal set; } = PlayerRef.None;
        public bool HasStateAuthority => Runner != null && Runner.IsServer;
        public bool HasInputAuthority => Runner != null && InputAuthority.IsValid && InputAuthority == Runner.LocalPlayer;
        public bool IsValid => Runner != null;

        public void AssignInputAuthority(PlayerRef player) => InputAuthority = player;

        internal NetworkBehaviour[] Behaviours => GetComponents<NetworkBehaviour>();
    }

    public delegate void OnBeforeSpawned(NetworkRunner runner, NetworkObject obj);

    /// <summary>A single-peer runner: it is server and local player at once and steps its own ticks.</summary>
    public class NetworkRunner : Behaviour
    {
        private static readonly List<NetworkObject> prefabs = new List<NetworkObject> { null };
        private readonly List<NetworkObject> objects = new List<NetworkObject>();
        private uint nextId = 1;

        public bool IsServer { get; set; } = true;
        public bool IsPlayer { get; set; } = true;
        public PlayerRef LocalPlayer { get; set; } = PlayerRef.FromIndex(0);
        public NetworkProjectConfig Config { get; } = new NetworkProjectConfig();
        public Simulation Simulation { get; } = new Simulation();
        /// <summary>
        /// This stub is always in the Forward stage and never resimulates. Fusion clients re-run
        /// past ticks in the Resimulate stage after a state correction.
        /// </summary>
        public SimulationStages Stage => SimulationStages.Forward;
        public int Tick => Simulation.Tick;
        public float DeltaTime => 1f / Config.Simulation.TickRate;

        /// <summary>Registers a prefab so that it can be spawned by its id, as the project's prefab table does.</summary>
        public static NetworkPrefabId RegisterPrefab(NetworkObject prefab)
        {
            prefabs.Add(prefab);
            return new NetworkPrefabId { RawValue = (uint)(prefabs.Count - 1) };
        }

        public static NetworkObject GetPrefab(NetworkPrefabId id) => id.RawValue < prefabs.Count ? prefabs[(int)id.RawValue] : null;

        /// <summary>
        /// This stub accepts predictionKey, returnObject and flags but ignores them, so a predicted
        /// spawn behaves as a plain one. The NetworkPrefabId overload below drops them before it
        /// gets here.
        /// </summary>
        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null,
            OnBeforeSpawned onBeforeSpawned = null, object predictionKey = null, bool? returnObject = null, object flags = null)
        {
            NetworkObject obj = Instantiate(prefab, position ?? prefab.transform.position, rotation ?? prefab.transform.rotation);
            obj.Runner = this;
            obj.Id = new NetworkId { Raw = nextId++ };
            obj.InputAuthority = inputAuthority ?? PlayerRef.None;
            foreach (NetworkBehaviour behaviour in obj.Behaviours)
            {
                behaviour.Runner = this;
                behaviour.Object = obj;
            }
            onBeforeSpawned?.Invoke(this, obj);
            objects.Add(obj);
            foreach (NetworkBehaviour behaviour in obj.Behaviours)
            {
                behaviour.Spawned();
                behaviour.snapshot = Snapshot(behaviour);
            }
            return obj;
        }

        public NetworkObject Spawn(NetworkPrefabId prefabId, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null,
            OnBeforeSpawned onBeforeSpawned = null, object predictionKey = null, bool? returnObject = null, object flags = null) =>
            Spawn(GetPrefab(prefabId), position, rotation, inputAuthority, onBeforeSpawned);

        public NetworkObject Spawn(GameObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null,
            OnBeforeSpawned onBeforeSpawned = null) =>
            Spawn(prefab.GetComponent<NetworkObject>(), position, rotation, inputAuthority, onBeforeSpawned);

        public T Spawn<T>(T prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null,
            OnBeforeSpawned onBeforeSpawned = null) where T : SimulationBehaviour =>
            Spawn(prefab.GetComponent<NetworkObject>(), position, rotation, inputAuthority, onBeforeSpawned).GetComponent<T>();

        /// <summary>Spawns a new object holding one behaviour, as a prefab made of that behaviour alone would.</summary>
        public T Spawn<T>(PlayerRef inputAuthority) where T : NetworkBehaviour, new()
        {
            var prefab = new GameObject(typeof(T).Name);
            prefab.AddComponent<NetworkObject>();
            prefab.AddComponent<T>();
            T spawned = Spawn(prefab.GetComponent<NetworkObject>(), null, null, inputAuthority).GetComponent<T>();
            Destroy(prefab);
            return spawned;
        }

        public void Despawn(NetworkObject obj)
        {
            if (obj == null || !objects.Remove(obj))
                return;
            foreach (NetworkBehaviour behaviour in obj.Behaviours)
                behaviour.Despawned(this, true);
            Destroy(obj.gameObject);
        }

        /// <summary>Ends the session: every spawned object is despawned.</summary>
        public void Shutdown()
        {
            // This stub's Shutdown runs at once, returns nothing and leaves the runner's own
            // GameObject in place. Fusion's Shutdown returns a Task, and by default it also
            // destroys the runner's GameObject.
            foreach (NetworkObject obj in objects.ToList())
                Despawn(obj);
        }

        public NetworkObject FindObject(NetworkId id) => objects.FirstOrDefault(o => o.Id == id);

        public bool TryFindObject(NetworkId id, out NetworkObject obj) => (obj = FindObject(id)) != null;

        public T TryGetNetworkedBehaviourFromNetworkedObjectRef<T>(NetworkId id) where T : NetworkBehaviour =>
            FindObject(id)?.GetComponent<T>();

        public IEnumerable<NetworkObject> Objects => objects.ToList();

        /// <summary>Runs one simulation tick: FixedUpdateNetwork on every spawned behaviour, the physics, then the change callbacks.</summary>
        public void Step()
        {
            // Fusion has no Step call, because its runner advances ticks on its own. In this stub,
            // the tick, FixedUpdateNetwork, physics and change callbacks move only when Step is
            // called.
            Simulation.Tick++;
            foreach (NetworkBehaviour behaviour in objects.ToList().SelectMany(o => o.Behaviours))
                if (objects.Contains(behaviour.Object))
                    behaviour.FixedUpdateNetwork();
            Physics.Simulate(DeltaTime);
            RaiseChanges();
        }

        public void Step(int ticks)
        {
            for (int i = 0; i < ticks; i++)
                Step();
        }

        /// <summary>Calls the OnChanged method of each [Networked] property whose value differs from the last snapshot.</summary>
        public void RaiseChanges()
        {
            foreach (NetworkBehaviour behaviour in objects.ToList().SelectMany(o => o.Behaviours))
            {
                Dictionary<PropertyInfo, object> now = Snapshot(behaviour);
                Dictionary<PropertyInfo, object> before = behaviour.snapshot ?? now;
                behaviour.snapshot = now;
                foreach (KeyValuePair<PropertyInfo, object> entry in now)
                {
                    if (Equals(before[entry.Key], entry.Value))
                        continue;
                    string callback = entry.Key.GetCustomAttribute<NetworkedAttribute>().OnChanged;
                    MethodInfo method = callback == null ? null
                        : entry.Key.DeclaringType.GetMethod(callback, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (method == null)
                        continue;
                    object changed = Activator.CreateInstance(method.GetParameters()[0].ParameterType, true);
                    changed.GetType().GetProperty("Behaviour").SetValue(changed, behaviour);
                    try
                    {
                        method.Invoke(null, new[] { changed });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogError(e.InnerException);
                    }
                }
            }
        }

        private static Dictionary<PropertyInfo, object> Snapshot(NetworkBehaviour behaviour) =>
            behaviour.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.GetCustomAttribute<NetworkedAttribute>() != null && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p, p => p.GetValue(behaviour));
    }
}

namespace Fusion
{
    /// <summary>Size of a behaviour's weaved network state; the stand-in keeps state in the properties.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkBehaviourWeavedAttribute : Attribute
    {
        public NetworkBehaviourWeavedAttribute(int wordCount) => WordCount = wordCount;

        public int WordCount { get; }
    }
}
