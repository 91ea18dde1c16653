/*
 * Runs the screen for viewing and editing one family tree. Awake copies the nodes and galleries of
 * NEN.instance.SelectedTree into preNodes and preGallerys. It then builds scene objects from the
 * NodeP and GalleryP templates, and the static instance gives other scripts access to this state.
 * Add and AddGallery allow only one unsaved item, one with Id 0, in each list at a time. A
 * screenshot runs as a timed chain: ScreenShot, then StartScreen one second later, a capture at
 * the end of a frame, and EndScreen one second after that. Push helpers notify every connected
 * member of the tree.
 */
using ImageCropperNamespace;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class ENManager : MonoBehaviour
{
    public List<GameObject> members = new List<GameObject>();
    public byte[] BYTE;
    /// <summary>
    /// Set in Awake; other scripts reach the lists and targets through it.
    /// </summary>
    public static ENManager instance;


    public Classes.Tree tree;
    /// <summary>
    /// A new list built from SelectedTree.nodes, so adding to it leaves the selected tree's own
    /// list unchanged.
    /// </summary>
    public List<Classes.Node> preNodes=new List<Classes.Node>();
    public List<Classes.Gallery> preGallerys = new List<Classes.Gallery>();
    public NodeManager NodeP;
    public GalleryManager GalleryP;
    public NodeManager Selected;
    public GalleryManager SelectedGallery;
    /// <summary>
    /// The node manager that currently has focus; Add points it at an unsaved node, and Cancel
    /// clears it.
    /// </summary>
    public NodeManager target;
    public GalleryManager galleryTarget;
    public bool Selection { get; internal set; }
    /// <summary>
    /// Replaced in CreateTree by the node whose phone matches the signed-in user; stays an empty
    /// node if none matches.
    /// </summary>
    public Classes.Node MyNode=new Classes.Node();
    [HideInInspector]
    public NodeManager Jad;
    public Canvas ui;
    public TextView_UI nodes_text;
    public TextView_UI users_text;
    /// <summary>
    /// Number of nodes with a UserId above zero, refreshed by CalCulate; AddLoan, AddGroup and
    /// AddChat compare against it.
    /// </summary>
    public int UserCount;
    public NodeProfile nodeProileP;
    public GalleryTextSubmint galleryTextP;
    public Camera screenCamera;
    public TextView_UI SenobarName;
    public void Awake()
    {
        // Without the NEN singleton there is no selected tree, so the login scene loads and none
        // of the setup runs.
        if (!NEN.instance)
        {
            Application.LoadLevel("login");
            return;
        }
        // The templates stay inactive, so only the clones made from them appear, and each clone is
        // activated explicitly.
        NodeP.gameObject.SetActive(false);
        GalleryP.gameObject.SetActive(false);
        
        // The static instance is set before CreateTree creates any node or gallery managers.
        instance = this;
        tree = NEN.instance.SelectedTree;
        preNodes = new List<Classes.Node>(NEN.instance.SelectedTree.nodes);
        preGallerys = new List<Classes.Gallery>(NEN.instance.SelectedTree.galleres);
        
        CreateTree();
        
        
    }
    public void Start()
    {
        // With exactly two nodes and a hint index below 5, every hint flag in PlayerPrefs is reset
        // to 0 and hint 1 is shown; otherwise flag 5 is set to 1.
        if (preNodes.Count == 2&& HintSystem.instance.lastindex<5)
        {
            for (int i = 0; i < HintSystem.instance.hints.Count; i++)
            {
                PlayerPrefs.SetInt(HintSystem.instance.Key + HintSystem.instance.hints[i].id, 0);
            }
            HintSystem.instance.MakeHint(1);
        }
        else
        {
            PlayerPrefs.SetInt(HintSystem.instance.Key + 5, 1);
        }
        CalCulate();
    }
    public void Update()
    {
        // Every left click or tap refreshes both counters and stops the camera animation; once
        // there are more than five nodes, hint 6 is requested on each click.
        if (Input.GetMouseButtonDown(0))
        {
            CalCulate();
            CameraManager.instance.anim = false;
            if (preNodes.Count > 5)
            {
                HintSystem.instance.MakeHint(6);
            }
        }
    }
    void CalCulate()
    {
        // Example: 7 nodes, 3 of them with UserId above zero, give texts showing 7 and 3, and
        // UserCount becomes 3.
        nodes_text.newText = preNodes.Count + " نفر ثبت شده ";
        int c = 0;
        for (int i = 0; i < preNodes.Count; i++)
        {
            if (preNodes[i].UserId > 0)
                c++;
        }
        UserCount = c;
        users_text.newText = c + " کاربر متصل شده ";
        
    }
    public void Cancel()
    {
        // The target is left in place while the camera disallows input, while the target is an
        // unsaved node with Id 0, or while hint 4 is selected; otherwise EmptyTarget runs before
        // both targets are cleared.
        if (!CameraManager.instance.Allow)
            return;
        if (target && target.node.Id == 0)
            return;
        if (HintSystem.instance.Selected.id == 4)
            return;
            
        if (instance.target)
            instance.target.EmptyTarget();
        instance.target = null;
        instance.galleryTarget = null;
    }
    private void CreateTree()
    {
        // A NodeManager is created here only for nodes with ParentId 0, each initialised with a
        // null second argument; every gallery gets its own manager.
        foreach (Classes.Node item in preNodes)
        {
            if (item.ParentId == 0)
            {
                NodeManager x = Instantiate(NodeP);
                x.gameObject.SetActive(true);
                Jad = x;
                x.init(item,null);
            }
            if (item.Phone.Equals(NEN.instance.Me.Phone))
            {
                MyNode = item;
            }
        }
        foreach (Classes.Gallery item in preGallerys)
        {
            GalleryManager x = Instantiate(GalleryP);
            x.gameObject.SetActive(true);
            x.init(item,null);
        }
        // The tree's creator has Roll set to 2 on their own node.
        if(NEN.instance.Me.Id== NEN.instance.SelectedTree.CreatorId)
        {
            MyNode.Roll = 2;
        }
    }
    public void AddLoan()
    {
        // Only shows a message below the threshold; the last argument is how many users are still
        // missing, e.g. 30 users give 0 and 12. At 42 or more, nothing happens.
        if (UserCount < 42)
            NEN.instance.ShowMessage("قابليت وام خانوادگي در صورت بزرگ شدن صنوبر شما در دسترس خواهد گرفت. کاربران فعال نيز بايد به 42 نفر برسد!"
                , 0, 42 - UserCount);
    }
    
    public void AddGroup()
    {
        if (UserCount < 27)
            NEN.instance.ShowMessage("قابليت دسته جمعي! قابليتي هست که شما ميتوانيد افراد صنوبر را به کاري دعوت کنيد. به عنوان مثال رفتن به يک پياده روي يا خواندن يک کتاب. افراد خود را به گروه اضافه ميکنند. اين قابليت در صنوبر بزرگ فعال مي گردد."
                , 0, 27 - UserCount);
    }
    public void AddGraph()
    {
        // Measured by node count, not users, so the shortfall goes in the first numeric argument:
        // 40 nodes give 10 and 0.
        if (preNodes.Count < 50)
            NEN.instance.ShowMessage("اين قابليت به زودي در دسترس قرار خواهد گرفت و قابليت تحليل تمام اطلاعات شجره مانند ميانگين سن ازدواج ، جوان ترين و پيرترين ها و ميانگين سواد شجره و... را به شما نشان مي دهد! ديگر نگران از دست دادن تولد ها هم نباشيد!"
                , 50 - preNodes.Count, 0);
    }
    
    public void AddChat()
    {
        if (UserCount < 50)
            NEN.instance.ShowMessage("در قابليت چه خبر؟ اعضاي شجره ميتوانند با هم صحبت کنند و در مورد اتفاقات روزانه نظرات خود را به ديگران بگويند. اين قابليت به زودي فعال خواهد شد!"
                , 0, 50 - UserCount);
    }
    public void AddGallery()
    {


        // Galleries need 15 nodes; with 12 nodes the message reports 3 missing and the method
        // stops.
        if (preNodes.Count < 15)
        {
            NEN.instance.ShowMessage("شما میتوانید تصاویر قدیمی و یا دورهمی های خاطره انگیز خود را بارگذاری کنید، این دسترسی با قابلیت منشن کردن دیگران کمک می کند خاطراتی از گذشته برای شما زنده شود که هرگز به آنها فکر نمی کردید!شجرهشما باید بزرگ تر شود تا دسترسی گالری باز شود"
            , 15 - preNodes.Count, 0);
            return;
        }
        else if (preNodes.Count < 10)
        {
            NEN.instance.ShowMessage("برای افزودن عکس گالری باید حداقل ده برگ در صنوبر باشد");
            return;
        }
        // Any gallery still at Id 0 blocks a new one, so only one unsaved gallery exists at a
        // time.
        foreach (var item in instance.preGallerys)
        {
            if (item.Id == 0)
            {
                Task.Toast("گالری هات رو ذخیره کنید!"); return;
            }
        }
        // CreateGallery is registered as the crop callback before the picker opens, so it is in
        // place when an image comes back.
        ImageCropperDemo.instance.SetDone(CreateGallery, false, 2);
        Kakera.PickerController.instance.OnPressShowPicker();


    }
   
    /// <summary>
    /// Crop callback: it builds a gallery at this object's position, with the cropped width and
    /// image URL, owned by MyNode and attached to MyNode.place. The item is marked not done and
    /// added to preGallerys without setting an Id, so AddGallery refuses new galleries until it is
    /// saved.
    /// </summary>
    public void CreateGallery(Texture t, string url,float width)
    {
        Camera.main.SendMessage("cancelcrop", true);
        GalleryManager x = Instantiate(GalleryP);
        x.gameObject.SetActive(true);
        Classes.Gallery item = new Classes.Gallery();
        item.X = transform.position.x;
        item.Y = transform.position.y;
        item.W = width;
        item.ParentId = MyNode.Id;
        x.SetTarget();
        item.Image = url;
        item.place = x;
        x.done = false;
        x.init(item, MyNode.place);
        instance.preGallerys.Add(item);
    }
    public void DoneGallery(bool suc, string path)
    {
        print(suc);
    }

    /// <summary>
    /// The screenshot camera copies the main camera's zoom and shows a title with the family and
    /// the user's name; capture starts a second later through StartScreen.
    /// </summary>
    public void ScreenShot()  
    {
       
        screenCamera.orthographicSize = Camera.main.orthographicSize;
        SenobarName.newText = " صنوبر (شجره نام) خانواده " + NEN.instance.SelectedTree.Family + " ساخته شده توسط " + MyNode.Name +" "+ MyNode.Family;
        screenCamera.enabled = true;
        Invoke("StartScreen", 1f);
    }
    void StartScreen()
    {
        StartCoroutine(captureScreenshot());
    }

    public void EndScreen()
    {
        screenCamera.enabled = false;
        NEN.instance.Toast("در گالری گوشی ذخیره شد");
    }

    /// <summary>
    /// Outside Android, this returns the persistent data path; on Android, it asks Java for the
    /// absolute path of the public DCIM directory.
    /// </summary>
    string GetAndroidExternalStoragePath()    //here is the method to get external storage path
    {
        if (Application.platform != RuntimePlatform.Android)
            return Application.persistentDataPath;

        AndroidJavaClass jc = new AndroidJavaClass("android.os.Environment");
        return jc.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", jc.GetStatic<string>("DIRECTORY_DCIM")).Call<string>("getAbsolutePath");
    }

    IEnumerator captureScreenshot()
    {
        // Screen captures are taken only after the frame has finished rendering, so the coroutine
        // waits for the end of the frame.
        yield return new WaitForEndOfFrame();
        if (Application.platform == RuntimePlatform.Android)
        {
            
            // The supersize factor is the camera zoom divided by three and truncated, e.g. a size
            // of 9 gives 3 and a size of 7 gives 2.
            Texture2D screenshot = ScreenCapture.CaptureScreenshotAsTexture((int)(Camera.main.orthographicSize / 3 ));
            // The name comes from Time.time with its dot removed, e.g. 12.5 gives Senobar_125.png.
            string fileName = "Senobar_" + Time.time.ToString().Replace(".", "") + ".png";
            print(GetAndroidExternalStoragePath() + "/" + fileName);
            ES3.SaveImage(screenshot, GetAndroidExternalStoragePath() +"/"+ fileName);
            // The texture is destroyed once it has been written to disk, releasing its memory.
            Destroy(screenshot);
        }
        else
        {
            Texture2D screenshot = ScreenCapture.CaptureScreenshotAsTexture((int)(Camera.main.orthographicSize / 3 ));
            string fileName = "Senobar_" + Time.time.ToString().Replace(".", "") + ".png";
            ES3.SaveImage(screenshot, Application.persistentDataPath + "/" + fileName);
            Destroy(screenshot);
        }

        // One second later, EndScreen turns the screenshot camera off and shows the saved toast.
        Invoke("EndScreen", 1f);

    }

    IEnumerator shareScreenshot(string destination)
    {
        string ShareBody = "Picture Share";
        string ShareFooter = "Test Link\nhttp://stackoverflow.com/questions/36512784/share-image-on-android-application-from-unity-game";
        string ShareMessage = "Text To share";
        Debug.Log(destination);
        if (!Application.isEditor)
        {
            //Create intent for action send
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

            //Create URI and parse destination of file as a string
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);

            //put image and text in extra
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), ShareMessage + ShareFooter);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), ShareBody);
            intentObject.Call<AndroidJavaObject>("setType", "image/png");

            //Offer the user a choice of apps to share through.
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("startActivity", intentObject);
        }

        yield return null;
    }





    public void Back()
    {
        // Resetting SavedTree stops ENTree from opening this tree again automatically when the
        // tree list loads.
        PlayerPrefs.SetInt("SavedTree",0);
        NEN.instance.LoadLevel("Tree");
    }

    /// <summary>
    /// If an unsaved node with Id 0 exists, focus moves to it and nothing is created. Otherwise a
    /// node is created at this object's position, with the template's z and rotation, marked not
    /// done, targeted, added to preNodes and then updated.
    /// </summary>
    public void Add()
    {

        bool create = false;
        foreach (var item in instance.preNodes)
        {
            if (item.Id == 0)
            {
                create = true;
                instance.target = item.place;
                return;
            }
        }
        if (create)
            return;
        Classes.Node newNode = new Classes.Node();
        NodeManager x = Instantiate(instance.NodeP, new Vector3(transform.position.x, transform.position.y, instance.NodeP.transform.position.z), instance.NodeP.transform.rotation);

        newNode.X = transform.position.x;
        newNode.Y = transform.position.y;
        x.init(newNode,null);
        x.done = false;
        x.SetTarget();
        instance.preNodes.Add(newNode);
        x.UpdateNode();
    }
    public void Find()
    {
        // Focuses the user's own node through its manager.
        MyNode.place.SetTarget();
    }
    /// <summary>
    /// Opens the Android share sheet with a plain-text invite, then marks hint 6 as done.
    /// </summary>
    public void Share()
    {
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "اشتراک گذاری");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "همین الان شجره نامه خانوادگی خودتو با کلی قابلیت بساز و گروه بزن!\nدانلود شجره نامه صنوبر\nsenobar.example");
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intentObject);
        HintSystem.instance.Done(6);
    }
    /// <summary>
    /// On Android only, sends a notification to each connected member other than the user, using
    /// each node's Key, with the tree's family name in the title.
    /// </summary>
    internal void SendPush(string message)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            foreach (var item in preNodes)
            {
                if (item.UserId > 0 && item.Id != MyNode.Id)
                {
                    PushPole.PushPole.SendSimpleNotifToUser(item.Key, " صنوبر " + NEN.instance.SelectedTree.Family, message);
                }
            }
        }
    }
    /// <summary>
    /// Sends a notification to a single key, with the same title and platform check.
    /// </summary>
    internal void SendPush(string key,string message)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
                PushPole.PushPole.SendSimpleNotifToUser(key, " صنوبر " + NEN.instance.SelectedTree.Family, message);
        }
    }
    public void ShowMessage(string s)
        {
        NEN.instance.ShowMessage(s);
    }
   

   
}
