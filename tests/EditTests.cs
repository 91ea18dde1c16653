/*
 * Drives the Manager scene of a seeded family tree through console lines (taps, drags, component
 * calls) and checks both the scene and the rows the server stub saved. In the seed, Root, Sara,
 * Ali, Reza and Mina have Ids 1 to 5, as the ParentId and Id checks below show.
 */
using UnityEngine;
using Xunit;

public class EditTests
{
    [Fact]
    public void AddAPersonAloneOrAsAChild()
    {
        using var app = Family.Open();
        // The two-letter name is refused with the message below and nothing is saved; the longer
        // name on the next line goes through.
        app.Run("Manager ENManager.Add", "\"/Logo/Edit/Name\" InputField.text ab", "tap /Logo/done");
        Assert.True(app.Shows("نام برای فرد انتخاب کنید!"));
        app.Run("\"/Logo/Edit/Name\" InputField.text Hasan", "tap /Logo/done");
        // ParentId 0 means the person was added alone, with no parent.
        Assert.Equal(1L, app.Sql("SELECT count(*) FROM NodeTbl WHERE Name = 'Hasan' AND ParentId = 0"));
        // Added from Ali's own add button, so Omid gets Ali's Id 3 as parent and is placed at (2,
        // -4).
        app.Run("tap Root/Ali", "tap Root/Ali/Logo/add", "\"Root/Ali//Logo/Edit/Name\" InputField.text Omid", "tap Root/Ali//Logo/done");
        Assert.Equal(3L, app.Sql("SELECT ParentId FROM NodeTbl WHERE Name = 'Omid'"));
        Assert.Equal(new Vector3(2, -4, 0), GameObject.Find("Root/Ali/Omid").transform.position);
    }

    [Fact]
    public void CreatorKeepsTheirRightsAfterSavingThemself()
    {
        using var app = new App();
        app.OpenTree();
        // The creator's node was made with Roll 2 at sign-up; after saving it, the root's sort
        // button must still show.
        app.Run("\"جد بزرگ/اسم تو\" NodeManager.UpdateNode", "tap \"جد بزرگ\"");
        Assert.Equal(2, ENManager.instance.MyNode.Roll);
        Assert.True(GameObject.Find("جد بزرگ/Logo/sort").activeSelf);
    }

    [Fact]
    public void SaveSendsOnlyWhatChanged()
    {
        using var app = Family.Open();
        // The direct update stands for an edit made elsewhere; the later save must not overwrite
        // Name, since only Description and Death changed here.
        app.Sql("UPDATE NodeTbl SET Name = 'Changed elsewhere' WHERE Id = 5");
        var mina = Family.Node("Mina");
        mina.node.Description = "it's me";
        mina.node.Death = 1;
        app.Run("tap Mina", "Mina NodeManager.UpdateNode");
        Assert.Equal("Changed elsewhere|it's me|1", app.Sql("SELECT Name || '|' || Description || '|' || Death FROM NodeTbl WHERE Id = 5"));
        // The node object takes the name now in the database, so it is found under the new name.
        Assert.True(GameObject.Find("Changed elsewhere/Logo/ring1/Death").activeSelf);
        var culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NumberDecimalSeparator = ",";
        // With a comma as decimal separator, 1.5 must still reach the database as 1.5.
        System.Globalization.CultureInfo.CurrentCulture = culture;  // a phone set to a comma-decimal language; App.Dispose puts it back
        mina.transform.localPosition = new Vector3(1.5f, 0, 0);
        Player.Frame();
        app.Run("\"Changed elsewhere\" NodeManager.UpdateNode");
        Assert.Equal(1.5, app.Sql("SELECT X FROM NodeTbl WHERE Id = 5"));
    }

