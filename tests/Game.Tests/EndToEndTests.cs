// A game played as the page plays it: through the start (WebStart), SendMessage to the WebClient
// object and the host's input, against the stand-in back end and game server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[Collection("PlayerLoop")]
public class EndToEndTests
{
    readonly List<string> page = new List<string>();

    /// <summary>Runs frames of 1/60 s, with real time passing for the sockets, until the page has been told of the function.</summary>
    string RunUntilPage(string function, Func<string, bool> argument = null)
    {
        var end = DateTime.UtcNow.AddSeconds(20);
        while (DateTime.UtcNow < end)
        {
            int found = page.FindIndex(c => c.StartsWith(function + "(") && (argument == null || argument(c)));
            if (found >= 0) { var call = page[found]; page.RemoveRange(0, found + 1); return call; }
            PlayerLoop.RunFrame(1f / 60f);
            Thread.Sleep(2);
        }
        throw new Xunit.Sdk.XunitException("the page was not told " + function + "; it was told: " + string.Join(" ", page.Select(c => c.Split('(')[0]).Distinct()));
    }

    void Pointer(float x, float y, bool? pressed = null)
    {
        Input.mousePosition = new Vector3(x, y, 0);
        if (pressed.HasValue) Input.SetMouseButton(0, pressed.Value);
        for (int i = 0; i < 10; i++) { PlayerLoop.RunFrame(1f / 60f); Thread.Sleep(2); }
    }

    [Fact]
    public void AGame_FromStartGameToLeaveSession()
    {
        TestScene.Reset();
        var server = new StandInServer.GameServer(0);
        var backEnd = new StandInServer.BackEnd(0, server.Port);
        var apiUrl = Environment.GetEnvironmentVariable("GAME_API_URL");
        Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + backEnd.Port);
        Application.ExternalCallHandler = (function, args) => page.Add(function + "(" + string.Join(", ", args) + ")");
        try
        {
            var webClient = WebStart.Create().gameObject;
            Assert.Equal("OnGameIsReady(True)", RunUntilPage("OnGameIsReady"));

            webClient.SendMessage("StartGame", "{\"PlayerName\":\"ann\"}");
            Assert.Contains("\"PlayerName\":\"ann\"", RunUntilPage("OnChangeStyle"));
            RunUntilPage("OnSessionStarts");
            RunUntilPage("OnSpawn");

            // The view centres on the new fungi: a drag from the screen's centre spawns a node.
            Pointer(640, 360, true);
            Pointer(700, 380);
            Pointer(760, 400);
            Pointer(760, 400, false);
            RunUntilPage("OnSpawnEnd");
            Pointer(640, 360);
            RunUntilPage("OnHoverStart", c => c.Contains("\"CanBurst\":true"));
            webClient.SendMessage("OnBurstButtonClick");
            RunUntilPage("OnHoverUpdate", c => c.Contains("\"IsBursting\":true"));
            Pointer(640, 360);
            Assert.True(Audio.AudioManager.Instance.BurstSource.isPlaying);
            Pointer(760, 400);
            RunUntilPage("OnHoverStart");
            webClient.SendMessage("OnAnchorButtonClick");
            RunUntilPage("OnHoverUpdate", c => c.Contains("\"IsAnchor\":true"));

            webClient.SendMessage("Chat", "hello");
            Assert.Contains("\"Message\":\"hello\"", RunUntilPage("OnNotification", c => c.Contains("hello")));
            webClient.SendMessage("Chat", "/units?");
            Assert.Contains("2 nodes", RunUntilPage("OnNotification", c => c.Contains("units?")));

            webClient.SendMessage("Kill");
            Assert.Contains("\"CellsSpawned\":1", RunUntilPage("OnKill"));
            webClient.SendMessage("Respawn");
            RunUntilPage("OnSpawn");

            webClient.SendMessage("LeaveSession");
            RunUntilPage("OnSessionEnds");

            // With an access key, "s/migrate" has the server order a migration: the client moves to a
            // new connection and keeps its controller.
            webClient.SendMessage("StartGame", "{\"PlayerName\":\"ann\",\"AccessKey\":\"key\"}");
            RunUntilPage("OnSpawn");
            webClient.SendMessage("Chat", "/serverid");
            Assert.Contains("standin-1", RunUntilPage("OnNotification", c => c.Contains("serverid")));
            webClient.SendMessage("Chat", "/kill");
            RunUntilPage("OnKill");
            webClient.SendMessage("Chat", "/zerozero");
            RunUntilPage("OnSpawn");
            // The server gives the spawn at (0,0) the mods' spawn energy; the node hovered when the
            // migration starts is let go with its session.
            Pointer(640, 360);
            Assert.Contains("\"Energy\":1000,", RunUntilPage("OnHoverStart"));
            webClient.SendMessage("Chat", "s/migrate");
            RunUntilPage("OnHoverEnd");
            RunUntilPage("OnMigrateStart");
            RunUntilPage("OnMigrateEndSuccess");
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Network.FungiNetworkClient>());

            // "s/drop" has the server close the connection: the client recovers as the same controller with the same units.
            webClient.SendMessage("Chat", "/key?");
            var key = RunUntilPage("OnNotification", c => c.Contains("key?"));
            webClient.SendMessage("Chat", "/units?");
            var units = RunUntilPage("OnNotification", c => c.Contains("units?"));
            webClient.SendMessage("Chat", "s/drop");
            RunUntilPage("OnMigrateStart");
            RunUntilPage("OnMigrateEndSuccess");
            webClient.SendMessage("Chat", "/key?");
            Assert.Equal(key, RunUntilPage("OnNotification", c => c.Contains("key?")));
            webClient.SendMessage("Chat", "/units?");
            Assert.Equal(units, RunUntilPage("OnNotification", c => c.Contains("units?")));

            // "s/hof" has the server send the hall of fame's two messages.
            webClient.SendMessage("Chat", "s/hof");
            RunUntilPage("OnNotification", c => c.Contains("Welcome to the weekly hall of fame"));
            Assert.Contains("\"Rank\":3", RunUntilPage("OnEnterHof"));
        }
        finally
        {
            Application.ExternalCallHandler = null;
            Environment.SetEnvironmentVariable("GAME_API_URL", apiUrl);
            backEnd.Stop();
            server.Stop();
            PlayerLoop.Reset();
        }
    }
}
