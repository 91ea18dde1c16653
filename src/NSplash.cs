/*
 * Drives the splash screen. Go asks the server for the version row, and jobs compares it with the
 * app version. It then either sends the user to the update page or continues to LoadUser, which
 * replays saved credentials through NWebService.Confirm or opens the login popup.
 * NEN.instance.Loading serves as a busy flag: Go and LoadUser refuse to start while it is active,
 * and jobs hides it once a result arrives.
 */
using System.Collections.Generic;
using UnityEngine;

public class NSplash : MonoBehaviour
{
    /// <summary>
    /// Label that Update rewrites every frame with the running application version.
    /// </summary>
    public TextView_UI version;
    /// <summary>
    /// Popup shown by OpenLogin when no phone is saved or the server rejects the saved credentials.
    /// </summary>
    public GameObject LoginPop;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void Go()
    {
        // An active loading overlay means a request is already in flight, so repeated taps don't
        // start a second Select; jobs hides it again.
        if(NEN.instance.Loading.activeSelf)
            return;
        NEN.instance.Loading.gameObject.SetActive(true);
        // Asks Select.php for the IniTbl rows whose Type is RedVersion; jobs reads the first row's
        // Data field as the newest published version.
        Dictionary<string, object> map = new Dictionary<string, object>();
        map.Add("model", "IniTbl");
        map.Add("where", "Type='RedVersion'");
        StartCoroutine(NEN.instance.WS.Select(map, jobs));


    }
    public void OpenUpdate()
    {
        Application.OpenURL("https://soltazo.com/download/");
    }
    public void LoadUser()
    {
        // Reads the user JSON that jobs stored after the last successful Confirm; a missing key
        // yields an empty string.
        string json = PlayerPrefs.GetString("User", "");
        // A missing or malformed entry is swallowed here, leaving NEN.instance.Me as it was
        // before.
        try {         
            NEN.instance.Me=new Classes.User(new JSONObject(json));
        } catch { } 

        // A non-empty phone counts as a saved login: the phone and Pass are resent as Phone and
        // Verify with Perm 0, with digits normalized by Task.changePersianNumbersToEnglish.
        if(NEN.instance.Me.Phone.Length>0)
        {
            if(NEN.instance.Loading.activeSelf)
                return;
            NEN.instance.Loading.gameObject.SetActive(true);
            Dictionary<string, object> map = new Dictionary<string, object>();
            map.Add("Phone", Task.changePersianNumbersToEnglish(NEN.instance.Me.Phone));
            map.Add("Verify",Task.changePersianNumbersToEnglish(NEN.instance.Me.Pass));
            map.Add("Perm",0);
            StartCoroutine(NEN.instance.WS.Confirm(map, jobs));
            
            
        }else{
            Invoke(nameof(OpenLogin),.3f);
        }
       
    }
    public void Share(){
        // Builds an Android ACTION_SEND intent carrying a plain-text subject and body and starts
        // it from Unity's current activity, so it only works on Android players.
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "اشتراک گذاری");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "همین الان شجره نامه خانوادگی خودتو با کلی قابلیت بساز و گروه بزن!\nدانلود شجره نامه صنوبر\nsenobar.syvivik.com");
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intentObject);
    }

    public void OpenLogin()
    {
        LoginPop.gameObject.SetActive(true);
    }

    /// <summary>
    /// Single callback for both the version Select and the login Confirm, told apart by res.id.
    /// </summary>
    void jobs(Classes.Result res)
        {
            // A result still marked None is ignored entirely, which also leaves the loading
            // overlay showing.
            if (res.result != Classes.Result.Error.None)
            {

                switch (res.result)
                {
                    case Classes.Result.Error.Succsess:
                        switch (res.id)
                        {
                            case Classes.Request.Confirm:
                                // Saving the server's user JSON lets LoadUser log in automatically
                                // on the next launch, before the Tree scene loads.
                                PlayerPrefs.SetString("User", (string)res.info[0]);                               
                                NEN.instance.LoadLevel("Tree");
                                break;
                            case Classes.Request.Select:
                                print(res.obj[0].ToString());
                                // Versions compare component by component, so app 1.9 against
                                // server 1.10 gives 9 < 10. The update toast then shows and
                                // OpenUpdate runs two seconds later, while an equal or newer app
                                // goes on to LoadUser.
                                if(new System.Version(Application.version)<new System.Version(((JSONObject)res.obj[0]).GetString("Data"))){
                                    NEN.instance.Toast("بروزرسانی جدید رسید.بروز کن!!");
                                   Invoke(nameof(OpenUpdate),2f);
                                }else{
                                    
                                     Invoke(nameof(LoadUser),0f);

                                }
                               
                               break;

                        }
                        break;

                    case Classes.Result.Error.ERROR_Result:
                        Task.Toast(res.message);
                        // Only messages without the connection-failure wording that NWebService
                        // sets reopen login, so an offline user isn't pushed back to the login
                        // popup.
                        if(!res.message.Contains("اتصال"))
                            OpenLogin();
                        break;

                }
                // Every non-None result ends the busy state, letting Go or LoadUser run again.
                NEN.instance.Loading.gameObject.SetActive(false);

                res = new Classes.Result();

            }
        }

        // Update is called once per frame
        void Update()
        {
            version.newText = " نسخه "+Application.version;
        }

    public void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }
}
