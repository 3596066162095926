/*
 * Moves its object at 6 units per second toward the point at Index in its SnakeController's _paths
 * list, reading a new target each time the last one is reached. SnakeController and Index must be
 * set before the first Update.
 */
using UnityEngine;

public class MoveController : MonoBehaviour
{
    public SnakeController SnakeController { get; set; }

    public int Index { get; set; }

    Vector3 _moveDiretion;       
    Transform _transForm;
    Vector3 _target;

    private float _leftLength = 0;

    private float _moveSpeed = 6f;



    // Use this for initialization
    void Start()
    {
        _transForm = GetComponent<Transform>();        
        _leftLength = 0;
    }

    void Update()
    {
        // With no distance left, a new target is read; if the object already sits on it, the frame
        // does nothing.
        if (_leftLength == 0 && !ChangTarget())
            return;

        float delta = Time.deltaTime * _moveSpeed;
        // The final step snaps onto the target so it never overshoots; for example, 0.05 left with
        // a delta of 0.1 lands exactly on it.
        if (_leftLength <= delta)
        {
            _leftLength = 0;
            transform.position = _target;
        }
        else
        {
            this.transform.position = this.transform.position + _moveDiretion * delta;
            _leftLength -= delta;
        }
    }

    private bool ChangTarget()
    {
        _target = SnakeController._paths[Index];
        if (_transForm.position == _target)
            return false;

        var sub = _target - transform.position;
        _leftLength = sub.magnitude;
        _moveDiretion = sub.normalized;
        return true;
    }
}
