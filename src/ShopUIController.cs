/*
 * Runs the recharge window. Assigning UI starts Init, which registers for OnPlayerInfoChange,
 * shows the player's coins and fills the goods slots from PayManager products. Clicking a slot
 * passes its product to StartPay, and the event registration is removed on destroy.
 */
using FairyGUI;
using UnityEngine;

/// <summary>
/// 充值界面
/// </summary>
public class ShopUIController : MonoBehaviour
{
    private GComponent _ui;

    public GComponent UI
    {
        get
        {
            return _ui;
        }
        set
        {
            _ui = value;
            Init();
        }
    }

    void Init()
    {
        KBEngine.Event.registerOut("OnPlayerInfoChange", this, "OnPlayerInfoChange");
        UI.GetChild("money").text = Player.Mine.Coins.ToString();
        UI.GetChild("btnClose").onClick.Add(OnClose);
        // Product i goes to child "goods" + (i + 1), so the first product fills goods1. Products
        // with no matching child are skipped.
        for (int i = 0; i < PayManager.Instance.Products.Count; i++)
        {
            GObject child = UI.GetChild("goods" + (i + 1));
            if (child != null)
            {
                ShowOneChargeUI(child, PayManager.Instance.Products[i]);
            }
        }
    }

    public void OnPlayerInfoChange()
    {
        UI.GetChild("money").text = Player.Mine.Coins.ToString();
    }

    private void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    private void ShowOneChargeUI(GObject chargeUI, ProductInfo productInfo)
    {
        GComponent gcom = chargeUI.asCom;
        gcom.GetChild("txtCoins").text = productInfo.Coins.ToString();
        // A non-empty LocalPrice wins; otherwise "￥" is prefixed to Price.
        if (!string.IsNullOrEmpty(productInfo.LocalPrice))
        {
            gcom.GetChild("txtPrice").text = productInfo.LocalPrice;
        }
        else
        {
            gcom.GetChild("txtPrice").text = "￥" + productInfo.Price;
        }
        // The product is stored on the slot so one shared click handler can read it back from the
        // sender.
        gcom.data = productInfo;
        gcom.onClick.Add(BtnRechargeClick);
    }

    private void BtnRechargeClick(EventContext context)
    {
        // Recovers the ProductInfo that ShowOneChargeUI stored in the slot's data.
        ProductInfo productInfo = (context.sender as GObject).data as ProductInfo;
        PayManager.Instance.StartPay(productInfo);
    }

    private void OnClose()
    {
        UI.Dispose();
    }
}
