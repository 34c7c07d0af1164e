// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): one process that is host or client,
// where an RPC is a plain call, so the host runs both sides.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public Action<ulong> OnClientConnectedCallback;
        public NetworkConfig NetworkConfig = new NetworkConfig();

        public bool StartHost()
        {
            Singleton = this;
            return IsServer = true;
        }

        public bool StartClient()
        {
            Singleton = this;
            IsServer = false;
            return true;
        }

        public void AddNetworkPrefab(GameObject prefab) => NetworkConfig.Prefabs.Prefabs.Add(new NetworkPrefab { Prefab = prefab });
    }

    public class NetworkConfig
    {
        public NetworkPrefabs Prefabs = new NetworkPrefabs();
    }

    public class NetworkPrefabs
    {
        public List<NetworkPrefab> Prefabs = new List<NetworkPrefab>();
    }

    public class NetworkPrefab
    {
        public GameObject Prefab;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager.IsServer;

        public virtual void OnNetworkSpawn() { }
    }

    public class NetworkObject : MonoBehaviour
    {
        /// <summary>
        /// This stub runs OnNetworkSpawn on a client as well. Netcode for GameObjects lets only the
        /// server spawn and throws otherwise.
        /// </summary>
        public void Spawn(bool destroyWithScene = false)
        {
            foreach (NetworkBehaviour behaviour in gameObject.components.OfType<NetworkBehaviour>().ToList())
                behaviour.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true) => Destroy(gameObject);
    }

    /// <summary>A value the host sets and every side reads; OnValueChanged hears each change.</summary>
    public class NetworkVariable<T>
    {
        T value;
        public Action<T, T> OnValueChanged;

        public T Value
        {
            get => value;
            // Any side may set the value in this stub. Netcode for GameObjects lets only the side
            // with write permission set it, which is the server by default.
            set
            {
                T previous = this.value;
                this.value = value;
                if (!EqualityComparer<T>.Default.Equals(previous, value))
                    OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }
}
