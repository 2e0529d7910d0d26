// The start: does the mod loader's part. It finds the plugin class by its BepInPlugin attribute,
// adds it to the loader's GameObject, then prints what the content database holds.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

var plugin = Assembly.Load("IceCarModaaa").GetTypes().Single(type => type.GetCustomAttribute<BepInPlugin>() != null);
new GameObject("BepInEx_Manager").AddComponent(plugin);

var database = DM.ContentDatabase.Instance().LandfallContentDatabase;
foreach (var field in database.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
{
    var entries = ((IDictionary)field.GetValue(database)).Values.Cast<UnityEngine.Object>();
    Console.WriteLine(field.Name + ": " + string.Join(", ", entries.Select(entry => entry.name)));
}
