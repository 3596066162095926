/// <summary>
/// 插屏广告类别
/// </summary>
public enum KDInterstitialADType
{
    HalfScreen,
    FullScreen
}
