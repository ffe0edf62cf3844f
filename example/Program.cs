// Does the hosts' part: loads the plugin as the mod loader does and runs the game's frames as the
// engine and the game do, reading what the player types from standard input.
using System.Reflection;
using QuickRespawn;
using UnityEngine;

if (args.Length > 0 && args[0] == "-nographics") SystemInfo.graphicsDeviceType = UnityEngine.Rendering.GraphicsDeviceType.Null;
var plugin = new QuickRespawnPlugin();
void Call(string method) => typeof(QuickRespawnPlugin).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
Call("Awake");
var game = new Game();
game.Start();
Console.instance = new Console();
MessageHud.instance = new MessageHud();
Player.m_localPlayer = new Player();
int frame = 0;
void Frame() { Time.unscaledTime = ++frame / 10f; Call("Update"); game.Update(); }
void Run(string seconds) { for (int i = (int)(float.Parse(seconds) * 10f + 0.5f); i > 0; i--) Frame(); }
Frame();
for (string line; (line = System.Console.ReadLine()) != null;)
{
    var words = line.Split(' ');
    if (words[0] == "wait") Run(words[1]);
    else if (words[0] == "hold")
    {
        var key = System.Enum.Parse<KeyCode>(words[1]);
        Input.held.Add(key);
        Run(words[2]);
        Input.held.Remove(key);
        Frame();
    }
    else Console.instance.RunLine(line);
}
