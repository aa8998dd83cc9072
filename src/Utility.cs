/*
 * Base for items that are used and then wait out a cooldown. Cooldown sets onCooldown, waits
 * cooldownTime seconds, calls OnCooldownEnd and then clears the flag.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public abstract class Utility : Item
{
    [SerializeField] float cooldownTime = 1f;
    public bool onCooldown = false;

    public virtual void Use(Character character)
    {}
    public virtual void OnCooldownEnd(Character character)
    {}
    public IEnumerator Cooldown(Character character)
    {
        onCooldown = true;
        yield return new WaitForSeconds(cooldownTime);
        // OnCooldownEnd runs before the flag clears, so during it the item still reads as cooling
        // down.
        OnCooldownEnd(character);
        onCooldown = false;
    }
}
