// Stand-in for the Unity player: starts the server stand-ins in-process, loads scene "Start" through the scene table,
// runs frames at a fixed rate and reads typed commands from stdin (the screen and the pointer of a real player).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public const float FrameSeconds = 0.02f;

        public static int Main(string[] args)
        {
            // --free-ports: the servers on free loopback ports (several Players at once).
            // --asset-bundles: games come as downloadable bundles (LocalConfig.useAssetBunlde), as in a store build.
            if (Array.IndexOf(args, "--asset-bundles") >= 0) LocalConfig.Ins.useAssetBunlde = true;
            var host = Runner.Boot(Array.IndexOf(args, "--free-ports") >= 0);
            Console.WriteLine("Player: web stand-in at " + host.BaseUrl + ", game server on port " + host.Game.Port);
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var commands = new Commands(host, Console.Out);
            while (!UnityHost.QuitRequested)
            {
                if (lines.TryTake(out var line, (int)(FrameSeconds * 1000)))
                {
                    if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#")) continue;
                    Console.WriteLine("> " + line);
                    try { commands.Run(line); }
                    catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
                }
                else if (lines.IsAddingCompleted) break;
                UnityHost.Step();
            }
            host.Stop();
            return 0;
        }
    }
}
