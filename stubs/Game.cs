// Stand-in for the host game's classes that the plugin patches and reads: plain fields, and the
// patched methods under the names the hooks give. The game's own logic is not rebuilt.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public ulong playerClientId;
        public bool isPlayerControlled;
        public bool isPlayerDead;
        public bool isInsideFactory;
        public bool deathAllowed = true;
        public int health = 100;
        public ParticleSystem beamOutParticle;
        public GrabbableObject currentlyHeldObjectServer;
        public GrabbableObject pocketedFlashlight;

        void Awake()
        {
            beamOutParticle = gameObject.AddComponent<ParticleSystem>();
            gameObject.AddComponent<Collider>();
        }

        void Start() { }

        public bool AllowPlayerDeath() => deathAllowed;

        public void TeleportPlayer(Vector3 pos) => transform.position = pos;

        public void ResetFallGravity() { }

        /// <summary>Lowers health and kills at 0.</summary>
        public void DamagePlayer(int damageNumber)
        {
            health -= damageNumber;
            if (health <= 0)
                KillPlayer(Vector3.zero);
        }

        public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true) => isPlayerDead = true;

        /// <summary>Within range and within width degrees of the player's facing; no walls.</summary>
        public bool HasLineOfSightToPosition(Vector3 pos, float width, int range) =>
            Vector3.Distance(transform.position, pos) < range && Vector3.Angle(transform.forward, pos - transform.position) < width;
    }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public PlayerControllerB[] allPlayerScripts;
    public Transform[] playerSpawnPositions;
    public EndOfGameStats gameStats = new EndOfGameStats();

    void Awake() => Instance = this;

    public void WritePlayerNotes() { }
}

public class EndOfGameStats
{
    public PlayerStats[] allPlayerStats;
}

public class PlayerStats
{
    public bool isActivePlayer;
    public List<string> playerNotes = new List<string>();
}

public class RoundManager : NetworkBehaviour
{
    void Start() { }

    public void LoadNewLevel() { }

    public void UnloadSceneObjectsEarly() { }
}

public class KillLocalPlayer : MonoBehaviour
{
    public void KillPlayer(PlayerControllerB playerWhoTriggered) => playerWhoTriggered.KillPlayer(Vector3.zero);
}

public class MenuManager : MonoBehaviour
{
    void Start() { }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    void Awake() => Instance = this;
}

public class GrabbableObject : MonoBehaviour
{
    public bool isBeingUsed;
}

public class FlashlightItem : GrabbableObject { }

public class OccludeAudio : MonoBehaviour { }
