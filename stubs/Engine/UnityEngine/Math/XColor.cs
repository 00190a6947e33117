// Stand-in for Unity.VisualScripting.XColor (Visual Scripting): Color.ToHexString() as "RRGGBB".
using System;
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class XColor
    {
        public static string ToHexString(this Color color)
        {
            return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
        }

        private static byte ToByte(float component) => (byte)Math.Round(Mathf.Clamp01(component) * 255f);
    }
}
