using Echo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Switches between the overwatch camera and the spectator grid, and forces overwatch when no
/// trainees are in the lobby.
/// </summary>
public class CameraViewModeToggle : MonoBehaviour
{
    [SerializeField] private GameObject _overwatchObject;
    [SerializeField] private GameObject _spectatorObject;
    [SerializeField] private Toggle _cameraToggle;

    /// <summary>
    /// A toggle that is on means Overwatch, and off means Spectator.
    /// </summary>
    public CameraViewMode CurrentViewMode => ToMode(_cameraToggle.isOn);

    public static CameraViewMode ToMode(bool value)
    {
        return value ? CameraViewMode.Overwatch : CameraViewMode.Spectator;
    }

    private void OnEnable()
    {
        EchoGuide.multiplayer.ClientEnteredRoom += CheckForClients;
        EchoGuide.multiplayer.ClientLeftRoom += CheckForClients;
    }

    private void OnDisable()
    {
        EchoGuide.multiplayer.ClientEnteredRoom -= CheckForClients;
        EchoGuide.multiplayer.ClientLeftRoom -= CheckForClients;
    }

    /// <summary>
    /// The client argument is ignored; the state comes again from the whole lobby on every enter or
    /// leave.
    /// </summary>
    private void CheckForClients(int client)
    {
        if (EchoGuide.multiplayer.HasExploresInLobby)
        {
            _cameraToggle.interactable = true;
        }
        else
        {
            _cameraToggle.interactable = false;
            // Setting isOn can fire the toggle's change event, which may call ToggleCamera so the
            // overwatch object is shown.
            _cameraToggle.isOn = true;
        }
    }

    public void ToggleCamera(bool isOn)
    {
        _overwatchObject.SetActive(isOn);
        _spectatorObject.SetActive(!isOn);
    }
}
