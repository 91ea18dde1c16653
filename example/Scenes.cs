/*
 * Builds the program's three scenes from code. Start sets the data path, resets Player, registers
 * an EventSystem as a resource and one builder method per scene name, then loads "login" and runs
 * Player to rest. Each builder creates objects through Make, which names, parents, places and
 * shows or hides them. Helpers add the components the scripts need, and the builder then fills the
 * scripts' fields with those objects. Manager also builds the NodeP and GalleryP objects for
 * ENManager, whose buttons reach their scripts through persistent listeners named by method and
 * argument strings, so those strings must match methods on the target.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part: the scenes "login", "Tree" and "Manager" built in code, with the objects,
/// components, fields and button wiring that the scripts look up.
/// </summary>
public static class Scenes
{
    /// <summary>Registers the scenes and loads "login", whose splash calls NSplash.Go.</summary>
    public static void Start(string dataPath)
    {
        Application.persistentDataPath = dataPath;
        Player.Reset();
        var eventSystem = new GameObject("EventSystem");
        eventSystem.AddComponent<EventSystem>();
        Resources.Register("Perfeb/EventSystem", eventSystem);
        SceneManager.Register("login", Login);
        SceneManager.Register("Tree", Tree);
        SceneManager.Register("Manager", Manager);
        // All three builders are registered before the first load, since loading a name uses the
        // builder registered for it.
        Application.LoadLevel("login");
        Player.RunToRest();
    }

    static GameObject Make(string name, GameObject parent = null, bool active = true, float x = 0, float y = 0)
    {
        var g = new GameObject(name);
        // A null or destroyed parent tests false, leaving the object at the root; otherwise
        // worldPositionStays is false, so x and y become positions local to the parent.
        if (parent) g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = new Vector3(x, y, 0);
        // Activity is set last: components added later to an object made inactive do not wake
        // until it or its hidden ancestor is shown, as with LoginPop and the hint views.
        g.SetActive(active);
        return g;
    }

    static TextView_UI Label(string name, GameObject parent, bool active = true)
    {
        var g = Make(name, parent, active);
        g.AddComponent<Text>();
        return g.AddComponent<TextView_UI>();
    }

    static InputField Field(string name, GameObject parent, bool active = true) => Make(name, parent, active).AddComponent<InputField>();

    static TextView WorldText(string name, GameObject parent, TextView.TextType type = TextView.TextType.SingleLine)
    {
        var g = Make(name, parent);
        g.AddComponent<MeshRenderer>();
        g.AddComponent<TextMesh>();
        var view = g.AddComponent<TextView>();
        view.type = type;
        return view;
    }

    /// <summary>A world button: a tap calls click, a drag from it calls drag.</summary>
    static GameObject Button(string name, GameObject parent, float x, float y, Object target, string click, string clickArgument = null, string drag = null, string dragArgument = null)
    {
        var g = Make(name, parent, true, x, y);
        g.AddComponent<SpriteRenderer>();
        g.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 1);
        var listener = g.AddComponent<ClickListener>();
        // A null click leaves onClicked empty, as for the gallery's add button, which only starts
        // a drag.
        if (click != null) listener.onClicked.AddPersistentListener(target, click, clickArgument);
        // drag goes on onMouseDown, so the drag method runs with dragArgument at the press itself;
        // the cut button, for example, calls Cut on a tap and connect("parent") on every press.
        if (drag != null) listener.onMouseDown.AddPersistentListener(target, drag, dragArgument);
        return g;
    }

    static void Login()
    {
        var root = Make("NEN");
        root.AddComponent<NWebService>();
        root.AddComponent<AudioSource>();
        var nen = root.AddComponent<NEN>();
        nen.VRLevels = new string[0];
        nen.Loading = Make("Loading", root, false);
        nen.ToastOG = Make("Toast", root, false);
        Label("Text", nen.ToastOG);
        nen.Message = Make("Message", root, false);
        Label("Description", Make("pop", nen.Message));
        nen.MessageNeed = Make("MessageNeed", root, false);
        var pop = Make("pop", nen.MessageNeed);
        Label("Description", pop);
        Label("User", pop);
        Label("Node", pop);

        // LoginPop is a hidden root, so NLogin on it waits to wake until LoginPop is activated;
        // NSplash reaches it only through its LoginPop field.
        var login = Make("LoginPop", null, false);
        var nLogin = login.AddComponent<NLogin>();
        nLogin.Phone = Field("Phone", login);
        // The Code field is active but sits in the hidden CodeBox, so it stays out of view until
        // CodeBox itself is shown.
        nLogin.Code = Field("Code", Make("CodeBox", login, false));
        nLogin.Refresh = Make("Refresh", login, false);
        Label("Text", nLogin.Refresh);
        nLogin.Des = Label("Des", login);

        var splash = Make("Splash").AddComponent<NSplash>();
        splash.version = Label("Version", splash.gameObject);
        splash.LoginPop = login;
        splash.Invoke("Go", 1);  // the end of the splash's animation, on each load of "login"
    }

    static void Tree()
    {
        var tree = Make("Tree").AddComponent<ENTree>();
        tree.treeP = Make("TreeP", tree.gameObject, false);
        tree.treeP.AddComponent<Button>();
        Make("Logo", tree.treeP).AddComponent<RawImage>();
        Label("Family", tree.treeP);
        tree.Content = Make("Content", tree.gameObject);
    }

    static void Manager()
    {
        var camera = Make("Main Camera");
        // The MainCamera tag is what makes Camera.main return this camera, and the z of -10 puts
        // it behind the z 0 plane where Make places every object.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        var cameraManager = camera.AddComponent<CameraManager>();
        cameraManager.speed = 3;

        var ui = Make("UI");
        var manager = Make("Manager").AddComponent<ENManager>();
        manager.ui = ui.AddComponent<Canvas>();
        cameraManager.Block = Make("Block", ui, false);
        manager.nodes_text = Label("Nodes", ui);
        manager.users_text = Label("Users", ui);
        manager.SenobarName = Label("SenobarName", ui);
        var screenCamera = Make("ScreenCamera").AddComponent<Camera>();
        screenCamera.enabled = false;
        manager.screenCamera = screenCamera;

        var profile = Make("Profile", ui, false).AddComponent<NodeProfile>();
        profile.Name = Field("Name", profile.gameObject);
        profile.Description = Field("Description", profile.gameObject);
        profile.Phone = Field("Phone", profile.gameObject);
        profile.avatar = Make("Avatar", profile.gameObject).AddComponent<RawImage>();
        manager.nodeProileP = profile;
        var galleryText = Make("GalleryText", ui, false).AddComponent<GalleryTextSubmint>();
        galleryText.text = Field("Text", galleryText.gameObject);
        manager.galleryTextP = galleryText;

        var hints = Make("Hints").AddComponent<HintSystem>();
        // Ids 1 to 7 go in order, so id n lands at index n-1, where HintSystem looks it up; each
        // tap passes its id as a string.
        for (int id = 1; id <= 7; id++)
        {
            var view = Make("Hint" + id, hints.gameObject, false);
            view.AddComponent<Button>().onClick.AddPersistentListener(hints, "Done", id.ToString());  // a tap dismisses the hint
            hints.hints.Add(new HintSystem.Hint { id = id, view = view });
        }

        var picker = Make("Picker");
        picker.AddComponent<Kakera.PickerController>();
        picker.AddComponent<ImageCropperNamespace.ImageCropperDemo>();

        manager.NodeP = NodeTemplate();
        manager.GalleryP = GalleryTemplate();
    }

    static NodeManager NodeTemplate()
    {
        var g = Make("NodeP");
        // The "Node" tag and the 1.5 by 1.5 collider make the node findable and tappable; a double
        // click calls Close("true"), the same call as the childs button.
        g.tag = "Node";
        g.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 1);
        var node = g.AddComponent<NodeManager>();
        g.AddComponent<Drag>();
        var listener = g.AddComponent<ClickListener>();
        listener.onClicked.AddPersistentListener(node, "SetTarget");
        listener.onDubbleClick.AddPersistentListener(node, "Close", "true");
        node.colors = new List<Color> { Color.gray, Color.white, Color.black, Color.gray, Color.white };
        node.beat = g.AddComponent<Animator>();
        node.hint = Make("Hint", g, false);
        var logo = Make("Logo", g);
        logo.AddComponent<MeshRenderer>();
        WorldText("Name", logo);
        Field("Name", Make("Edit", logo, false));
        // Button positions are local to Logo and ring it: done at (0.9, -0.9) mirrors remove at
        // (-0.9, -0.9), and details at (-1.1, 0) mirrors roll at (1.1, 0).
        Button("done", logo, 0.9f, -0.9f, node, "UpdateNode");
        Button("childs", logo, 0, -1.3f, node, "Close", "true");
        Make("housband", logo);
        Button("sort", logo, 0, 1, node, "Sort");
        Button("remove", logo, -0.9f, -0.9f, node, "Remove");
        // cut and wedding call Cut and CutWedding on a tap, and like add they start connect on
        // every press, with "parent" for cut and add and "wedding" for wedding.
        Button("cut", logo, -1, 0.8f, node, "Cut", null, "connect", "parent");
        Button("wedding", logo, 1, 0.8f, node, "CutWedding", null, "connect", "wedding");
        var ring = Make("ring1", logo);
        ring.AddComponent<SpriteRenderer>();
        Make("Death", ring);
        Make("black", ring).AddComponent<SpriteRenderer>();
        Button("roll", logo, 1.1f, 0, node, "ChangeRoll");
        Button("add", logo, 0, -0.9f, node, "Add", null, "connect", "parent");
        Button("details", logo, -1.1f, 0, node, "OpenDetail");
        Make("Line0", g).AddComponent<LineRenderer>();
        Make("Line1", g).AddComponent<LineRenderer>();
        return node;
    }

    static GalleryManager GalleryTemplate()
    {
        var g = Make("GalleryP");
        g.tag = "Gallery";
        g.AddComponent<BoxCollider>().size = new Vector3(6, 4, 1);
        var gallery = g.AddComponent<GalleryManager>();
        g.AddComponent<Drag>();
        g.AddComponent<ClickListener>().onClicked.AddPersistentListener(gallery, "SetTarget");
        gallery.rot = new Vector3(0, 180, 0);
        var image = Make("Image", g);
        image.AddComponent<MeshRenderer>();
        var text = Make("text", image);
        Button("edit", text, 0, -1.5f, gallery, "OpenText");
        WorldText("text", text, TextView.TextType.MultiLine).LineCount = 30;
        var logo = Make("Logo", g, true, 0, 2.5f);
        // add has no click method, only connect("mention") on press; done, remove and rotate sit
        // 1, -1 and 2 units to its side.
        Button("add", logo, 0, 0, gallery, null, null, "connect", "mention");
        Button("done", logo, 1, 0, gallery, "UpdateGallery");
        Button("remove", logo, -1, 0, gallery, "Remove");
        Button("rotate", logo, 2, 0, gallery, "Rotate");
        Make("Line0", g).AddComponent<LineRenderer>();
        Make("Line1", g).AddComponent<LineRenderer>();
        gallery.lineSource = Make("LineSource", g, true, 0, 2).transform;
        var mentions = Make("Mentions", g, true, 0, -2.5f);
        for (int i = 0; i < 8; i++)
        {
            // Eight hidden slots are spread one unit apart and centred: x = i - 3.5 runs from -3.5
            // for M0 to 3.5 for M7.
            var slot = Make("M" + i, mentions, false, i - 3.5f, 0);
            slot.AddComponent<MeshRenderer>();
            var mention = slot.AddComponent<Mention>();
            mention.galleryManager = gallery;
            WorldText("Name", slot);
            Button("find", slot, 0, -0.5f, mention, "Find");
            Button("remove", slot, 0.4f, 0.4f, mention, "Remove");
            // Each Mention knows its gallery and is added in slot order, so gallery.Mentions[i] is
            // the Mention on M + i.
            gallery.Mentions.Add(mention);
        }
        return gallery;
    }
}
