// Stand-in for UnityEngine.Camera, Display, Screen, Cursor and GUIUtility: values held as set; no window, no clipboard of the system.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] private RenderTexture m_TargetTexture;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }

                return null;
            }
        }

        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
    }

    /// <summary>One monitor of 1920 x 1080.</summary>
    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    /// <summary>A window of 1280 x 720 until SetResolution changes it.</summary>
    public static class Screen
    {
        static Screen()
        {
            Engine.Resetting += () => SetResolution(1280, 720, false);
        }

        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        static Cursor()
        {
            Engine.Resetting += () =>
            {
                lockState = CursorLockMode.None;
                visible = true;
            };
        }

        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    /// <summary>systemCopyBuffer is this program's own clipboard.</summary>
    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
