/*
 * Runs the game with no player window and takes its input as typed lines. Build creates the canvas
 * and the manager objects and pushes the splash window. Main then runs frames through Headless and
 * reads commands until the input ends or quit arrives. A command finds its target by walking the
 * transforms of the windows a touch reaches, calls the button, field or drag handlers directly,
 * and runs simulated time so coroutines and window slides can advance. It then prints a text dump
 * of the visible windows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The start: what the Unity player and the main scene did. Builds the scene's objects, shows the splash screen,
// runs frames, and turns typed lines into touches; after each line it prints what the screen shows.
public static class Scene
{
    public static GameObject canvas;
    public static GameObject managers;

    public static void Build()
    {
        // The size is set before WinManager is added because its Awake reads the rect size. 640 by
        // 1136 gives a ratio of 1.775, below 1.9, so isLongScreen stays false.
        canvas = new GameObject();
        canvas.name = "Canvas";
        RectTransform rt = canvas.AddComponent<RectTransform>();
        rt.sizeDelta = new Vector2(640, 1136);
        // Centring at half the size puts the bottom-left corner of the canvas at 0, 0.
        rt.position = new Vector3(320, 568, 0);
        canvas.AddComponent<WinManager>();

        managers = new GameObject();
        managers.name = "Managers";
        managers.AddComponent<Logger>();
        managers.AddComponent<LoadAppMediator>().version = "1.0.0";
        managers.AddComponent<ConfigManager>();
        managers.AddComponent<ServerConnectManager>();
        managers.AddComponent<SoundManager>();
        managers.AddComponent<Notifications>();
        managers.AddComponent<Store>();
        managers.AddComponent<WebLoader>();
        // The GoogleAnalyticsV4 component added to Managers here is the one handed to Analitycs.
        managers.AddComponent<Analitycs>().googleAnalytics = managers.AddComponent<GoogleAnalyticsV4>();
        managers.AddComponent<GameManager>();
        managers.AddComponent<PVPController>();
        managers.AddComponent<EventManager>();

        // The queue is empty at this point, so the splash becomes the bottom window.
        // WinManager.StartGame later removes whatever window is at the bottom once the Map has
        // been shown.
        WinManager.instance.PushWin("Prefabs/Windows/SplashScreen", eTranslation.TranslationNone, 0f, true, false);
    }

    // the windows that show: from the top down to the first full-screen one
    public static List<Window> VisibleWindows()
    {
        List<Window> wins = new List<Window>();
        // Walks from the top of the queue, the last index, downwards. An inactive window is
        // skipped but does not stop the walk. The first active full-screen window is included and
        // ends it: for a queue A > B > C, with B full-screen and C not, the result is C, B.
        for (int i = WinManager.instance.getQueueSize() - 1; i >= 0; i--)
        {
            Window w = WinManager.instance.getWindowInQueue(i);
            if (w.gameObject.activeSelf)
            {
                wins.Add(w);
            }
            if (w.fullScreen && w.gameObject.activeSelf)
            {
                break;
            }
        }
        return wins;
    }

    // the windows a touch reaches: the visible ones from the top down to the first Popup, whose shadow takes the rest
    public static List<Window> ReachableWindows()
    {
        List<Window> wins = VisibleWindows();
        // For the list X, P, Y with P a Popup, GetRange(0, 2) keeps X and P. With no Popup the
        // whole list is kept.
        int popup = wins.FindIndex((w) => w is Popup);
        return popup < 0 ? wins : wins.GetRange(0, popup + 1);
    }

    public static string Screen()
    {
        StringBuilder sb = new StringBuilder();
        List<string> stack = new List<string>();
        // The first line lists the whole queue from bottom to top, hidden windows included. The
        // sections after it print the visible windows in the same bottom-to-top order by reading
        // the top-first list backwards.
        for (int i = 0; i < WinManager.instance.getQueueSize(); i++)
        {
            stack.Add(WinManager.instance.getWindowInQueue(i).GetType().Name);
        }
        sb.AppendLine("windows: " + string.Join(" > ", stack));
        List<Window> wins = VisibleWindows();
        List<Window> reachable = ReachableWindows();
        for (int i = wins.Count - 1; i >= 0; i--)
        {
            sb.AppendLine("[" + wins[i].GetType().Name + "]");
            // Reachability only decides whether buttons and drag nodes are marked. Text is printed
            // for every visible window.
            print(wins[i].transform, string.Empty, reachable.Contains(wins[i]), sb);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Works depth first. An inactive node is skipped together with its whole subtree, even when
    /// its children are active. Paths start below the window with no leading slash, for example
    /// Panel/Ok.
    /// </summary>
    static void print(Transform t, string path, bool reachable, StringBuilder sb)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (!c.gameObject.activeSelf)
            {
                continue;
            }
            string p = path.Length == 0 ? c.name : path + "/" + c.name;
            Text text = c.GetComponent<Text>();
            if (text != null && !string.IsNullOrEmpty(text.text))
            {
                sb.AppendLine("  " + p + ": " + text.text.Replace("\n", " "));
            }
            Button button = c.GetComponent<Button>();
            if (reachable && button != null && button.interactable)
            {
                sb.AppendLine("  <" + p + ">");
            }
            DragHandeler dh = c.GetComponent<DragHandeler>();
            if (reachable && dh != null && dh.isOn && dh.info != null)
            {
                sb.AppendLine("  {" + p + "}");
            }
            print(c, p, reachable, sb);
        }
    }

    // the n-th (#n, from 1) active node of the windows a touch reaches, top window first, whose path ends with the given
    // names or whose label says the given text, and that has a T
    public static T Find<T>(string spec) where T : Component
    {
        // A trailing #n picks the n-th match, so "Ok#2" gives n 2 and spec "Ok". hash > 0 leaves a
        // spec that begins with # whole, and a suffix that is not an integer stays in the spec. An
        // n of zero or less, or one past the count, returns null.
        int n = 1;
        int hash = spec.LastIndexOf('#');
        if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out int m))
        {
            n = m;
            spec = spec.Substring(0, hash);
        }
        List<T> found = new List<T>();
        // Matches are gathered top window first and depth first within each window, so #1 is the
        // first match in the top window.
        foreach (Window w in ReachableWindows())
        {
            collect(w.transform, string.Empty, spec, found);
        }
        return n >= 1 && n <= found.Count ? found[n - 1] : null;
    }

    static void collect<T>(Transform t, string path, string spec, List<T> found) where T : Component
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (!c.gameObject.activeSelf)
            {
                continue;
            }
            // Here the path starts with a slash ("/Panel/Ok"), so EndsWith("/" + spec) matches
            // only whole name segments: "Ok" matches "/Panel/Ok" but not "/Panel/BtnOk".
            string p = path + "/" + c.name;
            T comp = c.GetComponent<T>();
            // Either way the component T must be on the matched node itself, not on a child that
            // carries the label.
            if (comp != null && (p.EndsWith("/" + spec) || labelOf(c) == spec))
            {
                found.Add(comp);
            }
            collect(c, p, spec, found);
        }
    }

    /// <summary>
    /// Returns null when the node's own Text reads the same as its name. Otherwise it returns the
    /// node's own Text, or else the text of the first active direct child that has a Text. Only one
    /// level of children is looked at.
    /// </summary>
    static string labelOf(Transform t)
    {
        Text text = t.GetComponent<Text>();
        if (text != null && text.text == t.name)
        {
            return null;
        }
        if (text != null)
        {
            return text.text;
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Text child = t.GetChild(i).GetComponent<Text>();
            if (child != null && t.GetChild(i).gameObject.activeSelf)
            {
                return child.text;
            }
        }
        return null;
    }

    // runs one typed command; false when the game ends
    public static bool Command(string line)
    {
        // Words are split on runs of spaces and rest joins them with single spaces, so typed text
        // and multi-word labels lose repeated spaces.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        float x = 0, y = 0;
        switch (words[0])
        {
            // The guarded cases come first because case labels with when clauses are tried in
            // order, so a malformed command hits its usage case before the plain case. For drag
            // and wait the guards also parse x and y, which the later cases read.
            case "click" when words.Length < 2:
                return usage("click <node>");
            case "type" when words.Length < 3:
                return usage("type <node> <text>");
            case "drag" when words.Length != 5 || !number(words[3], out x) || !number(words[4], out y):
                return usage("drag <node> <drop node> <x> <y>");
            case "wait" when words.Length != 2 || !number(words[1], out x):
                return usage("wait <seconds>");
            case "click":
                // Click takes the rest of the line as the node, so "click Play Now" looks for
                // "Play Now". Type takes only one word as the node and the rest of the line as the
                // text.
                Button button = Find<Button>(rest(words, 1));
                if (button == null || !button.interactable)
                {
                    Console.WriteLine("no such button: " + rest(words, 1));
                    return true;
                }
                // The click is invoked with no pointer event. Half a second of frames then runs so
                // the 0.3 s window slides can finish before the dump.
                button.onClick.Invoke();
                Headless.Run(0.5f);
                break;
            case "type":
                InputField field = Find<InputField>(words[1]);
                if (field == null)
                {
                    Console.WriteLine("no such input field: " + words[1]);
                    return true;
                }
                field.text = rest(words, 2);
                break;
            case "drag":
                // A failed drag returns early, so no screen is printed, but the loop goes on.
                if (!drag(words[1], words[2], x, y))
                {
                    return true;
                }
                break;
            case "escape":
                WinManager.instance.escapePressed();
                Headless.Run(0.5f);
                break;
            case "wait":
                Headless.Run(x);
                break;
            case "show":
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("commands: click <node>, drag <node> <drop node> <x> <y>, type <node> <text>, escape, wait <seconds>, show, quit");
                return true;
        }
        // The screen is printed after every command that got this far, show included. Usage,
        // unknown and not-found cases print no screen.
        Console.Write(Screen());
        return true;
    }

    static bool usage(string command)
    {
        Console.WriteLine("usage: " + command);
        return true;
    }

    static bool number(string word, out float value)
    {
        // The invariant culture makes "0.5" parse the same on any system locale.
        return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    static string rest(string[] words, int from)
    {
        // Type requires at least three words, so its text is never empty here.
        return string.Join(" ", words, from, words.Length - from);
    }

    // drags the node to the point x, y (0..100 from the top left) of the drop node and drops it there
    static bool drag(string what, string where, float x, float y)
    {
        DragHandeler dh = Find<DragHandeler>(what);
        GameFieldDrop drop = Find<GameFieldDrop>(where);
        if (dh == null || drop == null)
        {
            Console.WriteLine("no such drag or drop node: " + what + " " + where);
            return false;
        }
        RectTransform rt = drop.GetComponent<RectTransform>();
        Vector3 corner = rt.position;
        // rect.x and rect.y are the offsets of the bottom-left corner from the pivot, and y is
        // flipped because the percentage counts from the top. For a 200 by 100 rect centred at
        // 300, 400 at scale 1, x 25 and y 10 give 250, 440.
        Vector2 point = new Vector2(corner.x + rt.rect.x + rt.rect.width * x / 100f, corner.y + rt.rect.y + rt.rect.height * (1 - y / 100f));
        PointerEventData data = new PointerEventData();
        data.position = point;
        // One event object serves all four calls. One second of frames runs between drag and drop,
        // and OnDrop comes before OnEndDrag, the order Unity's event system uses on release.
        dh.OnBeginDrag(data);
        dh.OnDrag(data);
        Headless.Run(1f);
        drop.OnDrop(data);
        dh.OnEndDrag(data);
        Headless.Run(0.5f);
        return true;
    }

    public static void Quit()
    {
        // One more frame runs after the message so that handlers can finish their work.
        Headless.SendMessageToAll("OnApplicationQuit");
        Headless.Frame();
    }
}

public static class Program
{
    /// <summary>
    /// One frame runs before the first dump so the coroutines started in Build can advance. Three
    /// seconds then run before input is read. End of input ends the loop as quit does, and
    /// Scene.Quit runs either way.
    /// </summary>
    public static int Main(string[] args)
    {
        Scene.Build();
        Headless.Frame();
        Console.Write(Scene.Screen());
        Headless.Run(3f);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            if (!Scene.Command(line))
            {
                break;
            }
        }
        Scene.Quit();
        return 0;
    }
}
