/// <summary>
/// 战斗等级
/// </summary>
public enum FightLevel
{
    None = 0,
    Bronze = 1,
    Silver = 2,
    Gold = 3,
    DudeMode = 4
}
