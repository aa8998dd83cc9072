/*
 * Picks one animator state per frame from the controller's grounded flag and its velocity, and
 * plays it only when it differs from the last state played.
 */
using UnityEngine;

public class CharacterAnimation : MonoBehaviour
{
    [SerializeField] Animator animator;
    [SerializeField] CharacterController characterController;

    const float velocityDeadzone = 3.5f;
    const string idleState = "Idle", runState = "Run", leftState = "Left", rightState = "Right", floatingState = "Floating", backState = "Back";

    string currentState;
    float airStartTime;


    void Update()
    {
        if(characterController.isGrounded) airStartTime = Time.time;
        // Give 0.1 second of time passed while in the air before changing to the animation
        else if(Time.time - airStartTime > 0.1f) 
        {
            ChangeAnimationState(floatingState);
            return;
        }

        // In local space z is forward/back and x is right/left relative to the character's facing.
        // Forward and back are checked before sideways, so diagonal movement shows Run or Back.
        Vector3 velocity = transform.InverseTransformVector(characterController.velocity);

        if(velocity.z > velocityDeadzone)
        {
            ChangeAnimationState(runState);
        }

        else if(velocity.z < -velocityDeadzone)
        {
            ChangeAnimationState(backState);
        }

        else if(velocity.x > velocityDeadzone)
        {
            ChangeAnimationState(rightState);
        }

        else if(velocity.x < -velocityDeadzone)
        {
            ChangeAnimationState(leftState);
        }

        else
        {
            ChangeAnimationState(idleState);
        }
    }

    void ChangeAnimationState(string newState)
    {
        // Skipping repeats stops animator.Play from restarting the same state every frame.
        if(currentState == newState) return;

        animator.Play(newState);
        currentState = newState;
    }
}
