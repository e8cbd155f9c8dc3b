// Stand-in for the Unity scenes and prefabs the game loads: per scene or prefab name, the objects and components Unity
// would load, the UIManager pages and the list fields the game indexes. Nothing else of a scene or prefab is written;
// the Unity stand-in gives every serialized GameObject/Component field a blank placeholder.
// A scene is a method Scene_<name>, a prefab a method Prefab_<name> (returning the template), and a scene's extra
// parts, added by each area in its own file, methods <scene>_<part>(UIManager ui), run after the scene's own build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        const BindingFlags Any = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        const BindingFlags Field = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Build(string scene)
        {
            var build = typeof(Scenes).GetMethod("Scene_" + scene, Any);
            if (build == null)
            {
                Debug.LogError("Player: no scene " + scene);
                return;
            }
            var ui = build.Invoke(null, null) as UIManager;
            foreach (var part in typeof(Scenes).GetMethods(Any).Where(m => m.Name.StartsWith(scene + "_")).OrderBy(m => m.Name))
                part.Invoke(null, new object[] { ui });
            if (ui != null) ui.gameObject.SetActive(true);
        }

        /// <summary>A prefab is an inactive template; the game instantiates it.</summary>
        public static GameObject Prefab(string name)
        {
            // A Resources path such as "MiniGames/TaiXiu/TaiXiu" names the prefab by its last part.
            var make = typeof(Scenes).GetMethod("Prefab_" + name.Substring(name.LastIndexOf('/') + 1), Any);
            if (make == null) return null;
            var holder = new GameObject("prefabs");
            holder.SetActive(false);
            var obj = (GameObject)make.Invoke(null, null);
            obj.transform.SetParent(holder.transform);
            return obj;
        }

        static UIManager Scene_Start()
        {
            Obj("ClientApp", null, typeof(ClientApp));
            return Ui();
        }

        static GameObject Prefab_WaitPanel() => Obj("WaitPanel", null, typeof(Animation), typeof(UIPanel), typeof(WaitPanel));

        public static GameObject Obj(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>Sets a component's field as the scene's inspector would (any access).</summary>
        public static void Set(object component, string field, object value)
        {
            component.GetType().GetField(field, Field).SetValue(component, value);
        }

        /// <summary>The field's value (e.g. the placeholder the Unity stand-in wired in).</summary>
        public static T Get<T>(object component, string field)
        {
            return (T)component.GetType().GetField(field, Field).GetValue(component);
        }

        /// <summary>
        /// The scene's LoadAssets, AudioManager, MessageMgr and EventSystem, and its UIManager (inactive until the scene is built)
        /// with its four canvases, the Loading page (LoadingPanel) and the given pages: each a panel named after the
        /// page carrying UIPanel and the listed components, under the main canvas; only the default page's panel starts
        /// active.
        /// </summary>
        public static UIManager Ui(params (string page, bool isDefault, Type[] components)[] pages)
        {
            Obj("LoadAssets", null, typeof(LoadAssets));
            Obj("AudioManager", null, typeof(AudioManager));
            Obj("MessageMgr", null, typeof(MessageMgr));
            Obj("EventSystem", null, typeof(UnityEngine.EventSystems.EventSystem));
            var root = new GameObject("UIManager");
            root.SetActive(false);
            var ui = root.AddComponent<UIManager>();
            foreach (var canvas in new[] { "MainCanvas", "MiniGameCanvas", "PopupCanvas", "EffectCanvas" })
                ui.UImodules.Add(Obj(canvas, root.transform).transform);
            var all = new List<(string, bool, Type[])> { ("Loading", pages.All(p => !p.isDefault), new[] { typeof(LoadingPanel) }) };
            all.AddRange(pages);
            foreach (var (name, isDefault, comps) in all)
                AddPage(ui, name, isDefault, comps);
            return ui;
        }

        public static GameObject AddPage(UIManager ui, string name, bool isDefault, params Type[] components)
        {
            var types = new List<Type> { typeof(UIPanel) };
            if (components != null) types.AddRange(components);
            var go = Obj(name + "Panel", ui.UImodules[0], types.ToArray());
            go.SetActive(isDefault);
            var page = new UIManager.Page { name = name, default_page = isDefault };
            page.panels.Add(go.GetComponent<UIPanel>());
            ui.pages.Add(page);
            return go;
        }

        public static UIManager Ui() => Ui(new (string, bool, Type[])[0]);
    }
}
