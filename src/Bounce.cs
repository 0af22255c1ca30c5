/*
 * Moves the object around its starting local position by adding two sine waves per axis, each with
 * its own magnitude, rate in radians per second and phase; one phase is shared by all three axes
 * of a wave.
 */
using UnityEngine;

public class Bounce : MonoBehaviour
{
    public Vector3 Magnitude;
    public Vector3 Magnitude2;
    public Vector3 Velocity;
    public Vector3 Rate;
    public Vector3 Rate2;
    public float Phase;
    public float Phase2;

    Vector3 InitialPosition;

    // Use this for initialization
    void Start()
    {
        InitialPosition = transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        var s1 = new Vector3(
            Mathf.Sin(Time.time * Rate.x + Phase),
            Mathf.Sin(Time.time * Rate.y + Phase),
            Mathf.Sin(Time.time * Rate.z + Phase));

        var s2 = new Vector3(
            Mathf.Sin(Time.time * Rate2.x + Phase2),
            Mathf.Sin(Time.time * Rate2.y + Phase2),
            Mathf.Sin(Time.time * Rate2.z + Phase2));

        var r = new Vector3(
            Magnitude.x * s1.x + Magnitude2.x * s2.x,
             Magnitude.y * s1.y + Magnitude2.y * s2.y,
            Magnitude.z * s1.z + Magnitude2.z * s2.z
        );

        // The offsets add, so an axis can swing up to Magnitude plus Magnitude2; with Magnitude2.y
        // at 0, Magnitude.y 0.5 and Rate.y π bob ±0.5 every 2 seconds.
        transform.localPosition = InitialPosition + r;
    }
}
