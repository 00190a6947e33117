using UnityEngine;

public class XRFoveatedRendering : MonoBehaviour
{
    /// <summary>
    /// Stored but not applied; Start only logs that the platform is unsupported.
    /// </summary>
    [Range(0, 4)]
    public int level = 4;

    // Start is called before the first frame update
    private void Start()
    {
        Debug.LogWarning("Foveated rendering is not supported on this platform.");
    }
}
