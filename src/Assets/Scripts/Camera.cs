/*
 * Orbits its object around the world origin about the vertical axis, one degree per frame while
 * Left Shift (positive) or Right Shift (negative) is held.
 */
using UnityEngine;

public class Camera : MonoBehaviour
{
    public float angle;
    void Start()
    {
        angle = 0f;
    }


    void Update()
    {
        if (Input.GetKey(KeyCode.LeftShift))
        {
            angle = 1f;
            transform.RotateAround(new Vector3(0, 0, 0), Vector3.up, angle);
            
        }
        if (Input.GetKey(KeyCode.RightShift))
        {
            angle = -1f;
            transform.RotateAround(new Vector3(0, 0, 0), Vector3.up, angle);
        }
    }
}
