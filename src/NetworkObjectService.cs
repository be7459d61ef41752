/*
 * Builds network prefabs in code and keeps two lookups: name to prefab id, and id to
 * NetworkObject. Effect and item types are found by scanning the assembly for concrete subclasses,
 * and each one's name is read from a throwaway instance. Then the fixed list of managers and
 * objects is registered, followed by one prefab per pet name. Code that spawns asks
 * GetNetworkObject for the id by name and passes it to runner.Spawn, as SpawnAtTeleporter does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using LycansNewRoles.NewEffects;
using LycansNewRoles.NewItems;
using LycansNewRoles.PowerObjects;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>
    /// The mod's network prefabs, each registered under the name the code asks for: every custom
    /// effect under its CustomEffectName, every custom item under its PrefabName, each pet under its
    /// name in Plugin.PetNames, and the mod's other network objects under their GlobalManager names.
    /// </summary>
    public class NetworkObjectService
    {
        /// <summary>
        /// A static initialiser, so the constructor, with all its registering, runs the first time
        /// Instance is read.
        /// </summary>
        public static NetworkObjectService Instance { get; } = new NetworkObjectService();

        /// <summary>
        /// Registering a name twice keeps only the latest id there, while the earlier id stays as a
        /// key in prefabs.
        /// </summary>
        private readonly Dictionary<string, NetworkPrefabId> ids = new Dictionary<string, NetworkPrefabId>();
        private readonly Dictionary<NetworkPrefabId, NetworkObject> prefabs = new Dictionary<NetworkPrefabId, NetworkObject>();

        /// <summary>The prefabs of the mod's items and accessories.</summary>
        public List<CustomItem> CustomItemPrefabs => prefabs.Values.Select(o => o.GetComponent<CustomItem>()).Where(o => o != null).ToList();

        private NetworkObjectService()
        {
            // Abstract types are skipped because AddComponent cannot create them.
            foreach (Type type in typeof(NetworkObjectService).Assembly.GetTypes().Where(t => !t.IsAbstract))
            {
                // Effects are tested first, so a type that is both an effect and an item would be
                // registered only as an effect.
                if (typeof(CustomEffect).IsAssignableFrom(type))
                    Register(type, prefab => ((CustomEffect)prefab).CustomEffectName);
                else if (typeof(CustomItem).IsAssignableFrom(type))
                    Register(type, prefab => ((CustomItem)prefab).PrefabName);
            }
            // These names come from GlobalManager; they are the same keys that spawning code
            // passes to GetNetworkObject.
            Register(GlobalManager.PlayerCustomName, typeof(PlayerCustom));
            Register(GlobalManager.GameManagerCustomName, typeof(GameManagerCustom));
            Register(GlobalManager.BeastManagerName, typeof(BeastManager));
            Register(GlobalManager.CultistManagerName, typeof(CultistManager));
            Register(GlobalManager.VoodooManagerName, typeof(VoodooManager));
            Register(GlobalManager.SabotageManagerName, typeof(SabotageManager));
            Register(GlobalManager.ItemCustomName, typeof(ItemCustom));
            Register(GlobalManager.LanternCustomName, typeof(LanternCustom));
            Register(GlobalManager.DeceiverIllusionName, typeof(DeceiverIllusionComponent));
            Register(GlobalManager.AstralSpiritName, typeof(PlayerAstralSpiritComponent));
            Register(GlobalManager.SummonedSpiritName, typeof(PlayerSummonedSpiritComponent));
            Register(GlobalManager.ExorcistDetectorName, typeof(ExorcistDetector));
            Register(GlobalManager.MerchantCoinName, typeof(MerchantCoin));
            Register(GlobalManager.ScoutRadarName, typeof(ScoutRadar));
            Register(GlobalManager.InvestigatorHintName, typeof(InvestigatorHint));
            Register(GlobalManager.DiscipleAnchorName, typeof(DiscipleAnchor), "DiscipleAnchorEffect");
            Register(GlobalManager.MagicianBeaconName, typeof(MagicianBeacon));
            Register(GlobalManager.CultistSkullName, typeof(CultistSkull));
            Register(GlobalManager.HermitHideoutName, typeof(HermitHideout));
            Register(GlobalManager.HostParasiteName, typeof(HostParasite));
            Register(GlobalManager.RunemasterRuneName, typeof(RunemasterRune));
            Register(GlobalManager.WolfIllusionName, typeof(WolfIllusion));
            Register(GlobalManager.ItemGrenadeNameActive, typeof(GrenadeActive));
            Register(GlobalManager.ItemSleepingGasNamePlaced, typeof(SleepingGasPlaced));
            // Register returns the prefab GameObject, which lets the thrown forms of the molotov
            // and the purifier get a Rigidbody here.
            Register(GlobalManager.ItemMolotovNameActive, typeof(MolotovActive)).AddComponent<Rigidbody>();
            Register(GlobalManager.ItemMolotovNameFire, typeof(MolotovFire));
            Register(GlobalManager.ItemPurifierNameActive, typeof(PurifierActive)).AddComponent<Rigidbody>();
            Register(GlobalManager.ItemPurifierNameFire, typeof(PurifierFire), "Flames");
            Register(GlobalManager.ItemRadarNameActive, typeof(RadarActive));
            Register(GlobalManager.SpiritSpell, typeof(SelfDestroyingObjectComponent));
            // Every pet uses the same behaviour, so pets differ only in the name their prefab is
            // registered under.
            foreach (string pet in Plugin.PetNames)
                Register(pet, typeof(PlayerPetComponent));
        }

        /// <summary>
        /// Makes a prefab of one behaviour, with the named child objects its art would hold (each
        /// with a blank particle system), and registers it under a name.
        /// </summary>
        public GameObject Register(string name, Type behaviour, params string[] children)
        {
            // The prefab is created inactive, so the components added to it don't wake up or
            // update while it only serves as a template.
            var prefab = new GameObject(name);
            prefab.SetActive(false);
            NetworkObject networkObject = prefab.AddComponent<NetworkObject>();
            // Each extra name becomes a child holding its own particle system; the children are in
            // place before the behaviour is added.
            foreach (string child in children)
                new GameObject(child).AddComponent<ParticleSystem>().transform.SetParent(prefab.transform);
            prefab.AddComponent(behaviour);
            // The returned id is the key used by both lookups.
            NetworkPrefabId id = NetworkRunner.RegisterPrefab(networkObject);
            ids[name] = id;
            prefabs[id] = networkObject;
            return prefab;
        }

        /// <summary>
        /// The probe is active, so the behaviour's Awake runs on it before its name property is
        /// read. Destroy removes the probe at the end of the frame, not at once.
        /// </summary>
        private void Register(Type behaviour, Func<Component, string> nameOf)
        {
            var probe = new GameObject();
            string name = nameOf(probe.AddComponent(behaviour));
            UnityEngine.Object.Destroy(probe);
            Register(name, behaviour);
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException with the name in its message, rather than
        /// returning a default id.
        /// </summary>
        public NetworkPrefabId GetNetworkObject(string name) =>
            ids.TryGetValue(name, out NetworkPrefabId id) ? id : throw new KeyNotFoundException("No network prefab named " + name);

        /// <summary>
        /// The indexer throws for an id that was never registered here.
        /// </summary>
        public NetworkObject GetPrefabByPrefabId(NetworkPrefabId id) => prefabs[id];

        /// <summary>
        /// Spawns a prefab at a random teleporter of the current map that is not in the excluded
        /// list, or where its creator stands when there is none.
        /// </summary>
        public T SpawnAtTeleporter<T>(NetworkRunner runner, string name, PlayerCustom creator, List<Teleporter> excluded) where T : NetworkBehaviour
        {
            // Counts only teleporters on the current map that are not in excluded; excluded must
            // not be null.
            List<Teleporter> teleporters = UnityEngine.Object.FindObjectsOfType<Teleporter>()
                .Where(o => o.MapID == GameManager.Instance.MapID && !excluded.Contains(o)).ToList();
            // Grab(1)[0] takes one teleporter. Creator is read only when no teleporter qualifies.
            Vector3 position = teleporters.Count > 0 ? teleporters.Grab(1)[0].transform.position : creator.PlayerController.transform.position;
            // Spawns with no rotation and returns the T found on the spawned object, or null if
            // that object has none.
            return runner.Spawn(GetNetworkObject(name), position, Quaternion.identity).GetComponent<T>();
        }
    }
}
