using UnityEngine;

public class Vector3Tools : MonoBehaviour
{
    /// <summary>
    /// Clamps each axis on its own.
    /// </summary>
    public static Vector3 Clamp(Vector3 value, Vector3 Min, Vector3 Max)
    {
        value.x = Mathf.Clamp(value.x, Min.x, Max.x);
        value.y = Mathf.Clamp(value.y, Min.y, Max.y);
        value.z = Mathf.Clamp(value.z, Min.z, Max.z);

        return value;
    }

    /// <summary>
    /// Projects value onto the line from a to b: 0 at a, 1 at b, outside 0 to 1 beyond them. If a
    /// equals b, this divides zero by zero.
    /// </summary>
    public static float InverseLerp(Vector3 a, Vector3 b, Vector3 value)
    {
        Vector3 AB = b - a;
        Vector3 AV = value - a;
        return Vector3.Dot(AV, AB) / Vector3.Dot(AB, AB);
    }
}
