/*
 * Trigger-volume component that sends a player out of the Backrooms when their collider enters it.
 * It plays that player's beam-out particle, waits three seconds, then asks the shared Backrooms
 * instance to move them out through a server RPC.
 */
using System.Collections.Generic;
using UnityEngine;
using GameNetcodeStuff;
using System.Collections;

namespace Backrooms
{
    public class Exit : MonoBehaviour
    {
        private void Start()
        {

        }
        private IEnumerator Teleport(ulong playerClientId)
        {
            StartOfRound.Instance.allPlayerScripts[playerClientId].beamOutParticle.Play();
            yield return new WaitForSeconds(3);
            Backrooms.Instance.TeleportOutOfBackroomsServerRpc(playerClientId);
        }

        private void OnTriggerEnter(Collider other)
        {
            PlayerControllerB player = other.gameObject.GetComponent<PlayerControllerB>(); //Set the playercontroller to whatever is in range
            if (player != null) //If the object is not empty
            {
                // Each entry starts its own coroutine, so entering again during the wait queues
                // another teleport request.
                StartCoroutine(Teleport(player.playerClientId));
            }
        }
    }
}
