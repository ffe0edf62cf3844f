/*
 * Drives the plugin against the stub game: each test creates a plugin and calls Awake by
 * reflection, then moves the shared static clock by hand before each Update. The tests check the
 * settings file, the patched respawn timings, and when the quickdeath command or the held key
 * kills the local player. The constructor resets the file, the clock and the player, so every test
 * starts from default settings at 100 s.
 */
using System.IO;
using System.Reflection;
using HarmonyLib;
using QuickRespawn;
using UnityEngine;
using Xunit;

// One class: the tests share the game's static player, clock and commands.
public class PluginTests
{
    private static readonly string Settings = Path.Combine("BepInEx", "config", QuickRespawnPlugin.GUID + ".cfg");
    private readonly Game _game = new();
    private readonly Console _console = new();

    public PluginTests()
    {
        // The file, the clock and the player are on disk or static, so they outlive the previous
        // test unless they are reset here.
        if (File.Exists(Settings)) File.Delete(Settings);
        Time.unscaledTime = 100f;
        Player.m_localPlayer = new Player();
        _game.Start();
    }

    private static void Call(object plugin, string method) => typeof(QuickRespawnPlugin).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

    private static QuickRespawnPlugin Load()
    {
        var plugin = new QuickRespawnPlugin();
        Call(plugin, "Awake");
        return plugin;
    }

    private static void Frame(QuickRespawnPlugin plugin, float seconds)
    {
        // A zero step gives a frame at the same moment.
        Time.unscaledTime += seconds;
        Call(plugin, "Update");
    }

    private static bool Dead => Player.m_localPlayer.IsDead();

    [Fact]
    public void Loading()
    {
        Load();
        var text = File.ReadAllText(Settings);
        // The stub writes one " = " per bound setting.
        Assert.Equal(7, text.Split(" = ").Length - 1);
        File.WriteAllText(Settings, text.Replace("Key = None", "Key = K").Replace("DeathScreenSeconds = 3", "DeathScreenSeconds = 4.5"));
        Load();
        Assert.Equal(KeyCode.K, QuickRespawnPlugin.QuickDeathKey.Value);
        Assert.Equal(4.5f, QuickRespawnPlugin.DeathDelay.Value);

        // Removing the earlier loads' patches leaves the Null-device load alone to decide, and the
        // game's 8 s must then stay.
        new Harmony(QuickRespawnPlugin.GUID).UnpatchAll(QuickRespawnPlugin.GUID);
        SystemInfo.graphicsDeviceType = UnityEngine.Rendering.GraphicsDeviceType.Null;
        // SystemInfo is static, so the device is put back even if an assert fails.
        try
        {
            Load();
            new Game().Start();
            Assert.Equal(8f, Game.instance.m_respawnLoadDuration);
        }
        finally { SystemInfo.graphicsDeviceType = UnityEngine.Rendering.GraphicsDeviceType.Vulkan; }
    }

    [Fact]
    public void DeathScreen()
    {
        Load();
        // A death respawn of 10 s is expected to shrink to 3 s and the fade to 2.75 s, while a
        // request not after death keeps its 10 s.
        _game.RequestRespawn(10f, true);
        Assert.Equal(3f, _game.m_respawnAt - Time.unscaledTime);
        Assert.Equal(2.75f, _game.m_fadeTimeDeath);
        _game.RequestRespawn(10f, false);
        Assert.Equal(10f, _game.m_respawnAt - Time.unscaledTime);
        QuickRespawnPlugin.DeathDelay.Value = 0f;
        _game.RequestRespawn(10f, true);
        Assert.Equal(0.5f, _game.m_respawnAt - Time.unscaledTime);
    }

    [Fact]
    public void LoadWait()
    {
        Load();
        _game.Start();
        Assert.Equal(2f, _game.m_respawnLoadDuration);
        // A wait above the game's 8 s leaves the game at 8 s.
        QuickRespawnPlugin.LoadWait.Value = 20f;
        var game = new Game();
        game.Start();
        Assert.Equal(8f, game.m_respawnLoadDuration);
    }

    [Fact]
    public void QuickDeathCommand()
    {
        var plugin = Load();
        // No command is expected to be registered while there is no local player.
        Terminal.commands.Clear();
        Player.m_localPlayer = null;
        Frame(plugin, 0f);
        Assert.Empty(Terminal.commands);
        Player.m_localPlayer = new Player();
        Frame(plugin, 0f);

        bool TypedTwiceKills()
        {
            _console.RunLine("quickdeath");
            _console.RunLine("quickdeath");
            var dead = Dead;
            Player.m_localPlayer = new Player();
            return dead;
        }
        QuickRespawnPlugin.QuickDeathOn.Value = false;
        Assert.False(TypedTwiceKills());
        QuickRespawnPlugin.QuickDeathOn.Value = true;
        QuickRespawnPlugin.NotWhileEnemiesAware.Value = true;
        Player.m_localPlayer.m_sensed = true;
        Assert.False(TypedTwiceKills());
        // The sensed player was replaced by the previous call, so lying in bed alone blocks this
        // one.
        Player.m_localPlayer.m_inBed = true;
        Assert.False(TypedTwiceKills());

        // Typed at 100 s, 106 s and 107 s, only the third typing is expected to kill.
        _console.RunLine("quickdeath");
        Assert.False(Dead);
        Time.unscaledTime += 6f;
        _console.RunLine("quickdeath");
        Assert.False(Dead);
        Time.unscaledTime += 1f;
        _console.RunLine("quickdeath");
        Assert.True(Dead);
        Player.m_localPlayer = new Player();
        Assert.False(TypedTwiceKills());
    }

    [Fact]
    public void HeldKey()
    {
        var plugin = Load();
        QuickRespawnPlugin.QuickDeathKey.Value = KeyCode.K;
        QuickRespawnPlugin.QuickDeathCooldown.Value = 0f;
        Input.held.Add(KeyCode.K);
        Frame(plugin, 0f);
        Frame(plugin, 1.5f);
        Assert.False(Dead);
        // Without this frame, K would be held 3 s by 103 s; expecting the player alive then and
        // dead at 104 s means the shown console restarts the hold.
        Console.visible = true;
        Frame(plugin, 0.25f);
        Console.visible = false;
        Frame(plugin, 0.25f);
        Frame(plugin, 1f);
        Assert.False(Dead);
        Frame(plugin, 1f);
        Assert.True(Dead);
        Player.m_localPlayer = new Player();
        // Still holding K after the respawn is not expected to kill again.
        Frame(plugin, 5f);
        Input.held.Clear();
        Assert.False(Dead);
    }
}
