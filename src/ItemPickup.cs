/*
 * Represents a dropped item in the world, with its item index and amount held in a network
 * variable that only the server writes. A picking client adds the contents to its own inventory.
 * It then asks the server to despawn the pickup if everything fit, or to store the leftover amount
 * if not. Any client may call these RPCs, not only the owner.
 */
using Unity.Netcode;
using UnityEngine;

public class ItemPickup : NetworkBehaviour
{
    internal NetworkVariable<NetworkInventoryItem> networkInventoryItem = new NetworkVariable<NetworkInventoryItem>(default, 
    NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    internal void Pickup(Inventory inventory)
    {
        InventoryItem leftOverInventoryItem = inventory.AddItem(networkInventoryItem.Value.GetInventoryItem());

        if (leftOverInventoryItem == null)
        {
            RemoveItemPickupServerRpc();
            return;
        }
        ChangeItemServerRpc(new NetworkInventoryItem(leftOverInventoryItem.item, leftOverInventoryItem.amount));
    }

    [ServerRpc(RequireOwnership = false)]
    void RemoveItemPickupServerRpc()
    {
        if(NetworkManager == null || !NetworkManager.IsListening) return;

        gameObject.GetComponent<NetworkObject>().Despawn(true);
    }

    [ServerRpc(RequireOwnership = false)]
    void ChangeItemServerRpc(NetworkInventoryItem networkInventoryItem)
    {
        if(NetworkManager == null || !NetworkManager.IsListening) return;

        this.networkInventoryItem.Value = networkInventoryItem;
    }
}
