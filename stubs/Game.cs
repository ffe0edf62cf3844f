// Stand-in for the game: its console, chat, message HUD, player and respawn, as far as the plugin
// reaches them. A host sets the state and runs the frames.
using System.Collections.Generic;
using UnityEngine;

public class Terminal
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new();
    public delegate void ConsoleEvent(ConsoleEventArgs args);
    public class ConsoleEventArgs { public Terminal Context; }

    public class ConsoleCommand
    {
        public readonly ConsoleEvent action;
        public ConsoleCommand(string command, string description, ConsoleEvent action, params object[] options) { this.action = action; commands[command] = this; }
    }

    public void AddString(string text) => System.Console.WriteLine(text);

    public void RunLine(string line)
    {
        if (commands.TryGetValue(line.Trim(), out var command)) command.action(new ConsoleEventArgs { Context = this });
        else AddString("Unknown command: " + line);
    }
}

public class Console : Terminal
{
    public static Console instance;
    public static bool visible;
    public static bool IsVisible() => visible;
}

public class Chat : Terminal
{
    public static Chat instance;
    public bool m_focused;
    public bool HasFocus() => m_focused;
}

public class MessageHud
{
    public static MessageHud instance;
    public enum MessageType { Center }
    public void ShowMessage(MessageType type, string text) => System.Console.WriteLine($"[{type}] {text}");
}

public class HitData
{
    public enum HitType { Self }
    public struct DamageTypes { public float m_damage; }
    public DamageTypes m_damage;
    public Vector3 m_point;
    public HitType m_hitType;
}

public class Player
{
    public static Player m_localPlayer;
    public float m_health = 100f;
    public bool m_targeted, m_sensed, m_teleporting, m_inBed;
    public bool IsDead() => m_health <= 0f;
    public bool IsTargeted() => m_targeted;
    public bool IsSensed() => m_sensed;
    public bool IsTeleporting() => m_teleporting;
    public bool InBed() => m_inBed;
    /// <summary>
    /// Always the origin in this stub, unlike the game, where it follows the player.
    /// </summary>
    public Vector3 GetCenterPoint() => default;

    public void Damage(HitData hit)
    {
        if (IsDead()) return;
        m_health -= hit.m_damage.m_damage;
        if (IsDead()) Game.instance.RequestRespawn(10f, true);
    }
}

public class Game
{
    public static Game instance;
    public float m_fadeTimeDeath = 9.5f, m_respawnLoadDuration = 8f, m_respawnAt = -1f;
    private float _loadedAt = -1f;

    public void Start() { instance = this; }

    public void RequestRespawn(float delay, bool afterDeath)
    {
        m_respawnAt = Time.unscaledTime + delay;
        System.Console.WriteLine($"Respawn in {delay} s, fade {m_fadeTimeDeath} s, loading at least {m_respawnLoadDuration} s.");
    }

    public void Update()
    {
        if (m_respawnAt >= 0f && Time.unscaledTime >= m_respawnAt)
        {
            m_respawnAt = -1f;
            _loadedAt = Time.unscaledTime + m_respawnLoadDuration;
            Player.m_localPlayer = null;
        }
        else if (_loadedAt >= 0f && Time.unscaledTime >= _loadedAt)
        {
            _loadedAt = -1f;
            Player.m_localPlayer = new Player();
            System.Console.WriteLine("Respawned at the bed.");
        }
    }
}
