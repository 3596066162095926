/// <summary>
/// 蛇的状态
/// </summary>
public enum SnakeState
{
    Nomal = 0,
    Invincible = 1,
    Dead = 2
}
