/*
 * Xunit tests run the plugin's jobs through the stubs, as the host would. The static constructor
 * writes a settings file and loads the plugin once for the whole class. Each test's constructor
 * destroys every scene object, clears Maze.Instance and starts a fresh host. Most tests call Round
 * to build four players, run one frame so their Start methods run, and load the level. Helpers
 * then hurt, aim or teleport players, and Frame.Run moves time forward so coroutines, agents and
 * trigger checks advance. Frame's pending coroutines and trigger pairs, the scene list and
 * NetworkManager.Singleton are static, so each test depends on that constructor reset.
 */
using Backrooms;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Maze = Backrooms.Backrooms;
using Object = UnityEngine.Object;

/// <summary>The plugin's jobs, run as the host runs them. The plugin is loaded once, with odds 100
/// and 2 creatures; each test starts from an empty scene with a host.</summary>
public class JobTests
{
    /// <summary>
    /// The file must exist before Loader is added, since its settings are bound from it. Bind
    /// converts "100" with the invariant culture, so the odds become 100f.
    /// </summary>
    static JobTests()
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText("BepInEx/config/Daldarex.Backrooms.cfg", "[General]\nTeleportation odds = 100\nNumber of smilers = 2\n");
        new GameObject("BepInEx").AddComponent<Loader>();
    }

    readonly NetworkManager network;
    PlayerControllerB[] players;

    public JobTests()
    {
        // FindObjectsOfType returns an array, so destroying objects during the loop does not
        // change the set being looped over. Every object has a Transform, so the scene ends up
        // empty.
        foreach (Transform transform in Object.FindObjectsOfType<Transform>())
            Object.Destroy(transform.gameObject);
        // The field is static and would otherwise still point at the previous test's destroyed
        // maze.
        Maze.Instance = null;
        network = new GameObject().AddComponent<NetworkManager>();
        // Some tests later switch this same manager to client with StartClient.
        network.StartHost();
    }

    /// <summary>Four players at the origin, the round started for a frame, and the level loaded.</summary>
    RoundManager Round(bool loadLevel = true)
    {
        StartOfRound round = new GameObject().AddComponent<StartOfRound>();
        round.playerSpawnPositions = new[] { new GameObject().transform };
        // (0, 1, -10) is the point the exit test expects a returning player to reach.
        round.playerSpawnPositions[0].position = new Vector3(0, 1, -10);
        players = round.allPlayerScripts = new PlayerControllerB[4];
        for (int i = 0; i < players.Length; i++)
        {
            players[i] = new GameObject().AddComponent<PlayerControllerB>();
            players[i].playerClientId = (ulong)i;
            // Players keep the default position, the origin. The usual-way test checks that nobody
            // moved from there.
            players[i].isPlayerControlled = true;
        }
        round.gameStats.allPlayerStats = players.Select(p => new PlayerStats { isActivePlayer = true }).ToArray();
        new GameObject().AddComponent<GameNetworkManager>().localPlayerController = players[0];
        RoundManager manager = new GameObject().AddComponent<RoundManager>();
        // A 0.1 s frame runs Start on the round, the round manager and the players before
        // LoadNewLevel.
        Frame.Run(0.1f);
        if (loadLevel)
            manager.LoadNewLevel();
        return manager;
    }

    static bool Sent(PlayerControllerB player) => player.GetComponent<BackroomsHelper>().HasBeenInTheBackrooms;

    /// <summary>
    /// Both paths are lethal from full health: 100 - 100 = 0, so the stub's DamagePlayer calls
    /// KillPlayer.
    /// </summary>
    static void Hurt(PlayerControllerB player, bool killZone)
    {
        if (killZone)
            new GameObject().AddComponent<KillLocalPlayer>().KillPlayer(player);
        else
            player.DamagePlayer(100);
    }

    static void AssertOnSpawnPoint(Vector3 position)
    {
        // Spawn points are stored as (x, z) pairs, and the height must equal Maze.Offset.
        Assert.Contains(new Vector2(position.x, position.z), Maze.Instance.PossibleSpawnPoint);
        Assert.Equal(Maze.Offset, position.y);
    }

    static void Face(PlayerControllerB player, Smiler smiler, float distance)
    {
        // For example, a distance of 10 places the player at the creature's position plus (10, 0,
        // 0), facing a point one unit above it.
        player.TeleportPlayer(smiler.transform.position + new Vector3(distance, 0, 0));
        player.transform.LookAt(smiler.transform.position + Vector3.up);
    }

    [Fact]
    public void PluginLoadReadsSettingsAndBundleAndPatches()
    {
        Assert.Equal(100f, Loader.TeleportationOdds.Value);
        Assert.Equal(2, Loader.NumberOfSmilers.Value);
        // LoadAsset uses the full path as the key, and an unknown name gives null.
        Assert.NotNull(Loader.AssetBundle.LoadAsset<GameObject>("assets/backrooms/smile.prefab"));
        Round();
        Hurt(players[1], killZone: true);
        Assert.False(players[1].isPlayerDead);
        Assert.True(Sent(players[1]));
    }

    [Fact]
    public void MenuRegistersBothPrefabsOnce()
    {
        for (int i = 0; i < 2; i++)
        {
            new GameObject().AddComponent<MenuManager>();
            Frame.Run(0.1f);
        }
        // Names come from the bundle paths without folder or extension, so
        // assets/backrooms/smile.prefab becomes smile. Exactly two names mean the second menu
        // Start added nothing.
        Assert.Equal(new[] { "backrooms", "smile" }, network.NetworkConfig.Prefabs.Prefabs.Select(p => p.Prefab.name));
    }

    [Fact]
    public void RoundStartSpawnsTheMazeWithTheSharedOdds()
    {
        // Without the level load, this checks only what the round's first frame produces.
        Round(loadLevel: false);
        Maze maze = Assert.Single(Object.FindObjectsOfType<Maze>());
        Assert.Same(maze, Maze.Instance);
        Assert.Equal(new Vector3(0, Maze.Offset, 0), maze.transform.position);
        Assert.Equal(100f, maze.SharedOdds.Value);
    }

    [Fact]
    public void MazeOnAClientLogsTheSharedOddsAndTheirChanges()
    {
        // IsServer becomes false for every NetworkBehaviour, since they all read it through
        // Singleton.
        network.StartClient();
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // The console is captured so Debug.Log and LogInfo output can be searched. It is restored
        // before asserting, so a failure does not leave output redirected.
        Console.SetOut(log);
        GameObject maze = Object.Instantiate(Loader.AssetBundle.LoadAsset<GameObject>("assets/backrooms/backrooms.prefab"), Vector3.zero, Quaternion.identity);
        maze.GetComponent<NetworkObject>().Spawn();
        // The value changes from 0 to 7, so OnValueChanged fires with (0, 7). Setting 0 again
        // would not fire it.
        maze.GetComponent<Maze>().SharedOdds.Value = 7;
        Console.SetOut(console);
        Assert.Contains("NetworkVariable is 0 when spawned.", log.ToString());
        Assert.Contains("Previous: 0 | Current: 7", log.ToString());
    }

    [Fact]
    public void ClientSpawnsGeneratesMovesAndCleansNothing()
    {
        Round();
        // The count is taken as host. The same count after the client's load and unload shows that
        // neither added nor removed pieces.
        int pieces = Maze.Instance.transform.Cast<Transform>().Count();
        network.StartClient();
        RoundManager client = new GameObject().AddComponent<RoundManager>();
        Frame.Run(1);
        client.LoadNewLevel();
        client.UnloadSceneObjectsEarly();
        Assert.Single(Object.FindObjectsOfType<Maze>());
        Assert.Equal(pieces, Maze.Instance.transform.Cast<Transform>().Count());
        // hasPath is true from SetDestination until Move arrives. False on every agent means none
        // is heading anywhere.
        Assert.All(Object.FindObjectsOfType<NavMeshAgent>(), agent => Assert.False(agent.hasPath));
    }

    [Fact]
    public void LevelLoadLaysTheMazeByItsRules()
    {
        Round();
        Maze maze = Maze.Instance;
        // Copies are matched by the "(Clone)" suffix that Instantiate appends.
        Vector3[] At(string piece) => maze.transform.Cast<Transform>().Where(t => t.gameObject.name == piece + "(Clone)").Select(t => t.position).ToArray();
        Assert.Equal(900, At("floor").Length);
        Assert.NotEmpty(At("ceiling"));
        Assert.NotEmpty(At("lightlessceiling"));
        // Each of the 900 cells has exactly one ceiling, lit or lightless, and both kinds occur.
        Assert.Equal(900, At("ceiling").Length + At("lightlessceiling").Length);
        Assert.Equal(new Vector3(87, Maze.Offset, 0), Assert.Single(At("room")));
        Assert.DoesNotContain(new Vector3(87, Maze.Offset, 0), At("wall"));
        Assert.DoesNotContain(new Vector3(-3, Maze.Offset, 0), At("wall"));
        Assert.DoesNotContain(new Vector3(0, Maze.Offset, -3), At("wall"));
        Assert.DoesNotContain(new Vector3(0, Maze.Offset, 0), At("pillar"));
        Assert.DoesNotContain(new Vector2(0, 0), maze.PossibleSpawnPoint);
        // Every spawn point lies on multiples of 6 on both axes.
        Assert.All(maze.PossibleSpawnPoint, p => Assert.True(p.x % 6 == 0 && p.y % 6 == 0));
        Smiler[] smilers = Object.FindObjectsOfType<Smiler>();
        Assert.Equal(2, smilers.Length);
        Assert.All(smilers, s => AssertOnSpawnPoint(s.transform.position));

        // Each call cleans the maze, regenerates it from the seed and lists every non-creature
        // piece with its position, followed by the spawn points. Two runs with seed 5 must match.
        string Layout(int seed)
        {
            maze.ServerClean();
            maze.GenerateClientRpc(seed);
            return string.Join(" ", maze.transform.Cast<Transform>().Where(t => t.GetComponent<Smiler>() == null).Select(t => t.gameObject.name + t.position))
                + string.Join(" ", maze.PossibleSpawnPoint.Select(p => p.x + "," + p.y));
        }
        Assert.Equal(Layout(5), Layout(5));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void KillZoneOrHitSendsToTheMaze(bool killZone)
    {
        Round();
        Hurt(players[1], killZone);
        AssertOnSpawnPoint(players[1].transform.position);
        Assert.True(players[1].isInsideFactory);
        Assert.False(players[1].isPlayerDead);
        // In the hit case, a health of 100 shows that the 100 damage did not stick.
        Assert.Equal(100, players[1].health);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void KillZoneOrHitGoesTheUsualWay(bool killZone)
    {
        Round();
        // The odds are 0 only while player 0 is hurt. Players 1 to 3 are each excluded another
        // way: already sent, already dead, or death not allowed.
        Maze.Instance.SharedOdds.Value = 0;
        Hurt(players[0], killZone);
        Maze.Instance.SharedOdds.Value = 100;
        players[1].GetComponent<BackroomsHelper>().HasBeenInTheBackrooms = true;
        players[2].isPlayerDead = true;
        players[3].deathAllowed = false;
        foreach (PlayerControllerB player in players.Skip(1))
            Hurt(player, killZone);
        // Player 3 still ends up dead because the stub's KillPlayer ignores deathAllowed.
        Assert.All(players, p => Assert.True(p.isPlayerDead));
        // Everyone is still at the origin, so no one was moved into the maze.
        Assert.All(players, p => Assert.Equal(Vector3.zero, p.transform.position));
    }

    [Fact]
    public void ExitSendsThePlayerBackAfterTheBeamOut()
    {
        Round();
        PlayerControllerB player = players[1];
        // RPCs are plain calls here, so the server-side teleport runs at once for index 1.
        Maze.Instance.TeleportToBackroomsServerRpc(1);
        Vector3 room = Maze.Instance.transform.Cast<Transform>().Single(t => t.GetComponent<Exit>() != null).position;
        player.TeleportPlayer(room);
        // A second collider with no player on it enters the room's trigger in the same frame as
        // the player.
        new GameObject().AddComponent<Collider>().transform.position = room;
        // After three one-second frames the player is expected to still be in the room with the
        // beam-out playing. The fourth frame should bring the player back to the ship spawn,
        // outside the factory.
        for (int i = 0; i < 3; i++)
            Frame.Run(1);
        Assert.Equal(room, player.transform.position);
        Assert.True(player.isInsideFactory);
        Assert.True(player.beamOutParticle.isPlaying);
        Frame.Run(1);
        Assert.Equal(new Vector3(0, 1, -10), player.transform.position);
        Assert.False(player.isInsideFactory);
    }

    [Fact]
    public void ServerRpcsIgnoreAnIndexOutsideThePlayers()
    {
        Round();
        // -1 and 4 fall outside the indices 0 to 3 of the four players. These calls must neither
        // throw nor mark anyone as sent.
        Maze.Instance.TeleportToBackroomsServerRpc(-1);
        Maze.Instance.TeleportToBackroomsServerRpc(4);
        Maze.Instance.TeleportOutOfBackroomsServerRpc(4);
        Assert.All(players, p => Assert.False(Sent(p)));
    }

    [Fact]
    public void CreatureWandersToSpawnPoints()
    {
        Round();
        // After one second, each creature is expected to be wandering at speed 2 toward a spawn
        // point.
        Frame.Run(1);
        Assert.All(Object.FindObjectsOfType<NavMeshAgent>(), agent =>
        {
            AssertOnSpawnPoint(agent.destination);
            Assert.Equal(2, agent.speed);
        });
    }

    [Fact]
    public void CreatureChasesWhoSeesItKillsAndDropsTheDead()
    {
        Round();
        Smiler smiler = Object.FindObjectsOfType<Smiler>()[0];
        NavMeshAgent agent = smiler.GetComponent<NavMeshAgent>();
        Face(players[1], smiler, 10);
        // Seen from 10 units away, the creature is expected to chase at speed 7 toward the
        // player's position. One second later the player is dead, and the next second it returns
        // to speed 2.
        Frame.Run(1);
        Assert.Equal(7, agent.speed);
        Assert.Equal(players[1].transform.position, agent.destination);
        Frame.Run(1);
        Assert.True(players[1].isPlayerDead);
        Frame.Run(1);
        Assert.Equal(2, agent.speed);
    }

    [Fact]
    public void CreatureSeesALitFlashlightFromAfar()
    {
        Round();
        Smiler smiler = Object.FindObjectsOfType<Smiler>()[0];
        NavMeshAgent agent = smiler.GetComponent<NavMeshAgent>();
        players[1].currentlyHeldObjectServer = new GameObject().AddComponent<FlashlightItem>();
        players[1].pocketedFlashlight = new GameObject().AddComponent<FlashlightItem>();
        // At 50 units the unlit flashlights draw nothing. Once the pocketed one is in use, the
        // creature chases.
        Face(players[1], smiler, 50);
        Frame.Run(0.1f);
        Assert.Equal(2, agent.speed);
        players[1].pocketedFlashlight.isBeingUsed = true;
        Frame.Run(0.1f);
        Assert.Equal(7, agent.speed);
        Assert.Equal(players[1].transform.position, agent.destination);
    }

    [Fact]
    public void CreatureFacesTheLocalPlayerAndPlaysItsSound()
    {
        Round();
        Frame.Run(0.1f);
        Smiler smiler = Object.FindObjectsOfType<Smiler>()[0];
        // The creature is expected to face the local player's position plus one unit up, within 1
        // degree.
        Assert.True(Vector3.Angle(smiler.transform.forward, players[0].transform.position + Vector3.up - smiler.transform.position) < 1);
        Assert.True(smiler.GetComponent<AudioSource>().isPlaying);
        Assert.NotNull(smiler.GetComponent<OccludeAudio>());
    }

    [Fact]
    public void NotesTellWhoWentToTheMaze()
    {
        Round();
        // Players 0, 1 and 3 are sent, player 0 dies and player 3 is marked inactive. Only the two
        // active sent players get notes, and the dead player's note differs from the living one's.
        foreach (int player in new[] { 0, 1, 3 })
            Maze.Instance.TeleportToBackroomsServerRpc(player);
        players[0].KillPlayer(Vector3.zero);
        PlayerStats[] stats = StartOfRound.Instance.gameStats.allPlayerStats;
        stats[3].isActivePlayer = false;
        StartOfRound.Instance.WritePlayerNotes();
        Assert.Equal(new[] { "Should have been more careful in the Backrooms." }, stats[0].playerNotes);
        Assert.Equal(new[] { "Had a blast in the Backrooms." }, stats[1].playerNotes);
        Assert.Empty(stats[2].playerNotes);
        Assert.Empty(stats[3].playerNotes);
    }

    [Fact]
    public void UnloadEmptiesTheMazeAndLetsPlayersGoAgain()
    {
        RoundManager manager = Round();
        Hurt(players[1], killZone: true);
        manager.UnloadSceneObjectsEarly();
        Assert.Empty(Object.FindObjectsOfType<Smiler>());
        // Unloading must leave no creatures, no maze children and no one listed in
        // playerInBackrooms, and must clear the sent flag.
        Assert.Empty(Maze.Instance.transform);
        Assert.Empty(Maze.Instance.playerInBackrooms);
        Assert.False(Sent(players[1]));
        manager.LoadNewLevel();
        // After a reload, the same player can be sent again and survives.
        Hurt(players[1], killZone: true);
        Assert.True(Sent(players[1]));
        Assert.False(players[1].isPlayerDead);
    }
}
