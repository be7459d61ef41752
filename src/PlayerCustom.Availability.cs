/*
 * Decides which primary role powers and secondary roles may be handed out, then holds each
 * player's role, power and status values as Fusion networked properties. The map check looks up
 * the current map in the balancing data. The traitor and wolf-pup checks test only the power or
 * role passed in. The static checks keep no state of their own. Many properties name an OnChanged
 * handler, which Fusion calls when the replicated value changes.
 */
using Fusion;
using System;
using UnityEngine;
using HarmonyLib;
using Newtonsoft.Json.Linq;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
		/// <summary>
		/// Only Acrobat depends on the map. It is allowed just when
		/// BalancingValues.AcrobatSpotsByMapId has an entry for GameManager.Instance.MapID, and
		/// every other power passes at once. For example, Acrobat on a map with no spots returns
		/// false.
		/// </summary>
		public static bool IsPrimaryRolePowerAvailableForCurrentMap(PlayerPrimaryRolePower primaryRolePower)
		{
			if (primaryRolePower != PlayerPrimaryRolePower.Acrobat)
			{
				return true;
			}
			return BalancingValues.AcrobatSpotsByMapId.ContainsKey(GameManager.Instance.MapID);
		}

		/// <summary>
		/// This is a whitelist: a traitor may get only these seven wolf powers. Any other value
		/// falls to default and is refused.
		/// </summary>
		public static bool IsWolfPowerAvailableForTraitor(PlayerPrimaryRolePower primaryRolePower)
		{
			switch (primaryRolePower)
			{
				case PlayerPrimaryRolePower.Deceiver:
				case PlayerPrimaryRolePower.Saboteur:
				case PlayerPrimaryRolePower.Warlock:
				case PlayerPrimaryRolePower.Bomber:
				case PlayerPrimaryRolePower.Ritualist:
				case PlayerPrimaryRolePower.Host:
				case PlayerPrimaryRolePower.Tracker:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// This is the opposite of the traitor check, a blacklist. Every power except Necromancer
		/// is allowed for a wolf pup.
		/// </summary>
		public static bool IsWolfPowerAvailableForWolfPup(PlayerPrimaryRolePower primaryRolePower)
		{
			if (primaryRolePower != PlayerPrimaryRolePower.Necromancer)
			{
				return true;
			}

			return false;
		}

		public static bool IsSecondaryRoleDisabled(PlayerSecondaryRole secondaryRole)
		{
			return false;
		}

		/// <summary>
		/// Cannibal, BothInfected and Lycanthropist are refused to traitors, and all other
		/// secondary roles pass.
		/// </summary>
		public static bool IsSecondaryRoleDisabledForTraitor(PlayerSecondaryRole secondaryRole)
		{
			switch (secondaryRole)
			{
				case PlayerSecondaryRole.Cannibal:
				case PlayerSecondaryRole.BothInfected:
				case PlayerSecondaryRole.Lycanthropist:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Fusion replicates each [Networked] property across the session. Where OnChanged names a
		/// method, Fusion calls it by that name when the value changes, so renaming the handler
		/// breaks the link.
		/// </summary>
		[Networked(OnChanged = "SecondaryRoleChanged")]
		public PlayerSecondaryRole SecondaryRole { get; set; }

		/// <summary>
		/// The private setter means only this class can write the bomb giver, though every client
		/// reads it.
		/// </summary>
		[Networked]
		public PlayerRef BombGiverRef { get; private set; }

		[Networked(OnChanged = "SecondaryRoleFirstRemainingUsesChanged")]
		public int SecondaryRoleFirstRemainingUses { get; set; }

		[Networked(OnChanged = "ColorIndexChanged")]
		public int ColorIndex { get; set; }

		[Networked]
		public NetworkBool SubtleSabotaging { get; set; }

		[Networked]
		public NetworkBool Burning { get; set; }

		[Networked]
		public NetworkBool Sprinting { get; set; }

		[Networked(OnChanged = "RevertingChanged")]
		public NetworkBool Reverting { get; set; }

		[Networked]
		public NetworkBool Disoriented { get; set; }

		[Networked]
		public PlayerRef Ref { get; private set; }

		/// <summary>
		/// As a byte, the index stays in the range 0 to 255.
		/// </summary>
		[Networked]
		public byte Index { get; private set; }

		[Networked(OnChanged = "NewPrimaryRoleChanged")]
		public PlayerNewPrimaryRole NewPrimaryRole { get; set; }

		[Networked]
		public NetworkBool RoleDeathUniqueBool { get; set; }

		/// <summary>
		/// Camouflage and Disappeared share UpdatePlayerVisibility, so a change to either one
		/// re-evaluates the player's visibility.
		/// </summary>
		[Networked(OnChanged = "UpdatePlayerVisibility")]
		public NetworkBool Camouflage { get; set; }

		[Networked(OnChanged = "DeafChanged")]
		public NetworkBool Deaf { get; set; }

		/// <summary>
		/// The objective target and SoloRoleObjectiveCount share one handler, so a change to either
		/// refreshes the same objective state.
		/// </summary>
		[Networked(OnChanged = "SoloRoleObjectiveCountChanged")]
		public int SoloRoleObjectiveTarget { get; set; }

		[Networked]
		public NetworkBool CapturedByCultist { get; set; }

		[Networked]
		public NetworkBool Immune { get; set; }

		/// <summary>
		/// A TickTimer counts simulation ticks of the network runner rather than wall-clock time.
		/// </summary>
		[Networked(OnChanged = "SurvivalistSaveTimerChanged")]
		public TickTimer SurvivalistSaveTimer { get; set; }

		[Networked]
		public NetworkBool Blind { get; set; }

		[Networked(OnChanged = "IllusionTargetChanged")]
		public PlayerRef IllusionTarget { get; set; }

		[Networked(OnChanged = "PrimaryRoleActionTimerChanged")]
		public TickTimer PrimaryRoleActionTimer { get; set; }

		[Networked(OnChanged = "SoloRoleObjectiveCountChanged")]
		public int SoloRoleObjectiveCount { get; set; }

		[Networked(OnChanged = "PrimaryRoleTargetRefChanged")]
		public PlayerRef PrimaryRoleTargetRef { get; set; }

		[Networked(OnChanged = "UpdatePlayerVisibility")]
		public NetworkBool Disappeared { get; set; }

		[Networked(OnChanged = "PrimaryRolePowerRemainingUsesChanged")]
		public int PrimaryRolePowerRemainingUses { get; set; }

		[Networked(OnChanged = "TrapDisarmTimerChanged")]
		public TickTimer TrapDisarmTimer { get; set; }

		[Networked]
		public TickTimer SecondaryRolePowerCooldownTimer { get; set; }

		[Networked(OnChanged = "PoliticianVictimAlltimeChanged")]
		public NetworkBool PoliticianVictimAlltime { get; set; }

		[Networked(OnChanged = "IsWolfPupChanged")]
		public NetworkBool IsWolfPup { get; set; }

		[Networked(OnChanged = "SecondaryRoleUniqueIntChanged")]
		public int SecondaryRoleUniqueInt { get; set; }
	}
}
