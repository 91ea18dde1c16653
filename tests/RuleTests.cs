/*
 * Checks the text helpers, the partner rules, a drag dropped on no one, the TextView and
 * TextView_UI layouts and Picasso's local copy of a picture. The layout tests build bare objects
 * through Text and call Player.Reset themselves, since no App cleans up after them.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RuleTests
{
    [Fact]
    public void DigitsAndText()
    {
        // Both Persian and Arabic-Indic digit forms map to ASCII digits, and the hyphen is kept.
        Assert.Equal("0123-456", Task.changePersianNumbersToEnglish("۰۱۲۳-٤٥٦"));
        // Null, blank and the literal word null all count as no text.
        Assert.False(Task.IsTextValid(null));
        Assert.False(Task.IsTextValid(" "));
        Assert.False(Task.IsTextValid("null"));
        Assert.True(Task.IsTextValid("a"));
    }

    [Fact]
    public void PartnerRulesRefuseAParentOrAMarriedOne()
    {
        // Omid is Sara's child, so wedding him to Sara is refused and his PartnerId stays 0.
        using var app = Family.Open("INSERT INTO NodeTbl (TreeId, Name, ParentId, Y) VALUES (1, 'Omid', 2, -2);");
        app.Run("tap Root/Sara/Omid", "drag Root/Sara/Omid/Logo/wedding Root/Sara");
        Assert.True(app.Shows("اصلا این کار شدنیه؟"));
        Assert.Equal(0, Family.Node("Omid").node.PartnerId);
        // Once Ali and Mina are married and saved, Omid is refused too and Mina keeps Ali (3) as
        // partner.
        app.Run("tap Root/Ali", "drag Root/Ali/Logo/wedding Mina", "tap Root/Ali/Logo/done", "tap Root/Sara/Omid", "drag Root/Sara/Omid/Logo/wedding Mina");
        Assert.Equal(0, Family.Node("Omid").node.PartnerId);
        Assert.Equal(3, Family.Node("Mina").node.PartnerId);
    }

    [Fact]
    public void ADragOntoNoOneIsDropped()
    {
        // A user, a tree and one main node on the signed-in phone with Roll 2, so Solo is the only
        // person in the tree.
        using var app = new App("INSERT INTO UserTbl (Phone, Pass) VALUES ('09121234567', 'x'); INSERT INTO TreeTbl (CreatorId) VALUES (1);" +
            "INSERT INTO NodeTbl (TreeId, Name, isMain, Phone, Roll) VALUES (1, 'Solo', 1, '09121234567', 2);");
        app.OpenTree();
        // Dragging Solo's ring onto Solo itself leaves connectable empty.
        app.Run("tap Solo", "drag Solo/Logo/wedding Solo");
        Assert.Equal("", Family.Node("Solo").connectable);
    }

    /// <summary>
    /// Builds what the view needs (a MeshRenderer and TextMesh for TextView, a UI Text otherwise),
    /// adds the view, applies set and runs one frame so the text is laid out before it is read.
    /// </summary>
    static T Text<T>(string text, System.Action<T> set) where T : Component
    {
        var g = new GameObject("text");
        if (typeof(T) == typeof(TextView)) { g.AddComponent<MeshRenderer>(); g.AddComponent<TextMesh>(); }
        else g.AddComponent<Text>();
        var view = g.AddComponent<T>();
        set(view);
        Player.Frame();
        return view;
    }

    [Fact]
    public void TextViewLayout()
    {
        // With English on and LineCount 5, Hello world is cut after its first word and followed by
        // an ellipsis.
        Assert.Equal("Hello ... ", Text<TextView>("", v => { v.newText = "Hello world"; v.LineCount = 5; v.English = true; }).GetComponent<TextMesh>().text);
        // Right-to-left text is reordered and rewritten for TextMesh, moving the 2 to the end,
        // while the Latin name on the next line passes through unchanged.
        Assert.Equal("\uFEE1\uFEFC\uFEB3 2", Text<TextView>("", v => v.newText = "2 سلام").GetComponent<TextMesh>().text);
        Assert.Equal("Sara Jones", Text<TextView>("", v => v.newText = "Sara Jones").GetComponent<TextMesh>().text);
        Assert.Equal("۱۲۳ \uFEE9\uFEEE\uFEE7", Text<TextView>("", v => v.newText = "نوه ۱۲۳").GetComponent<TextMesh>().text);
        Assert.Equal("ء\uFBFD\uFEB7", Text<TextView>("", v => v.newText = "شیء").GetComponent<TextMesh>().text);
        // LineCount 7 wraps at the space after each seven-character pair of words.
        Assert.Equal("aaa bbb\nccc ddd", Text<TextView>("", v => { v.type = TextView.TextType.MultiLine; v.English = true; v.LineCount = 7; v.newText = "aaa bbb ccc ddd"; }).GetComponent<TextMesh>().text);
        var lines = Text<TextView>("", v => { v.type = TextView.TextType.MultiLine; v.English = true; v.Line = 2; v.newText = "a|b|c"; v.breaking = "|"; });
        Assert.Equal("a\n... b", lines.GetComponent<TextMesh>().text);
        Assert.Equal("a|b|c", lines.newText);
        // A TextView child of a view with shadow on still shows first after the parent's
        // setText("") and two frames.
        var view = Text<TextView>("", v => { v.newText = "first"; v.shadow = true; });
        var shadow = new GameObject("shadow");
        shadow.transform.parent = view.transform;
        shadow.AddComponent<MeshRenderer>();
        shadow.AddComponent<TextMesh>();
        shadow.AddComponent<TextView>();
        view.setText("");
        Player.Frame();
        Player.Frame();
        Assert.Equal("first", shadow.GetComponent<TextMesh>().text);
        // No App here clears the objects this test made, so Player is reset by hand.
        Player.Reset();
    }

    [Fact]
    public void TextViewUILayout()
    {
        var source = new GameObject("source").AddComponent<Text>();
        source.text = "abc def";
        var like = Text<TextView_UI>("", v => v.English = true);
        // The view copies its target's text; Unlimited with AllCount 3 breaks abc def into two
        // lines, while the text_likes view gets it unbroken.
        var view = Text<TextView_UI>("", v => { v.target = source; v.English = true; v.type = TextView_UI.TextType.Unlimited; v.AllCount = 3; v.text_likes.Add(like); });
        Player.Frame();
        Assert.Equal("abc\ndef", view.GetComponent<Text>().text);
        Assert.Equal("abc def", like.GetComponent<Text>().text);
        Assert.Equal("آ", Text<TextView_UI>("", v => { v.English = true; v.newText = "ﺃ"; }).GetComponent<Text>().text);
        Assert.Equal("a|b", Text<TextView_UI>("", v => { v.type = TextView_UI.TextType.MultiLine; v.English = true; v.breaking = "|"; v.newText = "a|b"; }).newText);
        // With no target, setText("") empties the view after one frame.
        view.target = null;
        view.setText("");
        Player.Frame();
        Assert.Equal("", view.GetComponent<Text>().text);
        Player.Reset();
    }

    [Fact]
    public void PicassoKeepsALocalCopy()
    {
        // start false skips the scenes: only the folder and server are needed.
        using var app = new App(start: false);
        Application.persistentDataPath = app.Dir;
        var source = Path.Combine(app.Dir, "source");
        Directory.CreateDirectory(source);
        File.WriteAllBytes(Path.Combine(source, "face.png"), new Texture2D(3, 5).EncodeToPNG());
        var context = new GameObject("context").AddComponent<NodeEdit>();
        var raw = context.gameObject.AddComponent<RawImage>();
        // Loading a local file shows the 3x5 picture and leaves a copy named face.png in
        // persistentDataPath.
        new Picasso().Load(context, raw, Path.Combine(source, "face.png"));
        Player.RunToRest();
        Assert.Equal(5, raw.texture.height);
        Assert.True(File.Exists(Path.Combine(app.Dir, "face.png")));
        Directory.Delete(source, true);
        var renderer = new GameObject("renderer").AddComponent<MeshRenderer>();
        bool loaded = false;
        // The source is deleted and the test serves nothing on port 9, so success and the 3-pixel
        // width can only come from the copy matched by the name face.png.
        new Picasso().Load(context, renderer.gameObject, "http://127.0.0.1:9/pictures/face.png", ok => loaded = ok);
        Player.RunToRest();
        Assert.True(loaded);
        Assert.Equal(3, renderer.material.mainTexture.width);
    }
}
