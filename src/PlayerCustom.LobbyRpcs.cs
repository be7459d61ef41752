/*
 * Lobby remote procedure calls that any peer may send and every peer runs, each looking up a
 * player by index through PlayerCustomRegistry and applying one change on the local machine.
 * Appearance calls store the new index on the player, save it to PlayerPrefs only on the peer that
 * has input authority over that player, then refresh what is shown. The kick, options and unstuck
 * calls branch on whether the local runner is the server. Every handler catches and logs any
 * exception itself, so a failing lookup or update ends only that call.
 */
using System;
using BepInEx.Logging;
using Fusion;
using HarmonyLib;
using UnityEngine;

namespace LycansNewRoles;

public partial class PlayerCustom : NetworkBehaviour
{
	[Rpc(RpcSources.All, RpcTargets.All)]
	public static void Rpc_Change_Color(NetworkRunner runner, int playerIndex, int colorIndex)
	{
		try
		{
			var player = PlayerCustomRegistry.GetPlayer(playerIndex);
			player.ColorIndex = colorIndex;
			
			// Every peer runs this, but only the player's own machine records the choice as its
			// favorite, so other clients keep their own saved preference.
			if (player.PlayerController.HasInputAuthority)
			{
				PlayerPrefs.SetInt("FavoriteColor", player.ColorIndex);
			}

			player.UpdateDisplayColor();
			player.UpdateModelIfNeeded();
		}
		catch (Exception e)
		{
			Plugin.Logger.LogError("Rpc_Change_Color error: " + e);
		}
	}

	/// <summary>
	/// Unlike the color and skin calls, the pet choice is not written to PlayerPrefs.
	/// </summary>
	[Rpc(RpcSources.All, RpcTargets.All)]
	public static void Rpc_Change_Pet(NetworkRunner runner, int playerIndex, int petIndex)
	{
		try
		{
			var player = PlayerCustomRegistry.GetPlayer(playerIndex);
			player.PetIndex = petIndex;
			player.UpdatePet();
		}
		catch (Exception e)
		{
			Plugin.Logger.LogError("Rpc_Change_Pet error: " + e);
		}
	}

