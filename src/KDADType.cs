/// <summary>
/// 广告SDK的广告类型码
/// </summary>
public class KDADType
{
    public const int Banner = 1;
}
