/*
 * Moves the owning client's character each frame through its CharacterController. Gravity and a
 * jump set the vertical speed, and input accelerates the horizontal speed read back from the
 * controller. On the ground, friction first slows that speed and input can push it up to
 * maxVelocity; in the air the target speed is only 0.65. The horizontal result is capped at 7.5
 * before the move.
 */
using Unity.VisualScripting;
using UnityEngine;
using Unity.Netcode;

public class CharacterMovement : NetworkBehaviour
{
    [SerializeField] CharacterController characterController;

    float maxVelocity = 5f;
    float verticalVelocity;

    void Update()
    {
        if(!IsOwner) return;

        Move();
    }

    void Move()
    {
        verticalVelocity -= 9f * Time.deltaTime;

        if(characterController.isGrounded)
        {
            // Landing drops the built-up fall speed; pressing Space replaces it with an upward 5.
            verticalVelocity = -1f;

            if(Input.GetKey(KeyCode.Space))
            {
                verticalVelocity = 5f; 
            }
        }

        else if(characterController.velocity.y == 0f)
        {
            verticalVelocity = characterController.velocity.y - (9f * Time.deltaTime);
        }

        Vector3 characterVelocity = characterController.velocity;

        Vector2 horizontalVelocity = PlaneVelocity(new Vector2(characterVelocity.x, characterVelocity.z));
        horizontalVelocity = LimitVelocity(horizontalVelocity, 7.5f);


        Vector3 velocity = new Vector3(horizontalVelocity.x, verticalVelocity, horizontalVelocity.y);
        characterController.Move(velocity * Time.deltaTime);
    }

    Vector2 PlaneVelocity(Vector2 velocity)
    {
        Vector3 inputs = transform.rotation * new Vector3(Input.GetAxisRaw("Horizontal"), 0f, Input.GetAxisRaw("Vertical")).normalized;
        Vector2 direction = new Vector2(inputs.x, inputs.z);

        float speed = 0.65f;
        
        

        if(characterController.isGrounded)
        {
            speed = maxVelocity;
            velocity = Friction(velocity);
        }

        // Only the part of the current velocity that lies along the input direction counts toward
        // the target speed.
        float projMagnitude = Vector2.Dot(velocity, direction);
        // The gain per frame lies between 0 and 50 * deltaTime. Example at 60 fps on the ground,
        // starting still with full input: min(5 - 0, 0.83) = 0.83 is added.
        float increase = Mathf.Clamp(speed - projMagnitude, 0f, maxVelocity * 10 * Time.deltaTime);
        
        Vector2 newVelocity = velocity + (increase * direction);

        return newVelocity;
    }

    Vector2 LimitVelocity(Vector2 velocity, float maxVelocity)
    {
        if(velocity.magnitude < maxVelocity) return velocity;

        return velocity.normalized * maxVelocity;
    }

    Vector2 Friction(Vector2 velocity)
    {
        float dynamicFriction = velocity.magnitude * 5f;
        // Deceleration is 5 times the current speed per second, but never below 15. A zero
        // velocity stays zero because its normalized direction is zero.
        float frictionMagnitude = dynamicFriction < 15f ? 15f : dynamicFriction;

        Vector2 frictionDirection = -velocity.normalized;

        Vector2 newVelocity = velocity + (frictionDirection * frictionMagnitude * Time.deltaTime);
  
        // If a step would reverse the direction, the velocity is set to zero instead.
        if(Vector2.Dot(newVelocity, velocity) < 0) return Vector2.zero;

        return newVelocity;
    }
}
