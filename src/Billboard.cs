/*
 * After Update each frame, copies the main camera's rotation onto this object.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    void LateUpdate()
    {
        transform.rotation = Camera.main.transform.rotation;
    }
}
