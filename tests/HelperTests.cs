// Issue 10: the public helpers and service calls that no screen reaches yet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FairyGUI;
using UnityEngine;
using Xunit;

public class HelperTests
{
    /// <summary>
    /// Prepares the engine and device with no server and no scene, on a new temp data path. It
    /// loads the Snake package so UI objects can be created directly.
    /// </summary>
    static void Bare()
    {
        Game.ResetGameStatics();
        Engine.DataPath = Path.Combine(Path.GetTempPath(), "snake-test-" + Guid.NewGuid().ToString("N"));
        Engine.Reset();
        Device.Reset();
        UIPackage.AddPackage("UI/Snake");
    }

    static bool Printed(string line)
    {
        return Engine.Output.Contains(line);
    }

    [Fact]
    public void TimeFormats()
    {
        // 3725 s is 1 h 2 min 5 s. Hours are not capped at two digits, so 360000 s gives 100. Zero
        // and negative input both give all zeros.
        Assert.Equal("01:02:05", Tools.FormartSeconds(3725));
        Assert.Equal("100:00:00", Tools.FormartSeconds(360000));
        Assert.Equal("00:00:00", Tools.FormartSeconds(0));
        Assert.Equal("00:00:00", Tools.FormartSeconds(-5));
        // Input is read as hundredths: 1234 gives "12.34" and 5 gives "00.05". Negative input
        // clamps to zeros.
        Assert.Equal("12.34", Tools.FormartPercentSeconds(1234));
        Assert.Equal("00.05", Tools.FormartPercentSeconds(5));
        Assert.Equal("00.00", Tools.FormartPercentSeconds(-1));
    }

    [Fact]
    public void TutorialMasksAndScore()
    {
        Bare();
        var ui = UIPackage.CreateObject("Snake", "window_key_1").asCom;
        GRoot.inst.AddChild(ui);
        // The window at (100,50) plus the button at (300,400) puts the mask's cut-out at (400,450)
        // in root coordinates. A width of 200.7 comes out as 200.
        ui.xy = new Vector2(100, 50);
        var button = ui.GetChild("button_confirm");
        button.xy = new Vector2(300, 400);
        button.SetSize(200.7f, 80);
        int called = 0;
        // The mask covers 1920x1080. The finger, rotated by the last argument (90), sits at
        // (440,430): 40 right of the cut-out and 20 above it.
        Tools.CreateFingerAndClickMask(button, () => called++, true, 90);
        var mask = GRoot.inst.GetChild("guildfinger").asCom;
        var window = mask.GetChild("window");
        Assert.Equal(new Vector2(1920, 1080), mask.size);
        Assert.Equal(new Vector2(200, 80), window.size);
        Assert.Equal(new Vector2(400, 450), window.xy);
        var finger = mask.GetChild("fingerslide");
        Assert.Equal(new Vector2(440, 430), finger.xy);
        Assert.Equal(90, finger.rotation);
        // The first click runs the callback and removes the mask. The second click leaves called
        // at 1.
        Device.Execute("click button_confirm");
        Device.Execute("click button_confirm");
        Assert.Null(GRoot.inst.GetChild("guildfinger"));
        Assert.Equal(1, called);

        Assert.Equal(new Vector2(400, 450), Tools.CreateMask(button).GetChild("window").xy);
        // With false, a click on window leaves the finger and only the button click removes it.
        // With the default, a click on window removes it.
        Tools.CreateFinger(button, false);
        Device.Execute("click window");
        Assert.NotNull(GRoot.inst.GetChild("fingerslide"));
        Device.Execute("click button_confirm");
        Assert.Null(GRoot.inst.GetChild("fingerslide"));
        Tools.CreateFinger(button);
        Device.Execute("click window");
        Assert.Null(GRoot.inst.GetChild("fingerslide"));

        // The first SendScore signs the local user in, and both scores are recorded on board
        // "best".
        Assert.False(Social.localUser.authenticated);
        Tools.SendScore(42, "best");
        Assert.True(Social.localUser.authenticated);
        Tools.SendScore(43, "best");
        Assert.True(Printed("social: score 42 board best") && Printed("social: score 43 board best"));
    }

