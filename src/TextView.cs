/*
 * Formats newText into the TextMesh on the same object every frame, both in play mode and in the
 * editor, according to type and the count fields. Start resolves newText from Key and keeps it as
 * Draft. Update mirrors the text into an optional child named "shadow" and reapplies the sorting
 * layer and order. It then builds the displayed string and, when Bounds is positive, eases the
 * scale down or back toward its starting value.
 */
using UnityEngine;
using UnityToolbag;

[ExecuteInEditMode]
public class TextView : MonoBehaviour
{
    private TextMesh me;

    public enum TextType
    {
        SingleLine,
        MultiLine,
        Limited,
        Unlimited
    }

    public TextType type;

    /// <summary>
    /// LineCount cuts SingleLine text and is passed to the Task helpers for MultiLine. AllCount
    /// cuts MultiLine text and is passed to TranslateAndWarp for Unlimited. Line caps the number of
    /// displayed MultiLine lines. Zero turns off the AllCount and Line limits and the SingleLine
    /// cut.
    /// </summary>
    public int LineCount, AllCount, Line;

    public float Bounds;

    public bool shadow;

    public bool English;

    [TextArea]
    public string newText = "";

    public string Key = "";

    [SortingLayerAttribute]
    public int LayerName;
    public int LayerSort;

    /// <summary>
    /// Marker in newText that MultiLine turns into line breaks.
    /// </summary>
    public string breaking = "\n";

    Vector3 StartScale;

    void Start()
    {
        if (Task.IsTextValid(Key))
        {
            newText = Task.getString(Key);
        }
        me = GetComponent<TextMesh>();
        GetComponent<Renderer>().sortingLayerID = LayerName;
        GetComponent<Renderer>().sortingOrder = LayerSort;
        StartScale = transform.localScale;
        // Fallback that setText restores when given invalid text; Key is read only here, so
        // changing it later has no effect.
        Draft = newText;
    }

    string Draft;

    public bool materialshadow;
    // Update is called once per frame
    void Update()
    {
        // Looked up by name every frame; the child's own TextView receives the unformatted newText
        // and applies its own settings.
        Transform shadowView = transform.Find("shadow");
        if (shadow && shadowView)
        {
            shadowView.gameObject.SetActive(true);
            if (materialshadow)
            {
                shadowView.GetComponent<Renderer>().material.color = shadowView.GetComponent<TextMesh>().color;
            }
            shadowView.GetComponent<TextView>().newText = newText;

        }
        else
        {
            if (shadowView)
            {

                shadowView.gameObject.SetActive(false);
            }

        }
        GetComponent<Renderer>().sortingLayerID = LayerName;
        GetComponent<Renderer>().sortingOrder = LayerSort;

        if (Application.isPlaying) {
            if (name.Equals("shadow"))
            {
                // In play mode an object named "shadow" paints its material black instead of
                // following its TextMesh color.
                GetComponent<Renderer>().material.color = Color.black;
                GetComponent<MeshRenderer>().materials[0] = GetComponentInParent<MeshRenderer>().materials[0];
                GetComponent<MeshRenderer>().material = GetComponentInParent<MeshRenderer>().material;
            }
            else
            {
                GetComponent<Renderer>().material.color = GetComponent<TextMesh>().color;
            }
        }
         // Limited has no case, so me.text keeps whatever it held before.
         switch (type)
        {
            case TextType.SingleLine:
                if (Task.IsTextValid(newText) )
                {
                    if (newText.Length > LineCount && LineCount > 0)
                    {
                        // With LineCount 5 and "Hello World", English gives "Hello ... ";
                        // otherwise the ellipsis goes in front and only the cut text passes
                        // through Task.StringValue.
                        me.text = English ?
                        newText.Substring(0, LineCount) + " ... ": " ... " + Task.StringValue(newText.Substring(0, LineCount));
                    }
                    else
                    {
                        me.text = English ?
                        newText : Task.StringValue(newText);
                    }
                }
                else
                {
                    me.text = "";
                }
                break;
            case TextType.MultiLine:
                    // newText stays the source: each frame replaces the markers afresh.
                    string text = newText.Replace(breaking, System.Environment.NewLine);
                // The cut happens before the Task call: with AllCount 10, the first 10 characters
                // followed by "  ... " are passed on.
                if (AllCount < text.Length && AllCount != 0)
                {
                    me.text =English?
                        Task.Translate(text.Substring(0, AllCount) + "  ... ", LineCount):
                        Task.StringValue(Task.Translate(text.Substring(0, AllCount) + "  ... ", LineCount));
                }
                else
                {
                    me.text = English ?
                        Task.NewTranslate(text, LineCount) : Task.StringValue(Task.NewTranslate(text, LineCount));
                }

                var lines = me.text.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);
                if (Line != 0 && lines.Length > Line)
                {
                    me.text = "";
                    for (int i = 0; i < Line; i++)
                    {
                        if (i == 0)
                        {
                            me.text = lines[i];
                        }
                        else if (i == Line - 1)
                        {
                            me.text = me.text + "\n... " + lines[i];
                        }
                        else
                        {
                            me.text = me.text + "\n" + lines[i];
                        }
                    }
                }
                break;
            case TextType.Unlimited:
                if (AllCount != 0)
                {
                    me.text =English?
                        Task.TranslateAndWarp(newText, AllCount):Task.StringValue(Task.TranslateAndWarp(newText, AllCount));
                }
                else
                {
                    me.text =
                        English?newText : Task.StringValue(newText);
                }
                break;
        }
        // When extents.x is above Bounds but within Bounds + 1, the scale is left alone. Above
        // that it lerps toward zero, and at or below Bounds it lerps back toward StartScale, by
        // 0.5 * deltaTime per frame. With Bounds 3, an extent of 3.6 changes nothing and 4.2
        // shrinks the object.
        if (Bounds > 0)
        {
            if (me.GetComponent<Renderer>().bounds.extents.x > Bounds)
            {
                if (me.GetComponent<Renderer>().bounds.extents.x - 1 > Bounds)
                {
                    transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, 0.5f * Time.deltaTime);
                }
            }
            else
            {
                transform.localScale = Vector3.Lerp(transform.localScale, StartScale, 0.5f * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Text that Task.IsTextValid rejects restores Draft instead of clearing the display.
    /// </summary>
    public void setText(string txt)
    {
        if (Task.IsTextValid(txt))
        {
            newText = txt;
        }
        else {
            newText = Draft;
        }
    }

    public void setText(int txt)
    {
        if (Task.IsTextValid(txt.ToString()))
        {
            newText = txt.ToString();
        }
        else
        {
            newText = Draft;
        }
    }

}
