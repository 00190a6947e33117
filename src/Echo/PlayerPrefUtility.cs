using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Tracks whether a stored string setting changed since it was last saved.
    /// </summary>
    public static class PlayerPrefUtility
    {
        public static bool TryUpdateValue(string key, string valueToCheck, out string oldValue)
        {
            string defaultVal = string.Empty;
            oldValue = PlayerPrefs.GetString(key, defaultVal);
            
            // A missing key reads as empty, so the first call stores the value and reports no
            // change.
            if (oldValue == defaultVal)
            {
                PlayerPrefs.SetString(key, valueToCheck);
                return false;
            }
            if (oldValue != valueToCheck)
            {
                PlayerPrefs.SetString(key, valueToCheck);
                return true;
            }
            else return false;
        }
    }
}
