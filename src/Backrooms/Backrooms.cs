/*
 * Builds a seeded grid maze far below the map and moves players into and out of it over netcode.
 * The server picks a seed in ServerGenerate, and every client rebuilds the same layout from it in
 * GenerateClientRpc, which also fills PossibleSpawnPoint. After that, the server bakes the nav
 * mesh and spawns Smilers on those cells. The teleport RPCs read PossibleSpawnPoint, so generation
 * has to run before any player is sent in. ServerClean despawns Smilers and has clients destroy
 * every generated child and clear each player's BackroomsHelper flag.
 */
using DunGen.Graph;
using GameNetcodeStuff;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Random = System.Random;

namespace Backrooms
{
    public class Backrooms : NetworkBehaviour
    {
        /// <summary>
        /// Grid size in 6-unit cells; 30 gives indices -15 to 14 on each axis, so cell centres span
        /// world coordinates -90 to 84.
        /// </summary>
        int Width = 30;
        int Height = 30;
        
        /// <summary>
        /// Set in Start by the first instance to start; later instances leave it unchanged.
        /// </summary>
        public static Backrooms Instance;

        public GameObject Floor;
        public GameObject Wall;
        public GameObject Ceiling;
        public GameObject LightlessCeiling;
        public GameObject Pillar;
        
        public GameObject Room;


        /// <summary>
        /// Cell centres (x, z) left open by the inner maze pass, filled during GenerateClientRpc;
        /// teleports and Smiler spawns index into it, which throws if it is empty.
        /// </summary>
        public List<Vector2> PossibleSpawnPoint;
        /// <summary>
        /// Filled only on the server when a player is teleported in, and cleared on regeneration
        /// and cleanup.
        /// </summary>
        public List<PlayerControllerB> playerInBackrooms;


        /// <summary>
        /// Only the server assigns this, so on clients it stays 0 and the spawn check below
        /// compares against 0.
        /// </summary>
        float initialValue = 0;
        public DungeonFlow Flow;
        public GameObject Child;
        /// <summary>
        /// World Y of the generated floor; ceiling tiles sit 5 units above it.
        /// </summary>
        public static float Offset = -500;
        public NetworkVariable<float> SharedOdds = new NetworkVariable<float>();

        public override void OnNetworkSpawn()
        {
            // Server has to initialize NetworkVariables because the NetworkManager requires
            // that they are initialized to properly determine the type of data handled.
            //
            // We initialize this NetworkVariable during OnNetworkSpawn as by default,
            // all NetworkVariables are set to be readable/writable once the NetworkObject
            // has been spawned.
            if (IsServer)
            {
                // Read from the loader's config value and published to clients through SharedOdds.
                initialValue = Loader.TeleportationOdds.Value;
                SharedOdds.Value = initialValue;
                // Subscribed once; the handler unsubscribes on the first client connection, so it
                // runs only that one time.
                NetworkManager.OnClientConnectedCallback += NetworkManager_OnClientConnectedCallback;
            }
            else
            {
                if (SharedOdds.Value != initialValue)
                {
                    Debug.LogWarning($"NetworkVariable was {SharedOdds.Value} upon being spawned" +
                        $" when it should have been {initialValue}");
                }
                else
                {
                    Debug.Log($"NetworkVariable is {SharedOdds.Value} when spawned.");
                }

                // Client will setup a callback to track when its approximately locally synchronized NetworkVariables
                // have changed.
                SharedOdds.OnValueChanged += OnSharedOddsChanged;
            }
        }

        /// <summary>
        /// Callback when a new client is connected.
        /// </summary>
        private void NetworkManager_OnClientConnectedCallback(ulong obj)
        {
            StopTrackingClientConnections();
        }

        /// <summary>
        /// Callback when the shared odds NetworkVariable has changed locally.
        /// </summary>
        private void OnSharedOddsChanged(float previous, float current)
        {
            Debug.Log($"Detected NetworkVariable Change: Previous: {previous} | Current: {current}");
        }

        private void StopTrackingClientConnections()
        {
            NetworkManager.OnClientConnectedCallback -= NetworkManager_OnClientConnectedCallback;
        }

