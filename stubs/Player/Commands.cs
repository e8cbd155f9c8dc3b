// Stand-in for the player's screen and pointer: typed commands (call, set, click, wait, screen, push) act on the live
// components as a wired button, an input field or a look at the screen would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    public class Commands
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly ServerHost host;
        readonly TextWriter output;

        public Commands(ServerHost host, TextWriter output)
        {
            this.host = host;
            this.output = output;
        }

        public void Run(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "wait": Runner.Run(double.Parse(rest, CultureInfo.InvariantCulture)); break;
                // The pointer pressed at (x0, y0), moved to (x1, y1) over ten frames, as a finger moves, and released: "drag 0 0 300 0" moves a window that opened in the middle.
                case "drag": Drag(Args.Parse(rest).Select(v => System.Convert.ToSingle(v, CultureInfo.InvariantCulture)).ToArray()); break;
                case "screen": output.Write(Screen()); break;
                // The base calls the game server stand-in has recorded (the requests sent), oldest first.
                case "calls": foreach (var c in host.Game.Calls) output.WriteLine("server got " + c.method + " " + string.Join(" ", c.args.Select(Show))); break;
                case "call": Call(rest); break;
                case "set": Set(rest); break;
                case "click": Click(rest); break;
                case "push":
                    {
                        var parts = Split(rest);
                        host.Game.Push(parts.name, Args.Parse(parts.args).ToArray());
                        break;
                    }
                case "permit":
                    {
                        // Permissions the web stand-in gives an account (sent at its next login), e.g. "permit player01 VNCard BankTopup".
                        var parts = Split(rest);
                        (host.Accounts.Find(parts.name) ?? throw new ArgumentException("no account " + parts.name)).Permits
                            .AddRange(parts.args.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                // The game server kicks the player ("kick 9") or the connection drops ("drop").
                case "kick": host.Game.Kick(ushort.Parse(rest)); break;
                case "drop": host.Game.Disconnect(); break;
                // The base app refuses the player's session with that code, so the game logs in again ("basefail 11").
                case "basefail": host.Game.FailBaseapp(ushort.Parse(rest)); break;
                // The game server changes a property of the player's avatar, e.g. "prop gold 2000000i64".
                case "prop": host.Game.SetProperty(Split(rest).name, Args.Parse(Split(rest).args).FirstOrDefault()); break;
                // The user the Facebook sign-in answers with next, e.g. "fb 1234567890 token1".
                case "fb": Facebook.Unity.FB.NextLoginUser = (Split(rest).name, Split(rest).args.Trim()); break;
                default: throw new ArgumentException("unknown command " + verb + " (call, set, click, wait, drag, screen, calls, push, prop, permit, kick, drop, basefail, fb)");
            }
        }

        static (string name, string args) Split(string text)
        {
            int space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), text.Substring(space + 1));
        }

        /// <summary>"Type.member" to the live component of that type (an active one first) and the member's name.</summary>
        static (Component target, string member) Target(string path)
        {
            int dot = path.LastIndexOf('.');
            if (dot < 0) throw new ArgumentException("expected <Component>.<member>");
            string typeName = path.Substring(0, dot), owner = typeName;
            // "Type[objectName]" picks the component on the object of that name (e.g. one game tile among many),
            // "Type[#n]" the n-th live one (from 0; active ones first, in hierarchy order), e.g. one of several list rows.
            string objectName = null;
            int bracket = typeName.IndexOf('[');
            if (bracket > 0 && typeName.EndsWith("]"))
            {
                objectName = typeName.Substring(bracket + 1, typeName.Length - bracket - 2);
                typeName = typeName.Substring(0, bracket);
            }
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.Name == typeName || t.FullName == typeName));
            if (type == null && owner.Contains('.'))
                return (Member(owner) as Component ?? throw new ArgumentException(owner + " is not a component"), path.Substring(dot + 1));
            if (type == null) throw new ArgumentException("no component type " + typeName);
            int nth = objectName != null && objectName.StartsWith("#") ? int.Parse(objectName.Substring(1)) : 0;
            var found = UnityEngine.Object.FindObjectsOfType(type, true).Cast<Component>()
                .Where(c => c != null && (objectName == null || objectName.StartsWith("#") || c.name == objectName))
                .OrderBy(c => c.gameObject.activeInHierarchy ? 0 : 1).ElementAtOrDefault(nth);
            if (found == null) throw new ArgumentException("no live " + typeName);
            return (found, path.Substring(dot + 1));
        }

        void Call(string text)
        {
            var (path, argText) = Split(text);
            var (target, name) = Target(path);
            var args = Args.Parse(argText);
            var method = target.GetType().GetMethods(All).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Count)
                ?? target.GetType().GetMethods(All).FirstOrDefault(m => m.Name == name && m.GetParameters().Count(p => !p.IsOptional) <= args.Count && m.GetParameters().Length >= args.Count)
                ?? throw new ArgumentException("no method " + name + " with " + args.Count + " arguments");
            var ps = method.GetParameters();
            var values = ps.Select((p, i) => i < args.Count ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            var result = method.Invoke(method.IsStatic ? null : target, values);
            if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
        }

        void Set(string text)
        {
            var (path, valueText) = Split(text);
            var (target, name) = Target(path);
            var value = Args.Parse(valueText).FirstOrDefault();
            var field = target.GetType().GetField(name, All);
            var prop = field == null ? target.GetType().GetProperty(name, All) : null;
            var current = field != null ? field.GetValue(target) : prop?.GetValue(target);
            switch (current)
            {
                case InputField input: input.text = value?.ToString() ?? ""; return;
                case Toggle toggle: toggle.isOn = (bool)Convert(value, typeof(bool)); return;
                case Dropdown dropdown: dropdown.value = (int)Convert(value, typeof(int)); return;
                case Slider slider: slider.value = (float)Convert(value, typeof(float)); return;
            }
            if (field != null) field.SetValue(target, Convert(value, field.FieldType));
            else if (prop != null) prop.SetValue(target, Convert(value, prop.PropertyType));
            else throw new ArgumentException("no field " + name);
        }

        void Click(string text)
        {
            var (target, name) = Target(text.Trim());
            var value = target.GetType().GetField(name, All)?.GetValue(target) ?? target.GetType().GetProperty(name, All)?.GetValue(target);
            var b = value as Button ?? (value as Component)?.GetComponent<Button>() ?? (value as GameObject)?.GetComponent<Button>();
            // A pointer cannot press a button that is hidden, switched off or not interactable.
            if (b != null && (!b.gameObject.activeInHierarchy || !b.enabled || !b.interactable)) throw new ArgumentException(name + " is not clickable now");
            if (b != null) b.onClick.Invoke();
            else throw new ArgumentException(name + " is not a button");
        }

        /// <summary>"Type.field[i]": a member's value, indexed when it is a list (e.g. TLMNMyPlayer.cards[2], a card in the hand).</summary>
        static object Member(string path)
        {
            var (owner, name) = Target(path);
            int index = -1, open = name.IndexOf('[');
            if (open > 0)
            {
                index = int.Parse(name.Substring(open + 1, name.Length - open - 2), CultureInfo.InvariantCulture);
                name = name.Substring(0, open);
            }
            var value = owner.GetType().GetField(name, All)?.GetValue(owner) ?? owner.GetType().GetProperty(name, All)?.GetValue(owner)
                ?? throw new ArgumentException("no member " + name);
            return index < 0 ? value : ((IList)value)[index];
        }

        static string Show(object v) => v is IList list && !(v is string) ? "[" + string.Join(" ", list.Cast<object>().Select(Show)) + "]"
            : System.Convert.ToString(v, CultureInfo.InvariantCulture) + (v == null ? "null" : "");

        static void Drag(float[] v)
        {
            Input.Press(new Vector3(v[0], v[1], 0));
            UnityHost.Step();
            for (int i = 1; i <= 10; i++)
            {
                Input.MoveTo(new Vector3(v[0] + (v[2] - v[0]) * i / 10, v[1] + (v[3] - v[1]) * i / 10, 0));
                UnityHost.Step();
            }
            Input.Release();
            UnityHost.Step();
        }

        /// <summary>Converts a typed command value to a parameter's type.</summary>
        static object Convert(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, value);
            if (typeof(Component).IsAssignableFrom(type) && value is string text)
            {
                // A component argument (e.g. the InputField a button passes) is found by object name, else made holding the text.
                var named = UnityEngine.Object.FindObjectsOfType(type, true).Cast<Component>().FirstOrDefault(c => c.name == text);
                if (named != null) return named;
                var made = new GameObject(text).AddComponent(type);
                if (made is InputField input) input.text = text;
                if (made is Text label) label.text = text;
                return made;
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            // A type made from one value of this kind (e.g. a card from its packed number 260u16).
            var make = type.GetConstructor(new[] { value.GetType() });
            if (make != null) return make.Invoke(new[] { value });
            return Newtonsoft.Json.JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(value), type);
        }

        /// <summary>The scene's name, then each active object's texts, buttons, toggles, inputs and dropdowns, in hierarchy order.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            sb.AppendLine("scene: " + SceneManager.GetActiveScene().name);
            foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.gameObject.activeInHierarchy).OrderBy(t => t.name))
                Describe(root, "", sb);
            return sb.ToString();
        }

        static void Describe(Transform t, string path, StringBuilder sb)
        {
            if (!t.gameObject.activeInHierarchy) return;
            path = path.Length == 0 ? t.name : path + "/" + t.name;
            foreach (var c in t.GetComponents<Component>())
            {
                switch (c)
                {
                    case InputField input: sb.AppendLine(path + " = \"" + input.text + "\""); break;
                    case Toggle toggle: sb.AppendLine(path + (toggle.isOn ? " [x]" : " [ ]")); break;
                    case Button _: sb.AppendLine(path + " [button]"); break;
                    case Dropdown dropdown when dropdown.options.Count > dropdown.value: sb.AppendLine(path + " <" + dropdown.options[dropdown.value].text + ">"); break;
                    case Image image when image.overrideSprite != null && !string.IsNullOrEmpty(image.overrideSprite.name): sb.AppendLine(path + " #" + image.overrideSprite.name); break;
                    case Text text when !string.IsNullOrEmpty(text.text) && t.GetComponentInParent<InputField>() == null: sb.AppendLine(path + ": " + text.text); break;
                }
            }
            for (int i = 0; i < t.childCount; i++) Describe(t.GetChild(i), path, sb);
        }
    }
}
