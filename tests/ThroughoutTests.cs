/*
 * Exercises features that run throughout the tree screen: need-more-users messages, screenshots,
 * the hint sequence, audio, VR orientation, world-space click listeners, push notices and
 * web-service errors. Most tests start from Family.Open, the seeded five-node tree, and drive it
 * with app.Run commands, Input presses and Player frames. Application.platform, XRSettings and
 * Screen.orientation are set directly. The VR test resets the orientation before it ends.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;
using Xunit;

public class ThroughoutTests
{
    [Fact]
    public void ComingFeaturesTellWhatIsNeeded()
    {
        using var app = Family.Open();
        app.Run("Manager ENManager.AddLoan");
        // Each Add action reports how many more users or nodes are needed. With the five-node seed
        // the expected counts are fixed, for example 45 more nodes for the graph.
        Assert.Equal("40 کاربر دیگر مورد نیاز ", App.Get<TextView_UI>("NEN/MessageNeed/pop/User").newText);
        app.Run("Manager ENManager.AddGraph");
        Assert.Equal("45 نفر دیگر مورد نیاز ", App.Get<TextView_UI>("NEN/MessageNeed/pop/Node").newText);
        app.Run("Manager ENManager.AddGroup");
        Assert.Equal("25 کاربر دیگر مورد نیاز ", App.Get<TextView_UI>("NEN/MessageNeed/pop/User").newText);
        app.Run("Manager ENManager.AddChat");
        Assert.Equal("48 کاربر دیگر مورد نیاز ", App.Get<TextView_UI>("NEN/MessageNeed/pop/User").newText);
        app.Run("Manager ENManager.Share");
        Assert.Contains("startActivity(android.content.Intent {", app.Output);
        // Sharing also marks hint 6 as seen.
        Assert.Equal(1, PlayerPrefs.GetInt("Hint6"));
        app.Run("Manager ENManager.ShowMessage hello");
        // ShowMessage opens the plain message popup and keeps the need popup closed.
        Assert.True(GameObject.Find("NEN/Message").activeSelf);
        Assert.False(GameObject.Find("NEN/MessageNeed").activeSelf);
        Assert.Equal("hello", App.Get<TextView_UI>("NEN/Message/pop/Description").newText);
    }

    [Fact]
    public void ScreenshotIsSaved()
    {
        using var app = Family.Open();
        app.Run("Manager ENManager.ScreenShot");
        // The default platform writes exactly one Senobar_*.png straight into app.Dir. Single
        // throws if there are none or several.
        var file = Directory.GetFiles(app.Dir, "Senobar_*.png").Single();
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(file).Take(4));
        Assert.True(app.Shows("در گالری گوشی ذخیره شد"));
        // The screenshot flow also fills in the family name shown in the UI.
        Assert.Contains("Rad", App.Get<TextView_UI>("UI/SenobarName").newText);
        // On Android the same action writes under a DCIM folder inside app.Dir instead.
        Application.platform = RuntimePlatform.Android;
        app.Run("Manager ENManager.ScreenShot");
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Directory.GetFiles(Path.Combine(app.Dir, "DCIM"), "Senobar_*.png").Single()).Take(4));
    }

    [Fact]
    public void NewTreeStartsTheHints()
    {
        using var app = new App();
        app.SignIn();
        app.Run("Tree/Content/1 Button.onClick");
        Assert.True(GameObject.Find("Hints/Hint1").activeSelf);
        // Dragging the placeholder onto the root places it at (0, -2, 0), directly below the root.
        // Tapping the root then records hint 1 and moves on to hint 2.
        app.Run("drag \"جد بزرگ/اسم تو\" \"جد بزرگ\"");
        Assert.Equal(new Vector3(0, -2, 0), GameObject.Find("جد بزرگ/اسم تو").transform.position);
        app.Run("tap \"جد بزرگ\"");
        Assert.Equal(1, PlayerPrefs.GetInt("Hint1"));
        Assert.False(GameObject.Find("Hints/Hint1").activeSelf);
        Assert.True(GameObject.Find("Hints/Hint2").activeSelf);
        app.Run("Hints/Hint2 Button.onClick");
        Assert.Equal(1, PlayerPrefs.GetInt("Hint2"));
        Assert.True(GameObject.Find("Hints/Hint3").activeSelf);
    }

    [Fact]
    public void MusicClicksAndMute()
    {
        using var app = Family.Open();
        var music = App.Get<AudioSource>("NEN");
        Assert.Equal("Music", music.clip.name);
        Assert.True(music.isPlaying);
        // A press and lift on a node should spawn a TempAudio object playing the cell click sound.
        // The loop gives it up to 20 frames to appear.
        Input.Press(GameObject.Find("Root/Ali"));
        Player.Frame();
        Input.Lift();
        for (int i = 0; i < 20 && GameObject.Find("TempAudio") == null; i++) Player.Frame();
        var click = App.Get<AudioSource>("TempAudio");
        Assert.Equal("cellClick", click.clip.name);
        Assert.True(click.isPlaying);
        app.Run("NEN NEN.ToggleAudio");
        Assert.True(music.mute);
        app.Run("NEN NEN.ToggleAudio");
        Assert.False(music.mute);
        // DisableAudio mutes no matter what the state was, unlike the two toggles before it.
        app.Run("NEN NEN.DisableAudio");
        Assert.True(music.mute);
    }

    [Fact]
    public void VirtualReality()
    {
        using var app = new App();
        // Listing the tree level as a VR level makes sign-in switch to landscape.
        NEN.instance.VRLevels = new[] { "tree" };
        app.SignIn();
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        XRSettings.enabled = true;
        app.Run("NEN NEN.EnableVR");
        Assert.False(XRSettings.enabled);
        XRSettings.enabled = true;
        // StopCardboard is a coroutine, so RunToRest is needed before XR shows as off.
        NEN.instance.StartCoroutine(NEN.instance.StopCardboard());
        Player.RunToRest();
        Assert.False(XRSettings.enabled);
        Screen.orientation = ScreenOrientation.Portrait;
    }

    [Fact]
    public void WorldButtonsClickDoubleClickAndPulse()
    {
        using var app = Family.Open();
        var button = new GameObject("button");
        button.AddComponent<SpriteRenderer>();
        button.AddComponent<BoxCollider>();
        var listener = button.AddComponent<ClickListener>();
        int clicks = 0, doubles = 0;
        listener.onClicked.AddListener(() => clicks++);
        listener.onDubbleClick.AddListener(() => doubles++);
        // Holding for two frames shows the press colour. Two presses one frame apart then count as
        // one double click and no single click.
        Input.Press(button);
        Player.Frame();
        Player.Frame();
        Assert.Equal(listener.onDownColor.r, button.GetComponent<SpriteRenderer>().color.r);
        Input.Lift();
        Player.Frame();
        Input.Press(button);
        Player.Frame();
        Input.Lift();
        Player.RunToRest();
        Assert.Equal((0, 1), (clicks, doubles));
        app.Run("tap button");
        Assert.Equal((1, 1), (clicks, doubles));
        // With a pulse enabled, the scale grows above one within 0.2 s.
        listener.Anim = new ClickListener.anim { Enable = true, Speed = 1, Value = 0.5f, scl = Vector3.one };
        app.Run("wait 0.2");
        Assert.True(button.transform.localScale.x > 1);
        // Left alignment with screen position (1, 1) moves the button, once settled, to the
        // bottom-left screen corner plus that offset.
        listener.align.left = true;
        listener.screenPosition = new Vector3(1, 1, 0);
        app.Run("wait 5");
        Assert.True(Vector3.Distance(Camera.main.ScreenToWorldPoint(Vector3.zero) + new Vector3(1, 1, 0), button.transform.position) < 0.1f);
    }

    [Fact]
    public void PushTellsTheTreesOtherUsers()
    {
        using var app = new App(Family.Seed);
        Application.platform = RuntimePlatform.Android;
        // Signs in as the second seeded user and then out, and opens the tree as the default user.
        // Tapping Ali's roll control must then log a push addressed to PushPole.PushPole.GetId().
        app.SignIn("09350000000");
        app.Run("key LeftShift C");
        app.OpenTree();
        app.Run("tap Root/Ali", "tap Root/Ali/Logo/roll");
        Assert.Contains("Push to " + PushPole.PushPole.GetId() + ": ", app.Output);
    }

    [Fact]
    public void WebServiceErrors()
    {
        using var app = new App();
        // With the server stopped, Login must show the no-connection toast.
        app.StopServer();
        app.Run("LoginPop/Phone InputField.text 09121234567", "LoginPop NLogin.Login");
        Assert.True(app.Shows("اتصال برقرار نیست!"));
        // Pointing ServerApi at a folder whose Confirm.php returns HTML breaks the JSON reply.
        // This must give the unknown-error toast and hide the loading overlay.
        MainValues.ServerApi = app.Dir + "/";
        File.WriteAllText(Path.Combine(app.Dir, "Confirm.php"), "<html>not json</html>");
        app.Run("LoginPop NLogin.Login");
        Assert.True(app.Shows("خطایی ناشناس دریافت کردی!"));
        Assert.False(NEN.instance.Loading.activeSelf);
    }
}
