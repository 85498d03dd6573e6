/*
 * Tracks whether any joystick is attached and reports the UI element the EventSystem has selected.
 * Awake captures the current EventSystem once and starts a coroutine that polls the joystick list
 * once a second. If no EventSystem existed at that moment, CurrentSelectable returns null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public sealed class GamepadController : MonoBehaviour
{
    public enum ControlType
    {
        DPAD,
        SWIPE,
        ACCELEROMETER,
        TWO_BUTTONS
    }

    public enum UIMode
    {
        None,
        Enabled,
        Disabled
    }

    private EventSystem m_eventSystem = null;
    private bool m_connected = false;
    private UIMode m_uiMode = UIMode.None;
    private ControlType m_controlType = ControlType.TWO_BUTTONS;
    private CursorInputModule m_cursorInputModule = null;

    public bool IsConnected { get { return m_connected; } }

    public Selectable CurrentSelectable
    {
        get
        {
            if (m_eventSystem == null) return null;

            GameObject currentGameObject = m_eventSystem.currentSelectedGameObject;

            if (currentGameObject == null) return null;

            // Also returns null when the selected object has no Selectable component.
            return currentGameObject.GetComponent<Selectable>();
        }
    }

    public ControlType Control { get { return m_controlType; } set { m_controlType = value; } }

    private void Awake()
    {
        m_eventSystem = EventSystem.current;
        StartCoroutine(CheckForControllers());
        // Renames the GameObject this component sits on, whatever name it had in the scene.
        this.name = "GamepadController";
    }

    public void EnableUIControl(bool enable)
    {
        // This only skips setting the same mode again. The first call, made while the mode is
        // still None, always sets Enabled or Disabled.
        if (m_uiMode == UIMode.Enabled && enable == true || m_uiMode == UIMode.Disabled && enable == false)
        {
            return;
        }

        m_uiMode = enable ? UIMode.Enabled : UIMode.Disabled;
    }

    public void SetFirstSelectedItem(Selectable selectable)
    {
    }

    public void SetSelectedGameObject(Selectable selectable)
    {
    }

    private IEnumerator CheckForControllers()
    {
        while (true)
        {
            string[] controllers = Input.GetJoystickNames();

            // Any non-empty name array counts as connected. Only changes are logged, so repeated
            // polls with the same state stay silent.
            if (m_connected == false && controllers.Length > 0)
            {
                m_connected = true;
                Debug.Log("[GamepadController] - Gamepad Connected");
            }
            else if (m_connected == true && controllers.Length == 0)
            {
                m_connected = false;
                Debug.Log("[GamepadController] - Gamepad Disconnected");
            }

            // With one second between polls, a connect or disconnect can be noticed up to a second
            // late.
            yield return new WaitForSeconds(1);
        }
    }
}
