using UnityEngine;

public class Fullscreen : MonoBehaviour
{
    [SerializeField] private GameObject _fullscreenButton;
    [SerializeField] private GameObject _windowedButton;

    private int _windowedWidth = 1280;
    private int _windowedHeight = 720;

    /// <summary>
    /// Seeds the windowed size from the launch size, replacing the 1280x720 defaults.
    /// </summary>
    void Start()
    {
        _windowedWidth = Screen.width;
        _windowedHeight = Screen.height;
    }

    public void ToggleFullscreen(bool enable)
    {
        if (enable)
        {
            // Saves the current window size before going fullscreen so leaving fullscreen restores
            // it.
            _windowedWidth = Screen.width;
            _windowedHeight = Screen.height;
            Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, true);
        }
        else
        {
            Screen.SetResolution(_windowedWidth, _windowedHeight, false);
        }
        
        // The button for the state not currently active is shown.
        _fullscreenButton.SetActive(!enable);
        _windowedButton.SetActive(enable);
    }
}
