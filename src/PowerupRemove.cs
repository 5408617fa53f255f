/*
 * Animates a discarded power-up flying off. Start queues a 1 s fade followed by destroy, and runs
 * a spin alongside it whose sign follows the player's direction. Update advances both actions and
 * applies gravity, horizontal drag and velocity. AddForce adds an impulse to velocity.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerupRemove : MonoBehaviour
{
    private float gravity = -20f;
    private Vector3 velocity = new Vector3();

    /**
     * list of all actions
     */
    List<BaseAction> actions = new List<BaseAction>();

    void Start()
    {
        ActionSequence action = new ActionSequence();
        action.AddAction(new ActionFadeTo(this.gameObject, 0.0f, 1.0f));
        action.AddAction(new ActionDestroy(this.gameObject));
        actions.Add(action);

        // The integer Random.Range excludes its maximum, so the spin is 70 to 99 degrees.
        actions.Add(new ActionRotateBy(this.gameObject, Player.shared.GetDirection() * Random.Range(70, 100), 1.0f));
    }

    public void AddForce(Vector3 force)
    {
        velocity += force;
    }

    void Update()
    {
        BaseAction.UpdateActions(actions);

        velocity.y += gravity * DeltaTime.time;

        // For example, with dt 0.02 the drag is 0.06: velocity.x of 5 becomes 4.94, and 0.03
        // becomes 0 without overshooting.
        float reduction = DeltaTime.time * 3f;

        // Horizontal drag slows velocity.x toward 0.
        velocity.x -= Mathf.Clamp(velocity.x, -reduction, reduction);

        transform.position += velocity * DeltaTime.time;
    }
}
