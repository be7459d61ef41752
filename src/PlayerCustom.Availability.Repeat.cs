/*
 * Holds a player's replicated game state as Photon Fusion networked properties, plus static checks
 * that decide which primary powers and secondary roles may be used. Properties tagged with
 * OnChanged make Fusion call the named method on this class when the replicated value changes, so
 * a change made on the authority is seen by every peer. The static predicates use no instance
 * state. The map check reads the current map from GameManager.Instance, so it needs a running game
 * manager.
 */
using System;
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Changing the secondary role here runs SecondaryRoleChanged on each peer where the value
        /// changes.
        /// </summary>
        [Networked(OnChanged = "SecondaryRoleChanged")]
        public PlayerSecondaryRole SecondaryRole { get; set; }

        /// <summary>
        /// The private setter means only this class can assign the bomb giver, while every peer can
        /// read it.
        /// </summary>
        [Networked]
        public PlayerRef BombGiverRef { get; private set; }

        [Networked(OnChanged = "SecondaryRoleFirstRemainingUsesChanged")]
        public int SecondaryRoleFirstRemainingUses { get; set; }

        [Networked(OnChanged = "ColorIndexChanged")]
        public int ColorIndex { get; set; }

        [Networked(OnChanged = "SubtleSabotagingChanged")]
        public NetworkBool SubtleSabotaging { get; set; }

        [Networked]
        public NetworkBool Burning { get; set; }

        [Networked]
        public NetworkBool Sprinting { get; set; }

        [Networked(OnChanged = "RevertingChanged")]
        public NetworkBool Reverting { get; set; }

        [Networked]
        public NetworkBool Disoriented { get; set; }

        /// <summary>
        /// The player reference and index also have private setters, so outside code can read them
        /// but not reassign them.
        /// </summary>
        [Networked]
        public PlayerRef Ref { get; private set; }

        [Networked]
        public byte Index { get; private set; }

        [Networked(OnChanged = "NewPrimaryRoleChanged")]
        public PlayerNewPrimaryRole NewPrimaryRole { get; set; }

        [Networked]
        public NetworkBool RoleDeathUniqueBool { get; set; }

        [Networked(OnChanged = "UpdatePlayerVisibility")]
        public NetworkBool Camouflage { get; set; }

        [Networked(OnChanged = "DeafChanged")]
        public NetworkBool Deaf { get; set; }

        /// <summary>
        /// The target and the count below share SoloRoleObjectiveCountChanged, so a change to
        /// either one runs the same handler.
        /// </summary>
        [Networked(OnChanged = "SoloRoleObjectiveCountChanged")]
        public int SoloRoleObjectiveTarget { get; set; }

        [Networked]
        public NetworkBool CapturedByCultist { get; set; }

        [Networked]
        public NetworkBool Immune { get; set; }

        /// <summary>
        /// A TickTimer counts simulation ticks rather than seconds. Any change to the timer,
        /// including a restart, triggers SurvivalistSaveTimerChanged.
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

        /// <summary>
        /// Disappeared and Camouflage both route to UpdatePlayerVisibility, so either flag changing
        /// refreshes how the player is shown.
        /// </summary>
        [Networked(OnChanged = "UpdatePlayerVisibility")]
        public NetworkBool Disappeared { get; set; }

        [Networked(OnChanged = "PrimaryRolePowerRemainingUsesChanged")]
        public int PrimaryRolePowerRemainingUses { get; set; }

        [Networked(OnChanged = "TrapDisarmTimerChanged")]
        public TickTimer TrapDisarmTimer { get; set; }

        [Networked]
        public TickTimer SecondaryRolePowerCooldownTimer { get; set; }

        //used for politician
        [Networked(OnChanged = "PoliticianVictimAlltimeChanged")]
        public NetworkBool PoliticianVictimAlltime { get; set; }

        //used for wolfpup
        [Networked(OnChanged = "IsWolfPupChanged")]
        public NetworkBool IsWolfPup { get; set; }

        [Networked(OnChanged = "SecondaryRoleUniqueIntChanged")]
        public int SecondaryRoleUniqueInt { get; set; }
        
        /// <summary>
        /// Acrobat is allowed only when AcrobatSpotsByMapId has an entry for the current MapID. For
        /// example, a map with no Acrobat spots returns false. Every other power returns true.
        /// </summary>
        public static bool IsPrimaryRolePowerAvailableForCurrentMap(PlayerPrimaryRolePower primaryRolePower)
	    {
            switch (primaryRolePower)
            {

                case PlayerPrimaryRolePower.Acrobat:
                    return BalancingValues.AcrobatSpotsByMapId.ContainsKey(GameManager.Instance.MapID);
                default:
                    return true;
            }
    	}
        
        /// <summary>
        /// This is an allow-list: only the seven wolf powers listed below return true. Any other
        /// value, including an enum member added later, falls to default and returns false.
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
        /// Returns false for every input, so this check disables no secondary role.
        /// </summary>
        public static bool IsSecondaryRoleDisabled(PlayerSecondaryRole secondaryRole)
		{
			return false;
		}

		/// <summary>
		/// Cannibal, Lycanthropist and BothInfected are refused for a traitor. Every other
		/// secondary role passes.
		/// </summary>
		public static bool IsSecondaryRoleDisabledForTraitor(PlayerSecondaryRole secondaryRole)
		{
			switch (secondaryRole)
			{
			case PlayerSecondaryRole.Cannibal:
			case PlayerSecondaryRole.Lycanthropist:
			case PlayerSecondaryRole.BothInfected:
				return true;
			default:
				return false;
			}
		}
    }
}
