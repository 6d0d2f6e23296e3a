// The host's part: what Unity does when it starts the first scene (a Canvas, an EventSystem and the
// MainSceneController with its mainSceneTransform), then the frame loop, and typed commands that act on the
// screens as a person would:
//   show                         what the screen holds now: active objects, their texts, the art the code put on
//                                their images (e.g. a card's face: image 4_12), and the public methods of each
//                                active component (as a prefab's buttons would call them)
//   call <object> <Type.Method> [args...]   call a public method of an active component, as a button's click does
//                                <object> is a name, or name#N for the N-th active object of that name; with no active
//                                one, a hidden object of that name (a scene's button may act on it, e.g. ChatPanelGame.Show)
//   type <object> <text...>      type text into the input field on that object
//   wait <seconds>               let the frames run
//   pause | resume               the application goes to the background / comes back
//   offline | online             the device loses / gets back its network (Application.internetReachability)
//   click <object>               tap the Button on that object (e.g. an alert's yesButton): runs its click listeners
//   back                         the phone's back button: Escape is down for the next frame (Input.GetKeyDown)
//   quit
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    static readonly Assembly Game = typeof(MainSceneController).Assembly;

    public static int Main(string[] args)
    {
        StartFirstScene();
        var commands = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true };
        reader.Start();
        var clock = Stopwatch.StartNew();
        double last = 0, resumeAt = 0;
        Engine.Tick(0.02f);
        Engine.ApplicationPause(false);
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            Engine.Tick((float)(now - last));
            last = now;
            if (now >= resumeAt && commands.TryTake(out var command, 20))
            {
                Console.WriteLine("> " + command);
                double wait = Run(command);
                if (wait < 0) break;
                resumeAt = clock.Elapsed.TotalSeconds + wait;
            }
            else Thread.Sleep(20);
        }
        return 0;
    }

    static void StartFirstScene()
    {
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        var main = new GameObject("MainScene");
        main.transform.SetParent(canvas.transform, false);
        main.SetActive(false);
        main.AddComponent<MainSceneController>().mainSceneTransform = main.transform;
        main.SetActive(true);
    }

    static double Run(string line)
    {
        var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return 0;
        try
        {
            switch (words[0])
            {
                case "show": Show(); return 0;
                case "wait": return double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
                case "pause": Engine.ApplicationPause(true); return 0;
                case "resume": Engine.ApplicationPause(false); return 0;
                case "offline": Application.internetReachability = NetworkReachability.NotReachable; return 0;
                case "online": Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; return 0;
                case "back": Input.Press(KeyCode.Escape); return 0;
                case "click": (FindObject(words[1]).GetComponents<Button>().FirstOrDefault() ?? throw new ArgumentException("no button on " + words[1])).onClick.Invoke(); return 0;
                case "quit": return -1;
                case "type":
                    var field = FindObject(words[1]).GetComponentInChildren<InputField>();
                    field.text = string.Join(" ", words.Skip(2));
                    field.onEndEdit.Invoke(field.text);
                    return 0;
                case "call": Call(words[1], words[2], words.Skip(3).ToArray()); return 0;
                default: Console.WriteLine("commands: show | call <object> <Type.Method> [args] | type <object> <text> | wait <s> | pause | resume | offline | online | click <object> | back | quit"); return 0;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("! " + (e is TargetInvocationException t ? t.InnerException : e).Message);
            return 0;
        }
    }

    static GameObject FindObject(string name)
    {
        var nth = System.Text.RegularExpressions.Regex.Match(name, @"^(.+)#([1-9][0-9]*)$");
        string plain = nth.Success ? nth.Groups[1].Value : name;
        return Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).Where(g => g.name == plain)
            .Skip(nth.Success ? int.Parse(nth.Groups[2].Value) - 1 : 0).FirstOrDefault()
            // a hidden object, as a button of the scene can act on it (e.g. the game's chat panel: ChatPanelGame.Show)
            ?? Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).FirstOrDefault(g => g.name == name)
            ?? throw new ArgumentException("no object " + name);
    }

    static void Call(string objectName, string target, string[] args)
    {
        var parts = target.Split('.');
        var component = FindObject(objectName).GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().Name == parts[0])
            ?? throw new ArgumentException("no component " + parts[0] + " on " + objectName);
        var method = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == args.Length)
            ?? throw new ArgumentException("no public method " + target + " with " + args.Length + " arguments");
        var values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        var result = method.Invoke(component, values);
        if (result is System.Collections.IEnumerator routine) component.StartCoroutine(routine);
    }

    static object Convert(string value, Type type)
    {
        if (type == typeof(string)) return value;
        if (type.IsEnum) return Enum.Parse(type, value, true);
        return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    static void Show()
    {
        foreach (var root in Engine.Roots().Where(r => r.GetComponent<Canvas>() != null)) Show(root, 0);
    }

    static void Show(GameObject go, int depth)
    {
        if (!go.activeInHierarchy) return;
        var parts = new List<string>();
        foreach (var c in go.GetComponents<Component>())
        {
            if (c is Text text && !string.IsNullOrEmpty(text.text)) parts.Add("\"" + text.text + "\"");
            if (c is InputField input) parts.Add("input[" + input.text + "]");
            if (c is Toggle toggle) parts.Add("toggle " + (toggle.isOn ? "on" : "off"));
            if (c is Image image && image.enabled && image.overrideSprite != null && image.overrideSprite.name != "") parts.Add("image " + image.overrideSprite.name);
            if (c is MonoBehaviour b && c.GetType().Assembly == Game && b.enabled)
            {
                var methods = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(m => !m.IsSpecialName && !new[] { "Awake", "Start", "Update", "OnDestroy", "OnEnable", "OnDisable" }.Contains(m.Name))
                    .Select(m => m.Name + "(" + string.Join(", ", m.GetParameters().Select(p => p.ParameterType.Name)) + ")").Distinct();
                parts.Add(c.GetType().Name + " { " + string.Join(" ", methods) + " }");
            }
        }
        bool interesting = parts.Count > 0 || go.transform.childCount > 0;
        if (interesting) Console.WriteLine(new string(' ', depth * 2) + go.name + (parts.Count > 0 ? ": " + string.Join("  ", parts) : ""));
        foreach (Transform child in go.transform) Show(child.gameObject, depth + 1);
    }
}
