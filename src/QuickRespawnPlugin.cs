/*
 * A BepInEx plugin that shortens the wait after death and adds a way to kill your own character.
 * Awake binds the config entries and applies the Harmony patches. Update registers a console
 * command once a local player exists and watches a hold-to-die key. The command (typed twice
 * within five seconds) and the key both lead to Die, which checks the switches, the cooldown and
 * the player's state before dealing a huge self-hit. The patches cap the death delay, the death
 * fade and the respawn load wait from clamped config values.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace QuickRespawn
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class QuickRespawnPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.examplemodder.quickrespawn";
        public const string NAME = "Quick Respawn";
        public const string VERSION = "1.0.0";

        public static ManualLogSource Log;

        public static ConfigEntry<float> DeathDelay;
        public static ConfigEntry<float> LoadWait;
        public static ConfigEntry<float> QuickDeathCooldown;
        public static ConfigEntry<float> HoldSeconds;
        public static ConfigEntry<bool> QuickDeathOn;
        public static ConfigEntry<bool> NotWhileEnemiesAware;
        public static ConfigEntry<KeyCode> QuickDeathKey;

        /// <summary>
        /// Unscaled time until which a second 'quickdeath' counts as the confirmation; -1 means
        /// none is pending.
        /// </summary>
        private float _confirmUntil = -1f;
        /// <summary>
        /// -1 means the key is not held; float.MaxValue after firing makes the elapsed time
        /// negative, so holding on does not fire again until the key is released.
        /// </summary>
        private float _holdStart = -1f;
        private bool _commandAdded;
        /// <summary>
        /// Starts at 0, so the first quick death has no cooldown.
        /// </summary>
        private float _readyAt;

        private void Awake()
        {
            Log = Logger;
            DeathDelay = Config.Bind("Respawn", "DeathScreenSeconds", 3f,
                "Seconds on the death screen before respawning starts (the game's own is 10).");
            LoadWait = Config.Bind("Respawn", "MinimumLoadSeconds", 2f,
                "Shortest time the respawn waits for the area around your bed to load (the game's own is 8). It always waits until the area is actually ready.");
            QuickDeathOn = Config.Bind("Quick death", "Enabled", true,
                "Allow killing your own character with the 'quickdeath' console command (typed twice to confirm) or the key below.");
            QuickDeathKey = Config.Bind("Quick death", "Key", KeyCode.None,
                "Optional key; hold it down to die.");
            HoldSeconds = Config.Bind("Quick death", "HoldSeconds", 2f,
                "How long the key must be held.");
            QuickDeathCooldown = Config.Bind("Quick death", "CooldownSeconds", 600f,
                "Time between quick deaths, so it is not a free trip home every minute.");
            NotWhileEnemiesAware = Config.Bind("Quick death", "NotWhileEnemiesAware", false,
                "Refuse while enemies are aware of you (stops using it to escape a losing fight).");

            // A null graphics device means a headless instance, which returns here without
            // applying any patches.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
            new Harmony(GUID).PatchAll(Assembly.GetExecutingAssembly());
            Logger.LogInfo($"{NAME} {VERSION} loaded.");
        }

        private void Update()
        {
            if (Player.m_localPlayer == null) { _holdStart = -1f; return; }

            // Registers the command only once, on the first frame that has a local player. If
            // registration throws, _commandAdded stays true and it is not tried again.
            if (!_commandAdded)
            {
                _commandAdded = true;
                try
                {
                    new Terminal.ConsoleCommand("quickdeath", "kill your own character (type it twice to confirm)",
                        delegate (Terminal.ConsoleEventArgs a) { Command(a.Context); },
                        false, false, false, false, false, null, false, false, false);
                }
                catch (Exception e) { Logger.LogWarning("Could not add the 'quickdeath' command: " + e.Message); }
            }

            var key = QuickDeathKey.Value;
            // Typing in the console or chat resets the hold, so the key typed into a text field
            // never counts.
            if (key == KeyCode.None || Console.IsVisible() || (Chat.instance != null && Chat.instance.HasFocus()))
            {
                _holdStart = -1f; return;
            }
            if (Input.GetKey(key))
            {
                // With HoldSeconds 2 and a press at t=10, Die runs on the first frame with t>=12;
                // values below 0.2 act as 0.2.
                if (_holdStart < 0f) { _holdStart = Time.unscaledTime; Tell(null, "Keep holding to die..."); }
                else if (Time.unscaledTime - _holdStart >= Mathf.Max(0.2f, HoldSeconds.Value)) { _holdStart = float.MaxValue; Die(null); }
            }
            else _holdStart = -1f;
        }

        private void Command(Terminal ctx)
        {
            // Typed at t=100, this arms confirmation until 105; typed again at 103, it falls
            // through to Die; typed at 106, it arms again.
            if (Time.unscaledTime > _confirmUntil)
            {
                _confirmUntil = Time.unscaledTime + 5f;
                Tell(ctx, "Type 'quickdeath' again within 5 seconds to die.");
                return;
            }
            // Clearing it means the next typing arms confirmation again instead of dying twice.
            _confirmUntil = -1f;
            Die(ctx);
        }

        private void Die(Terminal ctx)
        {
            var p = Player.m_localPlayer;
            if (p == null || p.IsDead()) return;
            if (!QuickDeathOn.Value) { Tell(ctx, "Quick death is switched off."); return; }

            float wait = _readyAt - Time.unscaledTime;
            if (wait > 0f) { Tell(ctx, "Quick death is ready again in " + Mathf.CeilToInt(wait) + " s."); return; }
            if (NotWhileEnemiesAware.Value && (p.IsTargeted() || p.IsSensed())) { Tell(ctx, "Not while enemies are aware of you."); return; }
            if (p.IsTeleporting() || p.InBed()) { Tell(ctx, "You can't do that right now."); return; }

            // The cooldown is only set once every check has passed, so refused attempts do not use
            // it up; a negative setting counts as no cooldown.
            _readyAt = Time.unscaledTime + Mathf.Max(0f, QuickDeathCooldown.Value);

            var hit = new HitData();
            // The damage is far above any health, and the hit is typed as self-inflicted.
            hit.m_damage.m_damage = 10000000f;
            hit.m_point = p.GetCenterPoint();
            hit.m_hitType = HitData.HitType.Self;
            p.Damage(hit);
            Log.LogInfo("Quick death used.");
        }

        /// <summary>
        /// Writes to the console when one is given, and always shows a centre message when the HUD
        /// exists.
        /// </summary>
        public static void Tell(Terminal ctx, string text)
        {
            if (ctx != null) ctx.AddString(text);
            if (MessageHud.instance != null) MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text);
        }
    }

    [HarmonyPatch]
    public static class Patches
    {
        [HarmonyPatch(typeof(Game), "RequestRespawn")]
        [HarmonyPrefix]
        public static void RequestRespawn_Prefix(Game __instance, ref float delay, bool afterDeath)
        {
            // Respawns that are not after a death keep the game's values.
            if (!afterDeath) return;
            // The delay is only ever shortened. With DeathDelay 3, want is 3 and the fade becomes
            // 2.75; with DeathDelay 0, want is 0.5 and the fade is 0.5.
            float want = Mathf.Clamp(QuickRespawnPlugin.DeathDelay.Value, 0.5f, 10f);
            if (delay > want) delay = want;
            __instance.m_fadeTimeDeath = Mathf.Min(9.5f, Mathf.Max(0.5f, want - 0.25f));
        }

        [HarmonyPatch(typeof(Game), "Start")]
        [HarmonyPostfix]
        public static void Start_Postfix(Game __instance)
        {
            // With MinimumLoadSeconds 2 and a game value of 8, the load duration becomes 2; a
            // larger setting never raises it.
            float want = Mathf.Clamp(QuickRespawnPlugin.LoadWait.Value, 0.5f, 8f);
            if (__instance.m_respawnLoadDuration > want) __instance.m_respawnLoadDuration = want;
        }
    }
}
