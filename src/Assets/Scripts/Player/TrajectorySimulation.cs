/*
 * Draws the predicted path of a launched body into a LineRenderer, stepping 0.1 seconds per
 * segment with gravity times gravityScale and cutting the line at the first collider in mask
 * between two points. The start speed is force / mass × fixedDeltaTime along the rotated right
 * vector.
 */
using UnityEngine;

public static class TrajectorySimulation
{
    public static void PhysicsCast(Vector3 start, Vector3 euler, float force, LineRenderer line, int segments, LayerMask mask, float mass, float gravityScale)
    {
        Vector2 pos = start;
        // For example, force 500, mass 1 and fixedDeltaTime 0.02 give a start speed of 10.
        Vector2 velocity = Quaternion.Euler(euler.x, euler.y, euler.z) * Vector2.right * (force / mass * Time.fixedDeltaTime);
        Vector2 gravity = Physics2D.gravity * gravityScale;
        line.positionCount = segments + 1;
        line.SetPosition(0, start);
        for (int i = 1; i <= segments; i++)
        {
            velocity += gravity * 0.1f;
            Vector2 next = pos + velocity * 0.1f;
            RaycastHit2D hit = Physics2D.Linecast(pos, next, mask);
            if (hit.collider != null)
            {
                line.SetPosition(i, hit.point);
                // Shrinking positionCount to i + 1 drops the unused points after the hit.
                line.positionCount = i + 1;
                return;
            }
            line.SetPosition(i, next);
            pos = next;
        }
    }
}
