// Stand-in for the Login scene and the prefabs it loads (see Scenes.cs).
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        static UIManager Scene_Login()
        {
            var ui = Ui(("Login", true, new[] { typeof(LoginPanelMgr) }),
                        ("Register", false, new[] { typeof(RegisterPanelMgr) }),
                        ("CreateCharacter", false, new[] { typeof(CreateCharacterPanelMgr) }));
            // The avatar toggle template: a Toggle with its "Background" image, as CreateCharacterPanelMgr clones it.
            var create = ui.GetComponentInChildren<CreateCharacterPanelMgr>(true);
            var avatar = Get<GameObject>(create, "avatarObject");
            avatar.AddComponent<Toggle>();
            Obj("Background", avatar.transform, typeof(Image));
            avatar.SetActive(false);
            return ui;
        }
    }
}
