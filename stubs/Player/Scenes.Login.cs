// Stand-in for the Login scene and the prefabs it loads (see Scenes.cs), and the MainMenu account popup's avatar,
// security-info and change-password tabs.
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
            var create = ui.GetComponentInChildren<CreateCharacterPanelMgr>(true);
            AvatarToggle(Get<GameObject>(create, "avatarObject"));
            return ui;
        }

        // The avatar toggle template: a Toggle with its "Background" image, as the game clones it.
        static void AvatarToggle(GameObject avatar)
        {
            avatar.AddComponent<Toggle>();
            Obj("Background", avatar.transform, typeof(Image));
            avatar.SetActive(false);
        }

        /// <summary>The account popup's Avatar tab, Private (security info) tab and change-password tab.</summary>
        static void MainMenu_Account(UIManager ui)
        {
            var popup = Page(ui, "PopupPage").GetComponent<PopupTabManager>();
            var pass = Get<GameObject>(popup, "changePassObject").AddComponent<DoimatkhauTab>();
            var avatar = Get<GameObject>(popup, "avatarTabObject").AddComponent<AvartarTab>();
            var info = Get<GameObject>(popup, "privateTabObject").AddComponent<BaomatTab>();
            foreach (var tab in new Component[] { avatar, info })
            {
                // Both tabs open the one change-password tab (their own placeholders are not used).
                Get<DoimatkhauTab>(tab, "changePass").gameObject.SetActive(false);
                Set(tab, "changePass", pass);
            }
            AvatarToggle(Get<GameObject>(avatar, "avatarObject"));
            Get<GameObject>(avatar, "AvatarList").SetActive(false);
        }
    }
}
