using UnityEngine;

namespace Echo.Shared
{
    public static class TextureUtility
    {
        /// <summary>
        /// A sprite over the whole texture, pivot in the centre; a missing texture gives no sprite.
        /// </summary>
        public static Sprite TextureToSprite(this Texture2D texture)
        {
            if (texture == null)
            {
                return null;
            }

            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Decodes PNG or JPEG bytes; the texture takes the image's size.
        /// </summary>
        public static Texture2D BytesToTexture(this byte[] bytes)
        {
            var texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
            return texture;
        }

        /// <summary>
        /// Drops what was drawn into the render texture; it is created again, empty, on next use.
        /// </summary>
        public static void ClearRenderTexture(RenderTexture renderTexture)
        {
            if (renderTexture == null)
            {
                return;
            }

            renderTexture.Release();
        }
    }
}
