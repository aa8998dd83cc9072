/*
 * Keeps a character's position and yaw in step across the network. The owner sends changed values
 * to the server in FixedUpdate, and the server stores them in network variables that only it
 * writes. Every other client moves its copy toward them in Update: position is smoothed over about
 * 0.1 seconds, and rotation is applied at once.
 */
using Unity.VisualScripting;
using UnityEngine;
using Unity.Netcode;

public class CharacterTransform : NetworkBehaviour
{
    NetworkVariable<Vector3> networkPosition = new NetworkVariable<Vector3>(Vector3.zero, 
    NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    NetworkVariable<float> networkRotation = new NetworkVariable<float>(0, 
    NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    Vector3 positionVelocity;
    const float interpolationTime = 0.1f;

    Vector3 lastPosition;
    float lastRotation;

    float timeSinceLastUpdate;

    void FixedUpdate()
    {
        if(!IsOwner) return;

        // Compared with the values saved at the end of the previous fixed step, so only changes
        // are sent.
        if(transform.position != lastPosition)
        {
            TransmitPositionServerRpc(transform.position);
            timeSinceLastUpdate = 0;
        }

        if(lastRotation != transform.eulerAngles.y)
        {
            TransmitRotationServerRpc(transform.eulerAngles.y);
            timeSinceLastUpdate = 0;
        }
        
        // If no transmission has been sent in 7.5 seconds, the rotation is sent again
        if(timeSinceLastUpdate > 7.5f)
        {
            TransmitRotationServerRpc(transform.eulerAngles.y);
            timeSinceLastUpdate = 0;
        }

        lastPosition = transform.position;
        lastRotation = transform.eulerAngles.y;

        // Counts time since the last send; any send above resets it to zero.
        timeSinceLastUpdate += Time.fixedDeltaTime;
    }

    void Update()
    {
        if(IsOwner) return;

        ConsumeTransform();
    }

    void ConsumeTransform()
    {
        transform.position = Vector3.SmoothDamp(transform.position, networkPosition.Value, 
        ref positionVelocity, interpolationTime);
        // Only yaw is replicated; pitch and roll are set to zero.
        transform.eulerAngles = new Vector3(0, networkRotation.Value, 0);
    }

    [ServerRpc]
    internal void TransmitPositionServerRpc(Vector3 position)
    {
        if(NetworkManager == null || !NetworkManager.IsListening) return;

        networkPosition.Value = position;
    }

     [ServerRpc]
    internal void TransmitRotationServerRpc(float rotation)
    {
        if(NetworkManager == null || !NetworkManager.IsListening) return;

        networkRotation.Value = rotation;
    }
}
