/*
 * Drives start-up and login end to end through an App harness. The harness seeds a database, runs
 * scripted commands against scene objects and records output such as opened URLs, sent SMS and
 * toasts. Each test builds its own App in a using block, so that App is disposed when the test
 * ends. The assertions then read scene objects, PlayerPrefs and the loaded level name.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewerVersionAsksForUpdate()
    {
        // The seed makes the stored version newer than the app's, so after a short wait the splash
        // shows the update toast and opens the download page, and the login popup stays hidden.
        using var app = new App("UPDATE IniTbl SET Data = '1.0.1'");
        app.Run("wait 3");
        Assert.True(app.Shows("بروزرسانی جدید رسید.بروز کن!!"));
        Assert.Contains("OpenURL https://soltazo.com/download/", app.Output);
        Assert.False(GameObject.Find("LoginPop").activeSelf);
    }

    [Fact]
    public void SavedUserSignsInByItself()
    {
        using var app = new App();
        Assert.True(GameObject.Find("LoginPop").activeSelf);
        app.SignIn();
        Assert.Equal("Tree", Application.loadedLevelName);
        // Starting again with the saved user skips the popup. Once the stored Pass is changed, the
        // saved credentials no longer match, so the same restart falls back to the login level
        // with the wrong-code toast.
        app.Start();
        Assert.Equal("Tree", Application.loadedLevelName);
        app.Sql("UPDATE UserTbl SET Pass = 'other'");
        app.Start();
        Assert.Equal("login", Application.loadedLevelName);
        Assert.True(app.Shows("کد وارد شده درست نیست!"));
        Assert.True(GameObject.Find("LoginPop").activeSelf);
    }

    [Fact]
    public void SignInByPhoneAndCode()
    {
        using var app = new App();
        // A too-short number and one with a leading space are both rejected without any SMS being
        // sent.
        app.Run("LoginPop/Phone InputField.text 0912", "LoginPop NLogin.Login", "LoginPop/Phone InputField.text \" 09121234567\"", "LoginPop NLogin.Login");
        Assert.True(app.Shows("شمارتو درست وارد نکردی!"));
        Assert.DoesNotContain("SMS to", app.Output);
        // A +98 prefix here, and a missing leading zero below, both end up as the 0912 form in the
        // field.
        app.Run("LoginPop/Phone InputField.text +989121234567", "LoginPop NLogin.Login");
        Assert.Equal("09121234567", App.Get<UnityEngine.UI.InputField>("LoginPop/Phone").text);
        Assert.True(GameObject.Find("LoginPop/CodeBox").activeSelf);
        Assert.True(GameObject.Find("LoginPop/Refresh").activeSelf);
        app.Run("LoginPop/Phone InputField.text 9121234567", "LoginPop NLogin.Login");
        Assert.Equal("09121234567", App.Get<UnityEngine.UI.InputField>("LoginPop/Phone").text);
        // A wrong code leaves the saved User empty.
        app.Run("LoginPop/CodeBox/Code InputField.text 1", "LoginPop NLogin.Login");
        Assert.True(app.Shows("کد وارد شده درست نیست!"));
        Assert.Equal("", PlayerPrefs.GetString("User"));
        // Persian digits are accepted. SignIn returns the code it used, which must appear as Pass
        // in the saved User JSON.
        var code = app.SignIn("۰۹۱۲۱۲۳۴۵۶۷");
        Assert.Contains("\"Pass\":\"" + code + "\"", PlayerPrefs.GetString("User"));
        Assert.Equal("Tree", Application.loadedLevelName);
    }

    [Fact]
    public void ResendCodeAfterCountdown()
    {
        using var app = new App();
        app.Run("LoginPop/Phone InputField.text 09121234567", "LoginPop NLogin.Login", "LoginPop NLogin.SendSmsButton");
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(app.Output, "SMS to"));
        var login = App.Get<NLogin>("LoginPop");
        int before = login.time;
        app.Run("wait 5");
        // Five seconds of waiting takes between 4000 and 5000 ms off the countdown, which leaves
        // room for frame timing.
        Assert.InRange(login.time, before - 5000, before - 4000);
        // The Refresh label shows the remaining time as mm:ss.
        Assert.Contains(System.TimeSpan.FromMilliseconds(login.time).ToString(@"mm\:ss"), App.Get<UnityEngine.UI.Text>("LoginPop/Refresh/Text").text);
        // After the countdown runs out, a second SendSmsButton sends again to the same number with
        // the current Pass, so the output has two matching SMS lines.
        app.Run("wait 60", "LoginPop NLogin.SendSmsButton");
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(app.Output, "SMS to 09121234567: " + NEN.instance.Me.Pass).Count);
        Assert.True(app.Shows("پیامک ارسال شد"));
        Assert.InRange(login.time, 115000, 120000);  // back at 2:00, less the frames the request took
    }

    [Fact]
    public void RegistrationRequestIsKept()
    {
        using var app = new App();
        app.Run("LoginPop/Phone InputField.text 09351112233", "LoginPop NLogin.SendRegister");
        Assert.Equal("09351112233", app.Sql("SELECT Phone FROM RequestTbl"));
    }

    [Fact]
    public void LinksAndSharing()
    {
        using var app = new App();
        app.Run("LoginPop NLogin.OpenPrivacyPolicy", "Splash NSplash.OpenUpdate", "Splash \"NSplash.OpenUrl\" http://example.org/", "Splash NSplash.Share");
        Assert.Contains("OpenURL http://app-vendor.example/", app.Output);
        Assert.Contains("OpenURL https://soltazo.com/download/", app.Output);
        Assert.Contains("OpenURL http://example.org/", app.Output);
        Assert.Matches(new System.Text.RegularExpressions.Regex(@"startActivity\(android\.content\.Intent \{.*ACTION_SEND.*senobar", System.Text.RegularExpressions.RegexOptions.Singleline), app.Output);
    }

    [Fact]
    public void SignOutWithShiftC()
    {
        using var app = new App();
        app.SignIn();
        // Shift+C clears the saved user and returns to the login level with the popup shown.
        app.Run("key LeftShift C");
        Assert.Equal("", PlayerPrefs.GetString("User"));
        Assert.Equal("login", Application.loadedLevelName);
        Assert.True(GameObject.Find("LoginPop").activeSelf);
    }
}
