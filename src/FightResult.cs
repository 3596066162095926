/// <summary>
/// 好友挑战的应答 (1 发起挑战, 2 撤回)
/// </summary>
public enum FightResult
{
    Accepted = 3,
    Rejected = 4
}
