/*
 * Serializable connection settings: a host string, a port number and an integer version. The
 * Version property reads and writes the field named ver, so serialized data uses the key ver, not
 * Version.
 */
using UnityEngine;

[System.Serializable]
public class SimpleConfig
{
    [SerializeField]
    private string ip;
    [SerializeField]
    private int port;
    [SerializeField]
    private int ver;

    public string Ip
    {
        get
        {
            return ip;
        }

        set
        {
            ip = value;
        }
    }

    public int Port
    {
        get
        {
            return port;
        }

        set
        {
            port = value;
        }
    }

    public int Version
    {
        get
        {
            return ver;
        }

        set
        {
            ver = value;
        }
    }
}
