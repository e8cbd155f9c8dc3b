// Stand-in for the Unity player's start: wires the scene and prefab tables into the Unity stand-in, starts the server
// stand-ins and loads the first scene. Tests start the game through the same path.
using System;
using System.Diagnostics;
using System.Threading;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Runner
    {
        /// <summary>Starts the servers (on the shipped LocalConfig's port, or on free ports) and loads scene "Start".</summary>
        public static ServerHost Boot(bool freePorts = false)
        {
            UnityHost.SceneBuilder = Scenes.Build;
            UnityHost.PrefabProvider = Scenes.Prefab;
            var config = LocalConfig.Ins;
            var host = ServerHost.Start(freePorts ? 0 : new Uri(config.configUrl).Port);
            config.configUrl = host.BaseUrl;
            SceneManager.LoadScene("Start");
            return host;
        }

        /// <summary>Runs frames at the Player's rate for the given real time.</summary>
        public static void Run(double seconds)
        {
            var clock = Stopwatch.StartNew();
            do
            {
                UnityHost.Step();
                Thread.Sleep((int)(Program.FrameSeconds * 1000));
            } while (clock.Elapsed.TotalSeconds < seconds && !UnityHost.QuitRequested);
        }

        /// <summary>Runs frames until the condition holds or the time runs out; returns the condition.</summary>
        public static bool RunUntil(Func<bool> done, double seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                UnityHost.Step();
                Thread.Sleep((int)(Program.FrameSeconds * 1000));
            }
            return true;
        }
    }
}
