/*
 * Checks opening and showing family trees built from the Family fixture. Family.Seed inserts two
 * users, one tree created by user 1 and five nodes. Open seeds the database and opens that tree.
 * Node finds the NodeManager whose node has a given name and throws unless exactly one matches.
 * Tests then read positions, counts and selection from the scene, and the saved tree id from
 * PlayerPrefs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A tree of five: Root (main, family Rad) with Sara (me, the creator) and Ali (another
/// user), Reza under Ali, and Mina alone.</summary>
public static class Family
{
    /// <summary>
    /// ParentId 0 marks a node with no parent. Reza's ParentId 3 is Ali's row. Sara's and Ali's
    /// phones match the two users, which makes them connected users.
    /// </summary>
    public const string Seed =
        "INSERT INTO UserTbl (Phone, Pass) VALUES ('09121234567', 'x'), ('09350000000', 'y');" +
        "INSERT INTO TreeTbl (CreatorId, Family) VALUES (1, 'old');" +
        "INSERT INTO NodeTbl (TreeId, Name, Family, isMain, ParentId, Phone, Gender, X, Y) VALUES" +
        " (1, 'Root', 'Rad', 1, 0, '', 0, 0, 0), (1, 'Sara', '', 0, 1, '09121234567', 1, -2, -2)," +
        " (1, 'Ali', '', 0, 1, '09350000000', 0, 2, -2), (1, 'Reza', '', 0, 3, '', 0, 0, -2), (1, 'Mina', '', 0, 0, '', 1, 6, 0);";

    public static App Open(string more = "")
    {
        var app = new App(Seed + more);
        app.OpenTree();
        return app;
    }

    public static NodeManager Node(string name) => Object.FindObjectsOfType(typeof(NodeManager)).Cast<NodeManager>().Single(n => n.node.Name == name);
}

public class TreeTests
{
    [Fact]
    public void MyTreesShowAndTheSavedOneOpens()
    {
        // Adds a second tree created by user 2 whose main node carries user 1's phone, so user 1
        // sees both trees.
        using var app = new App(Family.Seed + "INSERT INTO TreeTbl (CreatorId, Family) VALUES (2, 'x');" +
            "INSERT INTO NodeTbl (TreeId, Name, Family, isMain, Phone) VALUES (2, 'Other', 'Karimi', 1, '09121234567');");
        app.SignIn();
        Assert.Equal("Tree", Application.loadedLevelName);
        Assert.Equal("Rad", App.Get<TextView_UI>("Tree/Content/1/Family").newText);
        Assert.Equal("Karimi", App.Get<TextView_UI>("Tree/Content/2/Family").newText);
        // After two back-to-back Open calls, the saved tree id is the first tree's.
        App.Get<ENTree>("Tree").Open(NEN.instance.trees[0]);
        App.Get<ENTree>("Tree").Open(NEN.instance.trees[1]);
        Player.RunToRest();
        Assert.Equal(1, PlayerPrefs.GetInt("SavedTree"));
        Assert.Equal("Root", Family.Node("Root").name);
        app.Run("Manager ENManager.Back");
        app.Run("Tree/Content/2 Button.onClick");
        Assert.Equal("Manager", Application.loadedLevelName);
        Assert.Equal(2, PlayerPrefs.GetInt("SavedTree"));
        // Going back resets SavedTree to 0. Setting it to 2 and restarting reopens that tree
        // straight in the Manager level.
        app.Run("Manager ENManager.Back");
        Assert.Equal("Tree", Application.loadedLevelName);
        Assert.Equal(0, PlayerPrefs.GetInt("SavedTree"));
        PlayerPrefs.SetInt("SavedTree", 2);
        app.Start();
        Assert.Equal("Manager", Application.loadedLevelName);
        Assert.Equal("Other", Family.Node("Other").name);
    }

    [Fact]
    public void ServerErrorWhileOpeningIsToasted()
    {
        using var app = new App(Family.Seed);
        app.SignIn();
        // Dropping GalleryTbl makes opening fail. The error must be toasted while the Tree level
        // stays loaded.
        app.Sql("DROP TABLE GalleryTbl");
        app.Run("Tree/Content/1 Button.onClick");
        Assert.True(app.Shows("خطا در پایگاه داده"));
        Assert.Equal("Tree", Application.loadedLevelName);
    }

    [Fact]
    public void TreeIsShown()
    {
        using var app = Family.Open("INSERT INTO GalleryTbl (TreeId, ParentId, Mention, X, Y) VALUES (1, 2, '[3]', 4, 5);");
        // Node X, Y act as offsets from the parent: Reza's (0, -2) plus Ali's (2, -2) gives (2,
        // -4). The link line to the parent is drawn with 80 points.
        Assert.Equal(new Vector3(2, -4, 0), Family.Node("Reza").transform.position);
        Assert.Equal(80, Family.Node("Reza").GetComponentsInChildren<LineRenderer>()[0].positionCount);
        // Sara is the signed-in user and the tree's creator, and her node is expected to have Roll
        // 2.
        Assert.Equal(2, ENManager.instance.MyNode.Roll);
        Assert.Equal("Sara", ENManager.instance.MyNode.Name);
        Assert.Equal("5 نفر ثبت شده ", App.Get<TextView_UI>("UI/Nodes").newText);
        Assert.Equal("2 کاربر متصل شده ", App.Get<TextView_UI>("UI/Users").newText);
        Assert.Equal(new Vector3(4, 5, 0), GameObject.Find("GalleryP(Clone)").transform.position);
        app.Run("tap GalleryP(Clone)");
        // The gallery Mention '[3]' resolves to node id 3, Ali.
        Assert.Equal("Ali", App.Get<Mention>("GalleryP(Clone)/Mentions/M0").Name.newText);
    }

    [Fact]
    public void SelectDeselectAndFindMe()
    {
        using var app = Family.Open();
        // Selecting Ali shows the add and roll controls only on Ali. After two seconds the camera
        // sits near Ali at z = -10.
        app.Run("tap Root/Ali");
        Assert.Equal(Family.Node("Ali"), ENManager.instance.target);
        Assert.True(GameObject.Find("Root/Ali/Logo/add").activeSelf);
        Assert.True(GameObject.Find("Root/Ali/Logo/roll").activeSelf);
        Assert.False(GameObject.Find("Root/Sara/Logo/add").activeSelf);
        app.Run("wait 2");
        Assert.True(Vector3.Distance(Camera.main.transform.position, new Vector3(2, -2, -10)) < 0.5f);
        app.Run("Manager ENManager.Cancel");
        Assert.Null((object)ENManager.instance.target ?? null);
        // Cancel clears the target, and Find then reselects the signed-in user's node.
        app.Run("Manager ENManager.Find");
        Assert.Equal(Family.Node("Sara"), ENManager.instance.target);
    }
}
