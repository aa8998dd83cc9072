/*
 * Turns the owner's mouse movement into camera pitch and body yaw, and lets items add a short
 * camera kick through Punch. On non-owners the camera's Camera and AudioListener are removed at
 * spawn, so only the owner renders and hears from this camera.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.VisualScripting;
using UnityEngine;

public class CharacterView : NetworkBehaviour
{
    [SerializeField] internal Transform cameraTransform;
    const float mouseSensitivity = 2f;

    Vector2 mouseInput;
    Vector2 playerRotation;

    Vector2 punchRotation;

    public override void OnNetworkSpawn()
    {
        if(IsOwner) return;

        Destroy(cameraTransform.GetComponent<Camera>());
        Destroy(cameraTransform.GetComponent<AudioListener>());
    }

    void Update()
    {
        if(!IsOwner) return;

        RotateCamera();
    }

    void RotateCamera()
    {
        mouseInput = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));

        // While a punch is active, its offset is added each frame scaled by 100 * deltaTime, which
        // spreads the kick over 0.075 seconds. Pitch is then clamped to ±80 degrees.
        playerRotation.x -= punchRotation.y * 100 * Time.deltaTime + mouseInput.y * mouseSensitivity;
        playerRotation.y += punchRotation.x * 100 * Time.deltaTime + mouseInput.x * mouseSensitivity;

        playerRotation.x = Mathf.Clamp(playerRotation.x, -80, 80);

        cameraTransform.localEulerAngles = new Vector3(playerRotation.x, cameraTransform.localEulerAngles.y, 0f);
        transform.localEulerAngles = new Vector3(0f, playerRotation.y, 0f);
    }

    internal void Punch(Vector2 _punchRotation)
    {
        StartCoroutine(_Punch(_punchRotation));
    }

    internal IEnumerator _Punch(Vector2 _punchRotation)
    {
        // Offsets stack, so overlapping punches add together and each one removes only its own
        // share.
        punchRotation += _punchRotation;

        yield return new WaitForSeconds(0.075f);

        punchRotation -= _punchRotation;
    }
}
