/// <summary>
/// 横幅广告在屏幕上的位置, 数值原样传给广告SDK
/// </summary>
public enum BannerPosition
{
    Bottom,
    Top
}
