/*
 * Formats text into a UI Text component every frame, both in play mode and in the editor, by
 * type-driven rules much like those of TextView. Start takes its source from Key first, then
 * target, then inputTarget. From then on, target or inputTarget overwrites newText on every Update
 * and drives the Text's enabled state. The raw newText is pushed to every entry in text_likes and
 * to a child named "shadow" before formatting, and the formatted result is built in a local string
 * and written to me.text once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
[ExecuteInEditMode]
public class TextView_UI : MonoBehaviour
{
    public Text target;
    public InputField inputTarget;
    Text me;

    #region enum
    public enum TextType
    {
        SingleLine,
        MultiLine,
        Limited,
        Unlimited
    }

   public TextType type;
    #endregion

    public int LineCount, AllCount, Line;

    public float Bounds;

    public bool shadow;

    public bool English;

    [TextArea]
    public string newText = "";

    /// <summary>
    /// Each entry receives this object's unformatted newText every frame, not the formatted result,
    /// and formats it with its own settings.
    /// </summary>
    public List<TextView_UI> text_likes = new List<TextView_UI>();

    public string Key = "";

    public string breaking = "\n";

    Vector3 StartScale;

    void Start()
    {
        if (Task.IsTextValid(Key))
        {
            newText = Task.getString(Key);
        }else if (target)
        {
            newText = target.text;
        }
        else if (inputTarget)
        {
            newText = inputTarget.text;
        }
        me = GetComponent<Text>();
        StartScale = transform.localScale;
        Draft = newText;
    }

    string Draft;

    // Update is called once per frame
    void Update()
    {
        if (target)
        {
            newText = target.text;
            // The copy follows the source's enabled state, so hiding the source hides this text
            // too.
            me.enabled = target.enabled;
        }
        else if (inputTarget)
        {
            newText = inputTarget.text;
            me.enabled = inputTarget.enabled;
        }
        // Starts as the raw newText, so type Limited, which has no case below, shows it
        // unformatted.
        string str = newText;
        foreach (var like in text_likes)
        {
            like.newText = newText;
        }
            Transform shadowView = transform.Find("shadow");
        if (shadow && shadowView)
        {
            shadowView.gameObject.SetActive(true);
            shadowView.GetComponent<TextView_UI>().newText = newText;

        }
        else
        {
            if (shadowView)
            {

                shadowView.gameObject.SetActive(false);
            }

        }

        switch (type)
        {
            case TextType.SingleLine:
                if (Task.IsTextValid(newText) )
                {
                    if (newText.Length > LineCount && LineCount > 0)
                    {
                        str =
                          English?newText.Substring(0, LineCount) + " ... ": " ... " + Task.StringValue(newText.Substring(0, LineCount));
                    }
                    else
                    {
                        str = English? newText : Task.StringValue(newText);
                    }
                }
                else
                {
                    str = "";
                }
                break;
            case TextType.MultiLine:
                string text = newText.Replace(breaking, System.Environment.NewLine);
                // With AllCount 0, or AllCount at least the text length, the full text goes to
                // Task.NewTranslate instead of Task.Translate.
                if (AllCount < text.Length && AllCount != 0)
                {
                    str =
                       English? Task.Translate(text.Substring(0, AllCount) + "  ... ", LineCount):Task.StringValue(Task.Translate(text.Substring(0, AllCount) + "  ... ", LineCount));
                }
                else
                {
                    str =
                        English? Task.NewTranslate(text, LineCount):Task.StringValue(Task.NewTranslate(text, LineCount));
                }

                // Splits on breaking as well as on the two line endings.
                var lines = str.Split(new string[] { "\r\n", "\n", breaking }, System.StringSplitOptions.None);
                if (Line != 0 && lines.Length > Line)
                {
                    str = "";
                    for (int i = 0; i < Line; i++)
                    {
                        if (i == 0)
                        {
                            str = lines[i];
                        }
                        else if (i == Line - 1)
                        {
                            str = str + "\n... " + lines[i];
                        }
                        else
                        {
                            str = str + "\n" + lines[i];
                        }
                    }
                }
                break;
            case TextType.Unlimited:
                if (AllCount != 0)
                {
                    str =
                       English? Task.TranslateAndWarp(newText, AllCount):Task.StringValue(Task.TranslateAndWarp(newText, AllCount));
                }
                else
                {
                    str =
                        English? newText : Task.StringValue(newText);
                }
                break;
        }
        // Every occurrence of the first character is replaced with the second, after formatting
        // and for all types.
        me.text =str.Replace('ﺃ', 'آ');
        // Uses the same band as TextView: the scale does not change while extents.x lies between
        // Bounds and Bounds + 1.
        if (Bounds > 0)
        {
            if (me.GetComponent<Renderer>().bounds.extents.x > Bounds)
            {
                if (me.GetComponent<Renderer>().bounds.extents.x - 1 > Bounds)
                {
                    transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, 0.5f * Time.deltaTime);
                    return;
                }
            }
            else
            {
                transform.localScale = Vector3.Lerp(transform.localScale, StartScale, 0.5f * Time.deltaTime);
            }
        }

    }

    /// <summary>
    /// Unlike setText(int), this assigns the value directly, with no Draft fallback. While target
    /// or inputTarget is set, Update overwrites the value on the next frame.
    /// </summary>
    public void setText(string txt)
    {
        newText = txt;
          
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
