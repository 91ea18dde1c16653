/*
 * Posts form data to PHP endpoints under MainValues.ServerApi from coroutines and reports back
 * through one DataRecievedDelegate call per request. Every method follows the same path: add
 * fields to the caller's map, POST it as a WWWForm, wait, then parse a JSON reply of status, data
 * and message into a Classes.Result. Each then disposes the request and invokes the callback.
 * Confirm also replaces NEN.instance.Me and refills NEN.instance.trees, while Select, UpdateItem
 * and SelectChild read NEN.instance.Me.Id, so a user must exist before they run. These are
 * iterators, so nothing happens until a caller passes them to StartCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PushPole;
using UnityEngine;
using UnityEngine.Networking;

public class NWebService : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several components awaken, the last one wins.
    /// </summary>
    public static NWebService instance;
    /// <summary>
    /// Callback receiving the finished Result; every method here calls it exactly once, after the
    /// request is disposed, on both the success and the error paths.
    /// </summary>
    public delegate void DataRecievedDelegate(Classes.Result result);

    void Awake()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public IEnumerator Confirm(Dictionary<string, object> map, DataRecievedDelegate donemetod)
    {
        Classes.Result res = new Classes.Result();

        string recievedJson = "{}";

        // Data, AndroidId and Key are added to the caller's map with Dictionary.Add, so the map
        // must not already hold these keys or Add throws before any request is sent. Data packs
        // version, device model, device name and OS into one pipe-separated string such as
        // 1.2|model|name|os.
        map.Add("Data", Application.version + "|" + SystemInfo.deviceModel + "|" + SystemInfo.deviceName + "|" + SystemInfo.operatingSystem);
        map.Add("AndroidId", NEN.instance.AndroidID);
        // Key carries PushPole.GetId() on Android, falling back to an empty string when it returns
        // null; other platforms always send an empty Key.
        if (Application.platform == RuntimePlatform.Android)
        {
            map.Add("Key", PushPole.PushPole.GetId() ?? "");
        }
        else
        {
            map.Add("Key", "");
        }

        res.id = Classes.Request.Confirm;
        res.result = Classes.Result.Error.Succsess;
        // The endpoint name comes from the enum value, so Request.Confirm posts to Confirm.php and
        // renaming the enum member changes the URL.
        string event_name = res.id.ToString() + ".php";


        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, object> entry in map)
        {
            print(entry.Key + "," + entry.Value);

            // string.Concat turns each value into text, and a null value becomes an empty field.
            form.AddField(entry.Key, string.Concat(entry.Value));
        }

        // Only spaces in the endpoint name are escaped; ServerApi is prepended untouched.
        string path = MainValues.ServerApi + event_name.Replace(" ", "%20");
        print(path);
        UnityWebRequest www = UnityWebRequest.Post(path, form);
        yield return www.SendWebRequest();
        yield return www;


        if (string.IsNullOrEmpty(www.error))
        {

            // On the macOS player a host name inside the response body is rewritten to another
            // address before parsing, so any links in the returned data change on that platform.
            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                recievedJson = www.downloadHandler.text.Replace("dl5.soltazo.ir", "203.0.113.10:8012");
            }
            else
            {
                recievedJson = www.downloadHandler.text;
            }
            print(recievedJson);

        }
        else
        {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        // recievedJson starts as {} (length 2) and keeps that value on a network error, so this
        // test fails and the connection-failure message is set again. Any body of three characters
        // or fewer is treated the same way.
        if (recievedJson.Length > 3)
        {

            try
            {

                JSONObject answer = new JSONObject(recievedJson);
                // Only status 200 counts as success; any other status copies the server's message
                // into the result.
                if (answer.GetInt("status") == 200)
                {
                    JSONObject mydata = answer.GetField("data");


                    // The tree list is cleared before parsing, so if a later step throws, the list
                    // is left empty or partly filled while the result reports the generic error.
                    NEN.instance.trees.Clear();

                    Classes.User itemToSet = new Classes.User(mydata.GetField("user"));
                    NEN.instance.Me = itemToSet;
                    // The raw user JSON goes into res.info so the caller can persist it; NSplash
                    // stores res.info[0] under the User key.
                    res.info.Add(mydata.GetField("user").ToString());

                    // Each element of data.trees becomes a Classes.Tree in order; an empty array
                    // leaves trees empty.
                    JSONObject trees = mydata.GetField("trees");
                    for (int i = 0; i < trees.Count; i++)
                    {

                        NEN.instance.trees.Add(new Classes.Tree(trees[i]));
                    }

                }
                else
                {
                    res.message = answer.GetString("message");
                    res.result = Classes.Result.Error.ERROR_Result;


                }
            }
            catch
            {
                // Any exception while parsing or building objects, such as a missing field,
                // becomes the generic error message instead of escaping the coroutine.
                res.result = Classes.Result.Error.ERROR_Result;
                res.message = "خطایی ناشناس دریافت کردی!";
            }



        } else {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        // Disposal happens before the callback, so the request is already released when the
        // callback starts another request.
        www.Dispose();
        donemetod(res);


    }
    public IEnumerator Select(Dictionary<string, object> map, DataRecievedDelegate donemetod, bool isObject = false, Classes.Result res = null)
    {
        // A caller-supplied Result keeps its id and any objects already in obj, so repeated calls
        // append to the same list; only result is reset to Succsess.
        if (res == null)
        {
            res = new Classes.Result();
            res.id = Classes.Request.Select;
        }

        string recievedJson = "{}";

        // UserId comes from NEN.instance.Me, so a user object must exist before this runs. As with
        // Confirm, the map must not already contain this key.
        map.Add("UserId", NEN.instance.Me.Id);

        res.result = Classes.Result.Error.Succsess;
        string event_name = "Select.php";


        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, object> entry in map)
        {
            form.AddField(entry.Key, string.Concat(entry.Value));
        }

        string path = MainValues.ServerApi + event_name.Replace(" ", "%20");
        UnityWebRequest www = UnityWebRequest.Post(path, form);

        yield return www.SendWebRequest();

        yield return www;


        if (string.IsNullOrEmpty(www.error))
        {

            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                recievedJson = www.downloadHandler.text.Replace("dl5.soltazo.ir", "203.0.113.10:8012");
            }
            else
            {
                recievedJson = www.downloadHandler.text;
            }

        }
        else
        {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        if (recievedJson.Length > 3)
        {

            try
            {

                JSONObject answer = new JSONObject(recievedJson);
                if (answer.GetInt("status") == 200)
                {
                    JSONObject mydata = answer.GetField("data");

                    // isObject decides the shape of res.obj: true adds data as a single entry,
                    // while false adds each element, so data [a, b, c] yields three entries.
                    // NSplash reads the first of these as the version row.
                    if (isObject)
                    {
                        res.obj.Add(mydata);

                    }
                    else
                    {
                        for (int i = 0; i < mydata.Count; i++)
                        {
                            res.obj.Add(mydata[i]);
                        }
                    }


                }
                else
                {
                    res.message = answer.GetString("message");
                    res.result = Classes.Result.Error.ERROR_Result;


                }
            }
            catch
            {
                res.result = Classes.Result.Error.ERROR_Result;
                res.message = "خطایی ناشناس دریافت کردی!";
            }



        } else {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        www.Dispose();
        donemetod(res);

    }
    /// <summary>
    /// Same flow and the same Select.php endpoint as Select, including the isObject handling, but a
    /// fresh Result is tagged Request.Update and the raw reply is logged.
    /// </summary>
    public IEnumerator UpdateItem(Dictionary<string, object> map, DataRecievedDelegate donemetod, bool isObject = false, Classes.Result res = null)
    {
        if (res == null)
        {
            res = new Classes.Result();
            res.id = Classes.Request.Update;
        }

        string recievedJson = "{}";

        map.Add("UserId", NEN.instance.Me.Id);

        res.result = Classes.Result.Error.Succsess;
        string event_name = "Select.php";


        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, object> entry in map)
        {
            form.AddField(entry.Key, string.Concat(entry.Value));
        }

        string path = MainValues.ServerApi + event_name.Replace(" ", "%20");
        UnityWebRequest www = UnityWebRequest.Post(path, form);

        yield return www.SendWebRequest();

        yield return www;


        if (string.IsNullOrEmpty(www.error))
        {

            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                recievedJson = www.downloadHandler.text.Replace("dl5.soltazo.ir", "203.0.113.10:8012");
            }
            else
            {
                recievedJson = www.downloadHandler.text;
            }
            print(recievedJson);

        }
        else
        {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        if (recievedJson.Length > 3)
        {

            try
            {
                print(recievedJson);
                JSONObject answer = new JSONObject(recievedJson);
                if (answer.GetInt("status") == 200)
                {
                    print(answer.ToString());
                    JSONObject mydata = answer.GetField("data");

                    if (isObject)
                    {
                        res.obj.Add(mydata);

                    }
                    else
                    {
                        for (int i = 0; i < mydata.Count; i++)
                        {
                            res.obj.Add(mydata[i]);
                        }
                    }


                }
                else
                {
                    res.message = answer.GetString("message");
                    res.result = Classes.Result.Error.ERROR_Result;


                }
            }
            catch
            {
                res.result = Classes.Result.Error.ERROR_Result;
                res.message = "خطایی ناشناس دریافت کردی!";
            }



        } else {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        www.Dispose();
        donemetod(res);

    }



    /// <summary>
    /// Posts to SelectChild.php with the same isObject handling as Select, logging each field, the
    /// path and the reply; a fresh Result is tagged Request.SelectChild.
    /// </summary>
    public IEnumerator SelectChild(Dictionary<string, object> map, DataRecievedDelegate donemetod, bool isObject = false, Classes.Result res = null)
    {
        if (res == null)
        {
            res = new Classes.Result();
            res.id = Classes.Request.SelectChild;
        }

        string recievedJson = "{}";

        map.Add("UserId", NEN.instance.Me.Id);

        res.result = Classes.Result.Error.Succsess;
        string event_name = "SelectChild.php";


        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, object> entry in map)
        {
            print(entry.Key + "," + entry.Value);

            form.AddField(entry.Key, string.Concat(entry.Value));
        }

        string path = MainValues.ServerApi + event_name.Replace(" ", "%20");
        print(path);

        UnityWebRequest www = UnityWebRequest.Post(path, form);

        yield return www.SendWebRequest();

        yield return www;


        if (string.IsNullOrEmpty(www.error))
        {

            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                recievedJson = www.downloadHandler.text.Replace("dl5.soltazo.ir", "203.0.113.10:8012");
            }
            else
            {
                recievedJson = www.downloadHandler.text;
            }
            print(recievedJson);

        }
        else
        {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        if (recievedJson.Length > 3)
        {

            try
            {

                JSONObject answer = new JSONObject(recievedJson);
                if (answer.GetInt("status") == 200)
                {
                    JSONObject mydata = answer.GetField("data");
                    if (isObject)
                    {
                        res.obj.Add(mydata);

                    }
                    else
                    {
                        for (int i = 0; i < mydata.Count; i++)
                        {
                            res.obj.Add(mydata[i]);
                        }
                    }


                }
                else
                {
                    res.message = answer.GetString("message");
                    res.result = Classes.Result.Error.ERROR_Result;


                }
            }
            catch
            {
                res.result = Classes.Result.Error.ERROR_Result;
                res.message = "خطایی ناشناس دریافت کردی!";
            }



        } else {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        www.Dispose();
        donemetod(res);


    }

    /// <summary>
    /// Sends the caller's map unchanged, with no UserId added, so it can run before any user is
    /// loaded. Success carries no data, only the absence of an error.
    /// </summary>
    public IEnumerator SendSms(Dictionary<string, object> map, DataRecievedDelegate donemetod)
    {
        Classes.Result res = new Classes.Result();

        string recievedJson = "{}";
        
        res.id = Classes.Request.SendSms;
        res.result = Classes.Result.Error.Succsess;
        string event_name = res.id.ToString() + ".php";


        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, object> entry in map)
        {
            form.AddField(entry.Key, string.Concat(entry.Value));
        }

        string path = MainValues.ServerApi + event_name.Replace(" ", "%20");
        UnityWebRequest www = UnityWebRequest.Post(path, form);
        yield return www.SendWebRequest();
        yield return www;


        if (string.IsNullOrEmpty(www.error))
        {

            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                recievedJson = www.downloadHandler.text.Replace("dl5.soltazo.ir", "203.0.113.10:8012");
            }
            else
            {
                recievedJson = www.downloadHandler.text;
            }

        }
        else
        {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        if (recievedJson.Length > 3)
        {

            try
            {

                JSONObject answer = new JSONObject(recievedJson);
                // A 200 status needs no further parsing here: the result stays Succsess and obj
                // stays empty.
                if (answer.GetInt("status") != 200)
                {
                    res.message = answer.GetString("message");
                    res.result = Classes.Result.Error.ERROR_Result;
                }
            }
            catch
            {
                res.result = Classes.Result.Error.ERROR_Result;
                res.message = "خطایی ناشناس دریافت کردی!";
            }



        } else {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        www.Dispose();
        donemetod(res);


    }
    /// <summary>
    /// Same request-only flow as SendSms, posting to SendRequest.php and tagging the result
    /// Request.SendRequest.
    /// </summary>
    public IEnumerator SendRequest(Dictionary<string, object> map, DataRecievedDelegate donemetod)
    {
        Classes.Result res = new Classes.Result();

        string recievedJson = "{}";
        
        res.id = Classes.Request.SendRequest;
        res.result = Classes.Result.Error.Succsess;
        string event_name = res.id.ToString() + ".php";


        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, object> entry in map)
        {
            form.AddField(entry.Key, string.Concat(entry.Value));
        }

        string path = MainValues.ServerApi + event_name.Replace(" ", "%20");
        UnityWebRequest www = UnityWebRequest.Post(path, form);
        yield return www.SendWebRequest();
        yield return www;


        if (string.IsNullOrEmpty(www.error))
        {

            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                recievedJson = www.downloadHandler.text.Replace("dl5.soltazo.ir", "203.0.113.10:8012");
            }
            else
            {
                recievedJson = www.downloadHandler.text;
            }

        }
        else
        {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        if (recievedJson.Length > 3)
        {

            try
            {

                JSONObject answer = new JSONObject(recievedJson);
                if (answer.GetInt("status") != 200)
                {
                    res.message = answer.GetString("message");
                    res.result = Classes.Result.Error.ERROR_Result;
                }
            }
            catch
            {
                res.result = Classes.Result.Error.ERROR_Result;
                res.message = "خطایی ناشناس دریافت کردی!";
            }



        } else {
            res.message = "اتصال برقرار نیست!";
            res.result = Classes.Result.Error.ERROR_Result;
        }

        www.Dispose();
        donemetod(res);


    }
}
