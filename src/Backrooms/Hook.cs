/*
 * Harmony patches that hook the Backrooms feature into the game. On player Start every player gets
 * a BackroomsHelper. On the server, the round manager spawns the Backrooms prefab, regenerates it
 * before a new level loads and cleans it up on early unload. Kill and damage calls are sometimes
 * intercepted so the player is sent to the Backrooms instead. Player notes are written at round
 * end. The menu registers the network prefabs that the spawn step needs.
 */
using GameNetcodeStuff;
using HarmonyLib;
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

namespace Backrooms
{
    public static class Hook
    {

        /// <summary>
        /// A Harmony prefix that returns false skips the original KillPlayer, and true lets it run.
        /// Dead players, players the game won't let die and players already marked as having been
        /// in the Backrooms all take the normal death path.
        /// </summary>
        [HarmonyPatch(typeof(KillLocalPlayer), "KillPlayer")]
        [HarmonyPrefix]
        private static bool BeforeKilling(PlayerControllerB playerWhoTriggered)
        {
            if (playerWhoTriggered.isPlayerDead || !playerWhoTriggered.AllowPlayerDeath())
                return true;
            if (playerWhoTriggered.GetComponent<BackroomsHelper>().HasBeenInTheBackrooms)
                return true;

            Debug.Log($"Killzone {Backrooms.Instance.SharedOdds.Value}");
            // Random.Range with int bounds yields 0 to 99, so with SharedOdds at 3 only rolls 0, 1
            // and 2 pass, a 3 in 100 chance.
            if (UnityEngine.Random.Range(0, 100) < Backrooms.Instance.SharedOdds.Value)
            {
                Backrooms.Instance.TeleportToBackroomsServerRpc((int)playerWhoTriggered.playerClientId);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same roll as BeforeKilling, but a successful roll cancels the whole DamagePlayer call,
        /// so the player takes no damage at all.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), "DamagePlayer")]
        [HarmonyPrefix]
        private static bool BeforeDamage(PlayerControllerB __instance)
        {
            if (__instance.isPlayerDead || !__instance.AllowPlayerDeath())
                return true;
            if (__instance.GetComponent<BackroomsHelper>().HasBeenInTheBackrooms)
                return true;

            Debug.Log($"Damage taken {Backrooms.Instance.SharedOdds.Value}");
            if (UnityEngine.Random.Range(0, 100) < Backrooms.Instance.SharedOdds.Value)
            {
                Backrooms.Instance.TeleportToBackroomsServerRpc((int)__instance.playerClientId);
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(PlayerControllerB), "Start")]
        [HarmonyPostfix]
        private static void AddComponents(PlayerControllerB __instance)
        {
            // The other patches call GetComponent<BackroomsHelper>() and use the result directly,
            // so they rely on this postfix having run for every player.
            __instance.gameObject.AddComponent<BackroomsHelper>();
        }

        [HarmonyPatch(typeof(RoundManager), "Start")]
        [HarmonyPostfix]
        private static void SpawnBackrooms(RoundManager __instance)
        {

            // Only the server instantiates and spawns the prefab, and clients receive it through
            // network spawning.
            if (!__instance.IsServer)
                return;
            Debug.Log("Spawning backrooms");
            GameObject obj = UnityEngine.Object.Instantiate(Loader.AssetBundle.LoadAsset<GameObject>("assets/backrooms/backrooms.prefab"), new Vector3(0, Backrooms.Offset, 0), Quaternion.identity);
            // Spawn(false) keeps the object from being destroyed with the scene, which is why
            // DeleteBackrooms has to clean it up explicitly.
            obj.GetComponent<NetworkObject>().Spawn(false);

        }
        [HarmonyPatch(typeof(RoundManager), "UnloadSceneObjectsEarly")]
        [HarmonyPostfix]
        public static void DeleteBackrooms(RoundManager __instance) // Remove garbages when we are unloading the scene
        {
            if (!__instance.IsServer)
                return;
            Backrooms.Instance.ServerClean();

        }

        [HarmonyPatch(typeof(RoundManager), "LoadNewLevel")]
        [HarmonyPrefix]
        public static void GenerateBackrooms(RoundManager __instance) // Update the backrooms dungeon when we change the planet
        {
            if (!__instance.IsServer)
                return;
            Backrooms.Instance.ServerGenerate();


        }
        [HarmonyPatch(typeof(StartOfRound), "WritePlayerNotes")]
        [HarmonyPostfix]
        public static void BackroomsPlayerNote(StartOfRound __instance)
        {
            for (int i = 0; i < __instance.gameStats.allPlayerStats.Length; i++)
            {
                // The same index i is used for allPlayerStats and allPlayerScripts, so both arrays
                // are read as parallel per-player slots.
                if (__instance.gameStats.allPlayerStats[i].isActivePlayer && __instance.allPlayerScripts[i].GetComponent<BackroomsHelper>().HasBeenInTheBackrooms)
                {
                    if (__instance.allPlayerScripts[i].isPlayerDead)
                        __instance.gameStats.allPlayerStats[i].playerNotes.Add("Should have been more careful in the Backrooms.");
                    else
                        __instance.gameStats.allPlayerStats[i].playerNotes.Add("Had a blast in the Backrooms.");
                }
            }
        }
        [HarmonyPatch(typeof(MenuManager), "Start")]
        [HarmonyPostfix]
        public static void NetworkManagerPatch(MenuManager __instance)
        {
            // If a prefab named "backrooms" is already registered, the method returns early, so
            // reopening the menu doesn't add the prefabs twice.
            if (NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Select(pref => pref.Prefab.name).Contains("backrooms"))
                return;

            Debug.Log("Load prefabs to Network Manager");
            // Both prefabs are added to the NetworkManager before any spawn happens.
            String[] assets = { "assets/backrooms/backrooms.prefab", "assets/backrooms/smile.prefab" };
            foreach (String asset in assets)
            {
                GameObject prefab = Loader.AssetBundle.LoadAsset<GameObject>(asset);
                NetworkManager.Singleton.AddNetworkPrefab(prefab);
            }
        }



    }
}
