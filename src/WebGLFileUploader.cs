using UnityEngine;

public class WebGLFileUploader : MonoBehaviour
{
    public static void SelectFile(System.Action<Texture2D> callback) {
        throw new System.NotImplementedException("WebGLFileUpload");
    }
}
