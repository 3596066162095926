/*
 * Two WeChat data holders. WeChatUserInfo keeps a user's profile fields. WxpParam keeps an app id,
 * partner id, prepay id, nonce, timestamp and signature, all as strings. Each class stores values
 * in private [SerializeField] fields behind pass-through properties, so names like headimgurl and
 * nonceStr are the keys a Unity serializer maps. Only WxpParam carries [System.Serializable].
 */
using UnityEngine;

public class WeChatUserInfo
{
    [SerializeField]
    private string openid;
    [SerializeField]
    private string nickname;
    /// <summary>
    /// sex is the only int field in WeChatUserInfo; its value is passed through without any
    /// mapping.
    /// </summary>
    [SerializeField]
    private int sex;
    [SerializeField]
    private string province;
    [SerializeField]
    private string city;
    [SerializeField]
    private string country;
    [SerializeField]
    private string headimgurl;
    /// <summary>
    /// privilege is held as one string.
    /// </summary>
    [SerializeField]
    private string privilege;
    [SerializeField]
    private string unionid;

    /// <summary>
    /// Setters assign without checks, so null or empty strings are stored as given; the same holds
    /// for every property in both classes.
    /// </summary>
    public string Openid
    {
        get
        {
            return openid;
        }

        set
        {
            openid = value;
        }
    }

    public string Nickname
    {
        get
        {
            return nickname;
        }

        set
        {
            nickname = value;
        }
    }

    public int Sex
    {
        get
        {
            return sex;
        }

        set
        {
            sex = value;
        }
    }

    public string Province
    {
        get
        {
            return province;
        }

        set
        {
            province = value;
        }
    }

    public string City
    {
        get
        {
            return city;
        }

        set
        {
            city = value;
        }
    }

    public string Country
    {
        get
        {
            return country;
        }

        set
        {
            country = value;
        }
    }

    public string Headimgurl
    {
        get
        {
            return headimgurl;
        }

        set
        {
            headimgurl = value;
        }
    }

    public string Privilege
    {
        get
        {
            return privilege;
        }

        set
        {
            privilege = value;
        }
    }

    public string Unionid
    {
        get
        {
            return unionid;
        }

        set
        {
            unionid = value;
        }
    }
}

/// <summary>
/// [System.Serializable] also lets Unity serialize this type when it is a field inside another
/// serialized object.
/// </summary>
[System.Serializable]
public class WxpParam
{
    [SerializeField]
    private string appId;
    [SerializeField]
    private string partnerId;
    [SerializeField]
    private string prepayId;
    [SerializeField]
    private string nonceStr;
    /// <summary>
    /// timeStamp is a string rather than a number, so it is kept exactly as given, with no
    /// conversion or range limit.
    /// </summary>
    [SerializeField]
    private string timeStamp;
    /// <summary>
    /// Nothing here computes or checks sign; it is stored and returned as given.
    /// </summary>
    [SerializeField]
    private string sign;

    public string AppId
    {
        get
        {
            return appId;
        }

        set
        {
            appId = value;
        }
    }

    public string PartnerId
    {
        get
        {
            return partnerId;
        }

        set
        {
            partnerId = value;
        }
    }

    public string PrepayId
    {
        get
        {
            return prepayId;
        }

        set
        {
            prepayId = value;
        }
    }

    public string NonceStr
    {
        get
        {
            return nonceStr;
        }

        set
        {
            nonceStr = value;
        }
    }

    public string TimeStamp
    {
        get
        {
            return timeStamp;
        }

        set
        {
            timeStamp = value;
        }
    }

    public string Sign
    {
        get
        {
            return sign;
        }

        set
        {
            sign = value;
        }
    }
}
