/*
 * Static UI and game helpers built on FairyGUI. They size a component to the screen, tear down the
 * session for a new login, format times, build tutorial masks and finger hints over a target,
 * report leaderboard scores and play sounds. The guide helpers create objects from the main
 * package and attach click handlers that remove themselves on the first click, so one tap clears
 * each overlay.
 */
using FairyGUI;
using System;
using UnityEngine;

public static class Tools
{
    public static void SetComponentFullScreen(GComponent window)
    {
        window.SetSize(GRoot.inst.width, GRoot.inst.height);
        // The Size relation keeps the component matching GRoot when the screen size changes.
        window.AddRelation(GRoot.inst, RelationType.Size);
    }

    public static void Relogin()
    {
        // Snakes are destroyed only when the local player has a render object; foods, the cache,
        // the UI and the packages are cleared in every case before a FlashLogo component is added
        // to the stage object.
        if (Player.Mine != null && Player.Mine.renderObj != null)
        {
            SnakeController.DestroySnakes();
        }
        FoodController.DestroyFoods();
        Cache.Instance = null;
        if (MainUIController.Instance != null)
        {
            MainUIController.Instance.UI.Dispose();
            // Both branches remove every child of GRoot and dispose it, because indexes 0 through
            // numChildren-1 cover all children.
            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
        }
        else
        {
            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
        }
        UIPackage.RemoveAllPackages();
        Resources.UnloadUnusedAssets();
        Stage.inst.gameObject.AddComponent<FlashLogo>();
    }

    public static string[] SplitTextWithLines(string text)
    {
        // Handles both "\r\n" and "\n" endings and drops blank lines, so "a\r\n\r\nb" gives ["a",
        // "b"].
        return text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
    }  

    /// <summary>
    /// 格式化为00:00:00
    /// </summary>
    public static string FormartSeconds(int seconds)
    {
        string formatText;
        if (seconds < 0)
        {
            formatText= "00:00:00";
        }
        else
        {
            // Example: 3725 gives hour 1, minute 2 and second 5, shown as "01:02:05"; hours above
            // 99 keep all their digits, so 360000 gives "100:00:00".
            int hour = seconds / 3600;
            string hourFormatText = hour < 10 ? "0" + hour : hour.ToString();
            int minute = (seconds % 3600) / 60;
            string minuteFormatText = minute < 10 ? "0" + minute : minute.ToString();
            int second = (seconds % 3600) % 60;
            string secondFormatText = second < 10 ? "0" + second : second.ToString();
            formatText = hourFormatText + ":" + minuteFormatText + ":" + secondFormatText;
        }
        return formatText;
    }
    /// <summary>
    /// 格式化为00.00
    /// </summary>
    /// <param name="percentSeconds"></param>
    public static string FormartPercentSeconds(int percentSeconds)
    {
        string formatText;
        if (percentSeconds <= 0)
        {
            formatText = "00.00";
        }
        else
        {
            // The input counts hundredths: 1234 gives "12.34" and 5 gives "00.05".
            int second = percentSeconds % 100;
            int frame = percentSeconds / 100;
            string frameFormartText = frame < 10 ? "0" + frame : frame.ToString();
            string secondFormartText = second < 10 ? "0" + second : second.ToString();
            formatText = frameFormartText + "." + secondFormartText;
        }
        return formatText;
    }

