using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Player;
using Servers;
using UnityEngine;

/// <summary>
/// Starts the game through the Player's start with the server stand-ins on free loopback ports, as a fresh app start:
/// the game's static state is put back as the process began, the Unity stand-in cleared and PlayerPrefs kept in a
/// new folder.
/// </summary>
public static class Game
{
    public static ServerHost Boot()
    {
        UnityHost.PersistentDataPath = System.IO.Directory.CreateTempSubdirectory("be-tests").FullName;
        UnityHost.Reset();
        ResetStatics(typeof(ClientApp).Assembly);
        return Runner.Boot(freePorts: true);
    }

    public static void Stop(ServerHost host)
    {
        host.Stop();
        UnityHost.Reset();
    }

    static List<(FieldInfo field, object value)> initial;

    /// <summary>
    /// Puts the game's static fields back to the values they had before the first start: plain values and references
    /// as they were, collections that started empty emptied.
    /// </summary>
    static void ResetStatics(Assembly assembly)
    {
        const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        if (initial == null)
        {
            var types = new HashSet<Type>();
            foreach (var type in assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
                for (var t = type; t != null && t.Assembly == assembly; t = t.BaseType) types.Add(t);
            initial = types.SelectMany(t => t.GetFields(statics)).Where(f => !f.IsLiteral)
                .Select(f => (f, f.GetValue(null))).ToList();
        }
        foreach (var (field, value) in initial)
        {
            if (value is ICollection c && c.Count == 0)
            {
                var now = field.GetValue(null);
                if (!field.IsInitOnly) field.SetValue(null, Activator.CreateInstance(value.GetType()));
                else now?.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(now, null);
            }
            else if (!field.IsInitOnly) field.SetValue(null, value);
        }
    }
}
