using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.PowerObjects
{
    /// <summary>A coin the merchant can pick up.</summary>
    public class MerchantCoin : NetworkBehaviour
    {
        public const int CoinsPerDay = 3;

        [Networked] public PlayerRef MerchantRef { get; set; }

        /// <summary>Each new day the server scatters coins for the merchant on the map.</summary>
        public static void CreateCoinsOnNewDay(NetworkRunner runner, PlayerCustom merchant)
        {
            if (!runner.IsServer)
                return;
            for (int i = 0; i < CoinsPerDay; i++)
                runner.Spawn(NetworkObjectService.Instance.GetNetworkObject(GlobalManager.MerchantCoinName),
                    new Vector3(Random.Range(-50f, 50f), 0, Random.Range(-50f, 50f)), Quaternion.identity,
                    onBeforeSpawned: (_, no) => no.GetComponent<MerchantCoin>().MerchantRef = merchant.Ref);
        }
    }
}
