using UnityEngine;

public class LookAtPlayer : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Aims one unit above the local player's position every frame. This requires
        // localPlayerController to be set.
        gameObject.transform.LookAt(GameNetworkManager.Instance.localPlayerController.transform.position + Vector3.up);
    }
}
