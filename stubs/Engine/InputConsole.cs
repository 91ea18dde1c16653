// Stand-in for the Unity engine: the console is the input device. One line at a time, each then
// run to rest: "<path> <Component>.<member> [value]" calls a method or sets a field (a UnityEvent
// field is invoked), "tap <path> [count]" (taps 0.1 s apart), "drag <path> <toPath>",
// "touch x y [x y]", "key <KeyCode>...", "wait <seconds>", "show [path]". A path or value with
// spaces goes in double quotes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class InputConsole
    {
        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null) Execute(line);
        }

        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            foreach (var ch in line + " ")
            {
                if (ch == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(ch) && !quoted) { if (any) words.Add(word.ToString()); word.Clear(); any = false; }
                else { word.Append(ch); any = true; }
            }
            return words;
        }

        static GameObject Find(string path) => GameObject.Find(path) ?? throw new ArgumentException("no object " + path);
        static GameObject Shown(string path) => Find(path) is var g && g.activeInHierarchy ? g : throw new ArgumentException(path + " is not shown");

        public static void Execute(string line)
        {
            var words = Split(line);
            if (words.Count == 0) return;
            try
            {
                switch (words[0])
                {
                    case "tap":
                        for (int taps = words.Count > 2 ? int.Parse(words[2]) : 1; taps > 0; taps--)
                        {
                            Input.Press(Shown(words[1]));
                            Player.Frame();
                            Input.Lift();
                            if (taps > 1) Player.Frame();
                        }
                        break;
                    case "drag":
                        var from = Shown(words[1]);
                        var to = Find(words[2]).transform;
                        var start = from.transform.position;
                        Input.Press(from);
                        Player.Frame();
                        for (int i = 1; i <= 5; i++) { Input.MoveTo(Camera.main.WorldToScreenPoint(Vector3.Lerp(start, to.position, i / 5f))); Player.Frame(); }
                        Input.Lift();
                        break;
                    case "touch":
                        var n = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                        Input.SetTouches(Enumerable.Range(0, n.Length / 2).Select(i => new Vector2(n[2 * i], n[2 * i + 1])));
                        break;
                    case "key":
                        Input.HoldKeys(words.Skip(1).Select(w => (KeyCode)Enum.Parse(typeof(KeyCode), w)));
                        break;
                    case "wait":
                        Player.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                        return;
                    case "show":
                        foreach (var g in words.Count > 1 ? new[] { Find(words[1]) } : Player.objects.Where(o => o.transform.parent == null).ToArray())
                            Show(g, "");
                        return;
                    default:
                        Act(Find(words[0]), words[1], words.Count > 2 ? string.Join(" ", words.Skip(2)) : null);
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is InvalidCastException || e is TargetInvocationException)
            {
                Console.WriteLine("console: " + (e.InnerException ?? e).Message);
            }
            Player.RunToRest();
        }

        static void Act(GameObject target, string member, string value)
        {
            var parts = member.Split('.');
            var component = target.components.FirstOrDefault(c => c.GetType().Name == parts[0]) ?? throw new ArgumentException("no " + parts[0] + " on " + target.Path);
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            var type = component.GetType();
            var method = type.GetMethods(all).FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == (value == null ? 0 : 1));
            if (method != null)
            {
                method.Invoke(component, value == null ? new object[0] : new[] { Convert(value, method.GetParameters()[0].ParameterType) });
                return;
            }
            var field = type.GetField(parts[1], all);
            var property = type.GetProperty(parts[1], all);
            var current = field != null ? field.GetValue(component) : property?.GetValue(component);
            if (value == null && current is UnityEvent e) e.Invoke();
            else if (field != null) field.SetValue(component, Convert(value, field.FieldType));
            else if (property != null) property.SetValue(component, Convert(value, property.PropertyType));
            else throw new ArgumentException("no member " + member);
        }

        static object Convert(string value, Type type) =>
            type.IsEnum ? Enum.Parse(type, value) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

        static void Show(GameObject g, string indent)
        {
            if (!g.activeInHierarchy) return;
            var texts = g.components.Select(c => c switch
            {
                UI.Text t => t.text,
                TextMesh t => t.text,
                UI.InputField t => "[" + t.text + "]",
                _ => null
            }).Where(t => t != null);
            Console.WriteLine(indent + g.name + " " + g.transform.position + " " + string.Join(" ", texts));
            foreach (var child in g.transform.children.ToArray()) Show(child.gameObject, indent + "  ");
        }
    }
}
