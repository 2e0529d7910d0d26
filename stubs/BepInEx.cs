// Stand-in for the BepInEx mod loader's API, which can't be had outside the game: the plugin's
// base class and the attribute by which the loader finds the plugin class. Not the loader.
using System;
using UnityEngine;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour { }

    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }
}
