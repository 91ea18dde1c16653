/*
 * Tests photos placed on the tree: picking a picture, saving it to GalleryTbl, tagging people, its
 * caption, and moving and removing it. Most tests add the ten Crowd people first, since a smaller
 * tree only shows how many more people a photo needs.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GalleryTests
{
    /// <summary>
    /// Ten people under Mina (Id 5), three units apart on the row at Y -2; they get Ids 6 to 15, so
    /// P8 is 13.
    /// </summary>
    const string Crowd = "INSERT INTO NodeTbl (TreeId, Name, ParentId, X, Y) VALUES (1, 'P1', 5, -9, -2), (1, 'P2', 5, -6, -2), (1, 'P3', 5, -3, -2)," +
        " (1, 'P4', 5, 0, -2), (1, 'P5', 5, 3, -2), (1, 'P6', 5, 6, -2), (1, 'P7', 5, 9, -2), (1, 'P8', 5, 12, -2), (1, 'P9', 5, 15, -2), (1, 'P10', 5, 18, -2);";

    /// <summary>
    /// Single throws unless exactly one photo is in the scene.
    /// </summary>
    static GalleryManager Photo => Object.FindObjectsOfType(typeof(GalleryManager)).Cast<GalleryManager>().Single();

    /// <summary>Picks a 4x2 picture, places it and saves it.</summary>
    static App WithPhoto()
    {
        var app = Family.Open(Crowd);
        var file = Path.Combine(app.Dir, "pic.png");
        // A 4x2 PNG, picked through the Picker, then added and saved with done.
        File.WriteAllBytes(file, new Texture2D(4, 2).EncodeToPNG());
        app.Run("Picker PickerController.Path " + file, "Manager ENManager.AddGallery");
        app.Run("tap GalleryP(Clone)/Logo/done");
        return app;
    }

    [Fact]
    public void SmallTreeShowsWhatANewPhotoNeeds()
    {
        using var app = Family.Open();
        app.Run("Manager ENManager.AddGallery");
        Assert.True(GameObject.Find("NEN/MessageNeed").activeSelf);
        // With only the seeded people, the message asks for 10 more.
        Assert.Equal("10 نفر دیگر مورد نیاز ", App.Get<TextView_UI>("NEN/MessageNeed/pop/Node").newText);
    }

    [Fact]
    public void AddAPhoto()
    {
        using var app = WithPhoto();
        Assert.Equal(Path.Combine(app.Dir, "pic.png") + "|2.0|2", app.Sql("SELECT Image || '|' || W || '|' || ParentId FROM GalleryTbl"));
        Assert.True(Photo.done);
        Assert.NotNull(Photo.transform.Find("Image").GetComponent<MeshRenderer>().material.mainTexture);
    }

    [Fact]
    public void MentionFindAndRemove()
    {
        using var app = WithPhoto();
        app.Run("drag GalleryP(Clone)/Logo/add Mina/P8", "drag GalleryP(Clone)/Logo/add Root/Ali");
        // Mentions are kept as a JSON array of node Ids in the order made: P8 (13), then Ali (3).
        Assert.Equal("[13,3]", app.Sql("SELECT Mention FROM GalleryTbl"));
        Assert.False(app.Shows("قبلا اضافه شده"));
        // Mentioning Ali a second time is refused with a message and leaves the array as it was.
        app.Run("drag GalleryP(Clone)/Logo/add Root/Ali");
        Assert.True(app.Shows("قبلا اضافه شده"));
        var slot = Photo.Mentions[1];
        Assert.True(slot.gameObject.activeSelf);
        Assert.Equal("Ali", slot.Name.newText);
        // M1 is the second slot, Ali, so 13 remains; removing M0 next empties the array to [].
        app.Run("wait 3", "tap GalleryP(Clone)/Mentions/M1/remove");
        Assert.Equal("[13]", app.Sql("SELECT Mention FROM GalleryTbl"));
        app.Run("tap GalleryP(Clone)/Mentions/M0/remove");
        Assert.Equal("[]", app.Sql("SELECT Mention FROM GalleryTbl"));
        // The find button on a mention makes that person ENManager's target.
        app.Run("drag GalleryP(Clone)/Logo/add Root/Sara", "tap GalleryP(Clone)/Mentions/M0/find");
        Assert.Equal(Family.Node("Sara"), ENManager.instance.target);
    }

    [Fact]
    public void CaptionSubmitOrClose()
    {
        using var app = WithPhoto();
        app.Run("tap GalleryP(Clone)/Logo/rotate", "wait 1", "tap GalleryP(Clone)/Image/text/edit");
        // Opening the caption editor turns camera input off; Submit saves the caption and shows it
        // on the photo.
        Assert.False(App.Get<CameraManager>("Main Camera").Allow);
        app.Run("UI/GalleryText(Clone)/Text InputField.text \"it's us\"", "UI/GalleryText(Clone) GalleryTextSubmint.Submit");
        Assert.Equal("it's us", app.Sql("SELECT Description FROM GalleryTbl"));
        Assert.Equal("it's us", App.Get<TextView>("GalleryP(Clone)/Image/text/text").newText);
        // Close leaves without saving, turns camera input back on and hides the dialog.
        app.Run("tap GalleryP(Clone)/Image/text/edit", "UI/GalleryText(Clone) GalleryTextSubmint.Close");
        Assert.True(App.Get<CameraManager>("Main Camera").Allow);
        Assert.False(GameObject.Find("UI/GalleryText(Clone)").activeSelf);
    }

    [Fact]
    public void SelectMoveAndRemoveAPhoto()
    {
        using var app = WithPhoto();
        // After Cancel and a tap on Ali, a tap on the photo makes it the gallery target.
        app.Run("Manager ENManager.Cancel", "tap Root/Ali", "tap GalleryP(Clone)");
        Assert.Equal(Photo, ENManager.instance.galleryTarget);
        app.Run("drag GalleryP(Clone) Mina", "tap GalleryP(Clone)/Logo/done");
        // Dropped on Mina and saved with done, the photo stores X 6 and Y 0.
        Assert.Equal("6.0|0.0", app.Sql("SELECT round(X, 2) || '|' || round(Y, 2) FROM GalleryTbl"));
        app.Run("tap GalleryP(Clone)/Logo/remove");
        // Removal keeps the row with Active 0 while the object is destroyed.
        Assert.Equal(0L, app.Sql("SELECT Active FROM GalleryTbl"));
        Assert.Null(GameObject.Find("GalleryP(Clone)"));
    }
}
