using Echo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hides its image while a connection exists; checked only on enable, so later changes are not
/// reflected until re-enabled.
/// </summary>
public class OfflineIndicator : MonoBehaviour {
    [SerializeField] private ConnectionSystem connectionSystem;

    private void OnEnable() {
        GetComponent<Image>().enabled = !connectionSystem.HasConnection;
    }
}
