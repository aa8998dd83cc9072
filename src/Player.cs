/*
 * On the server only, when a player object spawns, clones the character prefab at spawnPosition
 * and spawns it owned by that player's client; eliminations is a count declared server-written.
 */
using System.Collections;
using UnityEngine;
using Unity.Netcode;

public class Player : NetworkBehaviour
{
    [SerializeField] GameObject characterPrefab;
    [SerializeField] Vector3 spawnPosition;
    internal NetworkVariable<int> eliminations = new NetworkVariable<int>(0,
    NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    public override void OnNetworkSpawn()
    {
        if(!IsServer) return;

        StartCoroutine(SpawnPlayer());
    }

    internal IEnumerator SpawnPlayer()
    {
        GameObject character = Instantiate(characterPrefab, spawnPosition, Quaternion.identity);
        character.GetComponent<NetworkObject>().SpawnWithOwnership(OwnerClientId);

        yield break;
    }
}
