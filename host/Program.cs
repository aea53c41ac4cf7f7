using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Does Unity's part and no more: loads the menu scene, runs the frame loop at a fixed step and feeds it
// the commands read from a file or standard input, one a line (see README.md).
public static class Program
{
    const float Step = 0.02f;

    public static int Main(string[] args)
    {
        TextReader input = Console.In;
        // The game's server is a folder on this machine, so the network is reachable unless --offline says not.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data") Application.persistentDataPath = args[++i];
            else if (args[i] == "--server") Global.serverFolder = args[++i];
            else if (args[i] == "--offline") Application.internetReachability = NetworkReachability.NotReachable;
            else input = new StreamReader(args[i]);
        }
        GameScenes.Register();
        SceneManager.LoadSceneAsync("Menu", LoadSceneMode.Additive);
        Wait(1f);
        string line;
        while ((line = input.ReadLine()) != null && !Application.quitRequested)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            Run(words);
        }
        foreach (Exception error in Engine.Errors) Console.Error.WriteLine(error);
        return Engine.Errors.Count == 0 ? 0 : 1;
    }

    static void Wait(float seconds)
    {
        for (float t = 0f; t < seconds - 0.001f; t += Step) Engine.Step(Step);
    }

    static void Run(string[] words)
    {
        float Number(int i) => float.Parse(words[i], System.Globalization.CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "wait": Wait(Number(1)); break;
            case "touch":
                Input.SetMousePosition(new Vector3(Number(1), Number(2), 0f));
                Input.SetMouseButton(0, true);
                Wait(Step);
                break;
            case "drag":
                // moves the held touch in a straight line to the point, over the given seconds (0.2 by default)
                Vector3 from = Input.mousePosition, to = new Vector3(Number(1), Number(2), 0f);
                int frames = Math.Max(1, (int)((words.Length > 3 ? Number(3) : 0.2f) / Step));
                for (int i = 1; i <= frames; i++)
                {
                    Input.SetMousePosition(from + (to - from) * ((float)i / frames));
                    Engine.Step(Step);
                }
                break;
            case "release": Input.SetMouseButton(0, false); Wait(Step); break;
            case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1])); Wait(Step); break;
            case "press": Report(() => Press(words)); Wait(Step); break;
            case "click": Report(() => Click(words[1])); Wait(Step); break;
            case "screen":
                foreach (Text text in Engine.FindLive<Text>())
                    if (!string.IsNullOrEmpty(text.text)) Console.WriteLine("  [" + text.gameObject.name + "] " + text.text);
                break;
            default: Console.WriteLine("unknown command: " + words[0]); break;
        }
    }

    // An exception from a pressed handler is recorded like the game's other errors, and the host goes on.
    static void Report(Action action)
    {
        try { action(); }
        catch (Exception e) { Engine.Fail(e is TargetInvocationException ? e.InnerException : e); }
    }

    // Taps the active Button on the object of that name: invokes its onClick, listeners added at run time included.
    static void Click(string name)
    {
        Button button = Engine.FindLive<Button>().FirstOrDefault(b => b.gameObject.name == name);
        if (button == null) Console.WriteLine("no live button " + name);
        else button.onClick.Invoke();
    }

    // Calls a handler on the live component of that type, as a scene button would.
    static void Press(string[] words)
    {
        int dot = words[1].LastIndexOf('.');
        Type type = typeof(GameScenes).Assembly.GetType(words[1].Substring(0, dot));
        MethodInfo method = type.GetMethods().First(m => m.Name == words[1].Substring(dot + 1) && m.GetParameters().Length == words.Length - 2);
        object live = typeof(Engine).GetMethod("FindLive").MakeGenericMethod(type).Invoke(null, null);
        object component = ((System.Collections.IEnumerable)live).Cast<object>().FirstOrDefault();
        if (component == null) { Console.WriteLine("no live " + type.Name); return; }
        object[] values = method.GetParameters().Select((p, i) => p.ParameterType.IsEnum
            ? Enum.Parse(p.ParameterType, words[i + 2])
            : Convert.ChangeType(words[i + 2], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        method.Invoke(component, values);
    }
}
