using System;
using Fusion;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LycansNewRoles.Tests;

/// <summary>A game opened on a fresh runner with a few players joined; disposing it ends the session.</summary>
public sealed class Session : IDisposable
{
    public Session(int players = 4)
    {
        Host.Load();
        Runner = new GameObject("Runner").AddComponent<NetworkRunner>();
        Game = GameManager.StartGame(Runner);
        for (int i = 0; i < players; i++)
            Game.SpawnPlayer(PlayerRef.FromIndex(i), "Player" + i, "7656119800000000" + i);
    }

    public NetworkRunner Runner { get; }

    public GameManager Game { get; }

    public PlayerCustom Player(int index) => PlayerCustomRegistry.GetPlayer(PlayerRef.FromIndex(index));

    /// <summary>Spawns one of the mod's network objects by the name it is registered under.</summary>
    public T Spawn<T>(string name) where T : Component =>
        Runner.Spawn(NetworkObjectService.Instance.GetNetworkObject(name)).GetComponent<T>();

    public void Dispose()
    {
        Runner.Shutdown();
        Traverse.Create(typeof(PlayerCustom)).Field("_local").SetValue(null);
    }
}
