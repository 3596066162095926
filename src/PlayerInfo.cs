/*
 * A serializable holder for a player's profile and balances. Unity's serializer, including
 * JsonUtility, reads and writes the private [SerializeField] fields. The public properties are
 * plain pass-throughs with no checks. Because field names are the serialized keys, renaming a
 * field changes which data it maps to.
 */
using UnityEngine;

[System.Serializable]
public class PlayerInfo
{
    [SerializeField]
    private string name;
    [SerializeField]
    private int bronze;
    [SerializeField]
    private int silver;
    [SerializeField]
    private int gold;
    [SerializeField]
    private int winWeight4;
    [SerializeField]
    private int winWeight1;
    [SerializeField]
    private int coinsDaily;
    [SerializeField]
    private string productInfo;
    [SerializeField]
    private string headIcon;
    [SerializeField]
    private ulong no;
    [SerializeField]
    private int wcp;
    [SerializeField]
    private string newVerAddr;

    public string Name
    {
        get
        {
            return name;
        }

        // Like every setter here, this stores null or empty values as given.
        set
        {
            name = value;
        }
    }

    public int Bronze
    {
        get
        {
            return bronze;
        }

        set
        {
            bronze = value;
        }
    }

    public int Silver
    {
        get
        {
            return silver;
        }

        set
        {
            silver = value;
        }
    }

    public int Gold
    {
        get
        {
            return gold;
        }

        set
        {
            gold = value;
        }
    }

    public int WinWeight4
    {
        get
        {
            return winWeight4;
        }

        set
        {
            winWeight4 = value;
        }
    }

    public int WinWeight1
    {
        get
        {
            return winWeight1;
        }

        set
        {
            winWeight1 = value;
        }
    }

    public int CoinsDaily
    {
        get
        {
            return coinsDaily;
        }

        set
        {
            coinsDaily = value;
        }
    }

    public string ProductInfo
    {
        get
        {
            return productInfo;
        }

        set
        {
            productInfo = value;
        }
    }

    public string HeadIcon
    {
        get
        {
            return headIcon;
        }

        set
        {
            headIcon = value;
        }
    }

    public ulong No
    {
        get
        {
            return no;
        }

        set
        {
            no = value;
        }
    }

    public int Wcp
    {
        get
        {
            return wcp;
        }

        set
        {
            wcp = value;
        }
    }

    public string NewVerAddr
    {
        get
        {
            return newVerAddr;
        }

        set
        {
            newVerAddr = value;
        }
    }
}
