using UnityEngine;

public class RotateObject : MonoBehaviour
{
    [SerializeField]
    private Vector3 _rotationAxis;
    
    /// <summary>
    /// Runs on the fixed timestep, so the axis is degrees per physics step, not per second.
    /// </summary>
    private void FixedUpdate()
    {
        transform.Rotate(_rotationAxis);
    }
}
