using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
namespace Backrooms
{
    /// <summary>
    /// Adds occlusion to the object's audio source and starts playing it.
    /// </summary>
    public class SoundPatch : MonoBehaviour
    {
        private void Start()
        {
            gameObject.AddComponent<OccludeAudio>();
            GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// Maze creature: wanders between spawn points and chases a player it sees; only the server
    /// moves it.
    /// </summary>
    public class Smiler : NetworkBehaviour
    {
        private NavMeshAgent NavMeshAgent;
        private PlayerControllerB Target;

        // Start is called before the first frame update
        void Start()
        {
            NavMeshAgent = GetComponent<NavMeshAgent>();

        }

        // Update is called once per frame
        void Update()
        {
            if (!IsServer)//Don't run on clients
                return;

            // A dead target is dropped and the creature slows back to its wandering speed of 2.
            if (Target != null && Target.isPlayerDead)
            {
                Target = null;
                NavMeshAgent.speed = 2;
            }


            if (!NavMeshAgent.pathPending && NavMeshAgent.remainingDistance <= NavMeshAgent.stoppingDistance) // If pathPending is not false, that means that the enemyAI is still calculating its path.
                                                                                                              // If remainingDistance <= stoppingDistance then we are near our destination.
            {

                // A new destination is picked only once the agent has stopped or has no path, so a
                // walk already under way is not replaced each frame.
                if (!NavMeshAgent.hasPath || NavMeshAgent.velocity.sqrMagnitude == 0f) // If we don't have a path or the velocity of our NavMeshAgent is 0 (he is not moving).
                {
                    if (Target != null)
                        NavMeshAgent.SetDestination(Target.transform.position);
                    else
                    {
                        // Assumes PossibleSpawnPoint is not empty; an empty list gives an index of
                        // 0 on a list with no items.
                        Vector2 position = Backrooms.Instance.PossibleSpawnPoint[UnityEngine.Random.Range(0, Backrooms.Instance.PossibleSpawnPoint.Count)];
                        NavMeshAgent.SetDestination(new Vector3(position.x, Backrooms.Offset, position.y)); // Get new random destination if we don't have a target
                    }

                }
            }

            for (int i = 0; i < StartOfRound.Instance.allPlayerScripts.Length; i++)
            {
                PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[i];
                if (player.isPlayerControlled && !player.isPlayerDead)
                {
                    // Seen within 15 units at a 45 degree cone: chase at speed 7 and stop
                    // scanning, so the first player found in array order wins.
                    if (player.HasLineOfSightToPosition(transform.position + Vector3.up, 45, 15))
                    {
                        Target = player;
                        NavMeshAgent.SetDestination(player.transform.position);
                        NavMeshAgent.speed = 7;
                        return;
                    }
                    // A lit flashlight, held or pocketed, lets the creature be noticed from up to
                    // 100 units away.
                    bool flashActive = false;
                    if (player.currentlyHeldObjectServer != null && player.currentlyHeldObjectServer.GetType() == typeof(FlashlightItem) && player.currentlyHeldObjectServer.isBeingUsed)
                        flashActive = true;
                    if (player.pocketedFlashlight != null && player.pocketedFlashlight.GetType() == typeof(FlashlightItem) && player.pocketedFlashlight.isBeingUsed)
                        flashActive = true;
                    if (flashActive && player.HasLineOfSightToPosition(transform.position + Vector3.up, 45, 100))
                    {
                        Target = player;
                        NavMeshAgent.SetDestination(player.transform.position);
                        // No return here, so a later player in the loop can still take over the
                        // target in the same frame.
                        NavMeshAgent.speed = 7;
                    }

                }
            }
        }


    }
}
