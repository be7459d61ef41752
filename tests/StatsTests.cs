/*
 * Checks the statistics posted when a game ends. EndGame sets up four players, makes players 0 and
 * 1 wolves and marks player 3 dead. It points Plugin.StatsServerAddress at a StatsServer, calls
 * Rpc_End_Game, and collects the posted bodies, telling them apart by their Type field. The tests
 * then read victories and tournament points from those bodies.
 */
using System;
using System.Linq;
using Fusion;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LycansNewRoles.Tests;

public class StatsTests
{
    private const string ListedId = "76561190000000002";

    /// <summary>Four players, the first two of them wolves, the last one dead; the game is over when the winner is given.</summary>
    private static (JObject Session, JObject Tournament) EndGame(int winner, string firstPlayerId, StatsServer server, out bool anyPost)
    {
        // Disposing the session shuts the runner down only after the posted bodies have been
        // collected below.
        using var session = new Session(4);
        session.Player(0).PlayerController.PlayerData = new NetworkPlayerData { Username = "Player0", ID = firstPlayerId };
        session.Player(0).PlayerController.Role = PlayerController.PlayerRole.Wolf;
        session.Player(1).PlayerController.Role = PlayerController.PlayerRole.Wolf;
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        session.Player(3).PlayerController.IsDead = true;
        Plugin.StatsServerAddress.Value = server.Address;

        PlayerCustom.Rpc_End_Game(session.Runner, winner);

        JObject sessionStats = null, tournament = null;
        // Each wait lasts ten seconds for ListedId and one second otherwise, so the test that
        // expects no post ends quickly; the loop stops at the first timeout or once both bodies
        // have arrived.
        while (server.Received.TryTake(out string body, TimeSpan.FromSeconds(PostTimeout(firstPlayerId))))
        {
            JObject json = JObject.Parse(body);
            if ((string)json["Type"] == "TournamentStats")
                tournament = json;
            else
                sessionStats = json;
            if (sessionStats != null && tournament != null)
                break;
        }
        anyPost = sessionStats != null || tournament != null;
        return (sessionStats, tournament);
    }

    private static double PostTimeout(string id) => id == ListedId ? 10 : 1;

    private static int[] Points(JObject tournament) => tournament["Players"].Select(p => (int)p["Points"]).ToArray();

    private static bool[] Victories(JObject session) => session["CurrentGame"]["Players"].Select(p => (bool)p["Victorious"]).ToArray();

    [Fact]
    public void AWolvesWinPostsTheStatsAndTheirPoints()
    {
        using var server = new StatsServer();
        var (session, tournament) = EndGame(1, ListedId, server, out _);

        Assert.Equal(new[] { true, true, false, false }, Victories(session));
        Assert.Equal(ListedId, (string)session["CurrentGame"]["Players"][0]["ID"]);
        // With winner 1 the two wolves get 4 points each, the living villager 1, and the dead
        // villager 0.
        Assert.Equal(new[] { 4, 4, 1, 0 }, Points(tournament));
        Assert.Equal("TOURNAMENT_KEY_PLACEHOLDER", (string)tournament["Key"]);
    }

    [Fact]
    public void AVillagersWinPostsTheStatsAndTheirPoints()
    {
        using var server = new StatsServer();
        var (session, tournament) = EndGame(2, ListedId, server, out _);

        Assert.Equal(new[] { false, false, true, true }, Victories(session));
        // With winner 2 the wolves get 1 point each, the living villager 4, and the dead villager
        // 3.
        Assert.Equal(new[] { 1, 1, 4, 3 }, Points(tournament));
    }

    [Fact]
    public void NothingIsPostedWithoutAListedPlayer()
    {
        using var server = new StatsServer();
        EndGame(1, "76561198000000099", server, out bool anyPost);

        Assert.False(anyPost);
    }
}
