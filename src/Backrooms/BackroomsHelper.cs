using UnityEngine;

namespace Backrooms
{
    /// <summary>
    /// Set when a player is sent in and cleared for all players by CleanBackroomsClientRpc.
    /// </summary>
    public class BackroomsHelper : MonoBehaviour
    {
        public bool HasBeenInTheBackrooms = false;

        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
