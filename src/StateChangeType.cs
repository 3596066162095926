/// <summary>
/// 玩家状态变化的类别
/// </summary>
public enum StateChangeType
{
    SnakeState,
    LengthChange,
    KillNumChange,
    WeightChange,
    ScaleChange
}
