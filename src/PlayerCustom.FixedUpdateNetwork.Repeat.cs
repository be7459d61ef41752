/*
 * Runs the per-tick simulation for one player's custom role state, and is split by who runs each
 * part. Every peer refreshes the minimap icon and fires the expiry handlers of the shared action,
 * cooldown and task timers. Only the server runs the curse, haunted, chaos, bomb, crush,
 * role-target, recuperate, backpack and tracked logic, and resets its own timers as it goes. Only
 * the played or observed player refreshes role description text and the set of highlighted
 * players. Any exception is caught and logged, and the rest of that tick's work is skipped.
 */
using System;
using System.Collections.Generic;
using Fusion;
using System.Linq;
using LycansNewRoles.NewItems;
using LycansNewRoles.NewItems.Accessories;
using System.Data;
using LycansNewRoles.NewEffects;
using UnityEngine;
using static GameManager;
using HarmonyLib;
using BepInEx.Logging;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Fusion calls this once per simulation tick. Later steps read state set by earlier ones
        /// in the same tick, such as a target ref cleared in the server block before the highlight
        /// list below is built, so keep the order of the blocks.
        /// </summary>
        public override void FixedUpdateNetwork()
        {
            try
            {
                // Refreshed on every peer and every tick, outside all the role and state checks
                // below.
                MinimapObject.UpdateIcon();

                // Only true for the player this client is controlling or spectating, so the
                // description and color work below stays local to that view.
                if (IsCurrentlyPlayedOrObserved)
                {
                    if (GameManager.LocalGameState == GameState.EGameState.Playing)
                    {
                        //Lover partner health description
                        if (NewPrimaryRole == PlayerNewPrimaryRole.Lover && !ShowRoleDescriptionPatch.ShowingExplanation)
                        {
                            var partner = FindLoverPartner();
                            if (partner != null)
                            {
                                // Hunger is used as health. Example: Hunger 50 with MaxHunger 150
                                // gives 5000 / 150 = 33.3, which rounds to 33.
                                var partnerCurrentHealthPercentage = Mathf.RoundToInt((partner.PlayerController.Hunger * 100) / GameManager.Instance.MaxHunger);
                                // The description is refreshed only when the rounded percentage
                                // differs from the value it last showed, so hunger changes within
                                // the same whole percent cost nothing.
                                if (partnerCurrentHealthPercentage != ShowRoleDescriptionPatch.LoverPartnerCurrentHealthPercentageToShow)
                                {
                                    UpdateDescriptionStatusIfNeeded();
                                }
                            }
                        }

                        //Predator description
                        if (PrimaryRolePower == PlayerPrimaryRolePower.Predator && PrimaryRoleTargetRef != PlayerRef.None)
                        {
                            // Called on every tick while a Predator target is set. The called
                            // method decides whether the text really changes.
                            UpdateDescriptionStatusIfNeeded();
                        }

                        //Color wolf shaders
                        if (PlayerController.IsWolf)
                        {
                            // Runs each tick while this viewed player is a wolf during play.
                            ColorAdjustmentManager.UpdateColorAdjustment();
                        }
                    }
                }

                // These handlers run on every peer, not just the server. A Fusion TickTimer keeps
                // reporting Expired on later ticks until it is reassigned, so each handler must
                // replace or clear its timer or it fires again.
                if (PrimaryRoleActionTimer.Expired(Runner))
                {
                    PrimaryRoleActionTimerExpired();
                }
                if (SecondaryRoleActionTimer.Expired(Runner))
                {
                    SecondaryRoleActionTimerExpired();
                }
                if (TrapDisarmTimer.Expired(Runner))
                {
                    TrapDisarmTimerExpired();
                }
                if (PrimaryRolePowerCooldownTimer.Expired(Runner))
                {
                    PrimaryRolePowerCooldownTimerExpired();
                }
                if (SecondaryRolePowerCooldownTimer.Expired(Runner))
                {
                    SecondaryRolePowerCooldownTimerExpired();
                }
                if (SabotageTimer.Expired(Runner))
                {
                    FinishSabotage();
                }
                if (SurvivalistSaveTimer.Expired(Runner))
                {
                    FinishSurvivalistSave();
                }
                if (LootCorpseTimer.Expired(Runner))
                {
                    FinishLootCorpse();
                }

                // Everything in this block changes networked game state, so only the server (host)
                // performs it.
                if (Runner.IsServer) //Run only on the server
                {
                    //Curse timer
                    if (CurseTimer.Expired(Runner))
                    {
                        var player = PlayerController;
                        // A dormant curse turns the player into a werewolf when the timer ends. A
                        // curse that is not dormant ends an active curse transformation instead.
                        if (CurseDormant)
                        {   
                            // The transformation needs active play, a living player and no Beast,
                            // Cultist or Voodoo event running. If any of these fails, the curse is
                            // dropped rather than retried.
                            if (GameManager.State.Current == GameState.EGameState.Playing && player.IsDead == false && BeastManager.Instance.BeastActive == false && CultistManager.Instance.CultistActive == false && VoodooManager.Instance.VoodooActive == false)
                            {
                                if (player.CanMoveAnimation)
                                {
                                    Rpc_Forced_Transform(Runner, Index, HelperForcedTransformType.Werewolf);
                                    CurseDormant = false;
                                }
                                else
                                {
                                    // The player cannot animate right now, so CurseDormant stays
                                    // true and the check runs again one second later.
                                    CurseTimer = TickTimer.CreateFromSeconds(Runner, 1f);
                                }
                            }
                            else
                            {
                                CurseDormant = false;
                                CurseTimer = TickTimer.None;
                            }
                        }
                        else
                        {
                            // The player is turned back to human only when no special event is
                            // running. Either way the timer and the dormant flag are cleared, so
                            // the curse ends.
                            if (Runner.IsServer && GameManager.State.Current == GameState.EGameState.Playing && BeastManager.Instance.BeastActive == false && CultistManager.Instance.CultistActive == false && VoodooManager.Instance.VoodooActive == false)
                            {
                                player.IsWolf = false;
                                // Records the detransformation with the game-wide manager after
                                // IsWolf has been cleared.
                                GameManagerCustom.Instance.AddDetransformation();
                            }
                            CurseTimer = TickTimer.None;
                            CurseDormant = false;
                        }
                    }

                    //Haunted secondary role
                    if (HauntedTimer.Expired(Runner))
                    {
                        // When the game is not in play, no effect is picked, but the timer is
                        // still rearmed below, so the haunting loop keeps ticking.
                        if (LycansUtility.GameActuallyInPlay)
                        {
                            //Get effect also considering the chances of each one
                            var player = PlayerController;

                            List<NewEffects.HauntedEffect.HauntedPossibleEffect> possibleValues = new List<NewEffects.HauntedEffect.HauntedPossibleEffect>();
                            // Each effect is added as many times as its weight. With weights
                            // HealthGain 3 and Sound 1, the list is [HealthGain, HealthGain,
                            // HealthGain, Sound], so one pick lands on HealthGain three times out
                            // of four.
                            foreach (var keyValuePair in BalancingValues.HauntedChanceByEffect)
                            {
                                for (int i = 0; i < keyValuePair.Value; i++)
                                {
                                    possibleValues.Add(keyValuePair.Key);
                                }
                            }

                            //Remove health gain or loss if player IS A LOVER. If not, lover can get complete health just with the effect and NEVER die
                            if (NewPrimaryRole == PlayerNewPrimaryRole.Lover && PlayerController.Role == PlayerController.PlayerRole.Villager)
                            {
                                possibleValues.RemoveAll(o => o == NewEffects.HauntedEffect.HauntedPossibleEffect.HealthGain);
                                possibleValues.RemoveAll(o => o == NewEffects.HauntedEffect.HauntedPossibleEffect.HealthLoss);
                            }
                                

                            // Grab(1) returns one entry of the weighted list, and First takes it.
                            // Duplicates are what give heavier effects their larger share.
                            NewEffects.HauntedEffect.HauntedPossibleEffect resultEffect = possibleValues.Grab(1).First();


                            switch (resultEffect)
                            {
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.HealthGain:
                                    // Raises the player's health by a quarter, through
                                    // IncreaseHealth.
                                    IncreaseHealth(0.25f);
                                    Rpc_Effect_On_Player(Runner, player.Index, 1);
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.HealthLoss:
                                    // Takes 20% of MaxHunger but never leaves less than 35%. With
                                    // MaxHunger 100: Hunger 80 goes to 60, and Hunger 50 goes to
                                    // max(35, 30) = 35. A player already below 35, such as 20, is
                                    // raised to 35.
                                    player.Hunger = Mathf.Max(GameManager.Instance.MaxHunger * 0.35f, player.Hunger - GameManager.Instance.MaxHunger * 0.2f);
                                    Rpc_Effect_On_Player(Runner, player.Index, 2);
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.OpenDoors:
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.CloseDoors:
                                    // Every Door in the scene is scanned, and only doors within 40
                                    // units of the player are affected.
                                    List<Door> doors = GameObject.FindObjectsOfType<Door>().ToList();
                                    foreach (var door in doors)
                                    {
                                        if (Vector3.Distance(player.transform.position, door.transform.position) <= 40f)
                                        {
                                            // Both effects send the same interact call. These
                                            // state checks pick the doors: closed, unlocked and
                                            // still doors for opening, and open, still doors for
                                            // closing. Locked doors are skipped only when opening.
                                            if (resultEffect == NewEffects.HauntedEffect.HauntedPossibleEffect.OpenDoors && !door.IsOpen && !door.IsLocked && !door.IsMoving)
                                            {
                                                door.Rpc_Interact(player.Ref);
                                            }

                                            if (resultEffect == NewEffects.HauntedEffect.HauntedPossibleEffect.CloseDoors && door.IsOpen && !door.IsMoving)
                                            {
                                                door.Rpc_Interact(player.Ref);
                                            }
                                        }
                                    }
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.Teleport:
                                    TeleportToRandomTeleporter();
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.GainItem:
                                    // Because && binds tighter than ||, this reads as "no item, OR
                                    // (not zooming and the item's animation and trigger timers are
                                    // idle)". A player holding an item while zooming gets nothing.
                                    if (player.Item == null || !player.IsZooming && !player.Item.AnimationTimer.IsRunning && !player.Item.TriggerTimer.IsRunning)
                                    {
                                        GiveRandomItem();
                                        Rpc_Effect_On_Player(Runner, player.Index, 1);
                                    }
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.RandomEffect:
                                    // The first three names are passed as strings to
                                    // ApplyEffectToPlayer. The other four are only switch keys
                                    // that are resolved below to effect instances by type.
                                    List<string> possibleEffects = new List<string>()
                                    {
                                        "LycansNewRoles.EffectDisoriented",
                                        "LycansNewRoles.EffectBlind",
                                        "LycansNewRoles.EffectClairvoyance",
                                        "Flatulences",
                                        "Invisibility",
                                        "Paranoia",
                                        "Speed"
                                    };
                                    // Each of the seven entries appears once, so all have the same
                                    // weight here.
                                    var effectFullName = possibleEffects.Grab(1).First();
                                    switch (effectFullName)
                                    {
                                        case "LycansNewRoles.EffectDisoriented":
                                            ApplyEffectToPlayer(player, effectFullName, Runner, duration: 5f);
                                            break;
                                        case "LycansNewRoles.EffectBlind":
                                            ApplyEffectToPlayer(player, effectFullName, Runner, duration: 3f);
                                            break;
                                        case "LycansNewRoles.EffectClairvoyance":
                                            ApplyEffectToPlayer(player, effectFullName, Runner, duration: 10f);
                                            break;
                                        case "Flatulences":
                                            // The effect instance is found by its type in the
                                            // EffectManager list, and that instance is passed in
                                            // place of a name.
                                            var flatulenceEffect = EffectManager.GetEffects().First(o => o is FlatulenceEffect);
                                            ApplyEffectToPlayer(player, flatulenceEffect, Runner, duration: 8f);
                                            break;
                                        case "Invisibility":
                                            var invisibilityEffect = EffectManager.GetEffects().First(o => o is InvisibilityEffect);
                                            ApplyEffectToPlayer(player, invisibilityEffect, Runner, duration: 8f);
                                            break;
                                        case "Paranoia":
                                            var paranoiaEffect = EffectManager.GetEffects().First(o => o is ParanoiaEffect);
                                            ApplyEffectToPlayer(player, paranoiaEffect, Runner, duration: 10f);
                                            break;
                                        case "Speed":
                                            var speedEffect = EffectManager.GetEffects().First(o => o is SpeedEffect);
                                            ApplyEffectToPlayer(player, speedEffect, Runner, duration: 8f);
                                            break;
                                    }
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.Sound:
                                    Rpc_Effect_On_Player(Runner, player.Index, 5);
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.FlickerLanterns:
                                    Rpc_Effect_On_Player(Runner, player.Index, 14);
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.ForcedRotation:
                                    // Starts a forced rotation around the vertical axis on the
                                    // player's ForcedRotationComponent, which must be present on
                                    // the player object.
                                    player.GetComponent<ForcedRotationComponent>().Init(new Vector3(0, 1, 0), 3000, 2000);
                                    // The punch sound carries half as far as this map's wolf kill
                                    // sound.
                                    Rpc_BroadcastFollowSound(Runner, "PUNCH", player.transform.position, BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID) * 0.5f);
                                    break;

                                    
                            }
                        }
                        // Rearmed with a fresh random delay between 3 and 6 seconds after every
                        // expiry, whether or not an effect was applied.
                        HauntedTimer = TickTimer.CreateFromSeconds(Runner, UnityEngine.Random.Range(3f, 6f));
                    }

                    //Chaos secondary role
                    if (ChaosTimer.Expired(Runner))
                    {
                        // As with haunting, the timer below is rearmed even when no effect runs.
                        if (LycansUtility.GameActuallyInPlay)
                        {
                            var player = PlayerController;

                            //Get effect also considering the chances of each one
                            List<NewEffects.ChaosEffect.ChaosPossibleEffect> possibleValues = new List<NewEffects.ChaosEffect.ChaosPossibleEffect>();
                            // Same weighting scheme as the haunted list: each chaos effect appears
                            // once per point of its weight.
                            foreach (var keyValuePair in BalancingValues.ChaosChanceByEffect)
                            {
                                for (int i = 0; i < keyValuePair.Value; i++)
                                {
                                    possibleValues.Add(keyValuePair.Key);
                                }
                            }

                            //Get near players to select randomly from them
                            var nearPlayers = PlayerCustomRegistry.Where(o => o.Ref != Ref && o.PlayerController.IsDead == false && Vector3.Distance(player.transform.position, o.PlayerController.transform.position) <= 15f).ToList();
                            if (!nearPlayers.Any()) // If no near players, remove that effect
                            {
                                // Both of these effects need a nearby player to act on, so they
                                // cannot be drawn when the list is empty.
                                possibleValues.RemoveAll(o =>
                                    o == NewEffects.ChaosEffect.ChaosPossibleEffect.UseScrollOnNearbyPlayer ||
                                    o == NewEffects.ChaosEffect.ChaosPossibleEffect.UseDiamondOnNearbyPlayer);
                            }

                            //Get near door to select randomly from them
                            var nearDoors = GameObject.FindObjectsOfType<Door>().Where(o => Vector3.Distance(player.transform.position, o.transform.position) <= 20f && !o.IsMoving).ToList();

                            // Unlocking needs at least one locked candidate door. The check below
                            // does the same for locking, which needs an unlocked one.
                            if (!nearDoors.Any(o => o.IsLocked)) // If no near locked doors, remove that effect
                            {
                                possibleValues.RemoveAll(o => o == NewEffects.ChaosEffect.ChaosPossibleEffect.UnlockNearbyDoor);
                            }

                            if (!nearDoors.Any(o => o.IsLocked == false)) // If no near unlocked doors, remove that effect
                            {
                                possibleValues.RemoveAll(o => o == NewEffects.ChaosEffect.ChaosPossibleEffect.LockNearbyDoor);
                            }


                            NewEffects.ChaosEffect.ChaosPossibleEffect resultEffect = possibleValues.Grab(1).First();

                            switch (resultEffect)
                            {
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.CreateTraps:
                                    //Code based on the TrapItem. Practically a copy paste
                                    TrapItem trapItem = (TrapItem)Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value.First(o => o is TrapItem);

                                    // The trap prefab itself is the TrapItem's private trapPrefab
                                    // field.
                                    Trap itemToSpawn = Traverse.Create(trapItem).Field<Trap>("trapPrefab").Value as Trap;
                                    // The upper bound of RandomRangeInt is exclusive, so 1 to 3
                                    // traps are made.
                                    int amountOfTrapsForChaos = UnityEngine.Random.RandomRangeInt(1, 4); //1-3

                                    for (int i = 0; i < amountOfTrapsForChaos; i++)
                                    {
                                        // Each trap lands within ±2 units of the player on X and
                                        // Z, slightly above the player's Y.
                                        Vector3 trapSpawn = new Vector3(player.transform.position.x + UnityEngine.Random.Range(-2f, 2f), player.transform.position.y + 0.026f, player.transform.position.z + UnityEngine.Random.Range(-2f, 2f));
                                        Rpc_BroadcastFollowSound(Runner, "TRAP_DROP", trapSpawn, 10f, 0.5f);

                                        // Init runs in onBeforeSpawned, so the trap's owner is set
                                        // before the object exists on the network.
                                        Runner.Spawn(itemToSpawn, trapSpawn, Quaternion.identity, onBeforeSpawned: (_, no) =>
                                        {
                                            no.GetComponent<Trap>().Init(player.Ref);
                                        });
                                    }
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.CreateGrenade:
                                    
                                    // The grenade appears 1 unit above the player with the same ±2
                                    // unit spread as the traps.
                                    Vector3 grenadeSpawn = new Vector3(player.transform.position.x + UnityEngine.Random.Range(-2f, 2f), player.transform.position.y + 1f, player.transform.position.z + UnityEngine.Random.Range(-2f, 2f));
                                    // The prefab is looked up by this registered name, so the name
                                    // must match the one used when it was registered.
                                    NetworkPrefabId grenadeNetworkPrefabId = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.ItemGrenadeActive");
                                    NetworkObject grenadeObject = Runner.Spawn(grenadeNetworkPrefabId, grenadeSpawn, Quaternion.identity);
                                    // Both Init and the chaos flag are set after Runner.Spawn has
                                    // returned, unlike the trap, which is set up in its callback.
                                    grenadeObject.GetComponent<GrenadeActive>().Init(Vector3.zero);
                                    grenadeObject.GetComponent<GrenadeActive>().CreatedByChaosEffect = true;
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.UseScrollOnNearbyPlayer:
                                    // This case can only be drawn when nearPlayers is non-empty,
                                    // because of the removal above.
                                    var nearPlayerToEffect =  nearPlayers.Grab(1).First();

                                    // The effect is picked with the magic scroll's own weighting
                                    // and then applied to the chosen nearby player.
                                    var possibleEffect = MagicScrollItem.GetRandomEffectWithPonderation();
                                    
                                    float possibleEffectInitialDuration = Traverse.Create(possibleEffect).Field<float>("duration").Value;
                                    ApplyEffectToPlayer(nearPlayerToEffect.PlayerController, possibleEffect, Runner, 0.75f);

                                    Rpc_Effect_On_Player(Runner, nearPlayerToEffect.Index, 1);
                                    Rpc_BroadcastFollowSound(Runner, "SUCCESS_SHOT", nearPlayerToEffect.PlayerController.transform.position, 15f, 0.5f);

                                    // A Blue Mage target stores the index of the effect it
                                    // received in SecondaryRoleUniqueInt.
                                    if (nearPlayerToEffect.SecondaryRole == PlayerSecondaryRole.BothBlueMage)
                                    {
                                        nearPlayerToEffect.SecondaryRoleUniqueInt = EffectManager.GetEffectIndex(possibleEffect);
                                    }
                                    Rpc_Effect_On_Player(Runner, nearPlayerToEffect.Index, 1);
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.LockNearbyDoor:
                                    // Only reachable when at least one near door is unlocked, so
                                    // the filtered list is never empty here.
                                    var doorToLock = nearDoors.Where(o => !o.IsLocked).ToList().Grab(1).First();
                                    // An open door is closed directly: it is marked moving and
                                    // shut, and its private _animator is told to play the closing
                                    // animation before the lock is set.
                                    if (doorToLock.IsOpen)
                                    {
                                        doorToLock.IsMoving = true;
                                        doorToLock.IsOpen = false;
                                        Traverse.Create(doorToLock).Field<Animator>("_animator").Value.SetBool("Open", false);
                                    }
                                    // This sound plays at this player's position, while the unlock
                                    // sound below plays at the door.
                                    Rpc_BroadcastFollowSound(Runner, "LOCK_PLACE", transform.position, 25.0f);
                                    doorToLock.IsLocked = true;
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.UnlockNearbyDoor:
                                    var doorToUnlock = nearDoors.Where(o => o.IsLocked).ToList().Grab(1).First();
                                    Rpc_BroadcastFollowSound(Runner, "LOCK_BREAK", doorToUnlock.transform.position, 50.0f);
                                    doorToUnlock.IsLocked = false;
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.CreateSmoke:
                                    // Found the same way as the trap: the first SmokeItem in the
                                    // private prefab array, then its private smokePrefab.
                                    var smokeItem = (SmokeItem)Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value.First(o => o is SmokeItem);

                                    var smokePrefab = Traverse.Create(smokeItem).Field<GameObject>("smokePrefab").Value;
                                    // Spawned at the origin, then Init is handed the player's
                                    // position before the spawn completes.
                                    var smokeObject = Runner.Spawn(smokePrefab, Vector3.zero, Quaternion.identity, onBeforeSpawned: (_, no) =>
                                    {
                                        no.GetComponent<Smoke>().Init(player.transform.position);
                                    });
                                    // After spawning, the Smoke's SmokeTimer property is set
                                    // through reflection so the smoke lasts 8 seconds.
                                    Traverse.Create(smokeObject.GetComponent<Smoke>()).Property<TickTimer>("SmokeTimer").Value =
                                        TickTimer.CreateFromSeconds(Runner, 8f);
                                    break;

                                case NewEffects.ChaosEffect.ChaosPossibleEffect.UseDiamondOnNearbyPlayer:
                                    // Like the scroll case, this is only reachable when at least
                                    // one player is nearby.
                                    var nearPlayerForPhasing = nearPlayers.Grab(1).First();

                                    ApplyEffectToPlayer(nearPlayerForPhasing.PlayerController, "LycansNewRoles.EffectPhasing", Runner, 1f);

                                    Rpc_BroadcastFollowSound(Runner, "DiamondEffect", nearPlayerForPhasing.PlayerController.transform.position, 20f, 0.2f);
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.CreateRadar:
                                    Vector3 radarSpawn = new Vector3(player.transform.position.x + UnityEngine.Random.Range(-2f, 2f), player.transform.position.y + 1f, player.transform.position.z + UnityEngine.Random.Range(-2f, 2f));
                                    NetworkPrefabId radarNetworkPrefabId = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.ItemRadarActive");
                                    NetworkObject radarObject = Runner.Spawn(radarNetworkPrefabId, radarSpawn, Quaternion.identity);
                                    // The radar's second Init argument is true only when the
                                    // player is not a wolf.
                                    radarObject.GetComponent<RadarActive>().Init(Vector3.zero, !player.IsWolf);
                                    radarObject.GetComponent<RadarActive>().CreatedByChaosEffect = true;
                                    break;
                            }
                            // This sound plays for every chaos effect drawn, at a range of 40
                            // units.
                            GameManager.Rpc_BroadcastFollowSound(Runner, "ChaosEffect", player.transform.position, 40.0f, 0.5f);

                            // The visual effect on the player is skipped while they are invisible.
                            if (player.PlayerEffectManager.Invisible == false)
                            {
                                Rpc_Effect_On_Player(Runner, player.Index, 6);
                            }
                        }

                        // Rearmed every time with a random delay between 6 and 12 seconds.
                        ChaosTimer = TickTimer.CreateFromSeconds(Runner, UnityEngine.Random.Range(6f, 12f));
                    }

                    //Bomb effect
                    if (BombTimer.Expired(Runner))
                    {
                        // The bomb state is cleared before the check, so a timer that expires
                        // outside play or on a dead player is simply dropped.
                        BombDormant = false;
                        BombTimer = TickTimer.None;
                        var player = PlayerController;
                        if (GameManager.State.Current == GameState.EGameState.Playing && !player.IsDead)
                        {
                            ApplyEffectToPlayer(player, "LycansNewRoles.EffectBomb", Runner);
                        }
                    }

                    //Tiny players kill nearby moving players that are not tiny
                    if (Tiny && !PlayerController.IsWolf && !Petrified)
                    {
                        var player = PlayerController;
                        var players = PlayerRegistry.Where(o => o.Ref != Ref && o.IsDead == false).ToList();
                        foreach (var player2 in players)
                        {
                            // A victim must be within 0.6 units and moving. Standing still near a
                            // tiny player is safe.
                            if (Vector3.Distance(player.transform.position, player2.transform.position) < 0.6f && player2.IsMoving)
                            {
                                var player2Custom = PlayerCustomRegistry.GetPlayer(player2.Ref);
                                // Tiny players never crush each other. Every other qualifying
                                // player in range is killed on the same tick.
                                if (player2Custom.Tiny == false)
                                {
                                    // The death type is recorded before Rpc_Kill is sent.
                                    this.Stats.UpdateDeathType("CRUSHED");
                                    player.Rpc_Kill(player2.Ref);
                                    Rpc_BroadcastFollowSound(Runner, "TinyCrush", player.transform.position, 10f, 0.8f);
                                }
                            }
                        }
                    }

                    //Primary Role Tasks
                    switch (NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.Spy:
                            // A Spy gets a new target when it has none, when the target left the
                            // registry, or when the target died. The reassignment waits while the
                            // Spy has a teleport pending.
                            if (LycansUtility.GameActuallyInPlay && !PlayerController.IsDead && PlayerController.CharacterMovementHandler.TeleportData.IsNone && (PrimaryRoleTargetRef.IsNone || !PlayerRegistry.HasPlayer(PrimaryRoleTargetRef) || PlayerRegistry.GetPlayer(PrimaryRoleTargetRef).IsDead))
                            {
                                SpyGiveNewTarget();
                            }
                            break;
                        case PlayerNewPrimaryRole.Mercenary:
                            // A Mercenary is retargeted only once the power cooldown has ended.
                            // The target is replaced if it is unset, gone or kidnapped. Because of
                            // short-circuiting, GetPlayer is only reached for a target still in
                            // the registry.
                            if (LycansUtility.GameActuallyInPlay && !PlayerController.IsDead && !PrimaryRolePowerCooldownTimer.IsRunning && (PrimaryRoleTargetRef.IsNone || !PlayerRegistry.HasPlayer(PrimaryRoleTargetRef) || PlayerCustomRegistry.GetPlayer(PrimaryRoleTargetRef).Kidnapped))
                            {
                                MercenaryGiveNewTarget();
                            }
                            break;
                    }

                    //Primary Role Power - Necessary tasks
                    switch (PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Shadow:
                            // While the Shadow power is active, it drains 1500 materials per
                            // second. At a 1/60 s tick, 1000 becomes 975.
                            if (NewPrimaryRoleUniqueBool)
                            {
                                PrimaryRolePowerCurrentMaterials = Mathf.RoundToInt(Mathf.Max(0f, PrimaryRolePowerCurrentMaterials - 1500f * Runner.DeltaTime));
                                // The power switches off when the materials reach zero or when
                                // play stops.
                                if (PrimaryRolePowerCurrentMaterials == 0 || !LycansUtility.GameActuallyInPlay)
                                {
                                    NewPrimaryRoleUniqueBool = false;
                                }
                            }
                            break;
                        case PlayerPrimaryRolePower.Necromancer:
                        case PlayerPrimaryRolePower.Warlock:
                            // The first check clears refs to players who left. Only then can the
                            // second check safely look the player up and clear targets that have
                            // disappeared.
                            if (PrimaryRoleTargetRef != PlayerRef.None && !PlayerRegistry.HasPlayer(PrimaryRoleTargetRef))
                            {
                                PrimaryRoleTargetRef = PlayerRef.None;
                            }
                            if (PrimaryRoleTargetRef != PlayerRef.None && PlayerCustomRegistry.GetPlayer(PrimaryRoleTargetRef).Disappeared)
                            {
                                PrimaryRoleTargetRef = PlayerRef.None;
                            }
                            break;
                        case PlayerPrimaryRolePower.Possessor:
                            if (PrimaryRoleTargetRef != PlayerRef.None)
                            {
                                if (!PlayerRegistry.HasPlayer(PrimaryRoleTargetRef))
                                {
                                    PrimaryRoleTargetRef = PlayerRef.None;
                                }
                                else
                                {
                                    PlayerCustom detectedPlayerCustom = PlayerCustomRegistry.GetPlayer(PrimaryRoleTargetRef);
                                    // A possession target is dropped when it dies. A non-wolf
                                    // Possessor also drops a target that is already possessed,
                                    // while a wolf keeps it.
                                    if (detectedPlayerCustom.PlayerController.IsDead || (!PlayerController.IsWolf && detectedPlayerCustom.AlreadyPossessed))
                                    {
                                        PrimaryRoleTargetRef = PlayerRef.None;
                                    }
                                }
                            }
                            break;
                        case PlayerPrimaryRolePower.Deceiver:
                            break;
                        case PlayerPrimaryRolePower.Saboteur:
                            break;
                    }

                    //Wolf recuperate
                    if (this.PlayerController.IsWolf)
                    {
                        // A wolf counts as resting only when it is a real wolf by role, is idle
                        // with no movement action, is alive and free to move, has recuperation
                        // enabled, and no Beast event is running.
                        var candidate =
                            PlayerController.Role == PlayerController.PlayerRole.Wolf &&
                            PlayerController.IsMoving == false &&
                            PlayerController.MovementAction == 0 &&
                            !RecuperateDisabled &&
                            CanMoveCustom() &&
                            PlayerController.CanMoveAnimation &&
                            PlayerController.IsDead == false &&
                            BeastManager.Instance.BeastActive == false;

                        // The stopwatch times how long the rest state has lasted. Losing candidacy
                        // resets it, so rest must be unbroken.
                        if (!Recuperating)
                        {
                            if (!WolfRecuperateStopwatch.IsRunning)
                            {
                                if (candidate)
                                {
                                    WolfRecuperateStopwatch.Restart();
                                }
                            }
                            else
                            {
                                if (!candidate)
                                {
                                    WolfRecuperateStopwatch.Reset();
                                }
                                else
                                {
                                    // After 3000 ms of unbroken rest the recuperating effect is
                                    // applied. Its 3600 s duration lasts until it is removed
                                    // below.
                                    if (WolfRecuperateStopwatch.ElapsedMilliseconds >= 3000)
                                    {
                                        ApplyEffectToPlayer(PlayerController, "LycansNewRoles.EffectRecuperating", Runner, duration: 3600f);
                                    }
                                }
                            }
                        }

                        // As soon as the rest conditions break, the active RecuperatingEffect is
                        // removed by its network object id.
                        if (Recuperating && !candidate)
                        {
                            var recuperateEffect = PlayerController.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o is RecuperatingEffect);
                            if (recuperateEffect != null)
                            {
                                PlayerController.PlayerEffectManager.RemoveEffect(recuperateEffect.Object.Id);
                            }
                        }
                    }

                    // Transfer items from backpack to regular item slot if player doesn't have item in the regular slot
                    var backpackAccessory = Accessory as AccessoryBackpack;
                    // The null-conditional call does nothing when the accessory is missing or is
                    // not a backpack.
                    backpackAccessory?.TransferItemToRegularSlotIfNeeded();
                    

                    //Tracked
                    if (Tracked)
                    {
                        // Tracking ends for good once the player is kidnapped or dies, which also
                        // drops them from any Tracker's highlight list.
                        if (Kidnapped || PlayerController.IsDead)
                        {
                            Tracked = false;
                        }
                    }
                }

                // The cooldown countdown shown in the role description is refreshed only for the
                // viewed player.
                if (PrimaryRolePowerCooldownTimer.IsRunning && IsCurrentlyPlayedOrObserved)
                {
                    ShowRoleDescriptionPatch.UpdatePrimaryRolePowerCooldownSeconds(this);
                }
                if (SecondaryRolePowerCooldownTimer.IsRunning && IsCurrentlyPlayedOrObserved)
                {
                    ShowRoleDescriptionPatch.UpdateSecondaryRolePowerCooldownSeconds(this);
                }

                if (IsCurrentlyPlayedOrObserved)
                {
                    // The list is rebuilt from scratch each tick and compared with the stored
                    // PlayersWithSpecificColor set.
                    List<PlayerRef> playersWithSpecificColor = new List<PlayerRef>();
                    switch (NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.Spy:
                            // Spy and Mercenary add their target even when it is PlayerRef.None.
                            // The power cases below add one only when it is set.
                            playersWithSpecificColor.Add(PrimaryRoleTargetRef);
                            break;
                        case PlayerNewPrimaryRole.Lover:
                            // The partner is the first other player whose role is also Lover.
                            var partner = PlayerCustomRegistry.Where(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Lover && o.Ref != this.Ref).FirstOrDefault();
                            if (partner != null)
                            {
                                playersWithSpecificColor.Add(partner.Ref);
                            }
                            break;
                        case PlayerNewPrimaryRole.Beast:
                            playersWithSpecificColor.AddRange(PlayerCustomRegistry.Where(o => o.BeastMark).Select(o => o.Ref));
                            break;
                        case PlayerNewPrimaryRole.Mercenary:
                            playersWithSpecificColor.Add(PrimaryRoleTargetRef);
                            break;
                        case PlayerNewPrimaryRole.Voodoo:
                            playersWithSpecificColor.AddRange(PlayerCustomRegistry.Where(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Zombie).Select(o => o.Ref));
                            break;
                        case PlayerNewPrimaryRole.Kidnapper:
                            playersWithSpecificColor.AddRange(PlayerCustomRegistry.Where(o => o.Kidnapped).Select(o => o.Ref));
                            break;
                    }
                    switch (PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Necromancer:
                        case PlayerPrimaryRolePower.Warlock:
                        case PlayerPrimaryRolePower.Possessor:
                        case PlayerPrimaryRolePower.Predator:
                            if (PrimaryRoleTargetRef != PlayerRef.None)
                            {
                                playersWithSpecificColor.Add(PrimaryRoleTargetRef);
                            }
                            break;
                        case PlayerPrimaryRolePower.Host:
                            playersWithSpecificColor.AddRange(PlayerCustomRegistry.Where(o => o.Parasite).Select(o => o.Ref));
                            break;
                        case PlayerPrimaryRolePower.Tracker:
                            playersWithSpecificColor.AddRange(PlayerCustomRegistry.Where(o => o.Tracked).Select(o => o.Ref));
                            break;
                        case PlayerPrimaryRolePower.Investigator:
                            if (PrimaryRoleTargetRef != PlayerRef.None)
                            {
                                playersWithSpecificColor.Add(PrimaryRoleTargetRef);
                            }
                            break;
                    }
                    // The two lists are compared as sets in both directions. Stored {A, B} against
                    // new {A} finds B missing and triggers an update. Duplicates are not counted,
                    // so {A} and {A, A} count as equal.
                    if ((PlayersWithSpecificColor.Any(o => !playersWithSpecificColor.Contains(o)) || playersWithSpecificColor.Any(o => !PlayersWithSpecificColor.Contains(o))))
                    {
                        UpdatePlayersWithSpecificColor(playersWithSpecificColor);
                    }
                }

                // In the pending (lobby) state, a raised speech request ends as soon as the player
                // starts talking.
                if (GameManager.LocalGameState == GameState.EGameState.Pending)
                {
                    if (AskForSpeechActive && PlayerController.IsTalking)
                    {
                        AskForSpeechActive = false;
                        // The icon above the player is refreshed once the speech request flag is
                        // cleared.
                        UpdateIconAbovePlayer(true);
                    }
                }

            }
            catch (Exception ex) {
                // Any exception aborts the rest of this tick's steps for this player and is logged
                // with its full text. The next tick starts again from the top.
                Plugin.Logger.LogError("FixedUpdateNetwork error: " + ex?.ToString());
            }
        }
    }
}
