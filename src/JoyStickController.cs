/*
 * Connects the on-screen joystick to the local player's snake. Create must run first to build the
 * singleton, its panel and the JoystickModule, and to subscribe OnMove and OnEnd; input does
 * nothing until MySnakeController is set. OnMove turns the joystick angle into 0 to 360 degrees
 * and sends it to the server through KBEngine events whenever it moves 5 degrees or more. It also
 * starts a coroutine on the snake that turns the eyeballs during a drag. OnEnd sends the last
 * angle, stops the coroutine by resetting _setAngle to -1, and straightens the eyes.
 */
using UnityEngine;
using System.Collections;

public class JoyStickController
{
    public static JoyStickController Instance = null;

    public static void Create()
    {
        Instance = new JoyStickController();
        Instance.StickUI = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "GameControlPanel").asCom;
        Tools.SetComponentFullScreen(Instance.StickUI);        
        Instance.JoyStick = new JoystickModule(Instance.StickUI);
        Instance.JoyStick.onMove.Add(Instance.OnMove);
        Instance.JoyStick.onEnd.Add(Instance.OnEnd);
    }
    #region 图形界面        

    public SnakeController MySnakeController { get; set; }

    public JoystickModule JoyStick { get; set; }

    public FairyGUI.GComponent StickUI { get; set; }
    

    void Start()
    {
    }

    /// <summary>
    /// Starting at -10000 means the first move of a drag always differs by at least 5 degrees, so
    /// it is always sent.
    /// </summary>
    private float _lastSendAngle = -10000.0f;
    /// <summary>
    /// A negative value means no drag is active; the SetAngle loop runs only while this is 0 or
    /// more.
    /// </summary>
    private float _setAngle = -1;

    public bool Enabled
    {
        set
        {
            // Index 0 places the panel beneath every other GRoot child.
            if (value)
                FairyGUI.GRoot.inst.AddChildAt(StickUI, 0);
            else if (StickUI.parent != null)
                StickUI.RemoveFromParent();
        }
    }

    void OnMove(FairyGUI.EventContext context)
    {
        if (MySnakeController != null)
        {
            // Negating the value and adding 360 when the result is negative maps it into 0 to 360;
            // for example, data 30 gives -30, which becomes 330.
            float angle = -(float)context.data;
            if (angle < 0)
                angle = angle + 360;

            if (Mathf.Abs(angle - _lastSendAngle) >= 5.0f)
            {
                _lastSendAngle = angle;
                // Halving makes the angle fit in a byte at 2-degree precision; 330 is sent as 165.
                KBEngine.Event.fireIn("ReqUpdateAngle", MySnakeController.Player, (byte)(angle / 2));
            }
            
            // Only the first move of a drag starts the coroutine. Later moves just update
            // _setAngle, which the running coroutine reads every frame.
            if (_setAngle < 0)
            {
                _setAngle = angle;
                MySnakeController.StartCoroutine(SetAngle());
            }
            _setAngle = angle;
        }
    }

    void OnEnd(FairyGUI.EventContext context)
    {
        if (MySnakeController != null)
        {
            if (_setAngle > 0)
            {
                KBEngine.Event.fireIn("ReqUpdateAngle", MySnakeController.Player, (byte)(_setAngle / 2));
            }
            // Setting -1 ends the SetAngle loop on its next frame.
            _setAngle = -1;
            MySnakeController._leftEyeBall.localEulerAngles = Vector3.zero;
            MySnakeController._rightEyeBall.localEulerAngles = Vector3.zero;
            _lastSendAngle = -10000.0f;
        }
    }
    IEnumerator SetAngle()
    {
        while (_setAngle >= 0)
        {
            // These are world rotations with the same minus-90 offset that SnakeController applies
            // to the head.
            MySnakeController._leftEyeBall.eulerAngles = new Vector3(0f, 0f, _setAngle - 90);
            MySnakeController._rightEyeBall.eulerAngles = new Vector3(0f, 0f, _setAngle - 90);
            yield return 1;
        }
    }
    #endregion
}