    [Fact]
    public void LinkAndUnlinkAParent()
    {
        using var app = Family.Open();
        // Dropping the cut handle on Mina leaves Reza's parent at Ali (3); dropping it on Root
        // below sets 1 and moves the object under Root.
        app.Run("tap Root/Ali/Reza", "drag Root/Ali/Reza/Logo/cut Mina");
        Assert.Equal(3, Family.Node("Reza").node.ParentId);
        Assert.False(GameObject.Find("Root/Ali/Reza/Logo/done").activeSelf);
        app.Run("drag Root/Ali/Reza/Logo/cut Root");
        Assert.Equal(1, Family.Node("Reza").node.ParentId);
        Assert.True(GameObject.Find("Root/Reza/Logo/done").activeSelf);
        // Once Reza is saved elsewhere, Ali has no child left, so removing him sets NodeActive 0.
        app.Run("tap Root/Reza/Logo/done", "Root/Ali NodeManager.Remove");
        Assert.Equal(1L, app.Sql("SELECT ParentId FROM NodeTbl WHERE Id = 4"));
        Assert.Equal(0L, app.Sql("SELECT NodeActive FROM NodeTbl WHERE Id = 3"));
        // Tapping cut on a node under Root clears its parent to 0 and makes it a top-level object.
        app.Run("tap Root/Reza/Logo/cut");
        Assert.Equal(0L, app.Sql("SELECT ParentId FROM NodeTbl WHERE Id = 4"));
        Assert.NotNull(GameObject.Find("Reza"));
    }

    [Fact]
    public void MarryByTheRulesAndDivorce()
    {
        using var app = Family.Open();
        // Tapping the ring only shows a hint; it must be dragged, and dropping it on Ali's own
        // child is refused.
        app.Run("tap Root/Ali", "tap Root/Ali/Logo/wedding");
        Assert.True(app.Shows("باید انگشت خود را روی حلقه بکشید"));
        app.Run("drag Root/Ali/Logo/wedding Root/Ali/Reza");
        Assert.True(app.Shows("اصلا این کار شدنیه؟"));
        app.Run("drag Root/Ali/Logo/wedding Mina", "tap Root/Ali/Logo/done");
        Assert.Equal(5L, app.Sql("SELECT PartnerId FROM NodeTbl WHERE Id = 3"));
        // After marrying, the second LineRenderer under Ali holds 80 points.
        Assert.Equal(80, Family.Node("Ali").GetComponentsInChildren<LineRenderer>()[1].positionCount);
        // Tapping the ring of a married person divorces: PartnerId goes back to 0.
        app.Run("tap Root/Ali/Logo/wedding");
        Assert.Equal(0L, app.Sql("SELECT PartnerId FROM NodeTbl WHERE Id = 3"));
        // Mina is free again, so Root can take her as partner; this checks the node in memory,
        // with no save.
        app.Run("tap Root", "drag Root/Logo/wedding Mina");
        Assert.Equal(5, Family.Node("Root").node.PartnerId);
    }

    [Fact]
    public void MakeAndUnmakeAnEditor()
    {
        using var app = Family.Open();
        // The first tap makes Ali an editor with Roll 1; the second sets -1, not the starting
        // value.
        app.Run("tap Root/Ali", "tap Root/Ali/Logo/roll");
        Assert.Equal(1L, app.Sql("SELECT Roll FROM NodeTbl WHERE Id = 3"));
        app.Run("tap Root/Ali/Logo/roll");
        Assert.Equal(-1L, app.Sql("SELECT Roll FROM NodeTbl WHERE Id = 3"));
    }

    [Fact]
    public void RemoveOnlyWithoutChildren()
    {
        using var app = Family.Open();
        // Ali still has Reza under him, so removal is refused and the row stays active.
        app.Run("tap Root/Ali", "Root/Ali NodeManager.Remove");
        Assert.True(app.Shows("فرزند دارد!"));
        Assert.Equal(1L, app.Sql("SELECT NodeActive FROM NodeTbl WHERE Id = 3"));
        // Reza has no children, so his remove button deactivates the row and destroys the object.
        app.Run("tap Root/Ali/Reza", "tap Root/Ali/Reza/Logo/remove");
        Assert.Equal(0L, app.Sql("SELECT NodeActive FROM NodeTbl WHERE Id = 4"));
        Assert.Null(GameObject.Find("Root/Ali/Reza"));
    }

