// The host's part of the web flavour: runs the engine stand-in's player loop (a frame every 1/60 s),
// calls the start and plays the page. Each line on standard input is a SendMessage to the WebClient
// object ("StartGame {json}", "Chat hello", "Kill"; an argument that is a whole number goes as a
// number, "GotoViewLock 2"), or input: "mouse down|move|up X Y" (screen pixels), "key down|up
// KeyCode", or "wait SECONDS". Each ExternalCall is printed as "page <- Function(arguments)".
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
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
            case "mouse":
                Input.mousePosition = new Vector3(float.Parse(words[2]), float.Parse(words[3]), 0);
                if (words[1] != "move") Input.SetMouseButton(0, words[1] == "down");
                break;
            case "key": Input.SetKey(Enum.Parse<KeyCode>(words[2]), words[1] == "down"); break;
            default:
                if (parts.Length > 1 && int.TryParse(parts[1], out var number)) webClient.SendMessage(parts[0], number);
                else if (parts.Length > 1) webClient.SendMessage(parts[0], parts[1]);
                else webClient.SendMessage(parts[0]);
                break;
        }
    }
    frameEnd += 1 / 60.0;
    var sleep = frameEnd - clock.Elapsed.TotalSeconds;
    if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
    PlayerLoop.RunFrame(1 / 60f);
}
