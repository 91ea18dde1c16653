/*
 * Drives a two-step phone login: a first request with the code panel hidden, then a second request
 * carrying the typed verification code. Login, SendSmsButton and SendRegister each validate the
 * phone, show the shared NEN Loading object and start a web-service coroutine that reports back
 * through jobs. jobs then does one of these: reveals the code panel, restarts the resend
 * countdown, saves the returned user string and loads the Tree scene, or toasts an error.
 * Afterwards it hides Loading. Update counts time down and rewrites the Refresh label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public class NLogin : MonoBehaviour
{
    public TextView_UI Des;
    public GameObject Refresh;
    public InputField Phone, Code;

    Repeat repeat = new Repeat();
    /// <summary>
    /// Remaining wait in milliseconds before SendSmsButton is allowed; it starts at one minute and
    /// is reset to two minutes after a successful SMS send.
    /// </summary>
    public int time = 1 * 60 * 1000;

    public void Login()
    {
        if (!Task.IsPhoneValid(Phone.text))
        {
            Task.Toast("شمارتو درست وارد نکردی!");
            return;
        }
        // Normalises to English digits and a leading 0: "+98..." becomes "0...", and a number not
        // starting with 0 gets one prepended.
        Phone.text = Task.changePersianNumbersToEnglish(Phone.text).Replace("+98", "0");
        Phone.text = Phone.text.Substring(0, 1).Equals("0") ? Phone.text : "0" + Phone.text;

        // An active Loading object means a request is already in flight, so a second tap is
        // dropped; the phone text above has still been rewritten.
        if (NEN.instance.Loading.activeSelf) return;
        NEN.instance.Loading.gameObject.SetActive(true);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("Phone", Task.changePersianNumbersToEnglish(Phone.text));
        param.Add("Verify", Task.changePersianNumbersToEnglish(Code.text));
        // A hidden code panel marks the first step, which also sends a random token floored from a
        // float between 1234 and 9567.
        if (!Code.transform.parent.gameObject.activeSelf)
            param.Add("token", Mathf.FloorToInt(UnityEngine.Random.RandomRange(1234, 9567)).ToString());
        param.Add("Perm", 0);
        StartCoroutine(NEN.instance.WS.Confirm(param, jobs));
    }

    public void SendSmsButton()
    {
        if (!Task.IsPhoneValid(Phone.text))
        {
            Task.Toast("شمارتو درست وارد نکردی!");
            return;
        }
        // Resending stays blocked until the countdown in Update reaches zero or below.
        if (time > 0) return;
        if (NEN.instance.Loading.activeSelf) return;
        NEN.instance.Loading.gameObject.SetActive(true);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("phone", Task.changePersianNumbersToEnglish(Phone.text));
        param.Add("token", NEN.instance.Me.Pass);
        StartCoroutine(NEN.instance.WS.SendSms(param, jobs));
    }


    public void SendRegister()
    {
        if (!Task.IsPhoneValid(Phone.text))
        {
            Task.Toast("شمارتو درست وارد نکردی!");
            return;
        }
        if (NEN.instance.Loading.activeSelf) return;
        NEN.instance.Loading.gameObject.SetActive(true);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("phone", Task.changePersianNumbersToEnglish(Phone.text));
        StartCoroutine(NEN.instance.WS.SendRequest(param, jobs));
    }

    void jobs(Classes.Result res)
    {
        // UN_STABLE results are ignored entirely, which leaves Loading visible.
        if (res.result != Classes.Result.Error.UN_STABLE)
        {
            switch (res.result)
            {
                case Classes.Result.Error.Succsess:
                    switch (res.id)
                    {
                        case Classes.Request.Confirm:
                            // With the code panel already shown, a success is the final confirm,
                            // so info[0] is stored under the User key before the scene change.
                            if (Code.transform.parent.gameObject.activeSelf)
                            {
                                PlayerPrefs.SetString("User", (string)res.info[0]);
                                NEN.instance.LoadLevel("Tree");
                            }
                            else
                            {
                                Refresh.gameObject.SetActive(true);
                                Code.transform.parent.gameObject.SetActive(true);
                            }
                            break;
                        case Classes.Request.SendSms:
                            // Restarts the countdown at 120000 ms, which the label shows as 02:00.
                            time = 2 * 60 * 1000;
                            Code.transform.parent.gameObject.SetActive(true);
                            Task.Toast("پیامک ارسال شد");
                            break;
                    }
                    break;
                case Classes.Result.Error.ERROR_Result:
                    Task.Toast(res.message);
                    break;
            }
            NEN.instance.Loading.gameObject.SetActive(false);
            res = new Classes.Result();
        }
    }

    public void OpenPrivacyPolicy()
    {
        Application.OpenURL("http://app-vendor.example/%d8%b3%db%8c%d8%a7%d8%b3%d8%aa-%d8%ad%d9%81%d8%b8-%d8%ad%d8%b1%db%8c%d9%85-%d8%b4%d8%ae%d8%b5%db%8c/");
    }

    void Update()
    {
        // time drops by 1000 whenever repeat.start(1) returns true; for example, 90000 ms is shown
        // as 01:30.
        if (repeat.start(1))
            time -= 1000;
        TimeSpan t = TimeSpan.FromMilliseconds(time);
        var s = " پیامک  نهایتا تا " + string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds) + " دقیقه دیگه برات میاد! ";
        if (time <= 0)
            s = "رمز عبورتو نمیدونی؟ اینجا کلیک کن!";
        Refresh.GetComponentInChildren<TextView_UI>().newText = s;
    }
}
