/*
 * Turns drags on the view's joystick_touch child into direction angles. A touch begin stores its
 * point in _startX and _startY, each later move fires onMove with the angle from that point, and
 * the release fires onEnd with no data.
 */
using FairyGUI;
using UnityEngine;

/// <summary>
/// 摇杆: joystick_touch区域内的拖动给出角度
/// </summary>
public class JoystickModule : EventDispatcher
{
    private GObject _touchArea;
    private float _startX;
    private float _startY;

    /// <summary>
    /// data is the drag's angle in degrees (float) from its start, screen y down.
    /// </summary>
    public EventListener onMove;

    public EventListener onEnd;

    public JoystickModule(GComponent mainView)
    {
        onMove = new EventListener(this, "onMove");
        onEnd = new EventListener(this, "onEnd");

        _touchArea = mainView.GetChild("joystick_touch");
        _touchArea.onTouchBegin.Add(OnTouchBegin);
        _touchArea.onTouchMove.Add(OnTouchMove);
        _touchArea.onTouchEnd.Add(OnTouchEnd);
    }

    private void OnTouchBegin(EventContext context)
    {
        _startX = context.inputEvent.x;
        _startY = context.inputEvent.y;
    }

    private void OnTouchMove(EventContext context)
    {
        float dx = context.inputEvent.x - _startX;
        float dy = context.inputEvent.y - _startY;
        // Atan2 gives -180 to 180 with screen y growing downward: a drag of (10, 10) yields 45
        // (down and right), (0, -10) yields -90 (straight up), and no offset at all yields 0.
        float degrees = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
        onMove.Call(degrees);
    }

    private void OnTouchEnd(EventContext context)
    {
        onEnd.Call();
    }
}
