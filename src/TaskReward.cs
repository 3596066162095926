/*
 * Holds a task's description, reward amount and accept value behind pass-through properties.
 * Unlike PlayerInfo and SimpleConfig, the class carries no [System.Serializable] attribute.
 */
using UnityEngine;

public class TaskReward
{
    [SerializeField]
    private string desc;
    [SerializeField]
    private int reward;
    /// <summary>
    /// accept is an int, not a bool.
    /// </summary>
    [SerializeField]
    private int accept;

    public string Desc
    {
        get
        {
            return desc;
        }

        set
        {
            desc = value;
        }
    }

    public int Reward
    {
        get
        {
            return reward;
        }

        set
        {
            reward = value;
        }
    }

    public int Accept
    {
        get
        {
            return accept;
        }

        set
        {
            accept = value;
        }
    }
}
