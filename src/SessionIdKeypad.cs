using UnityEngine;

/// <summary>
/// This is attached to keypad buttons and passes the pressed key to the nearest SessionIdInput
/// above it in the hierarchy.
/// </summary>
public class SessionIdKeypad : MonoBehaviour
{
    public void KeypadPress(string key)
    {
        GetComponentInParent<SessionIdInput>().RegisterKeyPress(key);
    }
}