    [Fact]
    public void SoundManagerPlaysAndKeepsSwitches()
    {
        Bare();
        // Init on fresh prefs turns both music and sound on, so both keys are 1.
        SoundManager.Init();
        Assert.Equal(1, PlayerPrefs.GetInt("music") & PlayerPrefs.GetInt("sound"));
        SoundManager.PlayBackGroundMusic("Sound/mu_victory");
        var btn = Resources.Load<AudioClip>("Sound/btn");
        // A looping PlaySound uses the single object tagged "Sound", which loops the clip at
        // volume 0.5.
        SoundManager.PlaySound(btn, true, 0.5f);
        var loops = GameObject.FindGameObjectsWithTag("Sound");
        var source = Assert.Single(loops).GetComponent<AudioSource>();
        Assert.True(Printed("music: mu_victory") && Printed("music: btn"));
        Assert.True(source.loop && source.clip == btn && source.volume == 0.5f);
        // After 0.3 s of steps the music source has volume 0 and no clip.
        SoundManager.StopBackGroundMusic();
        Engine.RunFor(0.3f);
        Assert.True(source.volume == 0 && source.clip == null);

        // A non-looping sound gets its own object tagged "sound" in lower case. It is still alive
        // after 0.02 s and destroyed by 0.2 s, and a destroyed Unity object converts to false.
        SoundManager.PlaySound(btn, false);
        var shot = Assert.Single(GameObject.FindGameObjectsWithTag("sound"));
        Engine.RunFor(0.02f);
        Assert.True(shot);
        Engine.RunFor(0.2f);
        Assert.False(shot);

        // SoundEnable false blocks both SoundManager sounds and FairyGUI one-shot sounds.
        // MusicEnable false destroys the music object on the next step and blocks looping plays.
        // Init afterwards keeps both switches off.
        SoundManager.SoundEnable = false;
        SoundManager.PlaySound(btn, false);
        GRoot.inst.PlayOneShotSound(btn);
        Assert.Empty(GameObject.FindGameObjectsWithTag("sound"));
        Assert.False(Printed("sound: btn"));
        SoundManager.MusicEnable = false;
        Engine.Step();
        Assert.False(loops[0]);
        SoundManager.PlaySound(btn);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Sound"));
        SoundManager.Init();
        Assert.False(SoundManager.MusicEnable || SoundManager.SoundEnable);
    }

