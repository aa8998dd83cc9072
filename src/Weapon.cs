/*
 * Fires a ray from the user's camera, asks the server to damage any Character hit within range,
 * and kicks the camera upward with recoil after every shot, hit or miss.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Weapon", menuName = "Items/Weapon")]
public class Weapon : Utility
{
    [SerializeField] float damage = 10;
    [SerializeField] float range = 50;
    [SerializeField] Vector2 recoilMagnitude = new Vector2(0.1f, 0.1f);
    [SerializeField] float directionChangeFrequency = 0.1f;

    float recoilDirection = 0;

    public override void Use(Character character)
    {
        RaycastHit hit;

        Transform cameraTransform = character.characterView.cameraTransform;

        if(Physics.Raycast(cameraTransform.position, cameraTransform.forward, out hit, range) &&
            hit.collider.TryGetComponent<Character>(out Character damagedCharacter))
        {
            damagedCharacter.DamageServerRpc(damage);
        }

        Recoil(character);
    }

    void Recoil(Character character)
    {
        // With the default 0.1, about one shot in ten picks a new sideways direction.
        // Random.Range(-1, 2) on integers yields -1, 0 or 1, so recoil leans left, goes straight
        // up or leans right until the next change.
        if(directionChangeFrequency > Random.Range(0f, 1f))
        {
            recoilDirection = Random.Range(-1, 2);
        }

        character.characterView.Punch(new Vector2(recoilDirection * recoilMagnitude.x, recoilMagnitude.y));
    }
}