    [Rpc(RpcSources.All, RpcTargets.All)]
    public static void Rpc_Change_Skin(NetworkRunner runner, int playerIndex, int skinIndex)
    {
        try
        {
            var player = PlayerCustomRegistry.GetPlayer(playerIndex);
            
            // An out-of-range index is logged with the sender's username but is still applied
            // after the clamp below.
            if (skinIndex >= SkinPicker.SkinsLength)
            {
                Plugin.Logger.LogError("Player " + player.PlayerController.PlayerData.Username + " had skinIndex too high: " + skinIndex + "!");
            }
            
            // With SkinsLength 10, an index of 12 becomes 9 and -3 becomes 0, so the stored index
            // always falls inside the skin list.
            skinIndex = Mathf.Clamp(skinIndex, 0, SkinPicker.SkinsLength - 1);
            player.SkinIndex = skinIndex;
            
            if (player.PlayerController.HasInputAuthority)
            {
                PlayerPrefs.SetInt("FavoriteSkin", player.SkinIndex);
            }

            player.UpdateModelIfNeeded();
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("Rpc_Change_Skin error: " + e);
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public static void Rpc_Change_Skin_Color(NetworkRunner runner, int playerIndex, int skinColorIndex)
    {
        try
        {
            var player = PlayerCustomRegistry.GetPlayer(playerIndex);
            // Only the lower bound is enforced: -1 becomes 0, while 50 is kept as 50.
            player.SkinColorIndex = Mathf.Max(0, skinColorIndex);
            
            if (player.PlayerController.HasInputAuthority)
            {
                PlayerPrefs.SetInt("FavoriteSkinColor", player.SkinColorIndex);
            }

            player.UpdateModelIfNeeded();
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("Rpc_Change_Skin_Color error: " + e);
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public static void Rpc_Set_No_Dead_Role(NetworkRunner runner, int playerIndex, int noDeadRoleValue)
    {
        try
        {
            var player = PlayerCustomRegistry.GetPlayer(playerIndex);
            // The flag travels as an int; only 1 gives true, and 0, 2 or any other value gives
            // false.
            player.NoDeadRole = noDeadRoleValue == 1;
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("Rpc_Set_No_Dead_Role error: " + e);
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public static void Rpc_Kick(NetworkRunner runner, int playerIndex)
    {
        try
        {
            // The targeted player's own machine leaves the game by itself; no other peer needs to
            // act for that.
            if (PlayerController.Local.Index == playerIndex)
            {
                GameManager.Instance.LeaveGame();
            }
            else
            {
                // The server deletes the player directly only when no ModVersion is recorded for
                // them; otherwise the kick depends on that client leaving by itself.
                if (runner.IsServer)
                {
                    var player = PlayerCustomRegistry.GetPlayer(playerIndex);
                    if (player.ModVersion == null)
                    {
                        GameManager.Rpc_DeletePlayer(GameManager.Instance.Runner, player.Ref);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("Rpc_Kick error: " + e);
        }
    }

	[Rpc(RpcSources.All, RpcTargets.All)]
	public static void Rpc_Update_Options_Display(NetworkRunner runner,
		int wolvesCount,
		int traitorsCount,
		int wolfPupsCount,
		int soloRolesGiven,
		int soloRolesChecked,
		int jobsChance,
		int jobsChecked,
		int elitePowersGiven,
		int elitePowersChecked,
		int avatarChance,
		int moleChance,
		int wolfPowersGiven,
		int wolfPowersChecked,
		int secondaryRolesGiven,
		int secondaryRolesChecked,
		int potionsChecked,
		int itemsChecked)
	{
		try
		{
			// The server already holds these values, so only clients copy them into their config
			// before refreshing the panel. wolvesCount and the checked, potion and item values
			// reach only the panel, not the config.
			if (!runner.IsServer)
			{
				Plugin.CustomConfig.TraitorsCount = traitorsCount;
				Plugin.CustomConfig.WolfPupsCount = wolfPupsCount;
				Plugin.CustomConfig.SoloRolesCount = soloRolesGiven;
				Plugin.CustomConfig.VillagerPowersChance = jobsChance;
				Plugin.CustomConfig.ElitesCount = elitePowersGiven;
				Plugin.CustomConfig.AvatarChance = avatarChance;
				Plugin.CustomConfig.MoleChance = moleChance;
				Plugin.CustomConfig.WolfPowersCount = wolfPowersGiven;
				Plugin.CustomConfig.SecondaryRolesCount = secondaryRolesGiven;
				
				UIManager.OptionsDisplayPanel.RefreshConfiguration(wolvesCount, traitorsCount, wolfPupsCount,
					soloRolesGiven, soloRolesChecked, jobsChance, jobsChecked, elitePowersGiven, elitePowersChecked,
					avatarChance, moleChance, wolfPowersGiven, wolfPowersChecked, secondaryRolesGiven, secondaryRolesChecked,
					potionsChecked, itemsChecked);
			}
		}
		catch (Exception e)
		{
			Plugin.Logger.LogError("Rpc_Update_Options_Display error: " + e);
		}
	}

	[Rpc(RpcSources.All, RpcTargets.All)]
	public static void Rpc_Request_Unstuck(NetworkRunner runner, int playerIndex)
	{
		try
		{
			// Only the server moves players, which keeps the teleport from being issued by several
			// peers at once.
			if (!runner.IsServer)
			{
				return;
			}
			
			var point = new Vector3(214.03F, 30.27F, 180.11F);
			var player = PlayerCustomRegistry.GetPlayer(playerIndex);
			// The teleport fires only when the player is within 0.1 units of one fixed position,
			// and it moves them one unit along x while y and z stay the same.
			if (Vector3.Distance(player.PlayerController.transform.position, point) <= 0.1F)
			{
				player.PlayerController.CharacterMovementHandler.TeleportData = new NetworkTeleportData(new Vector3(215.03F, 30.27F, 180.11F), Quaternion.identity, false);
			}
		}
		catch (Exception e)
		{
			Plugin.Logger.LogError("Rpc_Request_Unstuck error: " + e);
		}
	}
}
