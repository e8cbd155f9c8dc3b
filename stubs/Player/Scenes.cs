// Stand-in for the Unity scenes and prefabs the game loads: per scene or prefab name, the objects and components Unity
// would load, the UIManager pages and the list fields the game indexes. Nothing else of a scene or prefab is written;
// the Unity stand-in gives every serialized GameObject/Component field a blank placeholder.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    public static class Scenes
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>
        {
            ["Start"] = () =>
            {
                Obj("ClientApp", null, typeof(ClientApp));
                Ui();
            },
            ["Login"] = () =>
            {
                Ui(("Login", true, new[] { typeof(LoginPanelMgr) }),
                            ("Register", false, new[] { typeof(RegisterPanelMgr) }),
                            ("CreateCharacter", false, new[] { typeof(CreateCharacterPanelMgr) }));
            },
        };

        static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>
        {
            ["WaitPanel"] = () => Obj("WaitPanel", null, typeof(Animation), typeof(UIPanel), typeof(WaitPanel)),
        };

        public static void Build(string scene)
        {
            if (scenes.TryGetValue(scene, out var build)) build();
            else Debug.LogError("Player: no scene " + scene);
        }

        /// <summary>A prefab is an inactive template; the game instantiates it.</summary>
        public static GameObject Prefab(string name)
        {
            if (!prefabs.TryGetValue(name, out var make)) return null;
            var holder = new GameObject("prefabs");
            holder.SetActive(false);
            var obj = make();
            obj.transform.SetParent(holder.transform);
            return obj;
        }

        public static GameObject Obj(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>
        /// The scene's UIManager with its four canvases, the Loading page (LoadingPanel) and the given pages, each
        /// a panel named after the page carrying UIPanel and the listed components, under the main canvas.
        /// </summary>
        public static UIManager Ui(params (string page, bool isDefault, Type[] components)[] pages)
        {
            var root = new GameObject("UIManager");
            root.SetActive(false);
            var ui = root.AddComponent<UIManager>();
            foreach (var canvas in new[] { "MainCanvas", "MiniGameCanvas", "PopupCanvas", "EffectCanvas" })
                ui.UImodules.Add(Obj(canvas, root.transform).transform);
            var all = new List<(string, bool, Type[])> { ("Loading", false, new[] { typeof(LoadingPanel) }) };
            all.AddRange(pages);
            foreach (var (name, isDefault, comps) in all)
            {
                var types = new List<Type> { typeof(UIPanel) };
                if (comps != null) types.AddRange(comps);
                var panel = Obj(name + "Panel", ui.UImodules[0], types.ToArray()).GetComponent<UIPanel>();
                var page = new UIManager.Page { name = name, default_page = isDefault };
                page.panels.Add(panel);
                ui.pages.Add(page);
            }
            if (!all.Exists(p => p.Item2)) ui.pages[0].default_page = true;
            root.SetActive(true);
            return ui;
        }
    }
}
