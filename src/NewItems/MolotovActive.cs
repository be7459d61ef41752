/*
 * A thrown, networked flask that the state-authority peer slows horizontally each network tick and
 * spins while it moves, then breaks on its first collision. On breaking it broadcasts two sounds,
 * lays a ring of local fire entities, spawns one networked fire chosen by fire type, and despawns
 * itself. Despawning plays a particle burst on each peer where it runs. The flask is also
 * despawned once the local game state leaves InGame.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewItems;

public class MolotovActive : NetworkBehaviour
{
    private Rigidbody _rigidbody;
    public static GameObject MolotovExplosionParticleSystemPrefab;
    public bool CreatedByChaosEffect = false;

    /// <summary>
    /// Only read when the flask breaks, to check the thrower's primary role power.
    /// </summary>
    private PlayerRef _creatorRef;

    /// <summary>The fire the flask leaves where it breaks.</summary>
    protected virtual MolotovEntity.FireType FireType => MolotovEntity.FireType.RegularMolotov;
    
    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
    }

    public void Init(PlayerRef creatorRef, Vector3 velocity)
    {
        _creatorRef = creatorRef;
        GetComponent<Rigidbody>().velocity = velocity;
    }
    
    public override void Spawned()
    {
        base.Spawned();
        gameObject.layer = 26;
    }
    
    
    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        base.Despawned(runner, hasState);
        var particleGo =
            Instantiate(MolotovExplosionParticleSystemPrefab, transform.position, Quaternion.identity);
        particleGo.SetActive(true);
        var temporaryObject = particleGo.AddComponent<SelfDestroyingObjectComponent>();
        // The burst outlives its particle duration by two seconds, so a 3-second system is removed
        // after 5 seconds.
        temporaryObject.Init(particleGo.GetComponent<ParticleSystem>().main.duration + 2);
    }
    
    
    public override void FixedUpdateNetwork()
    {
        if (!HasStateAuthority)
        {
            return;
        }
        
        // Leftover flasks are removed on leaving the game, which also plays the burst.
        if (GameManager.LocalGameState != GameState.EGameState.InGame)
        {
            Runner.Despawn(GetComponent<NetworkObject>());
            return;
        }
        

        // Apply air resistance to slow the molotov horizontally over time
        var currentVelocity = GetComponent<Rigidbody>().velocity;
        
        // Each tick scales horizontal speed by 1 minus half the tick length; at a 0.02 tick an x
        // of 10 becomes 9.9, while vertical speed is untouched.
        currentVelocity.x = currentVelocity.x * (1f - 0.5f * Runner.DeltaTime);
        currentVelocity.z = currentVelocity.z * (1f - 0.5f * Runner.DeltaTime);
        
        _rigidbody.velocity = currentVelocity;


        // The sum of absolute horizontal components, so x 3 and z -2 give 5 and a spin of 50
        // degrees per second of frame time.
        float totalSpeed = Mathf.Abs(_rigidbody.velocity.x) + Mathf.Abs(_rigidbody.velocity.z);
        if (totalSpeed >= 1f)
        {
         transform.Rotate(0, 0, UnityEngine.Time.deltaTime * totalSpeed * 10);
        }
    }

    
    private void OnCollisionEnter(Collision collision)
    {
        // Only the state authority breaks the flask, so the fires and sounds are created once.
        if (HasStateAuthority)
        {
            GameManager.Rpc_BroadcastFollowSound(Runner, "SleepingGasBreak", transform.position, 20f, 0.4f);
            GameManager.Rpc_BroadcastFollowSound(Runner, "InquisitorFire", transform.position, 20f, 0.4f);

            MolotovEntity.FireType fireType = FireType;
            // If the thrower is no longer registered, the fire stays the flask's own (a regular molotov's, or the purifier's).
            if (PlayerCustomRegistry.HasPlayer(_creatorRef) &&
                PlayerCustomRegistry.GetPlayer(_creatorRef).PrimaryRolePower ==
                PlayerCustom.PlayerPrimaryRolePower.Purifier)
            {
                fireType = MolotovEntity.FireType.PurifierStandard;
            }
            // Sixteen steps of 22.5 degrees cover a full 360-degree ring.
            for (int i = 0; i < 16; i++)
            {
                var particleGo =
                    Instantiate(MolotovEntity.MolotovEntityPrefab, transform.position, Quaternion.Euler(0, i * 22.5f ,0), null);
                particleGo.SetActive(true);
                particleGo.GetComponent<MolotovEntity>().Init(fireType);
            }

            switch (fireType)
            {
                case MolotovEntity.FireType.RegularMolotov:
                    var networkPrefabId =
                        NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.ItemMolotovFire");
                    var networkObject = GameManager.Instance.Runner.Spawn(networkPrefabId, transform.position, Quaternion.identity, null, (runner, no) => { });
                    networkObject.GetComponent<MolotovFire>().Init(12000, 2f);
                    break;
                case MolotovEntity.FireType.PurifierStandard:
                // An overriding FireType may return PurifierEnhanced, which spawns the same
                // purifier fire.
                case MolotovEntity.FireType.PurifierEnhanced:
                    var networkPrefabIdStandard =
                        NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.ItemPurifierFire");
                    var networkObjectStandard = GameManager.Instance.Runner.Spawn(networkPrefabIdStandard, transform.position, Quaternion.identity, null, (runner, no) => { });
                    networkObjectStandard.GetComponent<PurifierFire>().Init(8000, 3f);
                    break;
            }
            
            // Despawning here also plays the burst through Despawned.
            Runner.Despawn(GetComponent<NetworkObject>());
        }
    }
}
