/*
 * Moves its object straight up at a steady 2.3 units per second, whatever the frame rate.
 */
using UnityEngine;

public class CameraMover : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        // Scaling by Time.deltaTime makes the speed per second rather than per frame, so 60 frames
        // of about 0.0167 s each add up to 2.3 units.
        transform.position += new Vector3(0, Time.deltaTime * 2.3f, 0);
    }
}
