using UnityEngine;

/// <summary>
/// Turns this object to face the main camera every frame, optionally keeping one world axis out of
/// the aim.
/// </summary>
public class BillboardObject : MonoBehaviour
{
    public WorldAxis axisToRotate = WorldAxis.Y; //limit rotation to certain axis

    private Transform mainCameraTransform; // Reference to the main camera of the player

    void Start()
    {
        if (Camera.main != null)
        {
            // The camera is looked up once; if a different camera becomes main later, this one is
            // still followed.
            mainCameraTransform = Camera.main.transform;
        }
        else
        {
            Debug.LogError("Main camera not found in the scene!");
        }
    }

    void Update()
    {
        if (mainCameraTransform != null)
        {
            // Calculate the direction from the object to the camera
            Vector3 directionToCameraInWorldSpace = mainCameraTransform.position - transform.position;

            // Zero out the specific axis rotation
            switch (axisToRotate)
            {
                case WorldAxis.X:
                    directionToCameraInWorldSpace.x = 0;
                    break;
                case WorldAxis.Y:
                    directionToCameraInWorldSpace.y = 0;
                    break;
                case WorldAxis.Z:
                    directionToCameraInWorldSpace.z = 0;
                    break;
            }

            // Only rotate if the calculated direction is not zero
            if (directionToCameraInWorldSpace != Vector3.zero)
            {
                // Calculate the target rotation using the appropriate rotation space
                Quaternion targetRotation;
                if (rotationSpace == RotationSpace.World)
                {
                    // The world-space branch ignores the object's own up and uses world up.
                    targetRotation = Quaternion.LookRotation(directionToCameraInWorldSpace);
                }
                else // Local space
                {
                    targetRotation = Quaternion.LookRotation(directionToCameraInWorldSpace, transform.up);
                }

                // Apply the calculated rotation
                if (rotationSpace == RotationSpace.World)
                {
                    transform.rotation = targetRotation; // Apply in world space
                }
                else
                {
                    transform.localRotation = targetRotation; // Apply in local space
                }
            }
        }
    }

    public RotationSpace rotationSpace; // Choose between local and world space
}
