/*
 * Keeps one persistent list of item assets; an item's index in this list is its network id. Any
 * later copy destroys itself.
 */
using UnityEngine;

public class ItemReference : MonoBehaviour
{
    public static ItemReference Instance;
    [SerializeField] internal Item[] items;

    void Awake()
    {
        if(Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public int IndexOfItem(Item item)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if(item == items[i]) return i;
        }

        // An item missing from the list maps to index 0.
        return 0;
    }
}
