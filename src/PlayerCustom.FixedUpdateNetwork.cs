/*
 * Runs once per network tick for one player. On every peer it refreshes the minimap icon and, for
 * the player this client plays or watches, the role description and colour grading. It then fires
 * the handler of each expired role, trap, sabotage, save and loot timer. A server-only block
 * follows: it resolves curse transformations, haunted and chaos effects, bomb detonation, crushing
 * by shrunken players, role target validity, wolf recovery, backpack slots and tracking. Back on
 * every peer, it refreshes cooldown displays, the highlighted-player set and, at game end, the
 * speech icon. Haunted and chaos effects are picked from weighted lists, in which each effect
 * appears as many times as its configured weight.
 */
using Fusion;
using HarmonyLib;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        
        /// <summary>
        /// Fusion calls this on each simulation tick. Work placed inside the Runner.IsServer block
        /// changes state only on the host, so other peers learn of it only through the RPCs and
        /// members that block writes.
        /// </summary>
        public override void FixedUpdateNetwork()
        {
            // One try covers the whole body. An exception anywhere stops the rest of this player's
            // work for the tick, and the catch at the end only logs it.
            try
            {
                // Runs for every player on every peer, whether or not the player is being viewed.
                MinimapObject.UpdateIcon();
                // Everything in this branch only affects the local display, so it is limited to
                // the player this client controls or observes.
                if (IsCurrentlyPlayedOrObserved)
                {
                    // Uses the local view of the game state, unlike the server block below, which
                    // reads GameManager.State.Current.
                    if (GameManager.LocalGameState == GameState.EGameState.InGame)
                    {
                        // The Lover description is rebuilt only when the partner's health
                        // percentage has moved away from the value last shown, and never while the
                        // role explanation is on screen.
                        if (NewPrimaryRole == PlayerNewPrimaryRole.Lover && !ShowRoleDescriptionPatch.ShowingExplanation)
                        {
                            var loverPartner = FindLoverPartner();
                            if (loverPartner != null)
                            {
                                // Hunger is used as health here. For example, Hunger 45 with
                                // MaxHunger 60 gives 45 * 100 / 60 = 75, so the description shows
                                // 75.
                                var loverPartnerHealthPercentage = Mathf.RoundToInt(loverPartner.PlayerController.Hunger * 100 / GameManager.Instance.MaxHunger);
                                // Comparing against the cached value keeps the description from
                                // being rebuilt on every tick while the percentage is unchanged.
                                if (loverPartnerHealthPercentage != ShowRoleDescriptionPatch.LoverPartnerCurrentHealthPercentageToShow)
                                {
                                    UpdateDescriptionStatusIfNeeded();
                                }
                            }
                        }
                        // A Predator with a target gets its description refreshed on every tick,
                        // with no change check.
                        if (PrimaryRolePower == PlayerPrimaryRolePower.Predator && (PrimaryRoleTargetRef != PlayerRef.None))
                        {
                            UpdateDescriptionStatusIfNeeded();
                        }
                        if (PlayerController.IsWolf)
                        {
                            // Colour adjustment is refreshed each tick only while the viewed
                            // player is a wolf.
                            ColorAdjustmentManager.UpdateColorAdjustment();
                        }
                    }
                }

                // TickTimer.Expired stays true on every later tick until the timer is replaced.
                // These checks therefore run the same handler again next tick unless that handler
                // resets its timer. They run on every peer, not just the server.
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

                // Everything from here to the closing brace is authoritative game logic and runs
                // only on the host.
                if (Runner.IsServer)
                {
                    // The curse has two phases. While CurseDormant is set, the expiry forces a
                    // transformation into a wolf. Once it is cleared, the next expiry turns the
                    // player back.
                    if (CurseTimer.Expired(Runner))
                    {
                        var playerController = PlayerController;
                        if (CurseDormant)
                        {
                            // The forced transformation needs the game to be Playing, the player
                            // to be alive, and no beast, cultist or voodoo event to be active. If
                            // any of these fails, the curse is dropped rather than delayed.
                            if (GameManager.State.Current == GameState.EGameState.InGame && !playerController.IsDead && !BeastManager.Instance.BeastActive && !CultistManager.Instance.CultistActive && !VoodooManager.Instance.VoodooActive)
                            {
                                // If the movement animation cannot start right now, the timer is
                                // re-armed for one second. CurseDormant stays set, so the
                                // transformation is tried again then.
                                if (playerController.CanMoveAnimation)
                                {
                                    Rpc_Forced_Transform(Runner, Index, 0);
                                    // Clearing the flag sends the next expiry of CurseTimer to the
                                    // detransformation branch below.
                                    CurseDormant = false;
                                }
                                else
                                {
                                    CurseTimer = TickTimer.CreateFromSeconds(Runner, 1f);
                                }
                            }
                            else
                            {
                                // Setting the timer to None stops it from expiring again, which
                                // ends the curse completely.
                                CurseDormant = false;
                                CurseTimer = TickTimer.None;
                            }
                        }
                        else
                        {
                            // Ending the active phase only reverts the wolf and counts a
                            // detransformation under the same game conditions. The timer and flag
                            // are cleared in every case, so an unmet condition cancels the revert
                            // instead of retrying it.
                            if (Runner.IsServer && GameManager.State.Current == GameState.EGameState.InGame && !BeastManager.Instance.BeastActive && !CultistManager.Instance.CultistActive && !VoodooManager.Instance.VoodooActive)
                            {
                                playerController.IsWolf = false;
                                GameManagerCustom.Instance.AddDetransformation();
                            }
                            CurseTimer = TickTimer.None;
                            CurseDormant = false;
                        }
                    }

                    // The haunted timer is re-armed after every expiry, even when the game is not
                    // in play. The effect therefore recurs every 3 to 6 seconds for as long as the
                    // timer exists.
                    if (HauntedTimer.Expired(Runner))
                    {
                        if (LycansUtility.GameActuallyInPlay)
                        {
                            var player = PlayerController;
                            // Each effect key is added Value times, so its share of the list
                            // matches its weight. For example, HealthGain = 2 and Sound = 1 give
                            // [HealthGain, HealthGain, Sound].
                            var possibleEffects = new List<NewEffects.HauntedEffect.HauntedPossibleEffect>();
                            foreach (var possibleEffect in BalancingValues.HauntedChanceByEffect)
                            {
                                for (int i = 0; i < possibleEffect.Value; i++)
                                {
                                    possibleEffects.Add(possibleEffect.Key);
                                }
                            }
                            // For a Lover who is a villager, both health effects are removed, so
                            // neither can be chosen.
                            if (NewPrimaryRole == PlayerNewPrimaryRole.Lover && (PlayerController.Role == PlayerController.PlayerRole.Villager))
                            {
                                possibleEffects.RemoveAll(o => o == NewEffects.HauntedEffect.HauntedPossibleEffect.HealthGain);
                                possibleEffects.RemoveAll(o => o == NewEffects.HauntedEffect.HauntedPossibleEffect.HealthLoss);
                            }
                            // If every weight is zero, the list is empty and First throws. The
                            // catch logs it and the re-arm below is skipped, so the timer stays
                            // expired and the same path runs again next tick.
                            var chosenEffect = possibleEffects.Grab().First();
                            switch (chosenEffect)
                            {
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.HealthGain:
                                    // Passes 0.25 to IncreaseHealth and sends FlashScreenBlue, the
                                    // same effect the GainItem branch sends.
                                    IncreaseHealth(0.25f);
                                    Rpc_Effect_On_Player(Runner, player.Index, (int)EffectOnPlayer.FlashScreenBlue);
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.HealthLoss:
                                    // Removes 20% of MaxHunger but never drops below 35%. With
                                    // MaxHunger 100: Hunger 80 becomes 60, Hunger 50 becomes 35
                                    // instead of 30, and Hunger 30 becomes 35.
                                    player.Hunger = Mathf.Max(GameManager.Instance.MaxHunger * 0.35f, player.Hunger - GameManager.Instance.MaxHunger *0.2f);
                                    Rpc_Effect_On_Player(Runner, player.Index, (int)EffectOnPlayer.FlashScreenRed);
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.OpenDoors:
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.CloseDoors:
                                    // Open and close share one scan. It covers every Door in the
                                    // scene within 40 units of the player, and the chosen effect
                                    // decides which doors are touched.
                                    var doors = UnityEngine.Object.FindObjectsOfType<Door>().ToList();
                                    foreach (var door in doors)
                                    {
                                        if (Vector3.Distance(player.transform.position, door.transform.position) <= 40f)
                                        {
                                            // Opening skips doors that are locked or moving.
                                            // Closing only checks that the door is open and not
                                            // moving, so an open locked door can still be closed.
                                            if (chosenEffect == NewEffects.HauntedEffect.HauntedPossibleEffect.OpenDoors && !door.IsOpen && !door.IsLocked && !door.IsMoving)
                                            {
                                                door.Rpc_Interact(player.Ref);
                                            }
                                            if (chosenEffect == NewEffects.HauntedEffect.HauntedPossibleEffect.CloseDoors && door.IsOpen && !door.IsMoving)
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
                                    // && binds tighter than ||. An item is therefore given when
                                    // the player holds nothing, or when the player is not zooming
                                    // and the held item's animation and trigger timers are both
                                    // idle.
                                    if ((player.Item == null) || !player.IsZooming && !player.Item.AnimationTimer.IsRunning && !player.Item.TriggerTimer.IsRunning)
                                    {
                                        GiveRandomItem();
                                        Rpc_Effect_On_Player(Runner, player.Index, (int)EffectOnPlayer.FlashScreenBlue);
                                    }
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.RandomEffect:
                                    // The first three strings are effect names passed straight to
                                    // ApplyEffectToPlayer. The other four only select a case,
                                    // which looks up the effect instance by its type.
                                    var possibleEffectsHaunted = new List<string>() {
                                        "LycansNewRoles.EffectDisoriented",
                                        "LycansNewRoles.EffectBlind",
                                        "LycansNewRoles.EffectClairvoyance",
                                        "Flatulences",
                                        "Invisibility",
                                        "Paranoia",
                                        "Speed",
                                    };
                                    var chosenEffectHaunted = possibleEffectsHaunted.Grab().First();
                                    switch (chosenEffectHaunted)
                                    {
                                        case "LycansNewRoles.EffectDisoriented":
                                            // Each effect gets the same 1f argument plus its own
                                            // last value: 5 here, then 3, 10, 8, 8, 10 and 8 in
                                            // the cases below.
                                            ApplyEffectToPlayer(player, chosenEffectHaunted, Runner, 1f, 5f);
                                            break;
                                        case "LycansNewRoles.EffectBlind":
                                            ApplyEffectToPlayer(player, chosenEffectHaunted, Runner, 1f, 3f);
                                            break;
                                        case "LycansNewRoles.EffectClairvoyance":
                                            ApplyEffectToPlayer(player, chosenEffectHaunted, Runner, 1f, 10f);
                                            break;
                                        case "Flatulences":
                                            // First throws if no effect of this type is
                                            // registered. The exception ends the tick's work
                                            // through the catch, and HauntedTimer is not re-armed.
                                            var effectFlatulence = EffectManager.GetEffects().First(o => o is FlatulenceEffect);
                                            ApplyEffectToPlayer(player, effectFlatulence, Runner, 1f, 8f);
                                            break;
                                        case "Invisibility":
                                            var effectInvisibility = EffectManager.GetEffects().First(o => o is InvisibilityEffect);
                                            ApplyEffectToPlayer(player, effectInvisibility, Runner, 1f, 8f);
                                            break;
                                        case "Paranoia":
                                            var effectParanoia = EffectManager.GetEffects().First(o => o is ParanoiaEffect);
                                            ApplyEffectToPlayer(player, effectParanoia, Runner, 1f, 10f);
                                            break;
                                        case "Speed":
                                            var effectSpeed = EffectManager.GetEffects().First(o => o is SpeedEffect);
                                            ApplyEffectToPlayer(player, effectSpeed, Runner, 1f, 8f);
                                            break;
                                    }
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.Sound:
                                    Rpc_Effect_On_Player(Runner, player.Index, (int)EffectOnPlayer.HearHauntedSound);
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.FlickerLanterns:
                                    Rpc_Effect_On_Player(Runner, player.Index, (int)EffectOnPlayer.HauntedLanternsFlicker);
                                    break;
                                case NewEffects.HauntedEffect.HauntedPossibleEffect.ForcedRotation:
                                    // Spins the player around the up axis with the values 3000 and
                                    // 2000. The punch sound carries half the map's wolf kill
                                    // range.
                                    var forcedRotation = player.GetComponent<ForcedRotationComponent>();
                                    forcedRotation.Init(Vector3.up, 3000f, 2000f);
                                    GameManager.Rpc_BroadcastFollowSound(Runner, "PUNCH", player.transform.position, BalancingValues.WolfKillSoundRangeByMap(GameManager.Instance.MapID) * 0.5f, 1f);
                                    break;
                            }
                        }
                        // Random.Range with float bounds can return either end, so the next
                        // haunted event comes 3 to 6 seconds later.
                        HauntedTimer = TickTimer.CreateFromSeconds(Runner, UnityEngine.Random.Range(3f, 6f));
                    }
                    // Follows the same pattern as the haunted block, with a different effect table
                    // and a 6 to 12 second period.
                    if (ChaosTimer.Expired(Runner))
                    {
                        if (LycansUtility.GameActuallyInPlay)
                        {
                            var player = PlayerController;
                            var possibleEffects = new List<NewEffects.ChaosEffect.ChaosPossibleEffect>();
                            foreach (var possibleEffect in BalancingValues.ChaosChanceByEffect)
                            {
                                for (int i = 0; i < possibleEffect.Value; i++)
                                {
                                    possibleEffects.Add(possibleEffect.Key);
                                }
                            }
                            // Collects living players other than this one within 15 units. The
                            // list is used twice: to prune effects that need a target, and later
                            // to pick the scroll or diamond target.
                            var nearbyPlayers = PlayerCustomRegistry.Where(o => o.Ref != Ref && !o.PlayerController.IsDead && Vector3.Distance(player.transform.position, o.PlayerController.transform.position) <= 15f).ToList();
                            if (!nearbyPlayers.Any())
                            {
                                // Removing both targeted effects when nobody is nearby ensures the
                                // later nearbyPlayers.Grab().First() is never called on an empty
                                // list.
                                possibleEffects.RemoveAll(o => o == NewEffects.ChaosEffect.ChaosPossibleEffect.UseScrollOnNearbyPlayer);
                                possibleEffects.RemoveAll(o => o == NewEffects.ChaosEffect.ChaosPossibleEffect.UseDiamondOnNearbyPlayer);
                            }
                            // Only doors within 20 units that are not moving count. Pruning lock
                            // and unlock by whether a matching door exists keeps their later
                            // Where(...).First() from running on an empty sequence.
                            var doorsNearby = UnityEngine.Object.FindObjectsOfType<Door>().Where(o => Vector3.Distance(player.transform.position, o.transform.position) <= 20f && !o.IsMoving).ToList();
                            if (!doorsNearby.Any(o => o.IsLocked))
                            {
                                possibleEffects.RemoveAll(o => o == NewEffects.ChaosEffect.ChaosPossibleEffect.UnlockNearbyDoor);
                            }
                            if (!doorsNearby.Any(o => !o.IsLocked))
                            {
                                possibleEffects.RemoveAll(o => o == NewEffects.ChaosEffect.ChaosPossibleEffect.LockNearbyDoor);
                            }
                            var chosenEffect = possibleEffects.Grab().First();
                            switch (chosenEffect)
                            {
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.CreateTraps:
                                    // Traverse reads the private spawnableItemPrefabs array to
                                    // find the trap item, then reads that item's private
                                    // trapPrefab. First throws if the array holds no TrapItem.
                                    var trapItem = (TrapItem)Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value.First(o => o is TrapItem);
                                    var trapPrefab = Traverse.Create(trapItem).Field<Trap>("trapPrefab").Value;
                                    // The upper bound is exclusive, so 1 to 3 traps are placed.
                                    var numTraps = UnityEngine.Random.RandomRangeInt(1, 4);
                                    for (int i = 0; i < numTraps; i++)
                                    {
                                        // Each trap is scattered up to 2 units on x and z around
                                        // the player, and raised 0.026 above the player's feet.
                                        var trapPosition = new Vector3(player.transform.position.x + UnityEngine.Random.Range(-2f, 2f), player.transform.position.y + 0.026f, player.transform.position.z + UnityEngine.Random.Range(-2f, 2f));
                                        GameManager.Rpc_BroadcastFollowSound(Runner, "TRAP_DROP", trapPosition, 10f, 0.5f);
                                        // The callback runs before the object is networked. Each
                                        // trap is therefore initialised with this player's Ref
                                        // before any peer sees it.
                                        Runner.Spawn(trapPrefab, trapPosition, Quaternion.identity, default, (_, no) =>
                                        {
                                            no.GetComponent<Trap>().Init(player.Ref);
                                        });
                                    }
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.CreateGrenade:
                                    // The grenade appears 1 unit above the player with the same ±2
                                    // scatter. It is marked CreatedByChaosEffect right after Init.
                                    var spawnPosition = new Vector3(player.transform.position.x + UnityEngine.Random.Range(-2f, 2f), player.transform.position.y + 1f, player.transform.position.z + UnityEngine.Random.Range(-2f, 2f));
                                    var networkItem = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.ItemGrenadeActive");
                                    var newNetworkObject = Runner.Spawn(networkItem, spawnPosition, Quaternion.identity, null, null, null, true, null);
                                    newNetworkObject.GetComponent<NewItems.GrenadeActive>().Init(Vector3.zero);
                                    newNetworkObject.GetComponent<NewItems.GrenadeActive>().CreatedByChaosEffect = true;
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.UseScrollOnNearbyPlayer:
                                    // The target is taken from the nearby living players. The
                                    // effect comes from the scroll item's weighted pick and is
                                    // applied with 0.75 instead of 1.
                                    var scrollPlayer = nearbyPlayers.Grab().First();
                                    var effect = NewItems.MagicScrollItem.GetRandomEffectWithPonderation();
                                    ApplyEffectToPlayer(scrollPlayer.PlayerController, effect, Runner, 0.75f);
                                    Rpc_Effect_On_Player(Runner, scrollPlayer.Index, (int)EffectOnPlayer.FlashScreenBlue);
                                    GameManager.Rpc_BroadcastFollowSound(Runner, "SUCCESS_SHOT", scrollPlayer.PlayerController.transform.position, 15f, 0.5f);
                                    // A BothBlueMage target stores the index of the effect it
                                    // received in SecondaryRoleUniqueInt.
                                    if (scrollPlayer.SecondaryRole == PlayerSecondaryRole.BothBlueMage)
                                    {
                                        scrollPlayer.SecondaryRoleUniqueInt = EffectManager.GetEffectIndex(effect);
                                    }
                                    Rpc_Effect_On_Player(Runner, scrollPlayer.Index, (int)EffectOnPlayer.FlashScreenBlue);
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.LockNearbyDoor:
                                    // An open door is closed directly: IsMoving and IsOpen are set
                                    // and the animator's private "Open" flag is cleared through
                                    // Traverse, without going through Rpc_Interact. The door is
                                    // then locked.
                                    var door = doorsNearby.Where(o => !o.IsLocked).ToList().Grab().First();
                                    if (door.IsOpen)
                                    {
                                        door.IsMoving = true;
                                        door.IsOpen = false;
                                        Traverse.Create(door).Field<Animator>("_animator").Value.SetBool(Animator.StringToHash("Open"), false);
                                    }
                                    // The lock sound plays at this component's position, not the
                                    // door's. It carries half as far as the unlock sound.
                                    GameManager.Rpc_BroadcastFollowSound(Runner, "LOCK_PLACE", transform.position, 25f, 1f);
                                    door.IsLocked = true;
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.UnlockNearbyDoor:
                                    // Only locked doors in range are candidates. The pruning above
                                    // guarantees at least one exists.
                                    var lockedDoor = doorsNearby.Where(o => o.IsLocked).ToList().Grab().First();
                                    GameManager.Rpc_BroadcastFollowSound(Runner, "LOCK_BREAK", lockedDoor.transform.position, 50f, 1f);
                                    lockedDoor.IsLocked = false;
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.CreateSmoke:
                                    var smokeItem = (SmokeItem)Traverse.Create(GameManager.Instance).Field<Item[]>("spawnableItemPrefabs").Value.First(o => o is SmokeItem);
                                    var smokePrefab = Traverse.Create(smokeItem).Field<GameObject>("smokePrefab").Value;
                                    // The smoke object is spawned at the origin. Init receives the
                                    // player's position, and the private SmokeTimer is then
                                    // overwritten to last 8 seconds.
                                    var newObject = Runner.Spawn(smokePrefab, Vector3.zero, Quaternion.identity, default, (_, no) =>
                                    {
                                        no.GetComponent<Smoke>().Init(player.transform.position);
                                    });
                                    Traverse.Create(newObject.GetComponent<Smoke>()).Property<TickTimer>("SmokeTimer").Value = TickTimer.CreateFromSeconds(Runner, 8f);
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.UseDiamondOnNearbyPlayer:
                                    var diamondPlayer = nearbyPlayers.Grab().First();
                                    // Applies the phasing effect by name at full strength to a
                                    // random nearby player.
                                    ApplyEffectToPlayer(diamondPlayer.PlayerController, "LycansNewRoles.EffectPhasing", Runner, 1f);
                                    GameManager.Rpc_BroadcastFollowSound(Runner, "DiamondEffect", diamondPlayer.PlayerController.transform.position, 20f, 0.2f);
                                    break;
                                case NewEffects.ChaosEffect.ChaosPossibleEffect.CreateRadar:
                                    var spawnPositionRadar = new Vector3(player.transform.position.x + UnityEngine.Random.Range(-2f, 2f), player.transform.position.y + 1f, player.transform.position.z + UnityEngine.Random.Range(-2f, 2f));
                                    var networkItemRadar = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.ItemRadarActive");
                                    var newNetworkObjectRadar = Runner.Spawn(networkItemRadar, spawnPositionRadar, Quaternion.identity, null, null, null, true, null);
                                    // The radar's second Init argument is true when the player is
                                    // not a wolf.
                                    newNetworkObjectRadar.GetComponent<NewItems.RadarActive>().Init(Vector3.zero, !player.IsWolf);
                                    newNetworkObjectRadar.GetComponent<NewItems.RadarActive>().CreatedByChaosEffect = true;
                                    break;
                            }
                            // Every chaos branch ends with this 40-unit sound. The ChaosEffect
                            // visual is sent only while the player is not invisible.
                            GameManager.Rpc_BroadcastFollowSound(Runner, "ChaosEffect", player.transform.position, 40f, 0.5f);
                            if (!player.PlayerEffectManager.Invisible)
                            {
                                Rpc_Effect_On_Player(Runner, player.Index, (int)EffectOnPlayer.ChaosEffect);
                            }
                        }
                        // Re-armed whether or not the game was in play, so chaos keeps recurring
                        // every 6 to 12 seconds.
                        ChaosTimer = TickTimer.CreateFromSeconds(Runner, UnityEngine.Random.Range(6f, 12f));
                    }
                    if (BombTimer.Expired(Runner))
                    {
                        // The flag and timer are cleared before the checks, so the bomb fires at
                        // most once per arming. A dead player or a game that is not Playing simply
                        // loses it.
                        BombDormant = false;
                        BombTimer = TickTimer.None;
                        var playerController = PlayerController;
                        if (GameManager.State.Current == GameState.EGameState.InGame && !playerController.IsDead)
                        {
                            ApplyEffectToPlayer(playerController, "LycansNewRoles.EffectBomb", playerController.Runner, 1f);
                        }
                    }
                    // A living tiny player who is neither a wolf nor petrified is crushed by the first
                    // living, moving, non-tiny player within 0.6 units.
                    if (Tiny && !PlayerController.IsWolf && !Petrified && !PlayerController.IsDead)
                    {
                        var player = PlayerController;
                        var otherPlayers = PlayerRegistry.Where(o => o.Ref != Ref && !o.IsDead).ToList();
                        foreach (var p in otherPlayers)
                        {
                            if (Vector3.Distance(player.transform.position, p.transform.position) < 0.6f && p.IsMoving)
                            {
                                // A tiny player standing on another tiny player is not crushed.
                                var otherPlayerCustom = PlayerCustomRegistry.GetPlayer(p.Ref);
                                if (!otherPlayerCustom.Tiny)
                                {
                                    // The death type is recorded before the kill. Rpc_Kill is
                                    // called on the tiny player's controller with the crushing
                                    // player's Ref.
                                    Stats.UpdateDeathType("CRUSHED");
                                    player.Rpc_Kill(p.Ref);
                                    GameManager.Rpc_BroadcastFollowSound(Runner, "TinyCrush", player.transform.position, 10f, 0.8f);
                                    break;
                                }
                            }
                        }
                    }
                    // Keeps each role's target usable by assigning a new one when the current
                    // target no longer qualifies.
                    switch (NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.Spy:
                            // A Spy is given a new target only while alive and not mid-teleport,
                            // and only when it has no target or the target has left or died.
                            if (LycansUtility.GameActuallyInPlay && !PlayerController.IsDead && PlayerController.CharacterMovementHandler.TeleportData.IsNone && (PrimaryRoleTargetRef.IsNone || !PlayerRegistry.HasPlayer(PrimaryRoleTargetRef) || PlayerRegistry.GetPlayer(PrimaryRoleTargetRef).IsDead))
                            {
                                SpyGiveNewTarget();
                            }
                            break;
                        case PlayerNewPrimaryRole.Mercenary:
                            // A Mercenary waits for its power cooldown to finish, then gets a new
                            // target when it has none or the current one has left or been
                            // kidnapped.
                            if (LycansUtility.GameActuallyInPlay && !PlayerController.IsDead && !PrimaryRolePowerCooldownTimer.IsRunning && (PrimaryRoleTargetRef.IsNone || !PlayerRegistry.HasPlayer(PrimaryRoleTargetRef) || PlayerCustomRegistry.GetPlayer(PrimaryRoleTargetRef).Kidnapped))
                            {
                                MercenaryGiveNewTarget();
                            }
                            break;
                    }

                    switch (PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Shadow:
                            if (NewPrimaryRoleUniqueBool)
                            {
                                // While the power is on, 1500 materials per second are drained in
                                // proportion to the tick length, clamped at 0 and rounded. At 60
                                // ticks per second that is 25 per tick, so 300 becomes 275.
                                PrimaryRolePowerCurrentMaterials = Mathf.RoundToInt(Mathf.Max(0, PrimaryRolePowerCurrentMaterials - 1500f * Runner.DeltaTime));
                                // The power switches off when the materials run out or the game
                                // leaves actual play.
                                if (PrimaryRolePowerCurrentMaterials == 0 || !LycansUtility.GameActuallyInPlay)
                                {
                                    NewPrimaryRoleUniqueBool = false;
                                }
                            }
                            break;
                        case PlayerPrimaryRolePower.Necromancer:
                        case PlayerPrimaryRolePower.Warlock:
                            if (!PrimaryRoleTargetRef.IsNone)
                            {
                                // Clears a target who has left the game. The next check re-reads
                                // IsNone so that a cleared ref is never looked up.
                                if (!PlayerRegistry.HasPlayer(PrimaryRoleTargetRef))
                                {
                                    PrimaryRoleTargetRef = PlayerRef.None;
                                }
                                // Also drops the target once it has Disappeared.
                                if (!PrimaryRoleTargetRef.IsNone && PlayerCustomRegistry.GetPlayer(PrimaryRoleTargetRef).Disappeared)
                                {
                                    PrimaryRoleTargetRef = PlayerRef.None;
                                }
                            }
                            break;
                        case PlayerPrimaryRolePower.Possessor:
                            // Clears a possession target who left. Otherwise it clears one who has
                            // died, or one already possessed while this player is not a wolf.
                            if ((!PrimaryRoleTargetRef.IsNone) && !PlayerRegistry.HasPlayer(PrimaryRoleTargetRef))
                            {
                                PrimaryRoleTargetRef = PlayerRef.None;
                            }
                            else
                            {
                                if (!PrimaryRoleTargetRef.IsNone)
                                {
                                    var possessedPlayer = PlayerCustomRegistry.GetPlayer(PrimaryRoleTargetRef);
                                    if (possessedPlayer.PlayerController.IsDead || ((PlayerController.IsWolf == false) && possessedPlayer.AlreadyPossessed))
                                    {
                                        PrimaryRoleTargetRef = PlayerRef.None;
                                    }
                                }
                            }
                            break;
                        // Deceiver and Saboteur need no per-tick upkeep.
                        case PlayerPrimaryRolePower.Deceiver:
                            break;
                        case PlayerPrimaryRolePower.Saboteur:
                            break;
                    }

                    if (PlayerController.IsWolf)
                    {
                        // The wolf counts as still only when it is in wolf role, not moving, doing
                        // no movement action, not tired, able to move and animate, alive, and no
                        // beast event is running.
                        bool wasStill = PlayerController.Role == PlayerController.PlayerRole.Wolf && !PlayerController.IsMoving && PlayerController.MovementAction == 0 && !Tired && CanMoveCustom() && PlayerController.CanMoveAnimation && !PlayerController.IsDead && !BeastManager.Instance.BeastActive;
                        if (!Recuperating)
                        {
                            // The stopwatch starts on the first still tick and is reset as soon as
                            // the wolf moves. Only 3000 ms of unbroken stillness apply the
                            // Recuperating effect, with the value 3600.
                            if (!WolfRecuperateStopwatch.IsRunning)
                            {
                                if (wasStill)
                                {
                                    WolfRecuperateStopwatch.Restart();
                                }
                            }
                            else
                            {
                                if (!wasStill)
                                {
                                    WolfRecuperateStopwatch.Reset();
                                }
                                else
                                {
                                    if (WolfRecuperateStopwatch.ElapsedMilliseconds >= 3000)
                                    {
                                        ApplyEffectToPlayer(PlayerController, "LycansNewRoles.EffectRecuperating", Runner, 1f, 3600f);
                                    }
                                }
                            }
                        } 
                        else
                        {
                            // Any movement while recuperating removes the active
                            // RecuperatingEffect by its network object id. FirstOrDefault makes
                            // this a no-op if the effect is already gone.
                            if (!wasStill)
                            {
                                var effectRecuperating = PlayerController.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o is NewEffects.RecuperatingEffect);
                                if (effectRecuperating != null)
                                {
                                    PlayerController.PlayerEffectManager.RemoveEffect(effectRecuperating.Object.Id);
                                }
                            }
                        }
                        // A starving wolf restarts this timer on every tick, so it keeps counting
                        // from zero for as long as the wolf starves.
                        if (PlayerController.IsStarving())
                        {
                            WolfPreventSprintingTimer.Restart();
                        }
                    }
                    // Runs every server tick. Any move of an item from the backpack to the regular
                    // slot is left to the backpack itself.
                    if (Accessory is NewItems.Accessories.AccessoryBackpack)
                    {
                        (Accessory as NewItems.Accessories.AccessoryBackpack).TransferItemToRegularSlotIfNeeded();
                    }

                    // Tracking ends as soon as the tracked player is kidnapped or dies.
                    if (Tracked)
                    {
                        if (Kidnapped || PlayerController.IsDead)
                        {
                            Tracked = false;
                        }
                    }
                }
                //Outside of 'if (Runner.IsServer)' here so that the timer doesn't get desynced between the host and other players who are supposed to see it
                if (PrimaryRolePowerCooldownTimer.IsRunning && IsCurrentlyPlayedOrObserved)
                {
                    ShowRoleDescriptionPatch.UpdatePrimaryRolePowerCooldownSeconds(this);
                }
                if (SecondaryRolePowerCooldownTimer.IsRunning && IsCurrentlyPlayedOrObserved)
                {
                    ShowRoleDescriptionPatch.UpdateSecondaryRolePowerCooldownSeconds(this);
                }
                // The highlight set is rebuilt from scratch each tick from the viewed player's
                // role and power, then compared with the stored set.
                if (IsCurrentlyPlayedOrObserved)
                {
                    List<PlayerRef> playersWithSpecificColor = new();
                    switch (NewPrimaryRole)
                    {
                        case PlayerNewPrimaryRole.Spy:
                            // Spy and Mercenary add their target without an IsNone check, so
                            // PlayerRef.None can enter the list. The power cases below check
                            // IsNone first.
                            playersWithSpecificColor.Add(PrimaryRoleTargetRef);
                            break;
                        case PlayerNewPrimaryRole.Lover:
                            // Takes the first other player with the Lover role, if there is one.
                            var otherLover = PlayerCustomRegistry.Where(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Lover && o.Ref != Ref).FirstOrDefault();
                            if (otherLover != null)
                            {
                                playersWithSpecificColor.Add(otherLover.Ref);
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
                    // A player's role and power can both add players, and the same Ref may be
                    // added twice.
                    switch (PrimaryRolePower)
                    {
                        case PlayerPrimaryRolePower.Necromancer:
                        case PlayerPrimaryRolePower.Warlock:
                        case PlayerPrimaryRolePower.Possessor:
                        case PlayerPrimaryRolePower.Predator:
                            if (!PrimaryRoleTargetRef.IsNone)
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
                            if (!PrimaryRoleTargetRef.IsNone)
                            {
                                playersWithSpecificColor.Add(PrimaryRoleTargetRef);
                            }
                            break;
                    }

                    // The two Any checks compare the sets as membership only, ignoring order and
                    // duplicates. Old [A, B] and new [B, A] cause no update. Old [A] and new [A,
                    // C] trigger an update.
                    if (PlayersWithSpecificColor.Any(o => !playersWithSpecificColor.Contains(o)) || playersWithSpecificColor.Any(o => !PlayersWithSpecificColor.Contains(o)))
                    {
                        UpdatePlayersWithSpecificColor(playersWithSpecificColor);
                    }
                }

                // Checked on every peer using the local game state.
                if (GameManager.LocalGameState == GameState.EGameState.End)
                {
                    // After at least 8000 ms on the speech stopwatch, the icon above the player is
                    // refreshed the first time the player is heard talking. Resetting the
                    // stopwatch stops this from repeating.
                    if (AskForSpeechTimer.IsRunning && AskForSpeechTimer.ElapsedMilliseconds >= 8000 && PlayerController.IsTalking)
                    {
                        AskForSpeechTimer.Reset();
                        UpdateIconAbovePlayer(true);
                    }
                }
            }
            catch (Exception e)
            {
                // Exception's string form includes the stack trace, so the log shows where the
                // tick failed.
                Plugin.Logger.LogError("FixedUpdateNetwork error: " + e);
            }
        }

    }
}
