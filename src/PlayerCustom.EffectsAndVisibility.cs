/*
 * Plays networked visual and audio effects on players and reacts to replicated state changes on
 * the player behaviour. A static RPC carries a player index and an effect code; each peer that
 * runs it looks the player up in the registry and dispatches on the code. A second RPC forces a
 * wolf transformation. Static handlers taking Changed<PlayerCustom> react to changes in phasing,
 * solo objective count and secondary role power state, recomputing visibility and movement.
 * Server-only work (knockback, spawning, despawning, end-game checks, cooldowns) is gated on
 * runner.IsServer; the rest runs on every peer that gets the call.
 */
using BepInEx.Logging;
using Fusion;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Scripting;

namespace LycansNewRoles
{
	public partial class PlayerCustom : NetworkBehaviour
	{
		/// <summary>
		/// Static Fusion RPC: the effect is sent as an int and cast back to EffectOnPlayer, so
		/// sender and receiver must agree on the enum order. Codes with no case do nothing, and any
		/// exception is logged rather than thrown.
		/// </summary>
		[Rpc]
		public static void Rpc_Effect_On_Player(NetworkRunner runner, int playerIndex, int effectIndex)
		{
            try
            {
				// The index is resolved on the receiving peer, so every peer acts on the same
				// player.
				PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
				PlayerController playerController = player.PlayerController;
				switch ((EffectOnPlayer)effectIndex)
				{
					// Shield tints the player's meshes blue and restarts every particle system
					// under the shield object; Clear before Play restarts a system that is still
					// playing. The screen flash is limited to whoever is playing or watching this
					// player.
					case EffectOnPlayer.ShieldEffect:
						{
							player.FlashPlayer(Color.blue);
							ParticleSystem[] componentsInChildren = player.PriestShieldParticleSystem.GetComponentsInChildren<ParticleSystem>();
							for (int j = 0; j < componentsInChildren.Length; j++)
							{
								componentsInChildren[j].Clear();
								componentsInChildren[j].Play();
							}
							if (player.IsCurrentlyPlayedOrObserved)
							{
								ColorAdjustmentManager.FlashScreen(Color.blue);
							}
							break;
						}
					case EffectOnPlayer.FlashScreenBlue:
						{
							if (player.IsCurrentlyPlayedOrObserved)
							{
								ColorAdjustmentManager.FlashScreen(Color.blue);
							}
							break;
						}
					case EffectOnPlayer.FlashScreenRed:
						{
							if (player.IsCurrentlyPlayedOrObserved)
							{
								ColorAdjustmentManager.FlashScreen(Color.red);
							}
							break;
						}
					case EffectOnPlayer.FlashPlayerBlue:
						{
							player.FlashPlayer(Color.blue);
							break;
						}
					case EffectOnPlayer.ParasiteExplosion:
						{
							// Spawned particle objects get a SelfDestroyingObjectComponent with a
							// lifetime in seconds; this one lasts 1.5 s.
							GameObject gameObject = UnityEngine.Object.Instantiate(PowerObjects.HostParasite.ParasiteExplosionParticleSystemPrefab, player.PlayerController.transform.position, Quaternion.identity);
							gameObject.SetActive(true);
							SelfDestroyingObjectComponent selfDestroyingObjectComponent = gameObject.AddComponent<SelfDestroyingObjectComponent>();
							selfDestroyingObjectComponent.Init(1.5f);
							break;
						}
					case EffectOnPlayer.Megafart:
						{
							// Only the server applies knockback and nausea, so these results are
							// decided once. Sound and particles below still play on every peer.
							if (runner.IsServer)
							{
								// Wolves get smaller knockback arguments (15, 8) than villagers
								// (25, 10), both pushed along the player's own forward direction.
								if (playerController.IsWolf)
								{
									playerController.GetComponent<KnockbackComponent>().Init(playerController.transform.forward, 15f, 8f, 9, true);
								}
								else
								{
									playerController.GetComponent<KnockbackComponent>().Init(playerController.transform.forward, 25f, 10f, 9, true);
								}
								// Nausea reaches every other player who is in the world, alive and
								// within 5 units. The user is excluded by Ref.
								foreach (PlayerCustom allTarget in PlayerCustomRegistry.Where(o => o.Ref != playerController.Ref && !o.IsOutOfTheWorld && !o.PlayerController.IsDead && Vector3.Distance(playerController.transform.position, o.PlayerController.transform.position) <= 5))
								{
									ApplyEffectToPlayer(allTarget.PlayerController, "LycansNewRoles.EffectNauseated", runner, 1f, 4f);
								}
							}
							AudioManager.PlayPosition("MegaFart", playerController.transform.position, AudioManager.MixerTarget.Foley, 200f, 1f);
							GameObject gameObject = UnityEngine.Object.Instantiate(MegaFartParticleSystemPrefab, playerController.transform.position, Quaternion.identity);
							gameObject.SetActive(true);
							SelfDestroyingObjectComponent selfDestroyingObjectComponent = gameObject.AddComponent<SelfDestroyingObjectComponent>();
							selfDestroyingObjectComponent.Init(4);
							break;
						}
					// Played only for the local viewer of this player, so no one else hears it.
					// One random roll picks one of three sounds at a random horizontal offset.
					case EffectOnPlayer.HearHauntedSound:
						{
							if (player.IsCurrentlyPlayedOrObserved)
							{
								float value = UnityEngine.Random.value;
								// Example: a roll of 0.8 plays a transform sound up to 30 units
								// away on x and z; 0.5 plays a long shot up to 100 units away,
								// audible from 500; 0.2 plays a punch up to 30 units away.
								if (value > 0.66f)
								{
									Vector3 position = playerController.transform.position;
									position.x += 30f * UnityEngine.Random.Range(-1f, 1f);
									position.z += 30f * UnityEngine.Random.Range(-1f, 1f);
									AudioManager.PlayPosition("WOLF_TRANSFORM", position, AudioManager.MixerTarget.Foley, 30f, 0.25f);
								}
								else if (value > 0.33f)
								{
									Vector3 position = playerController.transform.position;
									position.x += 100f * UnityEngine.Random.Range(-1f, 1f);
									position.z += 100f * UnityEngine.Random.Range(-1f, 1f);
									AudioManager.PlayPosition("SHOT_LONG", position, AudioManager.MixerTarget.Foley, 500f, 0.25f);
								}
								else
								{
									Vector3 position = playerController.transform.position;
									position.x += 30f * UnityEngine.Random.Range(-1f, 1f);
									position.z += 30f * UnityEngine.Random.Range(-1f, 1f);
									AudioManager.PlayPosition("PUNCH", position, AudioManager.MixerTarget.Foley, 30f, 0.4f);
								}
							}
							break;
						}
					case EffectOnPlayer.ChaosEffect:
						{
							player.ChaosParticleSystem.GetComponent<ParticleSystem>().Clear();
							player.ChaosParticleSystem.GetComponent<ParticleSystem>().Play();
							break;
						}
					case EffectOnPlayer.KilledByCrystalBallGuess:
						{
							AudioManager.PlayPosition("SeerCorrectGuessSound", playerController.transform.position, AudioManager.MixerTarget.Foley, 200f, 1f);
							GameObject gameObject = UnityEngine.Object.Instantiate(KilledByCrystalBallGuessParticleSystemPrefab, playerController.transform.position, Quaternion.identity);
							gameObject.SetActive(true);
							SelfDestroyingObjectComponent selfDestroyingObjectComponent = gameObject.AddComponent<SelfDestroyingObjectComponent>();
							// Lifetime is the particle system's main duration plus 2 s, so the
							// emission can finish before the object is destroyed.
							selfDestroyingObjectComponent.Init(gameObject.GetComponent<ParticleSystem>().main.duration + 2f);
							break;
						}
					case EffectOnPlayer.WolfAttack:
						{
							// Sets the attack animation flag and starts the controller's coroutine
							// that clears it again.
							playerController.UpdateAnimation(Animator.StringToHash("Attacking"), true);
							playerController.StartCoroutine("WaitAndResetAttackAnimation");
							// The punch sound and minimap death icon depend on the Audition flag
							// of the player the local camera views from, not on the attacker.
							if (PlayerController.Local.LocalCameraHandler.PovPlayer.PlayerEffectManager.Audition)
							{
								AudioManager.PlayPosition("PUNCH", playerController.transform.position, AudioManager.MixerTarget.Foley, 1000f, 1f);
								Plugin.Minimap.AddDeathPositionIcon(playerController.transform.position);
							}
							// During the Vengeance event, any wolf attack sets the event's shared
							// flag.
							if (GameManagerCustom.Instance.EventsManager.CurrentEvent == EventsManager.EventType.Vengeance)
							{
								GameManagerCustom.Instance.EventsManager.CurrentEventUniqueBool = true;
							}
							break;
						}
					case EffectOnPlayer.BombExplosion:
						{
							AudioManager.PlayPosition("BombExplosion", playerController.transform.position, AudioManager.MixerTarget.Foley, 60f, 1f);
							Vector3 position = new Vector3(playerController.transform.position.x, playerController.transform.position.y + 0.5f, playerController.transform.position.z);
							GameObject gameObject = UnityEngine.Object.Instantiate(BombExplosionParticleSystemPrefab, position, Quaternion.identity);
							gameObject.SetActive(true);
							SelfDestroyingObjectComponent selfDestroyingObjectComponent = gameObject.AddComponent<SelfDestroyingObjectComponent>();
							selfDestroyingObjectComponent.Init(gameObject.GetComponent<ParticleSystem>().main.duration + 2f);
							break;
						}
					case EffectOnPlayer.Shift:
						{
							// Shift reaches the player's astral spirit or summoned spirit only on
							// the server. Either may be null, and both are shifted if both exist.
							if (runner.IsServer)
							{
								if (player.AstralSpirit != null)
								{
									player.AstralSpirit.Shift();
								}
								if (player.SummonedSpirit != null)
								{
									player.SummonedSpirit.Shift();
								}
							}
							break;
						}
					case EffectOnPlayer.SoundSuccess:
						{
							if (player.IsCurrentlyPlayedOrObserved)
							{
								PlaySuccessSound();
							}
							break;
						}
					case EffectOnPlayer.DiscipleAnchorActivation:
						{
							GameObject gameObject = UnityEngine.Object.Instantiate(PowerObjects.DiscipleAnchor.ActivationParticleSystemPrefab, player.PlayerController.transform.position, Quaternion.identity);
							gameObject.SetActive(true);
							SelfDestroyingObjectComponent selfDestroyingObjectComponent = gameObject.AddComponent<SelfDestroyingObjectComponent>();
							selfDestroyingObjectComponent.Init(2f);
							break;
						}
					case EffectOnPlayer.HauntedLanternsFlicker:
						{
							// Every lantern within 30 units of the player starts flickering, with
							// 20 passed to StartFlicker.
							foreach (LanternCustom lantern in UnityEngine.Object.FindObjectsOfType<LanternCustom>())
							{
								if (Vector3.Distance(player.PlayerController.transform.position, lantern.transform.position) <= 30f)
								{
									lantern.StartFlicker(20);
								}
							}
							break;
						}
					case EffectOnPlayer.KidnapperKidnap:
						{
							Vector3 position = new Vector3(playerController.transform.position.x, playerController.transform.position.y + 0.75f, playerController.transform.position.z);
							GameObject gameObject = UnityEngine.Object.Instantiate(KidnapperKidnapParticleSystemPrefab, position, Quaternion.identity);
							gameObject.SetActive(true);
							SelfDestroyingObjectComponent selfDestroyingObjectComponent = gameObject.AddComponent<SelfDestroyingObjectComponent>();
							// Unlike the bomb and crystal ball effects, this object is destroyed
							// right at the end of the particle duration, with no extra margin.
							selfDestroyingObjectComponent.Init(gameObject.GetComponent<ParticleSystem>().main.duration);
							break;
						}
					case EffectOnPlayer.ForceTransform:
						{
							// Runs the transform prefix and then the postfix, directly and in that
							// order, on this peer.
							TransformClass.TransformPrefix(playerController);
							TransformClass.TransformPostfix(playerController);
							break;
						}
					case EffectOnPlayer.InventorDeviceActivation:
						{
							// The activation sound plays only for the player whose Ref is stored
							// as this device's InventorDeviceRef.
							if (player.InventorDeviceRef == PlayerCustom.Local.Ref)
							{
								AudioManager.PlayPosition("InventorDeviceActivation", player.PlayerController.transform.position, AudioManager.MixerTarget.Foley, 500f, 1f);
							}
							break;
						}
					case EffectOnPlayer.FlashScreenWhite:
						{
							if (player.IsCurrentlyPlayedOrObserved)
							{
								ColorAdjustmentManager.FlashScreen(Color.white);
							}
							break;
						}
				}
            }
            catch (Exception ex)
            {
				Plugin.Logger.LogError($"Rpc_Effect_On_Player error: {ex}");
			}
		}

