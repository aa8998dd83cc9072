/*
 * Runs a three-slot inventory for the owning player, handling pickup (F), equipping (keys 1-3),
 * use (left mouse) and dropping (Q) each frame. AddItem stacks items and hands back whatever fits
 * nowhere; ItemPickup also calls it. Only Utility items can be equipped and used. Their onCooldown
 * flag lives on the Item object itself, and it blocks reuse, switching and dropping. Dropped items
 * are spawned by the server as new pickups in front of the player.
 */
using Unity.Netcode;
using UnityEngine;

public class Inventory : NetworkBehaviour
{
    [SerializeField] Character character;
    [SerializeField] GameObject itemPickupPrefab;

    [SerializeField] Item[] items;
    InventoryItem[] inventory = {null, null, null};
    InventoryItem equippedItem;

    const float itemPickupRange = 5f;
    const float itemDropDistance = 1.5f;

    void Start()
    {
        // Fills the slots with a full stack of each inspector item; anything AddItem cannot place
        // is discarded.
        foreach(Item item in items)
        {
            AddItem(new InventoryItem(item, item.maxAmount));
        }
    }

    void Update()
    {
        if(!IsOwner) return;

        PickupItem();
        SelectItem();

        UseItem();
        DropItem();
    }

    void UseItem()
    {
        if(!Input.GetKey(KeyCode.Mouse0)) return;
        if(equippedItem == null) return;

        Utility utility = equippedItem.item as Utility; 

        if(utility != null)
        {
            if(!utility.onCooldown)
            {
                utility.Use(character);
                StartCoroutine(utility.Cooldown(character));
            }
            return;
        }
    }

    void SelectItem()
    {
        const int leftmostKey = (int) KeyCode.Alpha1;

        for(int i = 0; i < inventory.Length; i++)
        {
            // Alpha1 to Alpha3 are consecutive KeyCode values, so slot i maps to leftmostKey + i.
            if(Input.GetKeyDown((KeyCode)leftmostKey + i)) EquipItem(inventory[i]);
        }
    }
    
    void EquipItem(InventoryItem inventoryItem)
    {
        // An empty slot unequips.
        if(inventoryItem == null)
        {
            equippedItem = null;
            return;
        }
        
        if(inventoryItem == equippedItem) return;

        // Switching is refused while the current utility is cooling down.
        if(equippedItem != null)
        {
            Utility utility = equippedItem.item as Utility; 

            if(utility != null)
            {
                if(utility.onCooldown) return;
            }
        }

        // Non-Utility items are never equipped.
        if(inventoryItem.item as Utility == null) return;

        equippedItem = inventoryItem;
    }

    internal InventoryItem AddItem(InventoryItem inventoryItem)
    {
        for(int i = 0; i < inventory.Length; i++)
        {
            InventoryItem thisItem = inventory[i];

            if(thisItem == null) continue;
            // The first pass only tops up stacks of the same item that are not yet full.
            if(thisItem.item != inventoryItem.item || thisItem.amount >= thisItem.item.maxAmount) continue;


            // Example: with maxAmount 30, a stack of 25 and 10 incoming gives 5 extra. The stack
            // is filled to 30, and the recursive call adds the 5, skipping the now-full stack.
            int exceededAmount = thisItem.amount + inventoryItem.amount - inventoryItem.item.maxAmount;

            if(exceededAmount > 0)
            {
                thisItem.amount = thisItem.item.maxAmount;
                return AddItem(new InventoryItem(inventoryItem.item, exceededAmount));
            }
            else
            {
                thisItem.amount += inventoryItem.amount;
                return null;
            }
        }

        // The second pass puts the rest into the first empty slot. It returns null when everything
        // was placed, and the item itself when no slot was free.
        for(int i = 0; i < inventory.Length; i++)
        {
            if(inventory[i] == null)
            {
                inventory[i] = inventoryItem;
                return null;
            }
        }

        return inventoryItem;
    }

    void PickupItem()
    {
        if(!Input.GetKeyDown(KeyCode.F)) return;

        RaycastHit hit;
        Transform cameraTransform = character.characterView.cameraTransform;

        if(!Physics.Raycast(cameraTransform.position, cameraTransform.forward, out hit, itemPickupRange)) return;

        if(!hit.collider.TryGetComponent<ItemPickup>(out ItemPickup itemPickup)) return;

        itemPickup.Pickup(this);
        return;
    }

    void DropItem()
    {
        if(!Input.GetKeyDown(KeyCode.Q)) return;
        if(equippedItem == null) return;

        Utility utility = equippedItem.item as Utility;

        if(utility != null)
        {
            if(utility.onCooldown) return;
        }

        for (int i = 0; i < inventory.Length; i++)
        {
            // Matches by reference to find the equipped slot, has the server spawn that item as a
            // pickup, then clears the slot and unequips.
            if(equippedItem != inventory[i]) continue;

            DropItemServerRpc(new NetworkInventoryItem(equippedItem.item, equippedItem.amount));
            inventory[i] = null;
            EquipItem(null);
            return;
        }
    }

    [ServerRpc]
    void DropItemServerRpc(NetworkInventoryItem networkInventoryItem)
    {
        if(NetworkManager == null || !NetworkManager.IsListening) return;

        // Places the pickup itemDropDistance units ahead of this player on the server.
        GameObject itemPickup = Instantiate(itemPickupPrefab, transform.position + transform.forward * itemDropDistance, Quaternion.identity);
        itemPickup.GetComponent<NetworkObject>().Spawn();
        itemPickup.GetComponent<ItemPickup>().networkInventoryItem.Value = networkInventoryItem;
    }
}

public class InventoryItem
{
    internal Item item;
    internal int amount;

    public InventoryItem(Item _item, int _amount)
    {
        item = _item;
        amount = _amount;
    }
}
