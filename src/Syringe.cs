/*
 * Heals through a utility cooldown. Use only gives a downward camera kick; the healing and a
 * second kick arrive when the cooldown ends.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Syringe", menuName = "Items/Syringe")]
public class Syringe : Utility
{
    [SerializeField] float healing = 15f;
 
    public override void Use(Character character)
    {
        character.characterView.Punch(Vector2.down * 2.5f);
    }

    public override void OnCooldownEnd(Character character)
    {
        character.Heal(healing);
        character.characterView.Punch(Vector2.down * 2.5f);
    }
}
