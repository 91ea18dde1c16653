using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using static Classes;

using UnityEngine.XR;

public class NEN : MonoBehaviour
{
    public static NEN instance;

    public Classes.User Me = new Classes.User();
    public List<Classes.Tree> trees = new List<Classes.Tree>();

    public NWebService WS;
    public GameObject Loading;
    internal string AndroidID;
    public object Selected;
    public string breaking;
    public Classes.Tree SelectedTree;
    public GameObject ToastOG;
    bool muted = false;

    private EventSystem eventSystem;
    public string[] VRLevels;

    public void Toast(string t)
    {
        var g = GameObject.Instantiate(ToastOG, ToastOG.transform.parent);
        g.GetComponentInChildren<TextView_UI>().newText = t;
        g.SetActive(true);
        Destroy(g, 2.5f);
    }

    public void DisableAudio()
    {
        SetAudioMute(true);
    }
    public void EnableAudio()
    {
        SetAudioMute(false);
    }
    void SetAudioMute(bool mute)
    {
        foreach (AudioSource audio in FindObjectsOfType(typeof(AudioSource)) as AudioSource[])
        {
            audio.mute = mute;
        }
        muted = mute;
    }
    public void ToggleAudio()
    {
        if (muted)
            EnableAudio();
        else
            DisableAudio();
    }
    AudioClip lastClip;
    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        instance = this;
        WS = GetComponent<NWebService>();
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
                AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
                AndroidID = secure.CallStatic<string>("getString", contentResolver, "android_id");
            }
            catch { }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.C) && Input.GetKey(KeyCode.LeftShift))
        {
            PlayerPrefs.SetString("User", "");
            Application.LoadLevel("Login");
        }

        if (lastClip != (Resources.Load((Application.loadedLevelName.Contains("map") ? "sound/bird": "sound/Music")) as AudioClip))
        {
            lastClip = (Resources.Load((Application.loadedLevelName.Contains("map") ? "sound/bird" : "sound/Music")) as AudioClip);
            GetComponent<AudioSource>().clip = lastClip;
            GetComponent<AudioSource>().Play();
        }

        if (AndroidRuntimePermissions.RequestPermission("android.permission.WRITE_EXTERNAL_STORAGE") == AndroidRuntimePermissions.Permission.Granted)
        {
            AndroidRuntimePermissions.RequestPermission("android.permission.READ_EXTERNAL_STORAGE");
        }
        bool vrLevel = false;
        foreach (var level in VRLevels)
        {
            if (Application.loadedLevelName.ToLower().Equals(level.ToLower()))
            {
                vrLevel = true;
                break;
            }
        }
        if (vrLevel)
        {
            if (Screen.orientation != ScreenOrientation.LandscapeLeft)
                Screen.orientation = ScreenOrientation.LandscapeLeft;
        }
        else
        {
            if (!eventSystem)
            {
                GameObject eventSystemObject = Instantiate(Resources.Load<GameObject>("Perfeb/EventSystem"));
                eventSystem = eventSystemObject.GetComponent<EventSystem>();
            }
        }

    }

    internal void LoadLevel(string level)
    {
        Application.LoadLevel(level);
    }

    internal void Print(string txt)
    {
        print(txt);
    }

    public void Play2DClipAtPoint(string clipname, float vol = 1)
    {
        Play2DClipAtPoint(Resources.Load("sound/"+clipname) as AudioClip, vol);
    }

    public void Play2DClipAtPoint(AudioClip clip, float vol = 1)
    {
        if (!clip) return;
        GameObject tempGO = new GameObject("TempAudio"); // create the temp object
        AudioSource aSource = tempGO.AddComponent<AudioSource>(); // add an audio source
        aSource.clip = clip; // define the clip
        aSource.volume = vol;
        aSource.spatialBlend = 0;
        aSource.Play(); // start the sound
        Destroy(tempGO, clip.length); // destroy object after clip duration (this will not account for whether it is set to loop)
    }


    public void EnableVR()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        // Enable VR
        StartCoroutine(LoadDevice("cardboard", true));
#else
        // Disable VR
        StartCoroutine(LoadDevice("", false));
#endif
    }

    public void DisableVR()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
		// Disable VR.
		StartCoroutine(LoadDevice("", false));
#endif
    }

    public System.Collections.IEnumerator StopCardboard()
    {
        XRSettings.LoadDeviceByName("");
        yield return null;
        XRSettings.enabled = false;
        ResetCameras();
    }


    private IEnumerator LoadDevice(string newDevice, bool enable)
    {
        if (XRSettings.enabled != enable)
        {
            XRSettings.LoadDeviceByName(newDevice);
        }

        yield return null;

        if (XRSettings.enabled != enable)
        {
            XRSettings.enabled = enable;
        }
    }

    private void ResetCameras()
    {
        Camera[] cameras = Camera.allCameras;

        for (int i = 0; i < cameras.Length; ++i)
        {
            Camera camera = cameras[i];
            if (camera.enabled && camera.stereoTargetEye != StereoTargetEyeMask.None)
            {
                camera.transform.localPosition = Vector3.zero;
                camera.transform.localRotation = Quaternion.identity;
            }
        }
    }

    public GameObject VRAllow;

    public GameObject Message, MessageNeed;
    public Texture Default;

    internal void ShowMessage(string s)
    {
        Message.transform.Find("pop/Description").GetComponent<TextView_UI>().newText = s;
        Message.gameObject.SetActive(true);
        MessageNeed.gameObject.SetActive(false);
    }

    internal void ShowMessage(string s, int people, int users)
    {
        MessageNeed.transform.Find("pop/Description").GetComponent<TextView_UI>().newText = s;
        MessageNeed.transform.Find("pop/User").GetComponent<TextView_UI>().newText = users + " کاربر دیگر مورد نیاز ";
        MessageNeed.transform.Find("pop/Node").GetComponent<TextView_UI>().newText = people + " نفر دیگر مورد نیاز ";
        MessageNeed.gameObject.SetActive(true);
        Message.gameObject.SetActive(false);
    }
}
