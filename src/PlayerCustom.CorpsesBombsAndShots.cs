/*
 * Runs corpse looting, the icon shown above a player, the pass-the-bomb mechanic, power guessing
 * with the Tracker power or a crystal ball, and custom gun shots for the networked player
 * behaviour. Looting is split in two: Rpc_Loot_Corpse records a target and starts a 3-second
 * TickTimer, and FinishLootCorpse moves the item and resets that shared state. Rpc_Give_Bomb moves
 * the remaining bomb time from one player to another, and BombActiveChanged reacts when BombActive
 * flips, either ticking or exploding. Effects, kills and item changes sit behind runner.IsServer
 * checks, while animations, flashes and UI run on each peer that executes the code.
 */
using System;
using System.Linq;
using Fusion;
using HarmonyLib;
using Newtonsoft.Json;
using UnityEngine;
using BepInEx.Logging;
using LycansNewRoles.NewEffects;
using LycansNewRoles.NewItems;
using LycansNewRoles.NewItems.Accessories;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Starts looting only when no loot timer is running and the target is dead and still holds
        /// an item, so a second request during a loot is ignored and the first target stays.
        /// </summary>
        [Rpc]
        public static void Rpc_Loot_Corpse(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
            PlayerController targetPlayer = PlayerCustomRegistry.GetPlayer(targetPlayerIndex).PlayerController;
            if (!player.LootCorpseTimer.IsRunning && targetPlayer.Item != null && targetPlayer.IsDead)
            {
                // Started looting
                player.LootCorpseTarget = targetPlayer.Ref;
                // Three seconds are turned into ticks by the runner's tick rate; FinishLootCorpse
                // resets this timer to None when it ends the loot.
                player.LootCorpseTimer = TickTimer.CreateFromSeconds(runner, 3f);
                // Called after the timer is set so the recomputation sees the running loot timer.
                player.UpdateCanMoveAnimation();
                if (player.HasInputAuthority)
                {
                    // Only the peer that controls the looter sees the countdown.
                    UIManager.UpdateTimer(player.LootCorpseTimer, player.Runner, "ZENLERA_UI_ACTION_LOOTING_CORPSE");
                }
                player.PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", true);
            }
        }
        /// <summary>
        /// Checks again that the target is dead and holds an item, because either may have changed
        /// during the three seconds; the state reset below runs whether or not anything was taken.
        /// </summary>
        private void FinishLootCorpse()
        {
            PlayerController target = PlayerRegistry.GetPlayer(LootCorpseTarget);
            if (target.IsDead && target.Item != null)
            {
                //if target has item, take it
                Item item = target.Item;
                // The item's state is copied out to its backing fields, the private _Owner field
                // is cleared through Harmony's Traverse, and the fields are copied back, so the
                // cleared owner reaches the networked state without losing the item's other
                // values.
                item.CopyStateToBackingFields();
                Traverse.Create(item).Field("_Owner").SetValue(PlayerRef.None);
                item.CopyBackingFieldsToState(true);
                item.Object.AssignInputAuthority(PlayerRef.None);
                // The corpse's slot is emptied before the looter claims the item, so the two
                // players never hold the same item.
                target.Item = null;
                item.Rpc_ClaimItem(Ref);
            }
            // Stopped looting
            LootCorpseTarget = PlayerRef.None;
            LootCorpseTimer = TickTimer.None;
            UpdateCanMoveAnimation();
            PlayerAnimations.SetLoopAnimation("HumanM@Gathering02", false);
        }
        /// <summary>
        /// The viewer is the local camera's point-of-view player, which need not be the local
        /// player; passing false hides every icon.
        /// </summary>
        public void UpdateIconAbovePlayer(bool visible)
        {
            if (!visible)
            {
                SetIconAbovePlayer(IconAbovePlayerType.None);
                return;
            }
            PlayerCustom local      = PlayerCustomRegistry.GetPlayer(PlayerController.Local.LocalCameraHandler.PovPlayer.Ref);
            // This player is masked while Phasing, or while Isolated and the viewer is not a wolf.
            bool playerHasMaskEffect = Phasing || (Isolation && !local.PlayerController.IsWolf);
            // The viewer is masked while Phasing, or while Isolated and this player is neither a
            // wolf nor a Zombie.
            bool localHasMaskEffect = local.Phasing || (local.Isolation && !this.PlayerController.IsWolf && NewPrimaryRole != PlayerNewPrimaryRole.Zombie);
            bool senseBlocked     = playerHasMaskEffect || localHasMaskEffect || Disappeared || this.PlayerController.IsDead;
            // No icon is drawn over the viewer's own player or over a player whose sensing is
            // blocked.
            if (senseBlocked || Ref == local.Ref)
            {
                SetIconAbovePlayer(IconAbovePlayerType.None);
                return;
            }
            // The branches are checked in order and only the first match is shown: ask-for-speech,
            // mercenary target, dying, bomb, angel shield, specter resistance, then the forger's
            // held item.
            if (AskForSpeechTimer.IsRunning){
                SetIconAbovePlayer(IconAbovePlayerType.AskForSpeech);
            }
            else if(local.NewPrimaryRole == PlayerNewPrimaryRole.Mercenary && Ref == local.PrimaryRoleTargetRef){
                SetIconAbovePlayer(IconAbovePlayerType.MercenaryTargetIcon);
            }
            else if (Dying && (!PlayerController.Local.IsWolf || PlayerController.Local.IsDead) && Ref != PlayerController.Local.LocalCameraHandler.PovPlayer.Ref){
                SetIconAbovePlayer(IconAbovePlayerType.SurvivalistDyingIcon);
            }
            else if (CamouflageLevelForPovPlayer == 0 && (BombDormant || BombActive) && (local.PlayerController.Role == PlayerController.PlayerRole.Villager || local.NewPrimaryRole == PlayerNewPrimaryRole.Traitor))
            {
                SetIconAbovePlayer(IconAbovePlayerType.BombIcon);
            }
            else if (local.PlayerController.IsWolf && local.PlayerController.Role == PlayerController.PlayerRole.Villager && Angel){
                SetIconAbovePlayer(IconAbovePlayerType.AngelShield);
            }
            else if (local.SummonedSpirit != null && local.PrimaryRolePower == PlayerPrimaryRolePower.Specter && local.SummonedSpirit.HasFocus && PlayerController.PlayerEffectManager.GetActiveEffects().Any(o => o is SpiritResistanceEffect)){
                SetIconAbovePlayer(IconAbovePlayerType.AngelShield);
            }
            else if (CamouflageLevelForPovPlayer == 0 && local.SecondaryRole == PlayerSecondaryRole.BothForger && !PlayerController.IsWolf && !PlayerController.IsDead && !PlayerController.PlayerEffectManager.Invisible && !Sneaky && !local.PlayerController.PlayerEffectManager.Paranoia){
                SetIconAbovePlayer(IconAbovePlayerType.HeldItem);
            }
            else
                SetIconAbovePlayer(IconAbovePlayerType.None);
        }
        /// <summary>
        /// Each component is set from an equality check, so at most one of these icons is visible
        /// and the previous one is cleared; the heartbeat effect follows the dying icon, and a new
        /// icon type needs its own line here or it never shows.
        /// </summary>
        private void SetIconAbovePlayer(IconAbovePlayerType icon)
        {
            _playerController.GetComponent<PlayerMercenaryTargetIconComponent>()
                .SetVisible(icon == IconAbovePlayerType.MercenaryTargetIcon);
            
            _playerController.GetComponent<PlayerBombIconComponent>()
                .SetVisible(icon == IconAbovePlayerType.BombIcon);
            
            _playerController.GetComponent<PlayerDyingComponent>()
                .SetVisible(icon == IconAbovePlayerType.SurvivalistDyingIcon);
            
            _playerController.GetComponent<PlayerSurvivalistHeartbeatComponent>()
                .ToggleEffect(icon == IconAbovePlayerType.SurvivalistDyingIcon);
            
            _playerController.GetComponent<PlayerHeldItemComponent>()
                .SetVisible(icon == IconAbovePlayerType.HeldItem);

            _playerController.GetComponent<PlayerAngelIconComponent>()
                .SetVisible(icon == IconAbovePlayerType.AngelShield);
            
            _playerController.GetComponent<PlayerAskForSpeechIconComponent>()
                .SetVisible(icon == IconAbovePlayerType.AskForSpeech);
        }
        /// <summary>
        /// Hand-off is refused unless the giver's bomb is active, the target's is not, the giver is
        /// not in Panic and the target is alive.
        /// </summary>
        [Rpc]
        public static void Rpc_Give_Bomb(
            NetworkRunner runner,
            int playerIndex,
            int targetPlayerIndex)
        {
            try{
            PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
            PlayerCustom target = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);

            PlayerController playerController = player.PlayerController;
            PlayerController targetPlayer     = target.PlayerController;

            if (!player.BombActive || target.BombActive || player.Panic || targetPlayer.IsDead) return;

            if (runner.IsServer)
            {
                // Only the server moves effects; on other peers the call ends after the guard.
                Effect bombEffect = playerController.PlayerEffectManager
                    .GetActiveEffects()
                    .FirstOrDefault(o => o is BombEffect);

                if (bombEffect != null)
                {
                    // The effect timer and its _target tick are private, so they are read through
                    // Traverse.
                    CustomTickTimer timer = Traverse.Create(bombEffect)
                        .Property<CustomTickTimer>("EffectTimer")
                        .Value;

                    var targetTick = Traverse.Create(timer).Field<int>("_target").Value;
                    // Remaining seconds are (target tick minus current tick) divided by the tick
                    // rate, for example (1300 − 1000) / 60 = 5 s; a bomb about to expire, such as
                    // (1030 − 1000) / 60 = 0.5 s, is raised to 1 s.
                    float duration = (targetTick - (float)runner.Simulation.Tick) / runner.Config.Simulation.TickRate;
                    duration = Mathf.Max(duration, 1f);

                    var bombNetobj = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.EffectBomb");
                    // The duration is set in onBeforeSpawned, so the new effect has its length
                    // before it is spawned.
                    targetPlayer.Runner.Spawn(bombNetobj, Vector3.zero, Quaternion.identity, onBeforeSpawned: (_, no) =>
                    {
                        var effect = no.GetComponent<CustomEffect>();
                        effect.InitWithSpecificDuration(targetPlayer, duration);
                    });
                    // Fleeing is applied before the giver's bomb effect is removed;
                    // BombActiveChanged does not explode a player who is Fleeing or has a
                    // FleeingEffect.
                    ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectFleeing", playerController.Runner);
                    playerController.PlayerEffectManager.RemoveEffect(bombEffect.Object.Id);
                    // The new holder gets Panic, and while Panic lasts the guard above stops them
                    // from passing the bomb on.
                    ApplyEffectToPlayer(targetPlayer, "LycansNewRoles.EffectPanic", playerController.Runner);
                    // The kill credit follows the bomb: the target inherits the original giver,
                    // which BombActiveChanged later passes to Rpc_Kill.
                    target.BombGiverRef = player.BombGiverRef;
                    player.BombGiverRef = PlayerRef.None;
                }
            }
            }
            catch (Exception e){
                // Errors are logged and not rethrown, so a failed hand-off does not break the RPC.
                Plugin.Logger.LogError("Rpc_Give_Bomb error: " + e);
            }
        }
        /// <summary>
        /// Takes Fusion's Changed&lt;PlayerCustom&gt; and reads the new BombActive value from its
        /// behaviour.
        /// </summary>
        public static void BombActiveChanged(Changed<PlayerCustom> changed)
        {
            try{
            PlayerCustom playerCustom  = changed.Behaviour;
            // Visibility is refreshed first, so it also happens on the early-return paths below.
            playerCustom.UpdateVisibility();
            PlayerController playerController = playerCustom.PlayerController;
            
            // A dead or kidnapped player, or a game not in play, only has the ticking stopped,
            // with no flash or explosion.
            if (playerController.IsDead || playerCustom.Kidnapped || !LycansUtility.GameActuallyInPlay){
                playerController.GetComponent<PlayerBombTickingComponent>().ToggleTickEffect(false);
                return;
            }
            playerController.GetComponent<PlayerBombTickingComponent>().ToggleTickEffect(playerCustom.BombActive);
            
            if (playerCustom.BombActive)
            {
                // Ticking
                if (playerController.Ref == PlayerController.Local.LocalCameraHandler.PovPlayer.Ref){
                    ColorAdjustmentManager.FlashScreen(Color.red);
                }
                return;
            }
            
            // Explode
            if (playerCustom.Fleeing || playerCustom.PlayerController.PlayerEffectManager.GetActiveEffects().Any(o => o is FleeingEffect)){
                return;
            }

            playerCustom.FlashPlayer(Color.red);

            // Only the server applies explosion damage, and only to a living player.
            if (playerCustom.Runner.IsServer && !playerController.IsDead)
            {
                Rpc_Effect_On_Player(playerCustom.Runner, playerCustom.Index, (int)EffectOnPlayer.BombExplosion);
                // The explosion effect is still broadcast to a Petrified player, but no damage
                // follows.
                if (playerCustom.Petrified)
                    return;
                // The threshold is 0.15 of max hunger for a wolf while the beast is active, and
                // 0.25 otherwise; for example, with max 100, a villager at 20 dies, while a
                // villager at 30 drops to 5 and gets Wounded for 600 s.
                float thresholdHunger = playerController.IsWolf ? (BeastManager.Instance.BeastActive ? 0.15f : 0.25f) : 0.25f;
                if (playerController.Hunger / GameManager.Instance.MaxHunger < thresholdHunger)
                {
                    playerCustom.Stats.UpdateDeathType("BOMB");
                    // The death is credited to the player who first gave the bomb.
                    playerController.Rpc_Kill(playerCustom.BombGiverRef);
                    return;
                }
                // Survivors lose the threshold share of max hunger; wolves are Wounded for 30 s,
                // others for 600 s, and everyone is Detected for 600 s.
                playerController.Hunger -= thresholdHunger * GameManager.Instance.MaxHunger;
                ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectWounded", playerCustom.Runner, 1f, playerController.IsWolf ? 30f : 600f);
                ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectDetected", playerCustom.Runner, 1f, 600f);
            }
            }
            catch (Exception e){
                Plugin.Logger.LogError("BombActiveChanged error: " + e);
            }
        }
        
        /// <summary>
        /// Compares the target's power with AllJobs[powerIndex]; an out-of-range index throws and
        /// is caught by the logger below, and a dead target ends the call.
        /// </summary>
        [Rpc]
        public static void Rpc_Try_Guess_Power(
            NetworkRunner runner,
            int playerIndex,
            int targetIndex,
            int powerIndex){
            try{
            PlayerCustom player       = PlayerCustomRegistry.GetPlayer(playerIndex);
            PlayerCustom target       = PlayerCustomRegistry.GetPlayer(targetIndex);
            PlayerController playerController = player.PlayerController;
            PlayerController targetPlayer     = target.PlayerController;

            if (targetPlayer.IsDead){
                return;
            }

            bool correctGuess = target.PrimaryRolePower == AllJobs[powerIndex];
            
            // An available Tracker use takes precedence over the crystal ball; the use count drops
            // on each peer whether the guess was right or wrong, while the kill happens only on
            // the server.
            if (player.PrimaryRolePower == PlayerPrimaryRolePower.Tracker && player.PrimaryRolePowerRemainingUses > 0){
                if (runner.IsServer && correctGuess){
                    target.Stats.UpdateDeathType("SEER");
                    Rpc_Effect_On_Player(runner, target.Index, (int)EffectOnPlayer.KilledByCrystalBallGuess);
                    // The target's vote is cleared to -1 before the kill.
                    target.PlayerController.IdVoted = -1;
                    target.PlayerController.Rpc_Kill(player.Ref);
                    GameManager.Rpc_DisplayDeadPlayers(runner);
                }

                player.PrimaryRolePowerRemainingUses--;
            }
            else if (player.Accessory is AccessoryCrystalBall { Available: true } ball){
                ball.Available = false;
                if (runner.IsServer){
                    if (correctGuess){
                        target.Stats.UpdateDeathType("SEER");
                        Rpc_Effect_On_Player(runner, target.Index, (int)EffectOnPlayer.KilledByCrystalBallGuess);
                        target.PlayerController.IdVoted = -1;
                        target.PlayerController.Rpc_Kill(player.Ref);
                        GameManager.Rpc_DisplayDeadPlayers(runner);
                    }
                    else if (!correctGuess && UnityEngine.Random.value < 0.5f){
                        player.Accessory.DestroyItem();
                    }
                }
            }
            
            // The choice panel and cursor are reset for the guesser whatever the outcome.
            if (player.HasInputAuthority){
                UIManager.GenericChoicePanel.Hide();
                GameManager.Instance.gameUI.UpdateCursor(false);
            }
            }
            catch (Exception e){
                Plugin.Logger.LogError("Rpc_Try_Guess_Power error: " + e);
            }
        }
        [Rpc]
        public static void Rpc_Custom_Shot_With_Target(
            NetworkRunner runner,
            int playerIndex,
            int targetPlayerIndex){
            try{
            PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
            PlayerCustom target = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);

            PlayerController playerController = player.PlayerController;
            PlayerController targetPlayer     = target.PlayerController;

            if (runner.IsServer){
                // An exact type check, so only a BulletItem itself, not a subtype, gets the
                // 10-second delay.
                if (playerController.Item != null && playerController.Item.GetType() == typeof(BulletItem)){
                    playerController.Item.StartDelayTimer(10f);
                }

                // A Mercenary shot unloads the gun and puts the target to sleep for 8 s if a wolf,
                // or 30 s otherwise; hitting the assigned target adds 200 progress, clears the
                // target, starts a 90-second cooldown and records the hit.
                switch (player.NewPrimaryRole){
                    case PlayerNewPrimaryRole.Mercenary:
                        playerController.IsGunLoaded = false;
                        ApplyEffectToPlayer(targetPlayer, "LycansNewRoles.EffectAsleep", runner, 1f, targetPlayer.IsWolf ? 8f : 30f);
                        Rpc_ShowShot_Custom(runner, playerController.Index);
                        if (targetPlayer.Ref == player.PrimaryRoleTargetRef){
                            player.AddSoloRoleProgress(200, player.SoloRoleObjectiveTarget);
                            player.PrimaryRoleTargetRef = PlayerRef.None;
                            player.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(runner, 90f);
                            player.MercenaryTargetsAlreadyHit.Add(targetPlayer.Ref);
                        }
                        break;
                }
                // This switch runs separately from the one above, so a player who is both
                // Mercenary and Carabineer gets both results, and the shot display is sent twice.
                switch (player.SecondaryRole){
                    case PlayerSecondaryRole.BothCarabineer:
                        playerController.IsGunLoaded = false;
                        player.TriggerSecondaryRolePowerCooldown(runner);
                        // Knockback follows the shooter's facing with the vertical part dropped;
                        // an active Beast is pushed 60% as far.
                        Vector3 dir = playerController.transform.forward.normalized;
                        if (target.NewPrimaryRole == PlayerNewPrimaryRole.Beast && BeastManager.Instance.BeastActive){
                            dir *= 0.6f;
                        }
                        targetPlayer.GetComponent<KnockbackComponent>().Init(new Vector3(dir.x, 0f, dir.z), 14f, 9.5f, 9);
                        // Wolves are disoriented for 3 s, spun and given 8 s of resilience; other
                        // targets are downed for 4 s.
                        if (targetPlayer.IsWolf){
                            var disorientedNetobj = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.EffectDisoriented");
                            runner.Spawn(disorientedNetobj, Vector3.zero, Quaternion.identity, onBeforeSpawned: (_, no) =>
                            {
                                var effect = no.GetComponent<CustomEffect>();
                                effect.InitWithSpecificDuration(targetPlayer, 3f);
                            });
                            targetPlayer.GetComponent<ForcedRotationComponent>().Init(Vector3.up, 900f, 700f);
                            target.GrantResilience(8f);
                        }
                        else{
                            var downedNetobj = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.EffectDowned");
                            runner.Spawn(downedNetobj, Vector3.zero, Quaternion.identity, onBeforeSpawned: (_, no) =>
                            {
                                var effect = no.GetComponent<CustomEffect>();
                                effect.InitWithSpecificDuration(targetPlayer, 4f);
                            });
                        }
                        Rpc_ShowShot_Custom(runner, playerController.Index);
                        break;
                }
            }
            }
            catch (Exception e){
                Plugin.Logger.LogError("Rpc_Custom_Shot_With_Target error: " + e);
            }
        }
        /// <summary>
        /// A missed shot unloads the gun for any role, delays a BulletItem by 10 s, starts the
        /// Carabineer cooldown and shows the shot, all on the server.
        /// </summary>
        [Rpc]
        public static void Rpc_Custom_Shot_Without_Target(NetworkRunner runner, int playerIndex){
            try{
            if (runner.IsServer){
                PlayerCustom player             = PlayerCustomRegistry.GetPlayer(playerIndex);
                PlayerController playerController = player.PlayerController;

                playerController.IsGunLoaded = false;
                if (playerController.Item != null && playerController.Item.GetType() == typeof(BulletItem)){
                    playerController.Item.StartDelayTimer(10f);
                }

                if (player.SecondaryRole == PlayerSecondaryRole.BothCarabineer){
                    player.TriggerSecondaryRolePowerCooldown(runner);
                }

                Rpc_ShowShot_Custom(runner, playerController.Index);
            }
            }
            catch (Exception e){
                Plugin.Logger.LogError("Rpc_Custom_Shot_Without_Target error: " + e);
            }
        }
    }
}
