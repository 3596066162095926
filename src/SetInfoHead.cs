/// <summary>
/// reqSetInfo的业务头部
/// </summary>
public enum SetInfoHead : byte
{
    // Value 1 is the flag write that SetFagValue sends as an int.
    Flag = 1,
    NickName = 2,
    HeadIcon = 3,
    GetDailyCoins = 4,
    ReqNoticeInfo = 5,
    ReqRewardITaskInfo = 6,
    GetTaskReward = 7
}
