// The start program: a stand-in for Unity's player (headless). It loads the project's assembly, calls each
// [RuntimeInitializeOnLoadMethod] as the player does, creates the GameObject holding Sydenor.UI.UIController as
// the scene would, runs the frames, and takes typed commands on its standard input to act as the user.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Headless;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        const string Help = @"commands:
  tree [PATH]          print the visible objects (under PATH) with their texts; * marks what can be clicked
  click PATH           click an object
  type PATH TEXT       type TEXT into a field (replacing its text) and end the edit
  key KEYCODE          press and release a key (e.g. key Escape)
  wait SECONDS         let the frames run
  browser EMAIL PASSWORD  open the last URL the application opened as a browser would, logging in as EMAIL,
                       follow its redirects (to the application's page on localhost) and print the page
  quit                 quit the application
PATH: object names joined by '/', matched against the end of an object's path (PATH#N: the N-th match, from 0);
      quote it when it has spaces";

        static readonly BlockingCollection<string> commands = new BlockingCollection<string>();

        public static int Main(string[] args)
        {
            PlayerLoop.BindToCurrentThread();
            // In Unity, Application.platform is read-only and reports the build actually running;
            // this player assigns it.
            Application.platform = RuntimePlatform.OSXPlayer; // the build this player stands in for (macOS)
            var assembly = Assembly.Load("Sydenor");
            // Only BeforeSceneLoad and AfterSceneLoad methods run here; Unity's player also calls
            // the methods marked for the earlier load types (SubsystemRegistration,
            // AfterAssembliesLoaded, BeforeSplashScreen), which are never invoked in this stub.
            RunInitializers(assembly, RuntimeInitializeLoadType.BeforeSceneLoad);
            LoadScene(assembly);
            RunInitializers(assembly, RuntimeInitializeLoadType.AfterSceneLoad);

            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            var clock = Stopwatch.StartNew();
            double waitUntil = 0;
            while (!Application.isQuitting)
            {
                double frameStart = clock.Elapsed.TotalSeconds;
                PlayerLoop.RunFrame();
                while (clock.Elapsed.TotalSeconds >= waitUntil && !Application.isQuitting && commands.TryTake(out string line))
                    waitUntil = clock.Elapsed.TotalSeconds + Run(line);
                if (commands.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil) Application.Quit();
                // Frames are paced to at most 30 per second whatever Application.targetFrameRate
                // holds; Unity's standalone player by default runs frames as fast as it can or at
                // the display's refresh rate.
                int sleep = (int)((frameStart + 1.0 / 30 - clock.Elapsed.TotalSeconds) * 1000);
                if (sleep > 0) Thread.Sleep(sleep);
            }
            PlayerLoop.RunFrame();
            return 0;
        }

        static void RunInitializers(Assembly assembly, RuntimeInitializeLoadType when)
        {
            var methods = assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == when);
            foreach (var method in methods)
            {
                try { method.Invoke(null, null); }
                catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException); }
            }
        }

        static void LoadScene(Assembly assembly)
        {
            var controller = assembly.GetType("Sydenor.UI.UIController");
            if (controller == null)
            {
                Console.Error.WriteLine("Player: Sydenor.UI.UIController is not in the build; the scene is empty.");
                return;
            }
            // As the scene held it: a screen canvas scaled to the reference height, its raycaster, an event system.
            new GameObject("EventSystem", typeof(EventSystem));
            var root = new GameObject("UIController", typeof(RectTransform), typeof(Canvas));
            root.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            var scaler = (CanvasScaler)root.AddComponent(assembly.GetType("Sydenor.UI.Common.MyCanvasScaler") ?? typeof(CanvasScaler));
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 1;
            root.AddComponent<GraphicRaycaster>();
            root.AddComponent(controller);
        }

        /// <summary>Runs one command; returns how many seconds to let the frames run before the next.</summary>
        static double Run(string line)
        {
            var words = Split(line);
            if (words.Count == 0) return 0;
            try
            {
                switch (words[0])
                {
                    case "tree":
                        var roots = words.Count > 1 ? new[] { Find(words[1]) } : SceneObjects.GetRootGameObjects();
                        var text = new StringBuilder();
                        foreach (var root in roots) Print(root, 0, text);
                        Console.Write(text);
                        Console.WriteLine("--");
                        return 0;
                    case "click":
                        UserInput.Click(Find(Arg(words, 1)));
                        return 0;
                    case "type":
                        UserInput.Type(Find(Arg(words, 1)), string.Join(" ", words.Skip(2)));
                        return 0;
                    case "key":
                        var key = Enum.Parse<KeyCode>(Arg(words, 1), true);
                        HeadlessInput.SetKey(key, true);
                        PlayerLoop.RunFrame();
                        HeadlessInput.SetKey(key, false);
                        return 0;
                    case "wait":
                        return double.Parse(Arg(words, 1), System.Globalization.CultureInfo.InvariantCulture);
                    case "browser":
                        Console.WriteLine(Browse(Arg(words, 1), Arg(words, 2)));
                        return 0;
                    case "quit":
                        Application.Quit();
                        return 0;
                    default:
                        Console.WriteLine(Help);
                        return 0;
                }
            }
            catch (Exception e) when (!(e is TargetInvocationException))
            {
                Console.WriteLine("error: " + e.Message);
                return 0;
            }
        }

        /// <summary>Requests the last opened URL with the user's login in its query, following the redirects, while the
        /// frames run (the application answers the redirect on the frame loop).</summary>
        static string Browse(string email, string password)
        {
            string url = Application.OpenedUrls.LastOrDefault() ?? throw new ArgumentException("the application opened no URL");
            url += (url.Contains('?') ? "&" : "?") + "username=" + Uri.EscapeDataString(email) + "&password=" + Uri.EscapeDataString(password);
            var page = Task.Run(async () =>
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                using var response = await client.GetAsync(url);
                return $"{(int)response.StatusCode} {response.RequestMessage.RequestUri}\n{await response.Content.ReadAsStringAsync()}";
            });
            while (!page.IsCompleted) { PlayerLoop.RunFrame(); Thread.Sleep(1000 / 30); }
            return page.GetAwaiter().GetResult();
        }

        static string Arg(List<string> words, int index) =>
            index < words.Count ? words[index] : throw new ArgumentException($"'{words[0]}' needs more arguments; try 'help'");

        static List<string> Split(string line)
        {
            var words = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i])) { i++; continue; }
                if (line[i] == '"')
                {
                    int end = line.IndexOf('"', i + 1);
                    if (end < 0) end = line.Length;
                    words.Add(line.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else
                {
                    int end = i;
                    while (end < line.Length && !char.IsWhiteSpace(line[end])) end++;
                    words.Add(line.Substring(i, end - i));
                    i = end;
                }
            }
            return words;
        }

        /// <summary>Active and not parked off screen (a list's recycled rows are moved to int.MaxValue).</summary>
        static bool Shown(GameObject go) =>
            go.activeInHierarchy && !(go.transform is RectTransform rt && Math.Abs(rt.anchoredPosition.x) >= int.MaxValue);

        static IEnumerable<GameObject> Visible(GameObject go)
        {
            if (!Shown(go)) yield break;
            yield return go;
            for (int i = 0; i < go.transform.childCount; i++)
                foreach (var child in Visible(go.transform.GetChild(i).gameObject))
                    yield return child;
        }

        static string PathOf(GameObject go) =>
            go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

        /// <summary>The first visible object, in tree order, whose path ends with the given names
        /// (PATH#N: the N-th of them, from 0).</summary>
        static GameObject Find(string path)
        {
            int index = 0, hash = path.LastIndexOf('#');
            if (hash > 0 && int.TryParse(path.Substring(hash + 1), out index)) path = path.Substring(0, hash);
            var found = SceneObjects.GetRootGameObjects().SelectMany(Visible)
                .Where(go => ("/" + PathOf(go)).EndsWith("/" + path, StringComparison.Ordinal)).Skip(index).FirstOrDefault();
            return found ?? throw new ArgumentException($"no visible object '{path}'");
        }

        static void Print(GameObject go, int depth, StringBuilder text)
        {
            if (!Shown(go)) return;
            var components = go.GetComponents<Component>();
            string shown = components.Select(UserInput.Describe).FirstOrDefault(s => s != null);
            bool clickable = components.Any(c => c is IPointerClickHandler && (!(c is Behaviour b) || b.enabled));
            text.Append(' ', depth * 2).Append(go.name);
            if (clickable) text.Append(" *");
            if (shown != null) text.Append(": ").Append(shown.Replace("\n", "\\n"));
            text.AppendLine();
            for (int i = 0; i < go.transform.childCount; i++)
                Print(go.transform.GetChild(i).gameObject, depth + 1, text);
        }
    }
}
