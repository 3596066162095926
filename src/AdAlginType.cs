/// <summary>
/// 横幅广告的位置
/// </summary>
public enum AdAlginType
{
    Buttom
}
