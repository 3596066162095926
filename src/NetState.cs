/// <summary>
/// Where the connection to the game server stands, as KBEClient reports it.
/// </summary>
public enum NetState
{
    None,
    ConnectFailed,
    CreateAccountOK,
    CreateAccountFail_NeedRightName,
    CreateAccountFail_SameName,
    Login,
    LoginFailed,
    PlayerIsOk
}
