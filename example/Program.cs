// The host's part: BepInEx creates the plug-in on a game object and Unity sends it Awake.
using System;
using System.Linq;
using HarmonyLib;
using LycansNewRoles;
using UnityEngine;

new GameObject().AddComponent<Plugin>();

Console.WriteLine($"{PluginInfo.PLUGIN_NAME} {PluginInfo.PLUGIN_VERSION}");
Console.WriteLine("Patched methods:");
foreach (var method in Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(PluginInfo.PLUGIN_GUID)))
    Console.WriteLine($"  {method.DeclaringType?.Name}.{method.Name}");
