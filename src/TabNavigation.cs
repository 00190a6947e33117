using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Tab moves down through Selectable navigation and Shift+Tab moves up; with nothing selected it
/// jumps to the first selected object.
/// </summary>
public class TabNavigation : MonoBehaviour
{
    private void Update()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null) return;

        if (keyboard.tabKey.wasPressedThisFrame)
        {
            EventSystem system = EventSystem.current;
            GameObject current = system.currentSelectedGameObject;
            GameObject nextActive = null;
            if (!current)
            {
                nextActive = system.firstSelectedGameObject;
            }
            else
            {
                // The current selection must have a Selectable component, otherwise this line
                // throws.
                Selectable next = keyboard.shiftKey.isPressed ? current.GetComponent<Selectable>().FindSelectableOnUp() : current.GetComponent<Selectable>().FindSelectableOnDown();
                if (next)
                    nextActive = next.gameObject;
            }

            if (nextActive)
            {
                system.SetSelectedGameObject(nextActive, new BaseEventData(system));
            }
        }
    }
}
