/*
 * Builds modal popups from the main UI package. Each method creates a component, sets its text,
 * adds it full-screen to the GRoot stage, and removes and disposes it when it closes. ShowFlash
 * fades a message in, then after the interval fades it out and removes it. The other methods wait
 * for a button click, remove the popup, and only then run the caller's callback. ShowOk returns
 * its component so the caller can change it further.
 */
using UnityEngine;

public class Dialog
{
    public static void ShowFlash(string content,float interval = 2)
    {
        var ui = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "window_key_0").asCom;
        ui.alpha = 0;
        ui.text = content;        
        FairyGUI.GRoot.inst.AddChild(ui);
        // The getter always returns 0, so the half-second fade-in starts from fully transparent
        // whatever the current alpha is.
        DG.Tweening.DOTween.To(() => 0f, x => { ui.alpha = x; }, 1, 0.5f);        
        Tools.SetComponentFullScreen(ui);
        // A one-shot timer (repeat count 1) fires after interval seconds, 2 by default. With the
        // 0.5 s fade-out, the message stays up for about interval plus 0.5 s.
        FairyGUI.Timers.inst.Add(interval, 1, (p) =>
         {
             DG.Tweening.DOTween.To(() => 1f, x => { ui.alpha = x; }, 0, 0.5f).OnComplete(() => {
                 // Passing true disposes the component once the fade-out completes.
                 FairyGUI.GRoot.inst.RemoveChild(ui,true);
             });
         });
    }

    public static FairyGUI.GComponent ShowOk(string content, System.Action callBack = null,string buttonTitle = "")
    {
        var ui = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "window_key_1").asCom;
        ui.text = content;
        // A null or empty title keeps the button text defined in the package.
        if ( !string.IsNullOrEmpty(buttonTitle))
            ui.GetChild("button_confirm").text = buttonTitle;
        FairyGUI.GRoot.inst.AddChild(ui);
        Tools.SetComponentFullScreen(ui);
        ui.GetChild("button_confirm").onClick.Add(() =>
        {
            // The popup is removed before the callback runs, so a callback that opens another
            // dialog does not stack it on this one.
            FairyGUI.GRoot.inst.RemoveChild(ui, true);
            if (callBack != null)
                callBack();
        });
        return ui;
    }

    public static void ShowNotice(string content, System.Action callBack = null)
    {
        var ui = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "notice").asCom;
        ui.GetChild("n3").text = content;
        // Link clicks in the rich text carry their target in ctx.data, which is handed to
        // Application.OpenURL.
        ui.GetChild("n3").onClickLink.Add((FairyGUI.EventContext ctx) => {
            Application.OpenURL(ctx.data as string);
        });
        FairyGUI.GRoot.inst.AddChild(ui);
        Tools.SetComponentFullScreen(ui);
        ui.GetChild("button_confirm").onClick.Add(() =>
        {
            // Both handlers are cleared before the component is disposed.
            ui.GetChild("n3").onClickLink.Clear();
            ui.GetChild("button_confirm").onClick.Clear();
            FairyGUI.GRoot.inst.RemoveChild(ui, true);
            if (callBack != null)
                callBack();
        });
    }

    public static void ShowOkCancle(string content, System.Action okAction = null, System.Action cancleAction = null, string okTitle = "", string cancleTitle = "")
    {
        var ui = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "window_key_2").asCom;
        if (!string.IsNullOrEmpty(okTitle))
            ui.GetChild("button_confirm").text = okTitle;
        if (!string.IsNullOrEmpty(cancleTitle))
            ui.GetChild("button_cancel").text = cancleTitle;
        ui.text = content;
        FairyGUI.GRoot.inst.AddChild(ui);
        Tools.SetComponentFullScreen(ui);
        // Either button closes the popup, and only the action that matches it runs.
        ui.GetChild("button_cancel").onClick.Add(() =>
        {
            FairyGUI.GRoot.inst.RemoveChild(ui, true);
            if (cancleAction != null)
                cancleAction();
        });

        ui.GetChild("button_confirm").onClick.Add(() =>
        {
            FairyGUI.GRoot.inst.RemoveChild(ui, true);
            if (okAction != null)
                okAction();
        });
    }
}