    [Fact]
    public void SerializationThroughJsonUtility()
    {
        // A list serializes as target, and a dictionary as parallel keys and values arrays. When
        // values is shorter, the dictionary gets one entry and the unmatched key is dropped.
        var list = JsonUtility.ToJson(new Serialization<int>(new List<int> { 3, 1 }));
        Assert.Equal("{\"target\":[3,1]}", list);
        Assert.Equal(new[] { 3, 1 }, JsonUtility.FromJson<Serialization<int>>(list).ToList());
        var dict = JsonUtility.ToJson(new Serialization<string, int>(new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }));
        Assert.Equal("{\"keys\":[\"a\",\"b\"],\"values\":[1,2]}", dict);
        Assert.Equal(2, JsonUtility.FromJson<Serialization<string, int>>(dict).ToDictionary()["b"]);
        Assert.Single(JsonUtility.FromJson<Serialization<string, int>>("{\"keys\":[\"a\",\"b\"],\"values\":[1]}").ToDictionary());
        // Bit 0 is the last character: [true,false,false] writes "001", and "110" reads back with
        // bits 1 and 2 set.
        Assert.Equal("{\"flags\":\"001\"}", JsonUtility.ToJson(new SerializationBitArray(new BitArray(new[] { true, false, false }))));
        var bits = JsonUtility.FromJson<SerializationBitArray>("{\"flags\":\"110\"}").ToBitArray();
        Assert.True(!bits[0] && bits[1] && bits[2]);
    }

    [Fact]
    public void I18NResourcePicksAndKeepsTheLanguage()
    {
        Bare();
        var system = Engine.Language;
        try
        {
            // With the saved post cleared, the system language decides: Simplified Chinese gives
            // _zh, Traditional gives _tr, and Korean and English give _en. Each choice is also
            // saved under "lang".
            var cases = new[] { SystemLanguage.ChineseSimplified, SystemLanguage.ChineseTraditional, SystemLanguage.Korean, SystemLanguage.English };
            var posts = new[] { "_zh", "_tr", "_en", "_en" };
            for (int i = 0; i < cases.Length; i++)
            {
                I18NResource.SavePost("");
                Engine.Language = cases[i];
                Assert.Equal(posts[i], I18NResource.GetLocalizePost());
                Assert.Equal(posts[i], PlayerPrefs.GetString("lang"));
            }
            // Once a post is saved it wins over the system language, so Traditional Chinese still
            // gives _en.
            Engine.Language = SystemLanguage.ChineseTraditional;
            Assert.Equal("_en", I18NResource.GetLocalizePost());
            // With _en, the text for this key is the key itself. ResetLocalizePost switches to _zh
            // and saves it, so the same key then gives the Chinese text. A missing key returns an
            // empty string and prints an error.
            I18NResource.InitTextsForOneLanguage();
            Assert.Equal("This account already exists", I18NResource.GetText("This account already exists"));
            new I18NResource().ResetLocalizePost("_zh");
            Assert.Equal("该账号已存在", I18NResource.GetText("This account already exists"));
            Assert.Equal("_zh", PlayerPrefs.GetString("lang"));
            Assert.Equal("", I18NResource.GetText("nokey"));
            Assert.True(Printed("error: 不存在key nokey"));
        }
        finally
        {
            // Engine.Language is shared by all tests, so it is restored even when an assert fails.
            Engine.Language = system;
        }
    }

    [Fact]
    public void NoticeOpensLinksAndCloses()
    {
        Bare();
        bool closed = false;
        // Clicking the n3 text opens the anchor's href. The confirm button runs the close callback
        // and removes the notice.
        Dialog.ShowNotice("News <a href=\"http://127.0.0.1/news\">more</a>", () => closed = true);
        Assert.Contains("n3 \"News <a href", Device.Show());
        Device.Execute("click n3");
        Assert.True(Printed("open url: http://127.0.0.1/news"));
        Device.Execute("click button_confirm");
        Assert.True(closed);
        Assert.Null(GRoot.inst.GetChild("notice"));
    }

    [Fact]
    public void MyLoaderDownloadsHttpIcons()
    {
        Bare();
        // Binding port 0 and stopping at once yields a free port number for the HttpListener
        // prefix.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        var http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + port + "/");
        http.Start();
        http.BeginGetContext(Serve, http);
        try
        {
            var root = "http://127.0.0.1:" + port;
            // One URL answers 200, one answers 404, and one points to port 1. Every loader must
            // end with a texture or a failed mark within five seconds.
            var urls = new[] { root + "/a.png", root + "/missing.png", "http://127.0.0.1:1/b.png" };
            var loaders = new List<MyLoader>();
            foreach (var url in urls)
            {
                var loader = new MyLoader { name = "icon" + loaders.Count };
                GRoot.inst.AddChild(loader);
                loader.url = url;
                loaders.Add(loader);
            }
            Assert.True(Game.Until(() => loaders.TrueForAll(l => l.texture != null || Device.Show().Contains(l.url + " (failed)")), 5));
            var screen = Device.Show();
            Assert.Contains("icon0 url=" + urls[0] + " (64x32)", screen);
            Assert.Contains("icon1 url=" + urls[1] + " (failed)", screen);
            Assert.Contains("icon2 url=" + urls[2] + " (failed)", screen);
        }
        finally
        {
            http.Close();
        }
    }

    /// <summary>
    /// Re-arms BeginGetContext before answering, so the next request is taken. Every path gets the
    /// same 33-byte body, its start copied from the fixed table and the rest zero, with status 200
    /// only for /a.png. Exceptions, such as those after the listener closes, are swallowed inside
    /// the callback.
    /// </summary>
    static void Serve(IAsyncResult result)
    {
        var http = (HttpListener)result.AsyncState;
        try
        {
            var context = http.EndGetContext(result);
            http.BeginGetContext(Serve, http);
            var png = new byte[33];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 64, 0, 0, 0, 32 }.CopyTo(png, 0);
            context.Response.StatusCode = context.Request.Url.AbsolutePath == "/a.png" ? 200 : 404;
            context.Response.OutputStream.Write(png, 0, png.Length);
            context.Response.Close();
        }
        catch (Exception)
        {
        }
    }

    [Fact]
    public void WeChatShareAndAds()
    {
        Bare();
        var answers = new List<string>();
        // The share answer and its print come on the next Engine.Step. The print shows the share
        // type number, the URL and the title.
        KDWeChatUtil.Init();
        KDWeChatUtil.Share(ShareType.Timeline, "Snake", "Play", "", "http://127.0.0.1/s", (ok, json) => answers.Add("share " + ok));
        Engine.Step();
        Assert.True(Printed("wechat: share 1 http://127.0.0.1/s Snake"));

        // A banner asked for before the first step is not shown yet but is shown once the step
        // runs, so three calls give three shown lines.
        KDADUtil.KDAdInit();
        KDADUtil.ShowBanner(300);
        Assert.False(Printed("ad: banner shown"));
        Engine.Step();
        KDADUtil.ShowBanner(300);
        KDADUtil.ShowBanner(400.5f);
        Engine.Step();
        KDADUtil.RemoveBanner();
        Assert.Equal(3, Engine.Output.FindAll(l => l == "ad: banner shown").Count);
        Assert.True(Printed("ad: banner hidden"));

        // After the share's true, the interstitial requests and the listener event give the
        // answers false, true and false in that order. Both the full and the half interstitial are
        // printed as shown.
        Action<bool> answer = ok => answers.Add("ad " + ok);
        KDADUtil.ShowInterstitial(KDInterstitialADType.FullScreen, answer);
        Assert.False(Printed("ad: full interstitial shown"));
        KDADUtil.ShowInterstitial(KDInterstitialADType.FullScreen, answer);
        Engine.Step();
        KDADUtil.ShowInterstitial(KDInterstitialADType.HalfScreen, answer);
        new KDADUtil.KDADListenerProxy().onAdEvent(2, -1, 0);
        Engine.Step();
        Assert.True(Printed("ad: full interstitial shown") && Printed("ad: half interstitial shown"));
        Assert.Equal(new[] { "share True", "ad False", "ad True", "ad False" }, answers);
    }

    [Fact]
    public void AdmanagerReachesTalkingDataAndAds()
    {
        Bare();
        // Initialize runs with an object named Stage Camera present, and TalkingData starts on the
        // next step.
        new GameObject("Stage Camera");
        Admanager.Initialize();
        Engine.Step();
        var ad = Admanager.Instance;
        // The build reports the official channel, not Google Play or the App Store.
        Assert.True(ad.IsOfficial() && !ad.IsGooglePlay() && !ad.IsAppStore());
        Assert.True(Printed("talkingdata: OnStart YOUR_TALKINGDATA_APP_ID official"));
        Admanager.LogEvent("open", new Dictionary<string, object> { { "n", 2 } });
        Admanager.StartLevel("L1");
        Admanager.FinishLevel("L1");
        Admanager.FailLevel("L2", "dead");
        Admanager.OnChargeRequest("o1", new ProductInfo { Id = "p6", Price = 6, Coins = 600 });
        Admanager.OnChargeSuccess("o1");
        var answers = new List<bool>();
        ad.ShowFullScreenAd(answers.Add);
        ad.ShowVideoAd(answers.Add);
        ad.ShowBannerAd(AdAlginType.Buttom);
        KDADUtil.ShowBanner(300);
        Engine.Step();
        ad.HideBannerAD();
        // Each call prints one talkingdata line. The charge request adds CNY and PT to the
        // product's id, price and coins.
        foreach (var line in new[] { "OnEvent open n=2", "OnBegin L1", "OnCompleted L1", "OnFailed L2 dead", "OnChargeRequest o1 p6 6 CNY 600 PT", "OnChargeSuccess o1" })
            Assert.True(Printed("talkingdata: " + line), line);
        Assert.True(Printed("ad: half interstitial shown") && Printed("ad: banner hidden"));
        // The full-screen and video requests together give a single answer, and it is true.
        Assert.Equal(new[] { true }, answers);
    }

    [Fact]
    public void BlendModesIOSAndWordGroup()
    {
        // The blend factors are stored on the material as floats of the enum values. After
        // Override, Custom1 reads back One and Zero as 1 and 0 on the next Apply.
        var mat = new Material();
        BlendModeUtils.Apply(mat, BlendMode.Multiply);
        Assert.True(mat.GetFloat("_BlendSrcFactor") == 2 && mat.GetFloat("_BlendDstFactor") == 10);
        BlendModeUtils.Override(BlendMode.Custom1, UnityEngine.Rendering.BlendMode.One, UnityEngine.Rendering.BlendMode.Zero);
        BlendModeUtils.Apply(mat, BlendMode.Custom1);
        Assert.True(mat.GetFloat("_BlendSrcFactor") == 1 && mat.GetFloat("_BlendDstFactor") == 0);

        // Here every IOSSysUtil getter returns an empty string, so the whole concatenation is
        // empty, and GetIPV6 returns its input unchanged.
        IOSSysUtil.CopyText("x");
        Assert.Equal("", IOSSysUtil.GetIDFA() + IOSSysUtil.GetUUID() + IOSSysUtil.GetAppShortVersion() + IOSSysUtil.GetDeviceVersion()
            + IOSSysUtil.ApplicationDocumentsDirectory() + IOSSysUtil.ApplicationCacheDirectory() + IOSSysUtil.ApplicationTmpDirectory() + IOSSysUtil.SystemLanguage());
        Assert.Equal("127.0.0.1", IOSSysUtil.GetIPV6("127.0.0.1"));

        // Words keep the order they were added in: Count is 2 and index 1 is the second word.
        var group = new WordGroup();
        group.Add("ab");
        group.Add("ac");
        Assert.Equal(2, group.Count());
        Assert.Equal("ac", group.GetWord(1));
    }
}
