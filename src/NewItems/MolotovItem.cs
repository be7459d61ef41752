/*
 * Implements a throwable molotov item. When its owner triggers it, the client sends the vertical
 * part of its camera's aim to a static RPC. On the server, that RPC spends one charge and spawns a
 * networked active molotov just in front of the player, then launches it along the camera
 * direction. The server also plays a throw sound, starts the attack animation and logs the use in
 * the player's stats. The other item hooks are left empty.
 */
using BepInEx.Logging;
using LycansNewRoles;
using LycansNewRoles.Stats;
using System;
using System.Linq;
using UnityEngine;
using Fusion;
using HarmonyLib;
using static LycansNewRoles.Stats.PlayerStats;

namespace LycansNewRoles.NewItems
{
    [NetworkBehaviourWeaved(6)]
    public class MolotovItem : CustomItem
    {
        public override string PrefabName { get => "LycansNewRoles.ItemMolotove"; }


        protected override void ItemCollected()
        {
        }

        protected override bool CanUseItem()
        {
            return true;
        }

        /// <summary>
        /// Only the camera's forward y value travels in the RPC; the server reads the rest of the
        /// direction from its own view of the player's camera.
        /// </summary>
        protected override void ItemTriggered()
        {
            var player = PlayerCustomRegistry.GetPlayer(Owner);
            Rpc_Use_Molotov(Runner, Owner, player.PlayerController.LocalCameraHandler.LocalCamera.transform.forward.y);
        }

        [Rpc]
        public static void Rpc_Use_Molotov(NetworkRunner runner, PlayerRef playerRef, float angleY)
        {
            try
            {
                var player = PlayerCustomRegistry.GetPlayer(playerRef);
                // Only the server spends the charge and spawns the object; on other peers this RPC
                // does nothing.
                if (runner.IsServer)
                {
                    var item = player.PlayerController.Item;
                    // A running item timer acts as a cooldown, so a use during it is ignored and
                    // spends no charge.
                    if (item is MolotovItem molotov && !molotov.ItemTimer.IsRunning)
                    {
                        molotov.ItemQuantity--;
                        if (molotov.ItemQuantity > 0)
                        {
                            // resetDelay is a non-public base field, read through Harmony's
                            // Traverse reflection.
                            molotov.StartDelayTimer(Traverse.Create(molotov).Field<float>("resetDelay").Value);
                        }
                        else
                        {
                            molotov.DestroyItem();
                        }
                        var molotovActivePrefab = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.ItemMolotovActive");
                        // The spawn point is half the body's forward vector ahead and one unit up,
                        // e.g. at the origin facing +z it is (0, 1, 0.5).
                        Vector3 pos = new Vector3(player.PlayerController.transform.position.x + (player.PlayerController.transform.forward.x / 2), player.PlayerController.transform.position.y + 1, player.PlayerController.transform.position.z + (player.PlayerController.transform.forward.z / 2));
                        var molotovActive = runner.Spawn(molotovActivePrefab, pos, Quaternion.identity);
                        Vector3 direction = player.PlayerController.LocalCameraHandler.LocalCamera.transform.forward;
                        // Lifts the sent aim by 0.1 and caps it at 1, e.g. 0.95 gives 1 and 0.2
                        // gives 0.3; the vector is then scaled by 25 for Init.
                        direction.y = Mathf.Min(1f, angleY + 0.1f);
                        molotovActive.GetComponent<MolotovActive>().Init(player.Ref, direction * 25);
                        GameManager.Rpc_BroadcastFollowSound(runner, "GrenadeThrow", player.PlayerController.transform.position, 15, 0.8f);
                        player.PlayerController.UpdateAnimation(Animator.StringToHash("Attacking"), true);
                        player.PlayerController.StartCoroutine("WaitAndResetAttackAnimation");
                        if (player.Stats != null)
                        {
                            var actionMade = new PlayerAction
                            {
                                ActionType = "UseGadget",
                                ActionName = TranslationManager.Instance.GetTranslation("NALES_ITEM_MOLOTOV")
                            };
                            player.Stats.AddAction(actionMade, player.PlayerController.transform.position);
                        }
                    }
                }
            } catch (Exception e)
            {
                // Exceptions are logged and not rethrown out of the RPC.
                Plugin.Logger.LogError("Rpc_Use_Molotov error: " + e);
            }
        }

        protected override void ItemCancelled()
        {
        }

        protected override void AnimationStarted()
        {
        }

        protected override void AnimationCancelled()
        {
        }

        protected override void AnimationEnded()
        {
        }
    }
}