    public static void CreateFingerAndClickMask(GObject forClick, Action callBack, bool needFinger = true, int rotate = 0)
    {
        GComponent clickGuider = UIPackage.CreateObject(Const.MainPackageName, "guildfinger").asCom;
        SetComponentFullScreen(clickGuider);
        // Declared before it is assigned so the lambda can remove itself from onClick.
        EventCallback0 onClick = null;
        onClick = new EventCallback0(() =>
        {
            forClick.onClick.Remove(onClick);
            // Removing with dispose frees the mask together with its finger, and then the caller's
            // callback runs.
            clickGuider.parent.RemoveChild(clickGuider, true);
            if (callBack != null)
            {
                callBack();
            }
        });
        forClick.onClick.Add(onClick);
        GRoot.inst.AddChild(clickGuider);
        // The target's own rectangle is converted into the mask's coordinates so the "window"
        // child covers the target; the size is cut to whole units.
        Rect targetRect = forClick.TransformRect(new Rect(0, 0, forClick.width, forClick.height), clickGuider);

        GObject window = clickGuider.GetChild("window");
        window.size = new Vector2((int)targetRect.size.x, (int)targetRect.size.y);
        window.xy = new Vector2(targetRect.position.x, targetRect.position.y);
        if (needFinger)
        {
            GObject finger = UIPackage.CreateObject(Const.MainPackageName, "fingerslide");
            // Centers the finger on the window: window position plus half its size, minus half the
            // finger's size.
            finger.xy = window.xy + window.size / 2 - finger.size / 2;
            // Not touchable, so clicks pass through to the target beneath it.
            finger.touchable = false;
            finger.AddRelation(window, RelationType.Left_Left);
            finger.AddRelation(window, RelationType.Top_Top);
            clickGuider.AddChild(finger);
            if (rotate != 0)
            {
                finger.SetPivot(0.5f, 0.5f);
                finger.rotation = rotate;
            }
        }
    }

    public static GComponent CreateMask(GObject forClick)
    {
        GComponent clickGuider = UIPackage.CreateObject(Const.MainPackageName, "guildfinger").asCom;
        SetComponentFullScreen(clickGuider);
        GRoot.inst.AddChild(clickGuider);
        // Places the window as CreateFingerAndClickMask does but adds no click handler, so the
        // caller removes the returned mask.
        Rect targetRect = forClick.TransformRect(new Rect(0, 0, forClick.width, forClick.height), clickGuider);

        GObject window = clickGuider.GetChild("window");
        window.size = new Vector2((int)targetRect.size.x, (int)targetRect.size.y);
        window.xy = new Vector2(targetRect.position.x, targetRect.position.y);
        return clickGuider;
    }

    public static void CreateFinger(GObject target, bool needAnyWhereClick = true)
    {
        GObject finger = UIPackage.CreateObject(Const.MainPackageName, "fingerslide");
        Vector2 targetLeftTopPoint = target.TransformPoint(Vector2.zero, GRoot.inst);
        finger.xy = targetLeftTopPoint + target.size / 2f - finger.size / 2;
        GRoot.inst.AddChild(finger);
        finger.touchable = false;
        EventCallback0 click = null;
        // The handler removes itself from the source it was added to, either any tap on GRoot or
        // only taps on the target, and then disposes the finger.
        click = new EventCallback0(() =>
        {
            if (needAnyWhereClick)
            {
                GRoot.inst.onClick.Remove(click);
            }
            else
            {
                target.onClick.Remove(click);
            }
            finger.parent.RemoveChild(finger, true);
        });
        if (needAnyWhereClick)
        {
            GRoot.inst.onClick.Add(click);
        }
        else
        {
            target.onClick.Add(click);
        }
    }

    public static void SendScore(int score, string board)
    {
        // A score is reported only when a social platform is active; an unauthenticated user is
        // asked to sign in first, and the score is dropped if sign-in fails.
        if (Social.Active != null)
        {
            if (Social.localUser.authenticated)
            {
                Social.ReportScore(score, board, null);
            }
            else
            {
                Social.localUser.Authenticate((success) =>
                {
                    if (success)
                    {
                        Social.ReportScore(score, board, null);
                    }
                });
            }
        }
    }

    public static void PlaySound(string resourceName)
    {
        // Clips load from "Sound/" under Resources, so "click" loads "Sound/click".
        GRoot.inst.PlayOneShotSound(Resources.Load<AudioClip>("Sound/" + resourceName));
    }

    public static void PlayBackGroudMusic()
    {
        // Enables or disables the cached audio source to match the saved setting rather than
        // starting playback.
        Cache.Instance.AudioSource.enabled = Cache.Instance.SoundEnabled;
    }
}
