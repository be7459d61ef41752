/*
 * Checks that loading the plug-in applies its Harmony postfix to GameState.Spawned and sets
 * Plugin.Logger. It also checks that reaching the in-game state raises
 * ShowRoleDescriptionPatch.NeedsUpdate only on a runner whose IsPlayer is true. Host keeps one
 * Plugin for every test, so each test can call Load without adding another component.
 */
using Fusion;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace LycansNewRoles.Tests;

/// <summary>Loads the plug-in once for all tests, as BepInEx does when the game starts.</summary>
public static class Host
{
    private static readonly object Gate = new();
    private static Plugin plugin;

    public static Plugin Load()
    {
        // The lock makes the null check and the creation one step, so callers arriving together
        // share one instance.
        lock (Gate)
            return plugin ??= new GameObject().AddComponent<Plugin>();
    }
}

public class PluginTests
{
    [Fact]
    public void AwakeAppliesThePatchesOfTheAssembly()
    {
        Host.Load();

        var patched = Harmony.GetPatchInfo(AccessTools.Method(typeof(GameState), nameof(GameState.Spawned)));
        Assert.Contains(patched.Postfixes, p => p.owner == PluginInfo.PLUGIN_GUID);
        Assert.NotNull(Plugin.Logger);
    }

    [Fact]
    public void EnteringTheGameFlagsTheRoleDescriptionOnEachPeerWithAPlayer()
    {
        Host.Load();
        var runner = new NetworkRunner { LocalPlayer = PlayerRef.FromIndex(1), IsServer = false, IsPlayer = false };
        GameManager.StartGame(runner);

        // The flag is static and may still be set by an earlier test, so it is cleared before the
        // first spawn.
        ShowRoleDescriptionPatch.NeedsUpdate = false;
        runner.Spawn<GameState>(PlayerRef.FromIndex(0)).ChangeState(GameState.EGameState.InGame);
        Assert.False(ShowRoleDescriptionPatch.NeedsUpdate);

        runner.IsPlayer = true;
        runner.Spawn<GameState>(PlayerRef.FromIndex(0)).ChangeState(GameState.EGameState.InGame);
        Assert.True(ShowRoleDescriptionPatch.NeedsUpdate);
        runner.Shutdown();
    }
}
