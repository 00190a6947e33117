using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

public class XRTeleport : MonoBehaviour
{
    // Teleport the player to the specified position and rotation.
    public static void Teleport(Vector3 position, Quaternion rotation)
    {
        // Find the XR teleport provider.
        TeleportationProvider teleportationProvider = FindObjectOfType<TeleportationProvider>();
        
        // Create a teleport request.
        TeleportRequest teleportRequest = new TeleportRequest()
        {
            destinationPosition = position,
            destinationRotation = rotation
        };

        // Teleport the player.
        teleportationProvider.QueueTeleportRequest(teleportRequest);
    }
}
