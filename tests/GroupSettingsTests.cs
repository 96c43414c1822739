/*
 * Starts a client with a player, then hosts a server, and binds server-side entries under the same
 * section and key names in a separate server.cfg. Frame runs the server's settings update, then
 * one frame. The tests check that server values replace the client's in memory but not in its
 * file, and that leaving the server restores them.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using HeaveHo.Shared;
using UnityEngine;
using Xunit;

namespace WeaponOils.Tests;

// A server's synced settings reach the client and win there, without touching the client's file.
public class GroupSettingsTests : InGame
{
    private readonly ZNet _server;
    private ServerSettings _serverSettings;

    /// <summary>
    /// A client world comes up first, then the server, with frames between so each is running
    /// before the next step.
    /// </summary>
    public GroupSettingsTests() : base(world: false)
    {
        World.Start(client: true);
        Me = World.SpawnPlayer();
        Frames.Run();
        _server = World.HostServer();
        Frames.Run(2);
    }

    private static bool PressInMenu() =>
        HammerTable.GetAvailablePieces().Any(p => p.m_name == OilPress.PieceName);

    private string OwnFile() => File.ReadAllText(Path.Combine(Dir, Plugin.Guid + ".cfg"));

    /// <summary>A dedicated server with the mod: its own settings file, synced through the same class.</summary>
    private (ConfigEntry<float>, ConfigEntry<string>) ServerWithTheMod()
    {
        _serverSettings = new ServerSettings(Plugin.Guid, new ConfigFile(Path.Combine(Dir, "server.cfg"), true), new ManualLogSource("server"));
        return (_serverSettings.Bind("1 - Oils", "Strength scale", 1f, ""), _serverSettings.Bind("2 - Oil press", "Cost", "", ""));
    }

    private void Frame()
    {
        // The server's settings update runs under the server's context, and is skipped until
        // ServerWithTheMod has created them.
        _server.Use(() => _serverSettings?.Update());
        Frames.Run();
    }

    [Fact]
    public void The_servers_settings_win_on_the_client_until_it_leaves()
    {
        var (strength, cost) = ServerWithTheMod();
        strength.Value = 2f;
        cost.Value = "Stone:2";
        Frame();
        Frame();

        Assert.Equal(2f, Plugin.StrengthScale.Value);
        Assert.Equal("Stone:2", Plugin.PressCost.Value);
        Assert.Equal("Stone", OilPress.Prefab.GetComponent<Piece>().m_resources.Single().m_resItem.name);
        // The client's file still holds its own strength of 1 while the server's 2 is in effect.
        Assert.Contains("Strength scale = 1\n", OwnFile());

        cost.Value = "Stone:3";
        Frame();
        Frame();
        Assert.Equal(3, OilPress.Prefab.GetComponent<Piece>().m_resources.Single().m_amount);

        Plugin.ShowEffect.Value = false;
        Assert.Contains("Show effect on the weapon = false", OwnFile());
        // A local change is written, but the cost line keeps the client's own value, not the
        // server's.
        Assert.Contains("Cost = Wood:25, Stone:10, Resin:8, LeatherScraps:4\n", OwnFile());

        ZNet.Disconnect(_server, ZNet.instance);
        Frame();
        Assert.Equal(1f, Plugin.StrengthScale.Value);
        // After disconnecting, strength is 1 again and the press costs the four resources of the
        // client's cost.
        Assert.Equal(4, OilPress.Prefab.GetComponent<Piece>().m_resources.Length);
    }

    [Fact]
    public void The_press_waits_for_a_server_with_the_mod()
    {
        Assert.False(PressInMenu());

        ServerWithTheMod();
        Frame();
        Frame();
        Assert.True(PressInMenu());

        ZNet.Disconnect(_server, ZNet.instance);
        Frame();
        // The press stays in the hammer menu after the server leaves.
        Assert.True(PressInMenu());
    }
}
