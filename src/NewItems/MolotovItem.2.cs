using System;
using Fusion;
using UnityEngine;
using HarmonyLib;
using LycansNewRoles.Stats;

namespace LycansNewRoles.NewItems
{
    public class MolotovItem : CustomItem
    {
        public override string PrefabName => "LycansNewRoles.ItemMolotove";

        protected override void ItemCollected() { }
        protected override bool CanUseItem() { return true; }

        protected override void ItemTriggered()
        {
            PlayerCustom cP = PlayerCustomRegistry.GetPlayer(Owner);
            Rpc_Use_Molotov(Runner, Owner, cP.PlayerController.LocalCameraHandler.LocalCamera.transform.forward.y);
        }

        [Rpc]
        public static void Rpc_Use_Molotov(NetworkRunner runner, PlayerRef playerRef, float angleY)
        {
            try
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerRef);

                if (runner.IsServer)
                {
                    Item item = player.PlayerController.Item;
                    if (item is MolotovItem mi && !mi.ItemTimer.IsRunning)
                    {
                        mi.ItemQuantity -= 1;
                        if (mi.ItemQuantity > 0)
                            mi.StartDelayTimer(Traverse.Create(mi).Field<float>("resetDelay").Value);
                        else
                            mi.DestroyItem();

                        var netObj = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.ItemMolotovActive");
                        var spawnPos = new Vector3(
                            player.transform.position.x + player.transform.forward.x / 2f,
                            player.transform.position.y + 1f,
                            player.transform.position.z + player.transform.forward.z / 2f);

                        NetworkObject obj = runner.Spawn(netObj, spawnPos, Quaternion.identity);
                        var throwDir = player.PlayerController.LocalCameraHandler.LocalCamera.transform.forward;
                        throwDir.y = Mathf.Min(1f, angleY + 0.1f);
                        obj.GetComponent<MolotovActive>().Init(player.Ref, throwDir * 25f);
                        GameManager.Rpc_BroadcastFollowSound(runner, "GrenadeThrow", player.PlayerController.transform.position, 15f, 0.8f);

                        player.PlayerController.UpdateAnimation(Animator.StringToHash("Attacking"), true);
                        player.PlayerController.StartCoroutine("WaitAndResetAttackAnimation");

                        player.Stats?.AddAction(new PlayerStats.PlayerAction
                        {
                            ActionType = "UseGadget",
                            ActionName = TranslationManager.Instance.GetTranslation("ZENLERA_ITEM_MOLOTOV")
                        }, player.PlayerController.transform.position);
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Use_Molotov error: " + ex);
            }
        }

        protected override void ItemCancelled() { }
        protected override void AnimationStarted() { }
        protected override void AnimationCancelled() { }
        protected override void AnimationEnded() { }
    }
}
