using System.Linq;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using Echo.Shared.Player;

public class XRTeleportViaUI : MonoBehaviour
{
    private TeleportationProvider teleportationProvider;
    private IDesktopPlayerController desktopPlayer;
    // Start is called before the first frame update
    private void Start()
    {
        teleportationProvider = FindObjectOfType<TeleportationProvider>();
        // Either desktop controller: Explore's rig or the shared first person one.
        desktopPlayer = FindObjectsOfType<MonoBehaviour>().OfType<IDesktopPlayerController>().FirstOrDefault();
    }

    // Teleport the player to this position
    public void Teleport()
    {
        // The XR provider wins when both exist; the desktop player is the fallback.
        if (teleportationProvider != null)
        {
            // Only the position is set, so the player keeps their current facing.
            TeleportRequest teleportRequest = new TeleportRequest()
            {
                destinationPosition = gameObject.transform.position
            };
            teleportationProvider.QueueTeleportRequest(teleportRequest);  
        }
        else if (desktopPlayer != null)
        {
            // The desktop player is moved directly, with no smoothing and no rotation change.
            desktopPlayer.transform.position = gameObject.transform.position;
        }
    }
}
