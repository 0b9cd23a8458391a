/*
 * Forwards each collision with an object carrying a BreakableTableController to that table, along
 * with the collision's relative velocity.
 */
using UnityEngine;

public class SmashyRock : MonoBehaviour
{
    void OnCollisionEnter(Collision collision)
    {
        BreakableTableController breakableTableController = collision.collider.GetComponent<BreakableTableController>();
        if (breakableTableController == null)
        {
            return;
        }

        breakableTableController.SmashyRockHitMe(this, collision.relativeVelocity);
    }
}