        private void Awake()
        {
            PossibleSpawnPoint = new List<Vector2>();
            playerInBackrooms = new List<PlayerControllerB>();
        }

        private void Start()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        IEnumerator Teleport()
        {
            yield return new WaitForSeconds(10);
            for (int i = 0; i < StartOfRound.Instance.allPlayerScripts.Length; i++)
            {
                if (StartOfRound.Instance.allPlayerScripts[i].isPlayerControlled)
                {
                    TeleportToBackroomsClientRpc(i);
                }
            }
        }

        public void ServerGenerate()
        {
            // Only the seed crosses the network; each client derives the whole layout from it, so
            // all machines build the same maze.
            int seed = UnityEngine.Random.Range(0, 1000000);
            GenerateClientRpc(seed);
        }

        public void ServerClean()
        {
            foreach (Smiler smiler in FindObjectsOfType<Smiler>())
            {
                smiler.GetComponent<NetworkObject>().Despawn();
            }
            playerInBackrooms.Clear();
            // Smilers are despawned through netcode on the server before clients destroy the
            // remaining generated children and reset every player's flag.
            CleanBackroomsClientRpc();
        }

        [ClientRpc]
        public void CleanBackroomsClientRpc()
        {
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                player.GetComponent<BackroomsHelper>().HasBeenInTheBackrooms = false;
            }
        }

        [ServerRpc(RequireOwnership = false)]
        public void TeleportToBackroomsServerRpc(int client)
        {
            // Any client may call this without owning the object, so indices outside
            // allPlayerScripts are dropped here.
            if (client < 0 || client >= StartOfRound.Instance.allPlayerScripts.Length)
            {
                return;
            }
            TeleportToBackroomsClientRpc(client);
        }


        [ClientRpc]
        public void TeleportToBackroomsClientRpc(int client)
        {
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[client];
            // Seeding Unity's generator with the player index makes every client pick the same
            // spawn cell for that player, given the same PossibleSpawnPoint list.
            UnityEngine.Random.InitState(client);
            Vector2 position = PossibleSpawnPoint[UnityEngine.Random.Range(0, PossibleSpawnPoint.Count)];
            player.TeleportPlayer(new Vector3(position.x, Offset, position.y));
            // Flags the player as inside while in the maze; TeleportOutOfBackroomsClientRpc clears
            // it again.
            player.isInsideFactory = true;
            player.ResetFallGravity();
            player.GetComponent<BackroomsHelper>().HasBeenInTheBackrooms = true;
            if (IsServer)
            {
                playerInBackrooms.Add(player);
            }
        }

        [ClientRpc]
        public void TeleportOutOfBackroomsClientRpc(int client)
        {
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[client];
            // Returns the player to the first ship spawn position.
            player.TeleportPlayer(StartOfRound.Instance.playerSpawnPositions[0].position);
            player.isInsideFactory = false;
        }


