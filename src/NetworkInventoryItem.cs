/*
 * Sends an item over the network as its index in ItemReference's list plus an amount, and turns it
 * back into an InventoryItem on arrival. Both ends must hold the same list in the same order for
 * an index to resolve to the same asset.
 */
using Unity.Netcode;
using UnityEngine;

public struct NetworkInventoryItem : INetworkSerializable
{
    internal int itemId, amount;

    public NetworkInventoryItem(Item item, int _amount)
    {
        itemId = ItemReference.Instance.IndexOfItem(item);
        amount = _amount;
    }

    internal InventoryItem GetInventoryItem()
    {
        return new InventoryItem(ItemReference.Instance.items[itemId], amount);
    }

    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref itemId);
        serializer.SerializeValue(ref amount);
    }
}
