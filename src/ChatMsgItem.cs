/// <summary>
/// 一条聊天: 发送者编号和内容
/// </summary>
public class ChatMsgItem
{
    public ulong No { get; set; }
    public string Msg { get; set; }
}
