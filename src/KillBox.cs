/*
 * Kills any player whose collider enters this object's required sphere trigger, leaving a body and
 * applying no force.
 */
using GameNetcodeStuff;
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class KillBox : MonoBehaviour
{

    void OnTriggerEnter(Collider other)
    {
        PlayerControllerB player = other.gameObject.GetComponent<PlayerControllerB>();
        if (player != null)
        {
            player.KillPlayer(Vector3.zero, spawnBody: true);
        }
    }
}
