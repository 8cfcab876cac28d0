using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// The start: does the Unity player's part. Registers the scenes and prefabs, loads the first
    /// scene, then reads typed lines from standard input as what a player does, running frames
    /// between them. End of input quits as Application.Quit does.
    /// </summary>
    public static class Program
    {
        const int framesPerLine = 10;

        public static int Main(string[] args)
        {
            start();
            string line;
            while (!PlayerLoop.quitRequested && (line = System.Console.In.ReadLine()) != null)
                play(line);
            return PlayerLoop.quitExitCode;
        }

        /// <summary>One typed line, then the frames that pass before the next.</summary>
        public static void play(string line)
        {
            run(line);
            PlayerLoop.RunFrames(framesPerLine);
        }

        /// <summary>Registers scenes and resources and plays the first scene up to the title menu.</summary>
        public static void start()
        {
            Prefabs.register();
            Scenes.register();
            PlayerLoop.LoadFirstScene(Scenes.first);
            PlayerLoop.RunFrames(framesPerLine);
            // The splash animation's end event.
            Object.FindObjectOfType<JALNERO.Menu.Splash>().onAnimationComplete();
            PlayerLoop.RunFrames(framesPerLine);
            // The data is loaded (boot ran in the menu): the prefabs it names can be registered.
            Prefabs.registerData();
            // The title menu takes clicks once its fader starts clearing the screen.
            PlayerLoop.RunUntil(() => !Object.FindObjectOfType<JALNERO.Menu.Fader>().fadeImage.raycastTarget, 600);
        }

        /// <summary>
        /// One typed line:
        ///   key KeyName             press a key (as KeyCode names it); key LeftControl+BackQuote a chord
        ///   click Behaviour.method [argument]   a button wired to a handler of an active behaviour
        ///   click ButtonName        press the active UI button (or clickable object) of that object name,
        ///                           tutorial tag or shown text; ButtonName#2 the second such button;
        ///                           Row/ButtonName the one in the row (the nearest group) around the
        ///                           object of that name or shown text
        ///   rightclick Name         right-click the active clickable object of that name, tag or text
        ///   point Name | point X Y  the mouse over a world object of that name (as the main camera
        ///                           shows it, turned to it if out of view; Name#2 the second of
        ///                           that name), or at screen X Y
        ///   type some text          text typed into the focused field and submitted
        ///   wait N | wait Ns        let N frames or N seconds pass
        ///   screen                  print the active UI, by object
        ///   quit                    quit as Application.Quit does
        /// </summary>
        public static void run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return;
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "key":
                        key(rest);
                        break;
                    case "click":
                        click(rest);
                        break;
                    case "rightclick":
                        click(rest, UnityEngine.EventSystems.PointerEventData.InputButton.Right);
                        break;
                    case "type":
                        type(rest);
                        break;
                    case "point":
                        point(rest);
                        break;
                    case "wait":
                        if (rest.EndsWith("s"))
                            PlayerLoop.RunSeconds(float.Parse(rest.TrimEnd('s'), CultureInfo.InvariantCulture));
                        else
                            PlayerLoop.RunFrames(int.Parse(rest));
                        break;
                    case "screen":
                        System.Console.Out.Write(screen());
                        break;
                    case "quit":
                        Application.Quit();
                        break;
                    default:
                        System.Console.Out.WriteLine("? unknown line: " + line);
                        break;
                }
            }
            catch (Exception e)
            {
                System.Console.Out.WriteLine("! " + line + ": " + (e.InnerException ?? e).Message);
            }
        }

        /// <summary>A key, or a chord such as LeftControl+BackQuote: the keys before the last are held a frame before it is pressed, and until it is released.</summary>
        static void key(string keys)
        {
            followPointed();
            KeyCode[] codes = keys.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            for (int i = 0; i < codes.Length - 1; i++)
                PlayerLoop.HoldKey(codes[i]);
            if (codes.Length > 1)
                PlayerLoop.Frame();
            PlayerLoop.PressKey(codes[codes.Length - 1]);
            if (codes.Length == 1)
                return;
            PlayerLoop.RunFrames(2);
            for (int i = 0; i < codes.Length - 1; i++)
                PlayerLoop.ReleaseKey(codes[i]);
        }

        static void click(string target, UnityEngine.EventSystems.PointerEventData.InputButton mouseButton = UnityEngine.EventSystems.PointerEventData.InputButton.Left)
        {
            string[] parts = target.Split(new[] { ' ' }, 2);
            int dot = parts[0].LastIndexOf('.');
            if (dot < 0)
            {
                // Name#2: the second active button (or clickable object) of that name (a list's rows have the same buttons).
                int hash = target.LastIndexOf('#'), index;
                if (hash <= 0 || !int.TryParse(target.Substring(hash + 1), out index))
                    index = 1;
                else
                    target = target.Substring(0, hash);
                UnityEngine.UI.Button button = Object.FindObjectsOfType<UnityEngine.UI.Button>()
                    .Where(b => b.name == target && b.isActiveAndEnabled).Skip(index - 1).FirstOrDefault();
                if (button != null && mouseButton == UnityEngine.EventSystems.PointerEventData.InputButton.Left)
                {
                    // A greyed-out button takes no click.
                    if (!button.interactable)
                        throw new ArgumentException("button " + target + " is not interactable");
                    button.onClick.Invoke();
                    return;
                }
                // Else an object that takes pointer clicks (a starmap hub, a list entry), by its name,
                // by the tag the game's tutorials address it with, or by the text it shows; each of its
                // handlers gets the click; Row/Name, Name in a row.
                MonoBehaviour[] clickables = Object.FindObjectsOfType<MonoBehaviour>()
                    .Where(b => b.isActiveAndEnabled && b is UnityEngine.EventSystems.IPointerClickHandler).ToArray();
                MonoBehaviour clickable = clickables.Where(b => b.name == target || b is JALNERO.Core.Tactical.Tutorial.TutorialElement e && e.tutorialTag == target).GroupBy(b => b.gameObject).Select(g => g.First()).Skip(index - 1).FirstOrDefault()
                    ?? clickables.FirstOrDefault(b => shows(b, target)) ?? inRow(clickables, target);
                if (clickable == null)
                    throw new ArgumentException("no active button " + target);
                foreach (UnityEngine.EventSystems.IPointerClickHandler handler in clickable.GetComponents<UnityEngine.EventSystems.IPointerClickHandler>())
                    handler.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = mouseButton });
                return;
            }
            string typeName = parts[0].Substring(0, dot);
            string methodName = parts[0].Substring(dot + 1);
            MonoBehaviour behaviour = Object.FindObjectsOfType<MonoBehaviour>()
                .FirstOrDefault(b => b.GetType().Name == typeName && b.isActiveAndEnabled);
            if (behaviour == null)
                throw new ArgumentException("no active " + typeName);
            object[] arguments = parts.Length > 1 ? new object[] { parts[1] } : new object[0];
            MethodInfo method = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == methodName && m.GetParameters().Length == arguments.Length);
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < arguments.Length; i++)
                arguments[i] = parameters[i].ParameterType.IsEnum
                    ? Enum.Parse(parameters[i].ParameterType, (string)arguments[i])
                    : Convert.ChangeType(arguments[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);
            method.Invoke(behaviour, arguments);
        }

        /// <summary>
        /// Row/Name: the clickable of that name or shown text in the nearest group around the object
        /// of the row's name or shown text (a list row), or null.
        /// </summary>
        static MonoBehaviour inRow(MonoBehaviour[] clickables, string target)
        {
            int slash = target.LastIndexOf('/');
            if (slash <= 0)
                return null;
            string row = target.Substring(0, slash), name = target.Substring(slash + 1);
            Transform group = Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.gameObject.activeInHierarchy
                && (t.name == row || t.GetComponents<TMPro.TMP_Text>().Any(x => x.text == row) || t.GetComponents<UnityEngine.UI.Text>().Any(x => x.text == row)));
            for (; group != null; group = group.parent)
            {
                MonoBehaviour found = clickables.FirstOrDefault(b => b.transform.IsChildOf(group) && (b.name == name || shows(b, name)));
                if (found != null)
                    return found;
            }
            return null;
        }

        static bool shows(Component c, string text)
        {
            return c.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == text) || c.GetComponentsInChildren<UnityEngine.UI.Text>().Any(t => t.text == text);
        }

        // The world object the mouse follows (set by point), until the mouse is put elsewhere.
        static GameObject pointed;

        static void point(string target)
        {
            pointed = null;
            string[] xy = target.Split(' ');
            float x, y;
            if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                PlayerLoop.SetMousePosition(new Vector3(x, y, 0f));
                return;
            }
            int hash = target.LastIndexOf('#');
            int index = 1;
            if (hash > 0 && int.TryParse(target.Substring(hash + 1), out index))
                target = target.Substring(0, hash);
            GameObject found = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .Where(g => (g.name == target || g.name == target + "(Clone)") && g.activeInHierarchy).Skip(index - 1).FirstOrDefault();
            if (found == null)
                throw new ArgumentException("no object " + target);
            if (!inView(found))
            {
                // Out of view: the camera turns to it first, as focusing on it does.
                CameraPosition view = Camera.main.GetComponent<CameraPosition>();
                if (view == null)
                    throw new ArgumentException(target + " is out of view");
                view.setCameraFocus(new List<GameObject> { found.transform.root.gameObject });
                PlayerLoop.RunUntil(() => inView(found), 600);
            }
            pointed = found;
            followPointed();
        }

        static bool inView(GameObject found)
        {
            Vector3 onScreen = Camera.main.WorldToScreenPoint(found.transform.position);
            return onScreen.z > 0f && onScreen.x >= 0f && onScreen.y >= 0f && onScreen.x <= Screen.width && onScreen.y <= Screen.height;
        }

        /// <summary>The mouse onto the pointed object where it is now (things move between lines).</summary>
        static void followPointed()
        {
            if (pointed == null)
                return;
            Vector3 onScreen = Camera.main.WorldToScreenPoint(pointed.transform.position);
            PlayerLoop.SetMousePosition(new Vector3(onScreen.x, onScreen.y, 0f));
        }

        /// <summary>The text typed into the field that has the focus (else the one open), then Enter: its end of edit and submit.</summary>
        static void type(string text)
        {
            GameObject focused = UnityEngine.EventSystems.EventSystem.current != null ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject : null;
            UnityEngine.UI.Selectable field = focused != null && focused.activeInHierarchy
                ? (UnityEngine.UI.Selectable)focused.GetComponent<UnityEngine.UI.InputField>() ?? focused.GetComponent<TMPro.TMP_InputField>() : null;
            if (field == null)
                field = Object.FindObjectsOfType<UnityEngine.UI.Selectable>()
                    .Where(f => f.isActiveAndEnabled && (f is UnityEngine.UI.InputField || f is TMPro.TMP_InputField))
                    .OrderBy(f => !(f is UnityEngine.UI.InputField u ? u.isFocused : ((TMPro.TMP_InputField)f).isFocused))
                    .ThenBy(f => f is TMPro.TMP_InputField).FirstOrDefault();
            if (field is UnityEngine.UI.InputField inputField)
                inputField.SubmitText(text);
            else if (field is TMPro.TMP_InputField tmpField)
                tmpField.SubmitText(text);
            else
                throw new ArgumentException("no focused text field");
        }

        /// <summary>The texts, values and images' names of the active UI components, by object.</summary>
        public static string screen()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("== screen: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            foreach (Component c in Object.FindObjectsOfType<Component>())
            {
                string value = describe(c);
                if (value != null)
                    sb.AppendLine(path(c.transform) + ": " + value);
            }
            return sb.ToString();
        }

        static string describe(Component c)
        {
            if (c is Behaviour b && !b.isActiveAndEnabled)
                return null;
            switch (c)
            {
                case UnityEngine.UI.Text t: return string.IsNullOrEmpty(t.text) ? null : "\"" + t.text + "\"";
                case TMPro.TMP_Text t: return string.IsNullOrEmpty(t.text) ? null : "\"" + t.text + "\"";
                case UnityEngine.UI.InputField f: return "input \"" + f.text + "\"";
                case TMPro.TMP_InputField f: return "input \"" + f.text + "\"";
                case UnityEngine.UI.Slider s: return "slider " + s.value.ToString(CultureInfo.InvariantCulture);
                case UnityEngine.UI.Toggle t: return "toggle " + (t.isOn ? "on" : "off");
                case UnityEngine.UI.Dropdown d: return "dropdown " + d.value;
                case UnityEngine.UI.Image i: return i.sprite != null ? "image " + i.sprite.name : null;
                default: return null;
            }
        }

        static string path(Transform t)
        {
            return t.parent == null ? t.name : path(t.parent) + "/" + t.name;
        }
    }
}
