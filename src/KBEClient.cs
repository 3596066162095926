using System.Text;
using KBEngine;
using UnityEngine;

/// <summary>
/// Drives the KBEngine client: creates the app, pumps the network and both event queues each
/// frame and turns the app's events into NetState for the login flow.
/// </summary>
public class KBEClient : MonoBehaviour
{
    public string ip;
    public int port;

    public NetState NetState { get; set; }

    void Awake()
    {
        if (KBEngineApp.app == null)
        {
            new KBEngineApp();
        }
        KBEngine.Event.registerOut("onConnectionState", this, "onConnectionState");
        KBEngine.Event.registerOut("onCreateAccountResult", this, "onCreateAccountResult");
        KBEngine.Event.registerOut("onLoginFailed", this, "onLoginFailed");
        KBEngine.Event.registerOut("onLoginSuccessfully", this, "onLoginSuccessfully");
    }

    /// <summary>
    /// Logs in on a fresh connection; after Tools.Relogin the old entities are dropped with it.
    /// </summary>
    public void login(string name, string pwd, string datas)
    {
        NetState = NetState.None;
        Prepare().login(name, pwd, Encoding.UTF8.GetBytes(datas ?? string.Empty));
    }

    public void createAccount(string name, string pwd, string datas)
    {
        NetState = NetState.None;
        Prepare().createAccount(name, pwd, Encoding.UTF8.GetBytes(datas ?? string.Empty));
    }

    KBEngineApp Prepare()
    {
        KBEngineApp.app.ip = ip;
        KBEngineApp.app.port = port;
        return KBEngineApp.app;
    }

    void Update()
    {
        if (KBEngineApp.app == null)
        {
            return;
        }
        KBEngineApp.app.process();
        KBEngine.Event.processInEvents();
        KBEngine.Event.processOutEvents();
    }

    void OnApplicationFocus(bool focus)
    {
        // Only once the player entity of this connection exists.
        if (Player.Mine != null && KBEngineApp.app != null && KBEngineApp.app.player() == Player.Mine)
        {
            Player.Mine.ReqHeart(focus ? (byte)1 : (byte)0);
        }
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
        KBEngineApp.Reset();
    }

    public void onConnectionState(bool success)
    {
        if (!success)
        {
            NetState = NetState.ConnectFailed;
        }
    }

    public void onCreateAccountResult(ushort code)
    {
        switch (code)
        {
            case 0:
                NetState = NetState.CreateAccountOK;
                break;
            case 1:
                NetState = NetState.CreateAccountFail_SameName;
                break;
            case 2:
                NetState = NetState.CreateAccountFail_NeedRightName;
                break;
        }
    }

    public void onLoginFailed(ushort code)
    {
        NetState = NetState.LoginFailed;
    }

    public void onLoginSuccessfully(ulong uuid, int entityId, Account account)
    {
        NetState = NetState.Login;
    }
}
