/// <summary>
/// 战斗模式
/// </summary>
public enum FightMode
{
    None = 0,
    Nomal = 1,
    FourVsFour = 2,
    OneVsOne = 3,
    EndLess = 4
}
