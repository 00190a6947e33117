// Stand-in for the host's file dialog (the browser's file picker in a WebGL build): the file that the setting ECHO_PICK_FILE names is the user's pick.
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class FilePicker
    {
        public const string PICK_FILE_SETTING = "ECHO_PICK_FILE";

        /// <summary>
        /// Loads the picked image into a texture named after the file and calls back on the next frame, as the
        /// browser answers later. No pick (the setting unset, no such file, or not a PNG/JPEG image) calls back with
        /// null, as a dialog closed without a choice does.
        /// </summary>
        public static void PickImage(Action<Texture2D> callback)
        {
            string path = Environment.GetEnvironmentVariable(PICK_FILE_SETTING);
            Texture2D texture = null;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                texture = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                if (!texture.LoadImage(File.ReadAllBytes(path)))
                {
                    texture = null;
                }
            }

            Engine.Post(() => callback(texture));
        }
    }
}