        [ClientRpc]
        public void GenerateClientRpc(int seed)
        {
            // Both lists are cleared first so a repeated generation does not mix stale cells with
            // the new layout.
            PossibleSpawnPoint.Clear();
            playerInBackrooms.Clear();
            // System.Random with the shared seed yields the same sequence on every client only
            // while the Next calls below stay in the same order and count.
            Random fixedRandom = new Random(seed);

            Debug.Log("Generate floor and ceiling");
            for (int x = -Width / 2; x < Width / 2; x++)
                for (int z = -Height / 2; z < Height / 2; z++)
                {
                    Instantiate(Floor, new Vector3(x * 6, Offset, z * 6), Quaternion.Euler(-90, 0, 0), transform);
                    // About 85 of every 100 ceiling tiles are the unlit variant.
                    if (fixedRandom.Next(100) < 85)
                        Instantiate(LightlessCeiling, new Vector3(x * 6, Offset + 5, z * 6), Quaternion.Euler(-90, 0, 0), transform);
                    else
                        Instantiate(Ceiling, new Vector3(x * 6, Offset + 5, z * 6), Quaternion.Euler(-90, 0, 0), transform);
                }

            Debug.Log("Generate walls");
            for (int x = -Width / 2; x < Width / 2; x++)
            {
                // Outer walls sit half a cell outside the grid: -15 * 6 - 3 = -93 on the west edge
                // and 15 * 6 - 3 = 87 on the east edge.
                Instantiate(Wall, new Vector3(-Width / 2 * 6 - 3, Offset, x * 6), Quaternion.Euler(-90, 0, 0), transform);
                // At row 0 the east wall segment is replaced by the Room prefab, rotated 90
                // degrees about Y.
                if (x != 0)
                    Instantiate(Wall, new Vector3(Width / 2 * 6 - 3, Offset, x * 6), Quaternion.Euler(-90, 0, 0), transform);
                else
                {
                    Debug.Log("Generate room");
                    Instantiate(Room, new Vector3(Width / 2 * 6 - 3, Offset, x * 6), Quaternion.Euler(0, 90, 0), transform);
                }
            }

            Debug.Log("Generate walls 2");
            for (int z = -Width / 2; z < Width / 2; z++)
            {
                Instantiate(Wall, new Vector3(z * 6, Offset, -Height / 2 * 6 - 3), Quaternion.Euler(-90, 90, 0), transform);
                Instantiate(Wall, new Vector3(z * 6, Offset, Height / 2 * 6 - 3), Quaternion.Euler(-90, 90, 0), transform);
            }

            Debug.Log("Generate inside 2");
            for (int x = -Width / 2; x < Width / 2; x++)
            {
                for (int z = -Height / 2; z < Height / 2; z++)
                {
                    // The centre cell (0, 0) gets no wall or pillar and is not added as a spawn
                    // point.
                    if (x != 0 || z != 0)
                    {
                        // Roll 0-19: 0-14 places one wall (75%), split evenly between the cell's
                        // west and south edge; 16 places a pillar; 15, 17, 18 or 19 leave the cell
                        // open as a spawn point.
                        int type = fixedRandom.Next(20);
                        if (type < 15)
                        {
                            if (fixedRandom.Next(10) < 5)
                                Instantiate(Wall, new Vector3(x * 6 - 3, Offset, z * 6), Quaternion.Euler(-90, 0, 0), transform);
                            else
                                Instantiate(Wall, new Vector3(x * 6, Offset, z * 6 - 3), Quaternion.Euler(-90, 90, 0), transform);
                        }
                        else if (type == 16)
                        {
                            Instantiate(Pillar, new Vector3(x * 6, Offset, z * 6), Quaternion.Euler(-90, 0, 0), transform);
                        }
                        else
                        {
                            PossibleSpawnPoint.Add(new Vector2(x * 6, z * 6));
                        }
                    }
                }
            }

            // Nav mesh baking and Smiler spawning run only on the server; spawned Smilers reach
            // clients through netcode.
            if (IsServer)
            {
                GetComponent<Unity.AI.Navigation.NavMeshSurface>().BuildNavMesh();


                GameObject SmilerObject = Loader.AssetBundle.LoadAsset<GameObject>("assets/backrooms/smile.prefab");
                for (int i = 0; i < Loader.NumberOfSmilers.Value; i++)
                {
                    // Smiler cells come from UnityEngine.Random rather than the shared seed, and
                    // several Smilers may land on the same cell.
                    Vector2 position = PossibleSpawnPoint[UnityEngine.Random.Range(0, PossibleSpawnPoint.Count)];
                    GameObject smilerGameObject = Instantiate(SmilerObject, new Vector3(position.x, Offset, position.y), Quaternion.identity, transform);
                    smilerGameObject.GetComponent<NetworkObject>().Spawn();
                }
            }
        }

        [ServerRpc(RequireOwnership = false)]
        public void TeleportOutOfBackroomsServerRpc(ulong clientId)
        {
            // clientId is used directly as a player index and is bounded against allPlayerScripts
            // before the cast to int.
            if (clientId >= (ulong)StartOfRound.Instance.allPlayerScripts.Length)
            {
                return;
            }
            TeleportOutOfBackroomsClientRpc((int)clientId);
        }
    }
}
