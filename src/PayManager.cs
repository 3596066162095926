using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 充值管理: 商品列表和下单
/// </summary>
public class PayManager
{
    /// <summary>
    /// Null until Init has read the product list.
    /// </summary>
    public static PayManager Instance;

    /// <summary>
    /// PlayerPrefs key of the product being paid; cleared when the payment arrives.
    /// </summary>
    public const string Key = "payproduct";

    public List<ProductInfo> Products { get; private set; }

    /// <summary>
    /// productInfo is the JSON of a Serialization&lt;ProductInfo&gt;: {"target":[{...}, ...]}.
    /// </summary>
    public static void Init(string productInfo)
    {
        var products = JsonUtility.FromJson<Serialization<ProductInfo>>(productInfo).ToList();
        Instance = new PayManager();
        Instance.Products = products ?? new List<ProductInfo>();
    }

    /// <summary>
    /// Keeps the product and asks the server for a WeChat order (answered by OnMsg 9).
    /// </summary>
    public void StartPay(ProductInfo product)
    {
        PlayerPrefs.SetString(Key, product.Id);
        Player.Mine.baseCall("reqPay", product.Id);
    }
}
