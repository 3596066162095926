/// <summary>
/// 食物事件
/// </summary>
public enum FoodEventType
{
    Create,
    Eate,
    Vanish
}
