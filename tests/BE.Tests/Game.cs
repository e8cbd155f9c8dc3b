using Player;
using Servers;
using UnityEngine;

/// <summary>Starts the game through the Player's start with the server stand-ins on free loopback ports, and clears it after.</summary>
public static class Game
{
    public static ServerHost Boot()
    {
        UnityHost.Reset();
        return Runner.Boot(freePorts: true);
    }

    public static void Stop(ServerHost host)
    {
        host.Stop();
        UnityHost.Reset();
    }
}
