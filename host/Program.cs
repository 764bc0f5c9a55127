// The host's part of the web flavour: runs the engine stand-in's player loop (a frame every 1/60 s),
// calls the start and plays the page. Each line on standard input is a SendMessage, as the page sends
// it, to the WebClient object ("StartGame {json}", "Chat hello", "Kill") or to a named one
// ("GameOptionsInitializer.SetOptions {json}"); the argument goes as a number where the receiving
// method takes one ("GotoViewLock 2"). Or input: "mouse down|move|up X Y [right|middle]" (screen
// pixels), "mouse wheel DY" (one frame), "key down|up KeyCode", "focus off|on" (the page's focus), or
// "wait SECONDS". Each ExternalCall is printed as "page <- Function(arguments)".
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

var lines = new BlockingCollection<string>();
new Thread(() => { string line; while ((line = System.Console.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();
Application.ExternalCallHandler = (function, args) => System.Console.WriteLine($"page <- {function}({string.Join(", ", args)})");

var webClient = WebStart.Create().gameObject;
var clock = Stopwatch.StartNew();
double frameEnd = 0, waitUntil = 0;
while (!PlayerLoop.QuitRequested && !(lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil))
{
    while (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out var line))
    {
        var parts = line.Trim().Split(' ', 2);
        var words = line.Trim().Split(' ');
        switch (parts[0])
        {
            case "": break;
            case "wait": waitUntil = clock.Elapsed.TotalSeconds + double.Parse(parts[1]); break;
            case "mouse" when words[1] == "wheel": Input.mouseScrollDelta = new Vector2(0, float.Parse(words[2], CultureInfo.InvariantCulture)); break;
            case "mouse":
                Input.mousePosition = new Vector3(float.Parse(words[2]), float.Parse(words[3]), 0);
                if (words[1] != "move") Input.SetMouseButton(words.Length < 5 ? 0 : words[4] == "right" ? 1 : 2, words[1] == "down");
                break;
            case "key": Input.SetKey(Enum.Parse<KeyCode>(words[2]), words[1] == "down"); break;
            case "focus": PlayerLoop.Focus(words[1] == "on"); break;
            default:
                var name = parts[0].Split('.');
                var target = name.Length > 1 ? GameObject.Find(name[0]) : webClient;
                if (target == null) UnityEngine.Debug.LogError("SendMessage: no object " + name[0]);
                else if (parts.Length > 1) target.SendMessage(name[^1], Argument(target, name[^1], parts[1]));
                else target.SendMessage(name[^1]);
                break;
        }
    }
    frameEnd += 1 / 60.0;
    var sleep = frameEnd - clock.Elapsed.TotalSeconds;
    if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
    PlayerLoop.RunFrame(1 / 60f);
}

// The page sends a number where the receiving method takes one, and text otherwise.
static object Argument(GameObject target, string method, string text)
{
    var parameter = target.GetComponents<MonoBehaviour>().Select(c => PlayerLoop.Method(c.GetType(), method)).FirstOrDefault(m => m != null)?.GetParameters().FirstOrDefault()?.ParameterType;
    return parameter != null && parameter.IsPrimitive && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
        ? Convert.ChangeType(number, parameter, CultureInfo.InvariantCulture) : text;
}
