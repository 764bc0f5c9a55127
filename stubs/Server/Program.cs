// Stand-in for the game's back end (REST) and game server, both on 127.0.0.1: lets the client's own code run; it does not simulate the game.
using System;
using System.Threading;

namespace StandInServer
{
    public static class Program
    {
        /// <summary>Arguments: [httpPort] [gamePort] [preset.json] (port 0 or missing: a free port; the preset as ModPresetManager saves it).
        /// Point the client at it with GAME_API_URL=http://127.0.0.1:httpPort.</summary>
        public static void Main(string[] args)
        {
            int httpPort = args.Length > 0 ? int.Parse(args[0]) : 0;
            int gamePort = args.Length > 1 ? int.Parse(args[1]) : 0;
            var game = new GameServer(gamePort, args.Length > 2 ? ModPreset.OpenCustomFile(args[2]) : null);
            var backEnd = new BackEnd(httpPort, game.Port);
            System.Console.WriteLine("back end http://127.0.0.1:" + backEnd.Port);
            System.Console.WriteLine("game server 127.0.0.1:" + game.Port);
            while (true)
            {
                game.Update();
                Thread.Sleep(5);
            }
        }
    }
}
