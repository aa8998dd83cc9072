/*
 * Defines an item asset whose only data is the largest amount one inventory slot can hold.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Item", menuName = "Items/Item")]
public class Item : ScriptableObject
{
    [SerializeField] internal int maxAmount = 1;
}
