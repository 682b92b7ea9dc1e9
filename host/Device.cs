// The device: typed lines act as the screen, the keyboard and the mouse. Each line is one action
// on what the loaded scenes hold now; "help" lists them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Turns each typed line into one action on the loaded scenes. Run splits off the first word as the
/// command and passes the rest to a handler. Any exception that reaches Run is caught there,
/// printed with a leading "!" and kept in LastError. Objects are named by path and looked up again
/// by Find for each command, so a path always means what the scenes hold at that moment. Click, set
/// and call act through UI components or reflection, and Parse turns typed words into parameter,
/// field or property types. List and Describe walk the active hierarchy, and a "wait" line only
/// stores a deadline that Waiting compares with unscaled time.
/// </summary>
public class Device
{
    /// <summary>
    /// Help text, list output and every error message are written here; it is set once in the
    /// constructor.
    /// </summary>
    readonly TextWriter m_Out;
    public Device(TextWriter output) { m_Out = output; }

    public const string Help =
        "list                              objects, texts, inputs and buttons the loaded scenes show\n" +
        "scenes                            the loaded scenes\n" +
        "open SCENE                        load a scene of the scene list over what runs, as the editor adds one (open RatingTest)\n" +
        "click PATH                        click the object at PATH (a button, a toggle): its listeners run\n" +
        "set PATH TEXT                     type TEXT into an input field (or set a toggle, slider, dropdown): its listeners run\n" +
        "call PATH Component.Method [ARG]  call a public method of a component, for what no control on screen reaches\n" +
        "set PATH Component.field VALUE    set a field of a component\n" +
        "key KEYCODE                       press a key (Return, Space, Alpha1, F12, ...)\n" +
        "link PATH INDEX                   click link INDEX of the text at PATH\n" +
        "gui LABEL | type FIELD TEXT       press an on-screen GUI button or toggle | type into a GUI field\n" +
        "wait SECONDS                      let the app run\n" +
        "quit";

    /// <summary>Why the last line could not be done, or null when it was.</summary>
    public string LastError { get; private set; }
    /// <summary>
    /// Unscaled time at which the current wait ends; it is zero until the first wait, so Waiting
    /// starts out false.
    /// </summary>
    float m_WaitUntil;
    /// <summary>True while a "wait" line lets the app run: until then the host takes no other line.</summary>
    public bool Waiting => Time.unscaledTime < m_WaitUntil;

