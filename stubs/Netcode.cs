// Stand-in for Netcode for GameObjects and Unity Transport: this process is the host (server and client 0), a server
// RPC is a plain call, sent by the host. With no transport, other clients connect through SpawnAsPlayerObject.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.VisualScripting
{
    // Only named in `using`; a type makes the namespace seen.
    class Empty
    {
    }
}

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public GameObject PlayerPrefab;
        public bool IsServer { get; private set; }
        public bool IsListening { get; private set; }
        /// <summary>
        /// Fixed at 0, the host's id, even after StartClient, where Netcode gives a client its own
        /// id.
        /// </summary>
        public ulong LocalClientId => 0;
        public Dictionary<ulong, NetworkClient> ConnectedClients { get; } = new Dictionary<ulong, NetworkClient>();

        void Awake()
        {
            Singleton = this;
        }

        public bool StartHost()
        {
            IsServer = IsListening = true;
            Instantiate(PlayerPrefab, Vector3.zero, Quaternion.identity).GetComponent<NetworkObject>().SpawnAsPlayerObject(LocalClientId);
            return true;
        }

        /// <summary>
        /// Only sets IsListening: nothing connects through the transport as in Netcode, and
        /// IsServer stays false.
        /// </summary>
        public bool StartClient()
        {
            IsListening = true;
            return true;
        }
    }

    public class NetworkClient
    {
        public NetworkObject PlayerObject { get; internal set; }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }

        public void Spawn() => SpawnWithOwnership(NetworkManager.Singleton.LocalClientId);

        public void SpawnWithOwnership(ulong clientId)
        {
            OwnerClientId = clientId;
            foreach(NetworkBehaviour behaviour in gameObject.components.OfType<NetworkBehaviour>().ToArray())
            {
                behaviour.OnNetworkSpawn();
            }
        }

        // Enters the client in ConnectedClients with this as its player object.
        public void SpawnAsPlayerObject(ulong clientId)
        {
            NetworkManager.Singleton.ConnectedClients[clientId] = new NetworkClient { PlayerObject = this };
            SpawnWithOwnership(clientId);
        }

        /// <summary>
        /// Despawn(false) does nothing here; in Netcode it still despawns the object and only keeps
        /// the GameObject.
        /// </summary>
        public void Despawn(bool destroy = true)
        {
            if(destroy) Destroy(gameObject);
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager.IsServer;
        public bool IsOwner => OwnerClientId == NetworkManager.LocalClientId;
        public ulong OwnerClientId => GetComponent<NetworkObject>().OwnerClientId;

        public virtual void OnNetworkSpawn()
        {
        }
    }

    public enum NetworkVariableReadPermission
    {
        Everyone
    }

    public enum NetworkVariableWritePermission
    {
        Server
    }

    public class NetworkVariable<T>
    {
        T value;
        public Action<T, T> OnValueChanged;

        /// <summary>
        /// The permissions are ignored, so any caller may set Value; Netcode lets only the server
        /// write a variable with Server write permission.
        /// </summary>
        public NetworkVariable(T value, NetworkVariableReadPermission readPerm, NetworkVariableWritePermission writePerm) => this.value = value;

        public T Value
        {
            get => value;
            set
            {
                if(EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public interface IReaderWriter
    {
        void SerializeValue(ref int value);
    }

    public struct BufferSerializer<T> where T : IReaderWriter
    {
        readonly T readerWriter;

        public BufferSerializer(T readerWriter) => this.readerWriter = readerWriter;

        public void SerializeValue(ref int value) => readerWriter.SerializeValue(ref value);
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        public ConnectionAddressData ConnectionData;

        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null)
        {
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port, ServerListenAddress = listenAddress };
        }

        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
            public string ServerListenAddress;
        }
    }
}
