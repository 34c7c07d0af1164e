// The start: does the host game's part around the plugin, on the stand-ins of stubs/, and plays
// one round. The settings come from BepInEx/config/Daldarex.Backrooms.cfg in the working folder.
using Backrooms;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;

// Positions print with one decimal through the stub Vector3's ToString, for example (0.0, 1.0,
// -10.0).
void Show(PlayerControllerB player) => Console.WriteLine($"  {player.name}: at {player.transform.position}, inside factory {player.isInsideFactory}, dead {player.isPlayerDead}, health {player.health}");

// The host starts first because NetworkBehaviour.IsServer reads NetworkManager.Singleton, and only
// StartHost or StartClient sets it.
new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();
// If a key is missing from the settings file, or the file itself is missing, Bind keeps the
// default value it was given.
new GameObject("BepInEx").AddComponent<Loader>();
Console.WriteLine($"Settings: teleportation odds {Loader.TeleportationOdds.Value}, smilers {Loader.NumberOfSmilers.Value}");

// The menu loads twice, each time followed by a frame, because Start runs only inside Frame.Run.
// The list printed next shows whether the second load registers the prefabs again.
for (int i = 0; i < 2; i++)
{
    new GameObject("MenuManager").AddComponent<MenuManager>();
    Frame.Run(0.1f);
}
Console.WriteLine("Network prefabs: " + string.Join(", ", NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Select(p => p.Prefab.name)));

StartOfRound round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
round.playerSpawnPositions = new[] { new GameObject("Ship spawn").transform };
round.playerSpawnPositions[0].position = new Vector3(0, 1, -10);
PlayerControllerB[] players = round.allPlayerScripts = new PlayerControllerB[4];
for (int i = 0; i < players.Length; i++)
{
    players[i] = new GameObject("Player " + i).AddComponent<PlayerControllerB>();
    players[i].playerClientId = (ulong)i;
    players[i].isPlayerControlled = true;
    players[i].transform.position = new Vector3(i, 1, -10);
}
// There is one stats entry per player, in the same order. The notes loop at the end relies on this
// when it indexes both arrays by i.
round.gameStats.allPlayerStats = players.Select(p => new PlayerStats { isActivePlayer = true }).ToArray();
new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = players[0];
RoundManager roundManager = new GameObject("RoundManager").AddComponent<RoundManager>();
// This frame runs Start on every new behaviour, including the round, the round manager and the
// players, before the level loads.
Frame.Run(0.1f);
Backrooms.Backrooms maze = Backrooms.Backrooms.Instance;
Console.WriteLine($"Maze spawned at {maze.transform.position}, shared odds {maze.SharedOdds.Value}");
roundManager.LoadNewLevel();
// Children are grouped by name with the clone suffix removed, so every floor(Clone) counts under
// floor.
Console.WriteLine("Maze pieces: " + string.Join(", ", maze.transform.Cast<Transform>().GroupBy(t => t.gameObject.name.Replace("(Clone)", "")).Select(g => $"{g.Count()} {g.Key}")));
Console.WriteLine($"  {maze.PossibleSpawnPoint.Count} spawn points");
Smiler[] smilers = Object.FindObjectsOfType<Smiler>();
foreach (Smiler smiler in smilers)
    Console.WriteLine($"  creature at {smiler.transform.position}");

Console.WriteLine("Player 1 steps into the kill zone; player 2 is hit for 30:");
// The kill zone calls KillPlayer directly. The 30 damage takes health from 100 to 70, which is
// above 0, so the stub's DamagePlayer does not call KillPlayer for player 2.
new GameObject("Kill zone").AddComponent<KillLocalPlayer>().KillPlayer(players[1]);
players[2].DamagePlayer(30);
Show(players[1]);
Show(players[2]);

// This list can be empty, which is why the length checks below are needed.
PlayerControllerB[] sent = players.Where(p => p.GetComponent<BackroomsHelper>().HasBeenInTheBackrooms).ToArray();
for (int frame = 1; frame <= 5; frame++)
{
    if (frame == 3 && sent.Length > 0)
    {
        Console.WriteLine($"{sent[0].name} walks up to a creature and faces it:");
        // The player stands 10 units along x from the first creature and looks at a point one unit
        // above it. The stub's line-of-sight check uses only distance and angle.
        sent[0].TeleportPlayer(smilers[0].transform.position + new Vector3(10, 0, 0));
        sent[0].transform.LookAt(smilers[0].transform.position + Vector3.up);
    }
    Frame.Run(1);
    Console.WriteLine($"Frame {frame}, 1 s:");
    foreach (Smiler smiler in smilers)
    {
        UnityEngine.AI.NavMeshAgent agent = smiler.GetComponent<UnityEngine.AI.NavMeshAgent>();
        Console.WriteLine($"  creature at {smiler.transform.position}, to {agent.destination}, speed {agent.speed}, facing {smiler.transform.forward}, sound {smiler.GetComponent<AudioSource>().isPlaying}, occluded {smiler.GetComponent<OccludeAudio>() != null}");
    }
    if (sent.Length > 0)
        Show(sent[0]);
}

if (sent.Length > 1)
{
    Console.WriteLine($"{sent[1].name} walks into the exit:");
    sent[1].TeleportPlayer(maze.transform.Cast<Transform>().First(t => t.GetComponent<Exit>() != null).position);
    // Four one-second frames, numbered 0 to 3, show the position before and after any delayed
    // return.
    for (int second = 0; second <= 3; second++)
    {
        Frame.Run(1);
        Console.WriteLine($"  {second} s after the entry, beam-out {sent[1].beamOutParticle.isPlaying}:");
        Show(sent[1]);
    }
}

// The stub's body is empty, so any notes printed below come from code hooked to this call.
round.WritePlayerNotes();
Console.WriteLine("Notes:");
for (int i = 0; i < players.Length; i++)
    Console.WriteLine($"  {players[i].name}: {string.Join(" ", round.gameStats.allPlayerStats[i].playerNotes)}");

// This stub body is empty as well. Object.Destroy in the stubs removes objects at once, so the
// counts printed next are final.
roundManager.UnloadSceneObjectsEarly();
Console.WriteLine($"After the unload: {maze.transform.Cast<Transform>().Count()} maze pieces, {Object.FindObjectsOfType<Smiler>().Length} creatures, sent: {string.Join(", ", players.Select(p => p.GetComponent<BackroomsHelper>().HasBeenInTheBackrooms))}");
