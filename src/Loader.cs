/*
 * BepInEx entry point that applies this assembly's Harmony attribute patches. It then creates a
 * scene-persistent object hosting Main, whose Awake performs the first asset load, and TME.
 */
using BepInEx;
using UnityEngine;
using HarmonyLib;

namespace IceCarModaaa
{
    [BepInPlugin("org.bepinex.plugins.IceCarModaaa", "IceCarModaaa", "1.0.0")]
    class Loader : BaseUnityPlugin
    {
        void Awake()
        {
            Harmony harmony = new Harmony("IceCarModaaa");
            harmony.PatchAll();
            GameObject ICM = new GameObject("IceCarModaaa");
            Object.DontDestroyOnLoad(ICM);
            ICM.AddComponent<Main>();
            ICM.AddComponent<TME>();
        }

    }
}