    [Fact]
    public void SortLaysChildrenInARow()
    {
        using var app = Family.Open();
        // Sort places Sara at (0, -2) and Ali at (-2, -2), and Reza moves with Ali to two below
        // him; none is left with done set.
        app.Run("tap Root", "tap Root/Logo/sort");
        Assert.Equal(new Vector3(0, -2, 0), Family.Node("Sara").transform.position);
        Assert.Equal(new Vector3(-2, -2, 0), Family.Node("Ali").transform.position);
        Assert.Equal(new Vector3(-2, -4, 0), Family.Node("Reza").transform.position);
        Assert.All(new[] { "Sara", "Ali", "Reza" }, name => Assert.False(Family.Node(name).done));
    }

    [Fact]
    public void FoldAndUnfoldABranch()
    {
        using var app = Family.Open();
        // A tap with argument 2 folds Ali's branch: Reza's Logo is hidden and he is marked hidden
        // until childs is tapped.
        app.Run("tap Root/Ali 2");
        Assert.False(GameObject.Find("Root/Ali/Reza/Logo").activeSelf);
        Assert.True(Family.Node("Reza").hidden);
        app.Run("tap Root/Ali/Logo/childs");
        Assert.True(GameObject.Find("Root/Ali/Reza/Logo").activeSelf);
        // Close false then Find shows the top level again but leaves the folded Reza hidden;
        // JustOpen on Ali reopens him.
        app.Run("Root NodeManager.Close false", "Manager ENManager.Find");
        Assert.False(Family.Node("Sara").hidden);
        Assert.True(Family.Node("Reza").hidden);
        app.Run("Root/Ali NodeManager.JustOpen");
        Assert.False(Family.Node("Reza").hidden);
        // Closing with true while an add on Ali is open hides Ali too.
        app.Run("tap Root/Ali", "tap Root/Ali/Logo/add", "Root NodeManager.Close true");
        Assert.True(Family.Node("Ali").hidden);
    }

    [Fact]
    public void ProfileShowsThePerson()
    {
        using var app = new App(Family.Seed);
        var picture = System.IO.Path.Combine(app.Dir, "pictures", "sara.png");
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(picture));
        // A 3x5 PNG is written and its path stored as Sara's Image, so an avatar height of 5 shows
        // the file was loaded.
        System.IO.File.WriteAllBytes(picture, new Texture2D(3, 5).EncodeToPNG());
        app.Sql("UPDATE NodeTbl SET Description = 'Gardener', Image = '" + picture + "' WHERE Id = 2");
        app.OpenTree();
        app.Run("tap Root/Sara", "tap Root/Sara/Logo/details");
        Assert.Equal("Sara", App.Get<UnityEngine.UI.InputField>("UI/Profile(Clone)/Name").text);
        Assert.Equal("Gardener", App.Get<UnityEngine.UI.InputField>("UI/Profile(Clone)/Description").text);
        Assert.Equal("09121234567", App.Get<UnityEngine.UI.InputField>("UI/Profile(Clone)/Phone").text);
        Assert.Equal(5, App.Get<UnityEngine.UI.RawImage>("UI/Profile(Clone)/Avatar").texture.height);
    }

    [Fact]
    public void DragMovesPeopleOnceHintFiveIsDone()
    {
        using var app = Family.Open();
        app.Run("drag Mina Root", "tap Mina/Logo/done");
        // Mina dropped on Root and saved with done is stored at 0.0|0.0.
        Assert.Equal("0.0|0.0", app.Sql("SELECT X || '|' || Y FROM NodeTbl WHERE Id = 5"));
    }

    [Fact]
    public void PanAndPinchUnlessBlocked()
    {
        using var app = Family.Open();
        // A 100-pixel drag to the right moves the camera to x -1.25, against the finger; a bare
        // touch lifts it.
        app.Run("touch 240 400", "touch 340 400", "touch");
        Assert.Equal(-1.25f, Camera.main.transform.position.x, 3);
        // Spreading two fingers from 80 to 180 pixels apart zooms in, bringing orthographicSize
        // below 4.
        app.Run("touch 200 400 280 400", "touch 150 400 330 400", "touch");
        Assert.True(Camera.main.orthographicSize < 4);
        // With cancelcrop false the same drag leaves x at -1.25 and the Block panel is shown.
        app.Run("\"Main Camera\" CameraManager.cancelcrop false", "touch 240 400", "touch 340 400", "touch");
        Assert.Equal(-1.25f, Camera.main.transform.position.x, 3);
        Assert.True(GameObject.Find("UI/Block").activeSelf);
    }
}