		/// <summary>
		/// Change callback that recomputes only the changed player's visibility. [Preserve] keeps
		/// it from being stripped, since it is reached by reflection rather than by a direct call.
		/// </summary>
		[Preserve]
		public static void UpdatePlayerVisibility(Changed<PlayerCustom> changed)
		{
            try
            {
				PlayerCustom player = changed.Behaviour;
				player.UpdateVisibility();
            }
            catch (Exception ex)
            {
				Plugin.Logger.LogError($"UpdatePlayerVisibility error: {ex}");
			}
		}

		[Preserve]
		public static void UpdateOthersVisibility(Changed<PlayerCustom> changed)
		{
            try
            {
				foreach (PlayerCustom player in PlayerCustomRegistry.AllPlayers)
				{
					player.UpdateVisibility();
				}
			}
            catch (Exception ex)
            {
				Plugin.Logger.LogError($"UpdateOthersVisibility error: {ex}");
			}
		}

		/// <summary>
		/// Tints the player's meshes with the given colour and restarts FlashingTimer. Dead players
		/// are skipped. The renderers are private fields of PlayerController, read through
		/// Harmony's Traverse.
		/// </summary>
		public void FlashPlayer(Color color)
		{
			PlayerController playerController = this.PlayerController;
			if (playerController.IsDead)
			{
				return;
			}
			// With skin index 0 the villager material colour is set directly. Other skins set the
			// _ColorEffect and _IntensityColorEffect shader properties, at full intensity 1.
			if (CurrentSkinIndex == 0)
			{
				Traverse.Create(playerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value.material.color = color;
			}
			else
			{
				Traverse.Create(playerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value.material.SetColor("_ColorEffect", color);
				Traverse.Create(playerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value.material.SetFloat("_IntensityColorEffect", 1f);
			}
			// The wolf mesh is always tinted through its material colour, whatever the skin.
			Traverse.Create(playerController).Field<SkinnedMeshRenderer>("wolfMeshRenderer").Value.material.color = color;
			this.FlashingTimer.Restart();
		}

		[Preserve]
		public static void PhasingChanged(Changed<PlayerCustom> changed)
		{
            try
            {
				PlayerCustom player = changed.Behaviour;

				if (player.Phasing)
				{
					player.PlayerController.GetComponent<PlayerPhasingComponent>().Activate();
				}
				player.UpdateMoveSpeed();
				player.UpdateAudition();
				// The hitbox is disabled while phasing and enabled again when phasing ends.
				player.PlayerController.EnablePlayerHitBox(!player.Phasing);
				// Calls PlayerController's private UpdateCollider through reflection, so the
				// collider follows the new phasing state.
				Traverse.Create(player.PlayerController).Method("UpdateCollider").GetValue();

				// When the changed player is the one the local camera views from, every player's
				// visibility is recomputed, because the viewpoint's own state changed. The changed
				// player is updated once more below in either case.
				if (player.Ref == PlayerController.Local.LocalCameraHandler.PovPlayer.Ref)
				{
					foreach (PlayerCustom allPlayer in PlayerCustomRegistry.AllPlayers)
					{
						allPlayer.UpdateVisibility();
					}
				}

				player.UpdateVisibility();
			}
            catch (Exception ex)
            {
				Plugin.Logger.LogError($"PhasingChanged error: {ex}");
			}
		}

		[Rpc]
		public static void Rpc_Forced_Transform(NetworkRunner runner, int playerIndex, int transformType)
		{
            try
            {
				if (BeastManager.Instance.BeastActive || CultistManager.Instance.CultistActive || VoodooManager.Instance.VoodooActive)
				{
					return;
				}
				PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);
				PlayerController playerController = player.PlayerController;
				// Only the state authority writes networked timers: WolfDelay becomes the game's
				// transformation time, and type 0 sets CurseTimer to between 30 and 60 seconds.
				if (player.Object.HasStateAuthority)
				{
					Traverse.Create(playerController).Property("WolfDelay").SetValue(TickTimer.CreateFromSeconds(runner, GameManager.Instance.TransformationTime));
					switch (transformType)
					{
						case 0:
							{
								player.CurseTimer = TickTimer.CreateFromSeconds(runner, UnityEngine.Random.Range(30f, 60f));
								break;
							}
					}
				}
				// The local side of the transformation runs on every peer. The player is stopped,
				// the movement animation and zoom are turned off, and the transform sound and
				// smoke play.
				playerController.IsWolf = true;
				playerController.MovementAction = Effect.ActionType.Stop;
				playerController.CanMoveAnimation = false;
				playerController.IsZooming = false;
				AudioManager.PlayAndFollow("WOLF_TRANSFORM", playerController.transform, AudioManager.MixerTarget.Foley, 30f, 1f);
				Traverse.Create(playerController).Field<ParticleSystem>("smokeParticleSystem").Value.Play();
				GameManagerCustom.Instance.AddTransformation();
				if (playerController.HasInputAuthority && transformType == 0)
				{
					UIManager.ShowRedCenterMessage("NALES_UI_WARLOCK_CURSE", 0.4f, 4f, null);
				}
			}
            catch (Exception ex)
            {
				Plugin.Logger.LogError($"Rpc_Forced_Transform error: {ex}");
			}
		}

		[Preserve]
		public static void SoloRoleObjectiveCountChanged(Changed<PlayerCustom> changed)
		{
            try
            {
				PlayerCustom player = changed.Behaviour;
				if (player.IsCurrentlyPlayedOrObserved)
				{
					player.UpdateDescriptionStatusIfNeeded();
				}
				if (player.Runner.IsServer)
				{
					if (player.SoloRoleObjectiveCount > 0)
					{
						GameManager.Instance.CheckForEndGame();
					}
				}
			}
            catch (Exception ex)
            {
				Plugin.Logger.LogError($"SoloRoleObjectiveCountChanged error: {ex}");
			}
		}

		/// <summary>
		/// Applies WolfColor to the wolf mesh, as FlashPlayer's tint does.
		/// </summary>
		public void UpdateWolfColor()
		{
			Traverse.Create(this.PlayerController).Field<SkinnedMeshRenderer>("wolfMeshRenderer").Value.material.color = this.WolfColor;
		}

		[Preserve]
		public static void SecondaryRolePowerActiveChanged(Changed<PlayerCustom> changed)
		{
			try
			{
				PlayerCustom player = changed.Behaviour;
				PlayerController playerController = player.PlayerController;
				switch (player.SecondaryRole)
				{
					case PlayerSecondaryRole.BothAstral:
					{
						if (player.SecondaryRolePowerActive)
						{
							// Activating the astral power freezes the body in place; the spirit
							// below is then spawned on the server.
							playerController.MovementAction = Effect.ActionType.Stop;
							playerController.CanMoveAnimation = false;
							playerController.UpdateIsMoving(false);

							if (player.Runner.IsServer)
							{
								NetworkPrefabId networkPrefabId = NetworkObjectService.Instance.GetNetworkObject("LycansNewRoles.GameObjectAstralSpirit");
								// The spirit appears one step ahead along the horizontal part of
								// the facing direction, at body height. Example: body at (10, 0,
								// 5) facing (0, 0, 1) gives a spawn point of (10, 0, 6).
								Vector3 position = new Vector3(playerController.transform.position.x + playerController.transform.forward.x, playerController.transform.position.y, playerController.transform.position.z + playerController.transform.forward.z);

								// The position is set in the before-spawn callback and again on
								// the returned object. The owner's Ref is stored on the spirit so
								// it can be linked back to this player.
								NetworkObject networkObject = player.Runner.Spawn(networkPrefabId, position, Quaternion.identity, null, (NetworkRunner NetworkRunner, NetworkObject no) =>
								{
									no.transform.position = position;
								});
								networkObject.transform.position = position;
								networkObject.GetComponent<PlayerAstralSpiritComponent>().Ref = playerController.Ref;
							}
						}
						else
						{
							playerController.MovementAction = Effect.ActionType.Stop;
							player.UpdateCanMoveAnimation();

							// On deactivation the server despawns the spirit if one exists.
							if (player.Runner.IsServer && player.AstralSpirit != null)
							{
								player.Runner.Despawn(player.AstralSpirit.GetComponent<NetworkObject>());
							}
						}

						// The astral state changes what is visible, so both this player and
						// everyone else are recomputed.
						player.UpdateVisibility();
						UpdateOthersVisibility(changed);
						break;
					}
					case PlayerSecondaryRole.BothActor:
					{
						// The colour adjustment is refreshed only when the local camera views from
						// this player.
						if (player.PlayerController == PlayerController.Local.LocalCameraHandler.PovPlayer)
						{
							ColorAdjustmentManager.UpdateColorAdjustment();
						}
						if (player.SecondaryRolePowerActive)
						{
							playerController.MovementAction = Effect.ActionType.Stop;
							player.UpdateCanMoveAnimation();
							// Activating the actor power plays the Dead animation while the player
							// is alive.
							player.PlayerController.UpdateAnimation(Animator.StringToHash("Dead"), true);
						}
						else
						{
							playerController.MovementAction = Effect.ActionType.Stop;
							// Ending the act restores movement and clears the Dead animation only
							// if the player is not really dead, so a player who died meanwhile
							// keeps the dead pose.
							if (!playerController.IsDead)
							{
								player.UpdateCanMoveAnimation();
								player.PlayerController.UpdateAnimation(Animator.StringToHash("Dead"), false);
							}
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Plugin.Logger.LogError($"SecondaryRolePowerActiveChanged error: {ex}");
			}
		}

		[Preserve]
		public static void SecondaryRoleUniqueIntChanged(Changed<PlayerCustom> changed)
		{
			PlayerCustom player = changed.Behaviour;
			switch (changed.Behaviour.SecondaryRole)
			{
				case PlayerSecondaryRole.BothBlueMage:
					{
						if (player.IsCurrentlyPlayedOrObserved)
						{
							player.UpdateDescriptionStatusIfNeeded();
						}
						if (player.Runner.IsServer)
						{
							// If the cooldown is idle or has under 10 s left, first-power uses
							// drop to 0 and a fresh 10 s cooldown starts. Example: with 4 s left
							// it resets to 10 s; with 15 s left it is left alone.
							if (!player.SecondaryRolePowerCooldownTimer.IsRunning || player.SecondaryRolePowerCooldownTimer.RemainingTime(player.Runner).Value < 10f)
							{
								player.SecondaryRoleFirstRemainingUses = 0;
								player.SecondaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(player.Runner, 10f);
							}
						}
						break;
					}
				case PlayerSecondaryRole.BothMerchant:
					{
						// A merchant counter change plays the success sound and updates the
						// description, only for whoever is playing or watching this player.
						if (changed.Behaviour.IsCurrentlyPlayedOrObserved)
						{
							PlaySuccessSound();
							player.UpdateDescriptionStatusIfNeeded();
						}
						break;
					}
			}
		}
	}
}
