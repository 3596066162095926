/*
 * Draws one player's snake as a chain of head, body and tail sprite transforms under a shared
 * parent, and moves them from position updates. CreateSnake replaces any snake with the same Pid
 * and builds the nodes from the given positions. For the local player it also swaps in the fight
 * UI and hands the snake to the joystick. Update collects new head points from Player.HeadPaths,
 * and MoveBodies spreads them into _paths, where node i follows _paths[i * _inteval], then tweens
 * every node there and resizes the chain when the length changes. LateUpdate moves the name label
 * over the head after a move has marked it stale.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class SnakeController : MonoBehaviour
{
    /// <summary>
    /// This is the shared root for every snake. DestroySnakes destroys it and clears the reference,
    /// so the next CreateSnake builds a new one.
    /// </summary>
    public static GameObject _allSnakeParen;

    /// <summary>
    /// A dense trail of points with the newest at index 0; with _inteval at 2, node i reads
    /// _paths[2 * i].
    /// </summary>
    public List<Vector2> _paths = new List<Vector2>();

    public List<Transform> _snakeNodes = new List<Transform>();

    /// <summary>
    /// Renderers are kept in node order, head first and tail last; growing and shrinking keep them
    /// aligned with _snakeNodes.
    /// </summary>
    private List<SpriteRenderer> _renders = new List<SpriteRenderer>();    
    
    private float _sendRad = 3;

    private float _lastSendAngleTime = -1;
    
    public Player Player { get; set; }

    /// <summary>
    /// This is a coroutine because the local-player branch has to wait until
    /// MainUIController.Instance exists.
    /// </summary>
    public static System.Collections.IEnumerator CreateSnake(Player player,List<Vector2> positions)
    {
        if (_allSnakeParen == null)
        {
            _allSnakeParen = new GameObject("snakeparent");
            _allSnakeParen.transform.position = Vector3.zero;
            _allSnakeParen.transform.localScale = Vector3.one;
        }
        else
        {
            var controllers = _allSnakeParen.GetComponentsInChildren<SnakeController>(true);
            // Any existing snake with the same Pid is destroyed. Unity applies Destroy at the end
            // of the frame, so the old object's OnDestroy runs after the new snake is linked.
            for  ( int i = controllers.Length - 1; i >= 0; i--)
            {
               if (controllers[i].Player.Pid == player.Pid)
                    GameObject.Destroy(controllers[i].gameObject);
            }
        }

        var go = new GameObject("snake_" + player.Name);
        go.transform.parent = _allSnakeParen.transform;
        var controller = go.AddComponent<SnakeController>();
        player.renderObj = controller;
        controller.Player = player;
        controller.InitSnakes(positions);
        if (player.isPlayer())
        {
            while (MainUIController.Instance == null) yield return 1;
            if (MainUIController.Instance != null && MainUIController.Instance.UI.parent != null)
                MainUIController.Instance.UI.RemoveFromParent();

            // The team panel is disposed only in the Nomal and FourVsFour modes.
            if (MainUIController.Instance.FightMode == FightMode.Nomal || MainUIController.Instance.FightMode == FightMode.FourVsFour)
            {
                var teamUI = FairyGUI.GRoot.inst.GetChild("team");
                if (teamUI != null)
                    teamUI.Dispose();
            }            

            var deathUI = FairyGUI.GRoot.inst.GetChild("deathUI");
            if (deathUI != null)
                deathUI.Dispose();

            KBEngine.Event.fireOut("OnBeginFight");
            JoyStickController.Instance.MySnakeController = controller;
            JoyStickController.Instance.Enabled = true;
            // The game UI is built only once, so a later respawn reuses the existing controller.
            // The package component and controller type depend on the fight mode, and the UI is
            // added at index 0 beneath other stage children.
            if (GameUIController.Instance == null)
            {
                FairyGUI.GComponent gameUI = null;
                GameUIController gameUIController = null;
                switch (MainUIController.Instance.FightMode)
                {
                    case FightMode.Nomal:
                    case FightMode.EndLess:
                        gameUI = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "GameUI").asCom;
                        gameUIController = gameUI.displayObject.gameObject.AddComponent<GameUIController>();                       
                        break;
                    case FightMode.FourVsFour:
                        gameUI = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "GameUI444").asCom;
                        gameUIController = gameUI.displayObject.gameObject.AddComponent<GameUIController4vs4vs4>();                        
                        break;
                    case FightMode.OneVsOne:
                        gameUI = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "GameUI1v1").asCom;
                        gameUIController = gameUI.displayObject.gameObject.AddComponent<GameUIController1vs1>();                        
                        break;
                }
                gameUIController.UI = gameUI;
                Tools.SetComponentFullScreen(gameUI);
                FairyGUI.GRoot.inst.AddChildAt(gameUI, 0);
            }
        }        
    }        
    
    /// <summary>
    /// Set by ChangLength. MoveBodies then applies the difference between Player.BodyLength and the
    /// node count on its next pass.
    /// </summary>
    bool _lengthChanged = false;

    internal void ChangLength()
    {
        _lengthChanged = true;
    }

    /// <summary>
    /// A positive change adds body nodes just ahead of the tail, a negative one removes the bodies
    /// just ahead of the tail, and zero only clears the flag.
    /// </summary>
    internal void ProcessChangLength(int lengthChange)
    {
        _lengthChanged = false;
        if (lengthChange > 0)
        {//增长
            while (lengthChange > 0)
            {
                lengthChange--;
                //复制尾巴                
                var pos = (Vector2)_snakeNodes[_snakeNodes.Count - 1].position;
                int newIndex = _snakeNodes.Count;                
                // Inserting _inteval copies of the tail position at the tail's old slot shifts the
                // tail's points back by _inteval. For example, with 5 nodes: slots 8 and 9 receive
                // the copies, the old tail point moves to slot 10 (the tail's new slot 2 * 5), and
                // the new node at index 4 reads slot 8.
                int index = _inteval * (newIndex - 1);
                for ( int i = 0; i < _inteval; i++)
                {
                    _paths.Insert(index + i, pos);
                }
                var prefab = UnityEngine.Object.Instantiate<GameObject>(UnityEngine.Resources.Load<GameObject>("Prefab/snakes/body" + Player.SubIndex));
                Transform node = prefab.GetComponent<Transform>();
                node.position = pos;
                node.name = newIndex.ToString();
                prefab.tag = Const.SnakeBodyTag;
                prefab.layer = LayerMask.NameToLayer(Const.SnakeBodyTag);
                var render = prefab.GetComponent<SpriteRenderer>();
                // The new body takes the tail's sorting order and the tail drops one lower, so the
                // tail is still drawn beneath the body ahead of it.
                int order = _renders[_renders.Count - 1].sortingOrder;                
                render.sortingOrder = order;
                _renders[_renders.Count - 1].sortingOrder = order - 1;                
                node.SetParent(this.transform);
                node.localScale = new Vector3(Player.Scale, Player.Scale, 1);
                // Inserting at Count - 1 keeps the tail last in both lists.
                _snakeNodes.Insert(newIndex - 1, node);
                _renders.Insert(newIndex - 1, render);
            }
        }
        else if (lengthChange < 0)
        {//缩减
            for (; lengthChange < 0; lengthChange++)
            {
                //最后一个节点改成尾巴节点
                var lastBody = _snakeNodes[_snakeNodes.Count - 2];
                // The tail moves onto the removed body's position, so no gap appears. _paths is
                // left unchanged, and the tail now reads the slot that body used.
                _snakeNodes[_snakeNodes.Count - 1].position = lastBody.position;
                _snakeNodes.RemoveAt(_snakeNodes.Count - 2);
                _renders.Remove(lastBody.GetComponent<SpriteRenderer>());
                GameObject.Destroy(lastBody.gameObject);
            }
        }
    }
    
    internal void Leave(bool isDeath = false)
    {        
        // For the local player's death, ProcessMeDie runs before the snake is destroyed; the
        // gameObject check uses Unity's test for a destroyed object.
        if (isDeath && Player.isPlayer())
            Player.ProcessMeDie();
        if (gameObject)
        {
            Player.renderObj = null;
            GameObject.Destroy(this.gameObject);
        }
    }

    void OnDestroy()
    {
        // The name label lives on GRoot rather than under this object, so it has to be disposed
        // here; any running angry tween is killed as well.
        if (_txtName != null)
            _txtName.Dispose();
        if (_tweener != null)
            _tweener.Kill(false);
        // A snake made again for the same player is linked before this old one is gone.
        if (ReferenceEquals(Player.renderObj, this))
            Player.renderObj = null;
    }
        
    #region 图形界面

    FairyGUI.GObject _txtName;

    /// <summary>
    /// JoyStickController also rotates these eye transforms while the joystick is dragged.
    /// </summary>
    public Transform _leftEyeBall,_rightEyeBall;
    CircleCollider2D _circleCollider;
    Tweener _tweener;
    public Transform Head;
    Camera _camera;
    Transform _cameraTrans;
    GameObject _normalEye;
    GameObject _angryEye;
    GameObject _invincibleObj;
    SpriteRenderer _tailRender;

    private float _rotateSpeed = 800;

    /// <summary>
    /// The number of path points between consecutive nodes in _paths.
    /// </summary>
    int _inteval = 2;

    private bool _init;

    /// <summary>
    /// Head points from the server, with the number of interpolation steps in z, waiting for
    /// MoveBodies to expand them.
    /// </summary>
    private List<Vector3> _tmpPath = new List<Vector3>();
    /// <summary>
    /// The last head point already expanded into _paths; new points are interpolated from here.
    /// </summary>
    private Vector2 _lastPostion = Vector2.zero;
    /// <summary>
    /// The first batch of head points is placed directly, without tweens.
    /// </summary>
    private bool _isFirst = true;
    private float _nextClipPathTime;

    /// <summary>
    /// Positions are expected head first. A list shorter than BodyLength yields fewer nodes, and
    /// the local player needs at least two points to work out the starting heading.
    /// </summary>
    private void InitSnakes(List<Vector2> positions)
    {
        _txtName = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "name");
        _txtName.SetPivot(0.5f, 0.5f, true);
        string tag = Const.SnakeBodyTag;
        gameObject.tag = tag;
        gameObject.transform.position = Vector3.zero;        
        int layer = LayerMask.NameToLayer(tag);
        float r = 0;
        _camera = GameObject.Find("Camera").GetComponent<Camera>();
        if (Player.isPlayer())
        {
            _cameraTrans = _camera.transform;
            _cameraTrans.position = positions[0];
            // The heading points from the second node toward the head, in 0 to 360 degrees; other
            // players keep r at 0. For example, dir (0,1) gives 90, so the head rotation becomes
            // 0.
            var dir = positions[0] - positions[1];
            r = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            if (r < 0)
                r = r + 360;                
        }
        var bodyLength = Player.BodyLength;
        for (int i = 0; i < bodyLength; i++)
        {
            GameObject prefab = null;
            if (i >= positions.Count)
                break;            
            Transform trans = null;
            if (i == 0)
            {
                prefab = UnityEngine.Object.Instantiate<GameObject>(UnityEngine.Resources.Load<GameObject>("Prefab/snakes/head" + Player.SubIndex));                
                var render = prefab.transform.Find("body").GetComponent<SpriteRenderer>();
                _renders.Add(render);
                _normalEye = prefab.transform.Find("eye1").gameObject;
                _angryEye = prefab.transform.Find("angry").gameObject;
                _leftEyeBall = _normalEye.transform.Find("eyeleft");
                _rightEyeBall = _normalEye.transform.Find("eyeright");
                _invincibleObj = prefab.transform.Find("nodie").gameObject;
                if (Player.SnakeState == SnakeState.Invincible)
                    _invincibleObj.SetActive(true);
                else
                    _invincibleObj.SetActive(false);
                _angryEye.SetActive(false);                
                Head = prefab.transform;
                _circleCollider = prefab.GetComponent<CircleCollider2D>();
            }
            else if (i == bodyLength - 1)
            {
                prefab = UnityEngine.Object.Instantiate<GameObject>(UnityEngine.Resources.Load<GameObject>("Prefab/snakes/tail" + Player.SubIndex));                
                var render = prefab.GetComponent<SpriteRenderer>();
                _renders.Add(render);                
                // A sorting order of -i draws each node beneath the one ahead of it.
                render.sortingOrder = -i;                
            }
            else
            {
                prefab = UnityEngine.Object.Instantiate<GameObject>(UnityEngine.Resources.Load<GameObject>("Prefab/snakes/body" + Player.SubIndex));
                var render = prefab.GetComponent<SpriteRenderer>();
                _renders.Add(render);                
                render.sortingOrder = -i;
            }
            trans = prefab.GetComponent<Transform>();            
            trans.position = positions[i];            
            if (i == 0)
            {                
                _paths.Add(positions[i]);
                prefab.tag = Const.SnakeHeadTag;
                prefab.layer = LayerMask.NameToLayer(Const.SnakeHeadTag);
            }
            else
            {                
                // Adds _inteval points from the previous node toward this one, ending exactly on
                // it. For example, with the previous node at (0,0) and this one at (2,0), inc is
                // (-1,0) and the points added are (1,0) then (2,0), so node 1 lands on _paths[2].
                var inc = (positions[i - 1] - positions[i]) / _inteval;
                for ( int j = 0; j < _inteval; j++)
                {
                    var pos = positions[i] + inc * (_inteval - j - 1); 
                    _paths.Add(pos);
                }
                prefab.tag = tag;
                prefab.layer = layer;
            }

            trans.name = i.ToString();            
            trans.SetParent(this.transform);
            trans.localScale = new Vector3(Player.Scale, Player.Scale, 1);
            _snakeNodes.Add(trans);
        }
        // Only the head gets the starting rotation; SetMoveDirection uses the same minus-90
        // offset.
        _snakeNodes[0].eulerAngles = new Vector3(0, 0, r - 90);
        _lastPostion = Head.position;
        _init = true;
        // MoveBodies keeps running for the snake's whole lifetime.
        StartCoroutine(MoveBodies());        
        FairyGUI.GRoot.inst.AddChild(_txtName);
        _txtName.text = Player.Name;
        NeedRereshName();
    }
    public void StateChange()
    {
        if (Player.SnakeState == SnakeState.Nomal)
        {
            _invincibleObj.SetActive(false);
        }
        else if (Player.SnakeState == SnakeState.Invincible)
        {
            _invincibleObj.SetActive(true);
        }
    }

    public void ScaleChanged()
    {
        var scale = new Vector3(Player.Scale, Player.Scale, 1);
        for ( int i = 0; i < _snakeNodes.Count; i++)
        {
            _snakeNodes[i].localScale = scale;
        }
    }

    /// <summary>
    /// The real-time moment after which the next AI steering check may run.
    /// </summary>
    private float _timeIntevalForAiAngle = -1;
    void Update()
    {

        if (!_init || Player.IsDead)
            return;

        // Non-player snakes controlled by this client, whose ControledPid matches the local
        // player's Pid, are steered here at most every 0.2 s.
        if (!Player.isPlayer() && Player.ControledPid == global::Player.Mine.Pid
            && Time.realtimeSinceStartup > _timeIntevalForAiAngle)
        {
            _timeIntevalForAiAngle = Time.realtimeSinceStartup + 0.2f;
            // The search radius is ten times the head collider's radius scaled by the head.
            var colliders = Physics2D.OverlapCircleAll(Head.position, _circleCollider.radius * Head.localScale.x * 10, Const.SnakeLayer, float.MinValue, float.MaxValue);
            if (colliders != null && colliders.Length > 0)
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    // Each collider's parent is expected to hold a SnakeController. The snake's
                    // own nodes and teammates sharing a nonzero TeamID are skipped.
                    if (colliders[i].transform.parent.GetComponent<SnakeController>() != this)
                    {
                        if (Player.TeamID != 0 && Player.TeamID == colliders[i].transform.parent.GetComponent<SnakeController>().Player.TeamID)
                            continue; //同一队的蛇
                        // The snake turns to head straight away from the first other snake found,
                        // and the angle is sent halved. For example, a node directly to the left
                        // of the head gives dir pointing along +x, so 0 degrees.
                        var dir = Head.position - colliders[i].transform.position;
                        var rad = Mathf.Atan2(dir.y, dir.x);
                        int r = (int)(rad * Mathf.Rad2Deg);
                        if (r < 0)
                            r = r + 360;
                        KBEngine.Event.fireIn("ReqUpdateAngle", Player, (byte)(r / 2));
                        break;
                    }
                }
            }
        }

        if (Player.HeadPaths.Count > 0)
        {            
            if (_isFirst)
            {
                // On the first batch, every point is expanded at once and the nodes are placed
                // directly.
                Vector3[] headPaths = Player.HeadPaths.ToArray();
                Player.HeadPaths.Clear();                
                for ( int i = 0; i < headPaths.Length; i++)
                {
                    int length = (int)headPaths[i].z;
                    Vector2 curPos = headPaths[i];
                    // Each head point is split into z equal steps inserted at the front. For
                    // example, from (0,0) to (3,0) with z at 3, the points (1,0), (2,0) and (3,0)
                    // are inserted, leaving (3,0) at index 0.
                    Vector2 toPos = (curPos - _lastPostion) / length;
                    for ( int j = 1;j <= length; j++)
                    {
                        _paths.Insert(0, _lastPostion + toPos * j);
                    }
                    _lastPostion = (Vector2)headPaths[i];
                }
                MoveBodiesDirect();                
                _isFirst = false;
            }
            else
            {                
                _tmpPath.AddRange(Player.HeadPaths);
                Player.HeadPaths.Clear();
            }
        }

        // Once a second, _paths is trimmed to (nodes + 5) * _inteval points; with 10 nodes, 30 are
        // kept.
        if (Time.realtimeSinceStartup > _nextClipPathTime)
        { //路径太长裁剪
            _nextClipPathTime = Time.realtimeSinceStartup + 1f;            
            var max = (_snakeNodes.Count + 5) * _inteval;
            if (_paths.Count > max)
            {
                _paths.RemoveRange(max, _paths.Count - max);
            }                
        }
    }

    /// <summary>
    /// Each pass applies any pending length change, expands all queued head points into _paths,
    /// then tweens every node to its slot.
    /// </summary>
    IEnumerator MoveBodies()
    {
        while (true)
        {
            if (_lengthChanged)
            {
                ProcessChangLength((int)Player.BodyLength - _snakeNodes.Count);
            }

            bool move = false;
            int count = 0;
            while (_tmpPath.Count > 0)
            {
                int length = (int)_tmpPath[0].z;
                Vector2 curPos = _tmpPath[0];
                _tmpPath.RemoveAt(0);
                Vector2 toPos = (curPos - _lastPostion) / length;
                for (int j = 1; j <= length; j++)
                {                   
                    _paths.Insert(0, _lastPostion + toPos * j);
                }
                _lastPostion = curPos;
                move = true;
                count++;
            }

            if (move)
            {
                // The tween time is 0.08 s per batch for up to 4 batches, so 3 batches take 0.24
                // s; 5 or more fall back to 0.08 s. The loop waits that long before the next pass.
                var time = 0.08f;
                if (count <= 4)
                    time = 0.08f * count;
                for (int i = 0; i < _snakeNodes.Count; i++)
                {
                    if (i == 0)
                    {
                        SetMoveDirection(i, time);
                        // Only the head's tween moves the camera and marks the label, on every
                        // tween update; the head and the tail are the only nodes rotated.
                        _snakeNodes[i].DOMove(_paths[i * _inteval], time).OnUpdate(UpdateCameralAndName);
                    }
                    else if (i == _snakeNodes.Count - 1)
                    {
                        _snakeNodes[i].DOMove(_paths[i * _inteval], time);
                        SetMoveDirection(i, time);
                    }
                    else
                    {
                        _snakeNodes[i].DOMove(_paths[i * _inteval], time);
                    }
                }
                yield return new WaitForSeconds(time);
                NeedRereshName();
            }
            else
            {
                // With no new points, it checks again on the next frame.
                yield return 1;
            }
        }
    }

    /// <summary>
    /// Turns node i to face its target path slot. The local player's head rotates by tween over
    /// time, while other nodes, other players and zero time snap at once.
    /// </summary>
    private void SetMoveDirection(int i,float time)
    {
        var dy = _paths[i * _inteval].y - _snakeNodes[i].position.y;
        var dx = _paths[i * _inteval].x - _snakeNodes[i].position.x;
        float rad = Mathf.Atan2(dy, dx);
        if (i != 0 || !Player.isPlayer() || time == 0)
            _snakeNodes[i].eulerAngles = new Vector3(0, 0, rad * Mathf.Rad2Deg - 90);
        else
            _snakeNodes[i].DORotate(new Vector3(0, 0, rad * Mathf.Rad2Deg - 90), time, RotateMode.Fast);                
    }

    private void UpdateCameralAndName()
    {
        if (Player.isPlayer())
        {
            _camera.transform.position = Head.position;
            if(GameUIController.Instance != null)
                GameUIController.Instance.NeedRefreshPostion = true;
        }
        NeedRereshName();
    }

    public static void DestroySnakes()
    {
        GameObject.Destroy(_allSnakeParen);
        _allSnakeParen = null;
    }

    /// <summary>
    /// Places each node on every _inteval-th path point without tweens, then moves the camera for
    /// the local player.
    /// </summary>
    private void MoveBodiesDirect()
    {
        int bodyCount = _snakeNodes.Count;
        int bodyIndex = 0;        
        SetMoveDirection(0, 0);
        SetMoveDirection(bodyCount - 1, 0);
        for (int i = 0; i < _paths.Count; i++)
        {
            if (i % _inteval == 0)
            {
                _snakeNodes[bodyIndex].position = _paths[i];
                bodyIndex++;                    
                if (bodyIndex >= bodyCount)
                    break;
                    
            }
        }
        if (Player.isPlayer())
        {
            _camera.transform.position = _paths[0];
            if (GameUIController.Instance != null)
                GameUIController.Instance.NeedRefreshPostion = true;
        }
        NeedRereshName();
    }

    /// <summary>
    /// State 1 shows the angry eyes and pulses all renderers between gray and white every 0.5 s,
    /// looping until another state kills the tween and restores white.
    /// </summary>
    public void OnAngry(byte state)
    {
        if (state == 1)//开始狂暴
        {
            _normalEye.SetActive(false);
            _angryEye.SetActive(true);
            _tweener = DOTween.To(() => Color.gray, SetColor, Color.white, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }
        else
        {
            _normalEye.SetActive(true);
            _angryEye.SetActive(false);
            _tweener.Kill(false);
            _tweener = null;
            for (int i = 0; i < _renders.Count; i++)
            {
                _renders[i].color = Color.white;
            }
        }
    }

    private void SetColor(Color value)
    {
        for (int i = 0; i < _renders.Count; i++)
        {
            _renders[i].color = value;
        }
    }

    /// <summary>
    /// Set by moves; LateUpdate repositions the label at most once per frame.
    /// </summary>
    bool _refreshName = false;

    private void NeedRereshName()
    {
        _refreshName = true;
    }

    private void LateUpdate()
    {
        if (_refreshName)
        {
            _refreshName = false;
            Vector3 v = Head.position;
            v = _camera.WorldToScreenPoint(v);
            // The label is hidden while the head's screen point lies outside the screen.
            if (v.x < 0 || v.x > Screen.width || v.y < 0 || v.y > Screen.height)
            {
                _txtName.visible = false;
                return;
            }
            // Unity's screen y grows upward while FairyGUI's grows downward, so y is flipped
            // before conversion; the label then sits 40 units above the head.
            v.y = Screen.height - v.y;
            _txtName.xy = FairyGUI.GRoot.inst.GlobalToLocal(v) + new Vector2(0, -40);
            _txtName.visible = true;
        }
    }
    #endregion
}
