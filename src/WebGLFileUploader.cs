using UnityEngine;

public class WebGLFileUploader : MonoBehaviour
{
    /// <summary>
    /// Opens the host's file dialog; the callback gets the chosen image, named after its file, or
    /// null when nothing was chosen.
    /// </summary>
    public static void SelectFile(System.Action<Texture2D> callback) {
        Host.FilePicker.PickImage(callback);
    }
}