    /// <summary>Runs one typed line; false when it asks to quit. A path with spaces is written in quotes: "Main Camera/Child".</summary>
    public bool Run(string line)
    {
        // Cleared first, so a line that succeeds never keeps the previous line's error.
        LastError = null;
        // Splits at the first space only: "set Canvas/Input hello world" gives the command "set"
        // and the rest "Canvas/Input hello world", with its inner spaces kept.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        // An empty or all-space line does nothing and keeps the host running.
        if (words.Length == 0) return true;
        string rest = words.Length > 1 ? words[1] : "";
        try
        {
            switch (words[0])
            {
                case "quit": return false;
                case "help": m_Out.WriteLine(Help); break;
                case "list": m_Out.Write(List()); break;
                case "scenes":
                    for (int i = 0; i < SceneManager.sceneCount; i++) m_Out.WriteLine(SceneManager.GetSceneAt(i).name + (SceneManager.GetSceneAt(i) == SceneManager.GetActiveScene() ? " (active)" : ""));
                    break;
                case "open":
                    // LoadSceneAsync returns null for a name that is not in the scene list, and
                    // that is the only failure checked here.
                    if (SceneManager.LoadSceneAsync(rest.Trim(), LoadSceneMode.Additive) == null) throw new ArgumentException("No scene " + rest.Trim() + " in the scene list");
                    break;
                // Only surrounding quotes are trimmed, because click takes the whole rest as the
                // path.
                case "click": Click(Find(rest.Trim('"'))); break;
                case "call": Call(rest); break;
                case "set": Set(rest); break;
                // Case-insensitive, so "key return" works; an unknown key name throws, and Run
                // reports it as the line's error.
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
                case "link":
                {
                    // The index is taken from the last word, so the path before it may contain
                    // spaces even without quotes. A line with no space gives -1, Substring throws,
                    // and Run reports the exception.
                    int cut = rest.LastIndexOf(' ');
                    GameObject text = Find(rest.Substring(0, cut).Trim('"'));
                    // The text is checked before clicking, so an object without one fails with a
                    // readable message.
                    if (text.GetComponents<TMP_Text>().Length == 0) throw new ArgumentException(PathOf(text) + " has no text");
                    Input.Click(0, text, int.Parse(rest.Substring(cut + 1)));
                    break;
                }
                case "gui": if (!GUI.Press(rest)) throw new ArgumentException("No GUI button or toggle " + rest + " is showing"); break;
                case "type":
                {
                    // The field label is the first word and everything after it, spaces included,
                    // is the text; "type Name" alone types the empty string.
                    string[] p = rest.Split(' ', 2);
                    GUI.Type(p[0], p.Length > 1 ? p[1] : "");
                    break;
                }
                case "wait":
                    // Invariant culture, so "0.5" parses the same under any system locale. A zero
                    // or negative value leaves Waiting false at once.
                    if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) throw new FormatException("wait takes SECONDS, not " + rest);
                    // For example, "wait 2" at unscaled time 10 makes Waiting true until 12, and
                    // the host reads no line until then.
                    m_WaitUntil = Time.unscaledTime + seconds;
                    break;
                // An unknown command sets LastError without throwing, so its message lacks the "!"
                // prefix that caught errors get.
                default: LastError = "Unknown command: " + words[0]; m_Out.WriteLine(LastError + " (help lists them)"); break;
            }
        }
        catch (Exception e)
        {
            // Parse errors, missing objects and bad indexes all end here; the line is dropped and
            // the host keeps running.
            LastError = e.Message;
            m_Out.WriteLine("! " + e.Message);
        }
        return true;
    }

    /// <summary>An object by its path from a scene root ("Canvas/Panel/Button"), else by a unique name; active ones first.</summary>
    public static GameObject Find(string path)
    {
        // Takes every object in every loaded scene, inactive ones included (the true argument), so
        // Find can return an object that is not showing.
        var all = Player.LoadedScenes.SelectMany(s => s.GetRootGameObjects())
            .SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).ToList();
        // First choice: the full path from a scene root, matched exactly.
        var hits = all.Where(g => PathOf(g) == path).ToList();
        // Second choice: an exact object name anywhere in the scenes.
        if (hits.Count == 0) hits = all.Where(g => g.name == path).ToList();
        // Last choice: a path tail. "Panel/Button" matches "Canvas/Panel/Button" but not
        // "Canvas/MyPanel/Button", because the match must begin right after a slash.
        if (hits.Count == 0) hits = all.Where(g => PathOf(g).EndsWith("/" + path)).ToList();
        // Active hits take over only when at least one exists. Two inactive copies and one active
        // copy resolve to the active one. Hits that are all inactive are kept and still checked
        // for uniqueness.
        var active = hits.Where(g => g.activeInHierarchy).ToList();
        if (active.Count > 0) hits = active;
        if (hits.Count == 0) throw new ArgumentException("No object at " + path);
        // An ambiguous path is an error, not a guess; the message names at most five of the
        // matches.
        if (hits.Count > 1) throw new ArgumentException(path + " names " + hits.Count + " objects: " + string.Join(", ", hits.Take(5).Select(PathOf)));
        return hits[0];
    }

    /// <summary>
    /// Joins names recursively from the scene root down, for example Canvas/Panel/Button. The scene
    /// name is not included, so the same path in two scenes counts as a duplicate in Find.
    /// </summary>
    static string PathOf(GameObject go) => go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

    public static void Click(GameObject target)
    {
        // Refuses an inactive object, even though Find can return one.
        if (!target.activeInHierarchy) throw new InvalidOperationException(PathOf(target) + " is not showing");
        Input.Click(0, target);
        if (!ExecuteEvents.ClickAfterUpdate(target)) throw new InvalidOperationException(PathOf(target) + " has nothing to click");
    }

    /// <summary>The path at the start of a line (quoted if it has spaces), and the rest.</summary>
    static (string path, string rest) PathAndRest(string text)
    {
        text = text.Trim();
        // A leading quote ends at the next quote, otherwise the path ends at the first space.
        // "\"Main Camera/Child\" Foo.Bar 3" gives the path Main Camera/Child and the rest Foo.Bar
        // 3.
        int end = text.StartsWith("\"") ? text.IndexOf('"', 1) : text.IndexOf(' ');
        // When no end is found, the whole text is the path and the rest is empty, as for a bare
        // Canvas/Button or an unclosed quote.
        if (end < 0) return (text.Trim('"'), "");
        return (text.Substring(0, end).Trim('"'), text.Substring(end + 1).Trim());
    }

    void Call(string line)
    {
        var (path, rest) = PathAndRest(line);
        // p holds the path, then Component.Method, then all remaining words as one string: "Canvas
        // Foo.Bar 1 2" gives [Canvas, Foo.Bar, "1 2"]. Without a method word, p[1] is out of range
        // and Run reports it.
        string[] p = new[] { path }.Concat(rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries)).ToArray();
        GameObject go = Find(p[0]);
        // Splits on every dot, but only the first two parts are used: the type name and the method
        // name.
        string[] cm = p[1].Split('.');
        Component component = ComponentNamed(go, cm[0]) ?? throw new ArgumentException(p[0] + " has no " + cm[0]);
        // Arguments are split on single spaces, so a string argument cannot contain a space.
        string[] args = p.Length > 2 ? p[2].Split(' ') : new string[0];
        // Picks the first public instance method with that name whose parameter count fits: at
        // least as many parameters as arguments, and no more required parameters than arguments.
        // When two overloads both fit, the order of GetMethods decides.
        MethodInfo method = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == cm[1] && m.GetParameters().Length >= args.Length && m.GetParameters().Count(x => !x.IsOptional) <= args.Length)
            ?? throw new MissingMemberException(cm[0], cm[1]);
        // Parse converts each given word to its parameter's type, and missing trailing arguments
        // take the parameters' default values.
        object[] values = method.GetParameters().Select((prm, i) => i < args.Length ? Parse(args[i], prm.ParameterType) : prm.DefaultValue).ToArray();
        Input.Click(0, null);
        // As a button's listener runs: an exception the method throws is logged, as for "click".
        Player.Guard(() => method.Invoke(component, values));
    }

    /// <summary>The object's component of that type, else one of a type derived from it (each transform is a RectTransform).</summary>
    static Component ComponentNamed(GameObject go, string typeName)
    {
        // Matches the simple type name without a namespace. For example, "Selectable" falls
        // through to the base-type search and finds a Button.
        Component[] all = go.GetComponents<Component>();
        return all.FirstOrDefault(c => c.GetType().Name == typeName)
            ?? all.FirstOrDefault(c => { for (Type t = c.GetType().BaseType; t != null; t = t.BaseType) if (t.Name == typeName) return true; return false; });
    }

    void Set(string line)
    {
        var (path, value) = PathAndRest(line);
        GameObject go = Find(path);
        // fv[0] is the first word after the path; fv[1], if present, is everything after it,
        // spaces included.
        string[] fv = value.Split(' ', 2);
        // The field form is used only when the word has a dot and the object has a component named
        // before it. Otherwise the whole value is typed into a control, so "set Slider 3.5"
        // reaches the slider unless the object has a component named 3.
        if (fv[0].Contains('.') && ComponentNamed(go, fv[0].Split('.')[0]) is Component c)
        {
            string[] cf = fv[0].Split('.');
            // Non-public fields are included, while the property lookup below finds public
            // properties only.
            FieldInfo f = c.GetType().GetField(cf[1], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // A missing value word parses the empty string: a string field becomes empty, and a
            // number field makes Convert throw.
            if (f != null) f.SetValue(c, Parse(fv.Length > 1 ? fv[1] : "", f.FieldType));
            else
            {
                PropertyInfo prop = c.GetType().GetProperty(cf[1]) ?? throw new MissingMemberException(cf[0], cf[1]);
                prop.SetValue(c, Parse(fv.Length > 1 ? fv[1] : "", prop.PropertyType));
            }
            return;
        }
        // Controls are tried in a fixed order (TMP input, legacy input, toggle, slider, TMP
        // dropdown), and only the first one present is set. A toggle takes true or false, a slider
        // an invariant-culture number, and a dropdown an option index.
        Input.Type(value);
        // GetComponents, not GetComponent: a placeholder would add what is asked for.
        if (go.GetComponents<TMP_InputField>().FirstOrDefault() is TMP_InputField tmp) { tmp.ActivateInputField(); tmp.text = value; tmp.DeactivateInputField(); }
        else if (go.GetComponents<InputField>().FirstOrDefault() is InputField input) { input.text = value; input.onEndEdit.Invoke(value); }
        else if (go.GetComponents<Toggle>().FirstOrDefault() is Toggle toggle) toggle.isOn = bool.Parse(value);
        else if (go.GetComponents<Slider>().FirstOrDefault() is Slider slider) slider.value = float.Parse(value, CultureInfo.InvariantCulture);
        else if (go.GetComponents<TMP_Dropdown>().FirstOrDefault() is TMP_Dropdown dropdown) dropdown.value = int.Parse(value);
        else throw new ArgumentException(PathOf(go) + " takes no text");
    }

    static object Parse(string s, Type type)
    {
        // Conversion order: a string as is, an enum by name ignoring case, and a GameObject
        // through Find, so an argument can be another object's path. Anything else goes through
        // Convert with invariant culture, so "1.5" becomes float 1.5.
        if (type == typeof(string)) return s;
        if (type.IsEnum) return Enum.Parse(type, s, true);
        if (type == typeof(GameObject)) return Find(s);
        return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }

    /// <summary>What the screen shows: each active object that has a text, an image's sprite, an input, a control or a project component.</summary>
    public static string List()
    {
        var text = new System.Text.StringBuilder();
        foreach (var scene in Player.LoadedScenes)
        {
            var lines = new List<string>();
            foreach (var root in scene.GetRootGameObjects()) Describe(root, 0, lines);
            // A scene with nothing to show gets no header.
            if (lines.Count == 0) continue;
            text.AppendLine("[" + scene.name + "]");
            foreach (var l in lines) text.AppendLine(l);
        }
        // GUI lines from the last frame come after all scenes, under their own header and indented
        // two spaces.
        if (GUI.LastFrame.Count > 0)
        {
            text.AppendLine("[GUI]");
            foreach (var l in GUI.LastFrame) text.AppendLine("  " + l);
        }
        return text.ToString();
    }

    static void Describe(GameObject go, int depth, List<string> lines)
    {
        // Returns at an inactive object, so its whole subtree is skipped, because
        // activeInHierarchy is false for every child below it.
        if (!go.activeInHierarchy) return;
        var parts = new List<string>();
        // One object can add several parts in component order, for example "image Icon, button"
        // for an Image with a sprite and a Button.
        foreach (var c in go.GetComponents<Component>())
        {
            switch (c)
            {
                // Newlines are shown as \n so that each object stays on one line; disabled or
                // empty texts are left out.
                case TMP_Text t when t.enabled && t.text.Length > 0: parts.Add("\"" + t.text.Replace("\n", "\\n") + "\""); break;
                case Text t when t.enabled && t.text.Length > 0: parts.Add("\"" + t.text.Replace("\n", "\\n") + "\""); break;
                case Image i when i.enabled && i.sprite != null: parts.Add("image " + i.sprite.name); break;
                case TMP_InputField i: parts.Add("input [" + i.text + "]"); break;
                case InputField i: parts.Add("input [" + i.text + "]"); break;
                // "(off)" marks a control that is not interactable.
                case Toggle t: parts.Add("toggle " + (t.isOn ? "[x]" : "[ ]") + (t.interactable ? "" : " (off)")); break;
                case Button b: parts.Add("button" + (b.interactable ? "" : " (off)")); break;
                case Slider s: parts.Add("slider " + s.value.ToString(CultureInfo.InvariantCulture)); break;
                // The option text is added only when the value indexes an existing option.
                case TMP_Dropdown d: parts.Add("dropdown " + d.value + (d.value < d.options.Count ? " " + d.options[d.value].text : "")); break;
                // Cases are tried in order, so a text or image that fails its when-condition falls
                // through to this case. It is then listed by type name if its type lies outside
                // the assembly that defines Object.
                case MonoBehaviour mb when mb.GetType().Assembly != typeof(Object).Assembly: parts.Add(mb.GetType().Name); break;
            }
        }
        // The indent is two spaces plus two per level: a root gets 2 and its grandchild 6. An
        // object with no parts prints no line, but its children are still visited.
        if (parts.Count > 0) lines.Add(new string(' ', 2 * depth + 2) + PathOf(go) + ": " + string.Join(", ", parts));
        foreach (Transform child in go.transform) Describe(child.gameObject, depth + 1, lines);
    }
}
