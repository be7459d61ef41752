// Stand-in for Photon Fusion: network behaviours and a runner that spawns them locally.
using UnityEngine;

namespace Fusion
{
    public struct PlayerRef
    {
        public int PlayerId;

        public static PlayerRef FromIndex(int index) => new PlayerRef { PlayerId = index };

        public override string ToString() => $"[Player:{PlayerId}]";
    }

    public class NetworkObject : Behaviour
    {
        public NetworkRunner Runner { get; internal set; }
        public PlayerRef InputAuthority { get; internal set; }
    }

    public class SimulationBehaviour : MonoBehaviour
    {
        public NetworkRunner Runner { get; internal set; }
    }

    public class NetworkBehaviour : SimulationBehaviour
    {
        public NetworkObject Object { get; internal set; }

        public bool HasStateAuthority => Runner != null && Runner.IsServer;

        public bool HasInputAuthority => Object != null && Object.InputAuthority.Equals(Runner.LocalPlayer);

        public virtual void Spawned()
        {
        }
    }

    public class NetworkRunner
    {
        public bool IsServer { get; set; } = true;

        public PlayerRef LocalPlayer { get; set; }

        /// <summary>Creates a behaviour on its own network object and calls its Spawned, as a spawn from a prefab does.</summary>
        public T Spawn<T>(PlayerRef inputAuthority) where T : NetworkBehaviour, new()
        {
            var behaviour = new T
            {
                Runner = this,
                Object = new NetworkObject { Runner = this, InputAuthority = inputAuthority }
            };
            behaviour.Spawned();
            return behaviour;
        }
    }
}
