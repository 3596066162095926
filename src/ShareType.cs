/// <summary>
/// 微信分享的场景, 数值原样传给微信插件
/// </summary>
public enum ShareType
{
    Session = 0,
    Timeline = 1
}
