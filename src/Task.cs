using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Shared helpers: text and phone checks, toasts, art from Resources, Persian text for display and
/// line wrapping.
/// </summary>
public static class Task
{
    public static bool IsTextValid(string text)
    {
        return !string.IsNullOrWhiteSpace(text) && !text.Trim().Equals("null");
    }

    /// <summary>
    /// An Iranian mobile number: 09xxxxxxxxx, +989xxxxxxxxx or 9xxxxxxxxx, Persian digits allowed.
    /// </summary>
    public static bool IsPhoneValid(string phone)
    {
        return phone != null && Regex.IsMatch(changePersianNumbersToEnglish(phone), @"^(\+98|0)?9[0-9]{9}$");
    }

    public static string changePersianNumbersToEnglish(string text)
    {
        if (text == null) return null;
        StringBuilder sb = new StringBuilder(text);
        for (int i = 0; i < sb.Length; i++)
        {
            if (sb[i] >= '۰' && sb[i] <= '۹') sb[i] = (char)('0' + sb[i] - '۰');
            else if (sb[i] >= '٠' && sb[i] <= '٩') sb[i] = (char)('0' + sb[i] - '٠');
        }
        return sb.ToString();
    }

    public static void Toast(string text)
    {
        NEN.instance.Toast(text);
    }

    public static Sprite FindSprite(string name)
    {
        return Resources.Load<Sprite>("sprites/" + name);
    }

    public static Texture FindTexture(string name)
    {
        return Resources.Load<Texture>("textures/" + name);
    }

    /// <summary>
    /// True when the renderer is shown and its position lies inside Camera.main's view.
    /// </summary>
    public static bool IsObjectVisible(Renderer renderer)
    {
        if (!renderer || !renderer.isVisible || !Camera.main) return false;
        Vector3 p = Camera.main.WorldToScreenPoint(renderer.transform.position);
        return p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
    }

    static Dictionary<string, string> strings;

    /// <summary>
    /// The text for a key from Resources/strings.json; the key itself when the table lacks it.
    /// </summary>
    public static string getString(string key)
    {
        if (strings == null)
        {
            TextAsset table = Resources.Load<TextAsset>("strings");
            strings = table ? JsonConvert.DeserializeObject<Dictionary<string, string>>(table.text) : new Dictionary<string, string>();
        }
        return strings.TryGetValue(key, out string value) ? value : key;
    }

    /// <summary>
    /// Wraps each line at spaces into lines of at most length characters; 0 means no wrap.
    /// </summary>
    public static string Translate(string text, int length)
    {
        if (text == null || length <= 0) return text;
        List<string> lines = new List<string>();
        foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
        {
            string current = "";
            foreach (string word in line.Split(' '))
            {
                if (current.Length > 0 && current.Length + 1 + word.Length > length)
                {
                    lines.Add(current);
                    current = word;
                }
                else
                {
                    current = current.Length > 0 ? current + " " + word : word;
                }
            }
            lines.Add(current);
        }
        return string.Join("\n", lines);
    }

    public static string NewTranslate(string text, int length)
    {
        return Translate(text, length);
    }

    public static string TranslateAndWarp(string text, int length)
    {
        return Translate(text, length);
    }

    // Letter, then its isolated form; right-joining letters have two forms (isolated, final) and
    // the others four (isolated, final, initial, medial).
    static readonly Dictionary<char, (int form, bool dual)> letters = new Dictionary<char, (int, bool)>();
    static readonly Dictionary<char, char> lamAlef = new Dictionary<char, char> { { 'آ', 'ﻵ' }, { 'أ', 'ﻷ' }, { 'إ', 'ﻹ' }, { 'ا', 'ﻻ' } };

    static Task()
    {
        string right = "آأؤإاةدذرزوىژ";
        string all = "ءآأؤإئابةتثجحخدذرزسشصضطظعغفقكلمنهوىي";
        int form = 0xFE80;
        foreach (char c in all)
        {
            bool dual = c != 'ء' && right.IndexOf(c) < 0;
            letters[c] = (form, dual);
            form += c == 'ء' ? 1 : dual ? 4 : 2;
        }
        letters['پ'] = (0xFB56, true);
        letters['چ'] = (0xFB7A, true);
        letters['ژ'] = (0xFB8A, false);
        letters['ک'] = (0xFB8E, true);
        letters['گ'] = (0xFB92, true);
        letters['ی'] = (0xFBFC, true);
    }

    // A word of Latin letters and digits, and a number, each with its inner punctuation.
    const string word = "[A-Za-z0-9۰-۹]+(?:[.:/@_-][A-Za-z0-9۰-۹]+)*";
    const string digits = "[0-9۰-۹٠-٩]+(?:[.:/@_-][0-9۰-۹٠-٩]+)*";

    static bool JoinsNext(string s, int i)
    {
        return i >= 0 && letters.TryGetValue(s[i], out var l) && l.dual;
    }

    /// <summary>
    /// Persian letters joined into their presentation forms, and each line put in display order for
    /// left-to-right text: the line is reversed, but a run of digits (Latin, Persian or Arabic-Indic)
    /// and a run of Latin words, with the spaces between them, keep their reading order.
    /// </summary>
    public static string StringValue(string text)
    {
        if (text == null) return null;
        StringBuilder shaped = new StringBuilder();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            bool before = JoinsNext(text, i - 1);
            if (c == 'ل' && i + 1 < text.Length && lamAlef.TryGetValue(text[i + 1], out char ligature))
            {
                shaped.Append((char)(ligature + (before ? 1 : 0)));
                i++;
                continue;
            }
            if (!letters.TryGetValue(c, out var l) || c == 'ء')
            {
                shaped.Append(c);
                continue;
            }
            bool after = l.dual && i + 1 < text.Length && letters.ContainsKey(text[i + 1]) && text[i + 1] != 'ء';
            int offset = before ? (after ? 3 : 1) : (after ? 2 : 0);
            shaped.Append((char)(l.form + offset));
        }
        string[] lines = shaped.ToString().Replace("\r\n", "\n").Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            MatchCollection runs = Regex.Matches(lines[i], "(?=[0-9۰-۹.:/@_-]*[A-Za-z])" + word + "(?: +" + word + ")*|" + digits + "|.", RegexOptions.Singleline);
            StringBuilder line = new StringBuilder();
            for (int r = runs.Count - 1; r >= 0; r--)
            {
                line.Append(runs[r].Value);
            }
            lines[i] = line.ToString();
        }
        return string.Join("\n", lines);
    }
}
