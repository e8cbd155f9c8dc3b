/*
 * Fills an account profile panel from the cached user and player data each time it is enabled, and
 * lets the player pick a new avatar from a grid of icons. Enabling registers for the
 * avatar-changed event and disabling removes it, so the shown image follows the event rather than
 * the click itself. The icon grid is built once from the AvatarIcon data map; choosing an icon
 * asks ClientApp to change the avatar and closes the list. The change-password tab is opened by
 * hiding this panel and handing it over as the one to return to.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KBEngine;
using GameData;

public class AvartarTab : MonoBehaviour
{
    [SerializeField]
    Text txtAccount;
    [SerializeField]
    Text txtRuby;
    [SerializeField]
    Text txtXu;
    [SerializeField]
    Text txtLevel;
    [SerializeField]
    Text txtCreateDate;
    [SerializeField]
    Text txtVerify;
    [SerializeField]
    Text txtID;
    [SerializeField]
    Image avatarImage;
    [SerializeField]
    DoimatkhauTab changePass;
    [SerializeField]
    GameObject AvatarList;

    [SerializeField]
    GameObject avatarObject;
    [SerializeField]
    GameObject avatarParent;

    /// <summary>
    /// Instantiated icon objects; a non-empty list marks the grid as already built.
    /// </summary>
    List<GameObject> lstObjs = new List<GameObject>();
    
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ShowChangePass() {
        gameObject.SetActive(false);
        changePass.SetParrent(gameObject);
    }

    void OnEnable()
    {
        // Without a logged-in user nothing is filled and the event is not registered.
        if (ClientApp.Misrv.user == null)
            return;

        KBEngine.Event.registerOut(EventName.UI.UIUpdate.ChangeAvatar, this, "OnChangeAvatar");
        txtAccount.text = ClientApp.Misrv.user.AccountName;
        txtID.text = ClientApp.Misrv.user.accountId.ToString();
        txtRuby.text = Utilities.formatMoney_default(ClientApp.thePlayer.cash);
        txtXu.text = Utilities.formatMoney_default(ClientApp.thePlayer.gold);
        txtCreateDate.text = ClientApp.Misrv.user.CreateDate;
        if (avatarImage != null && ClientApp.Ins.avatarSpite != null)
        {
            avatarImage.overrideSprite = ClientApp.Ins.avatarSpite;
        }
    }

    void OnDisable()
    {
        KBEngine.Event.deregisterOut(EventName.UI.UIUpdate.ChangeAvatar, this, "OnChangeAvatar");
    }

    public void ChangeAvatar() {
        AvatarList.SetActive(true);
        ShowAvatarIconList();
    }

    public void OnChangeAvatar()
    {
        if (avatarImage != null && ClientApp.Ins.avatarSpite != null)
        {
            avatarImage.overrideSprite = ClientApp.Ins.avatarSpite;
        }
    }

    public void ShowAvatarIconList()
    {
        // Guard so repeated opens do not duplicate icons; once built, the grid is not rebuilt.
        if (lstObjs.Count > 0) return;
        foreach (KeyValuePair<int, AvatarIcon> entry in GameData.GameData<AvatarIcon>.dataMap)
        {
            uint iconId = (uint)entry.Key;
            string avatarFileName = entry.Value.name;
            GameObject avatarIconObj = Instantiate(avatarObject);
            avatarIconObj.transform.SetParent(avatarParent.transform);
            avatarIconObj.transform.localScale = Vector3.one;
            avatarIconObj.SetActive(true);
            Image bgImage = avatarIconObj.transform.Find("Background").GetComponent<Image>();
            Toggle tog = avatarIconObj.GetComponent<Toggle>();
            // Any toggle change closes the list, but only a toggle turning on requests the change;
            // the new sprite is applied later through OnChangeAvatar.
            tog.onValueChanged.AddListener((bool value) => {
                if (value)
                {
                    ClientApp.Ins.ChangeProfileAvatar(iconId);
                }
                AvatarList.SetActive(false);
            });

            // The sprite arrives through a callback, so an icon shows its prefab background until
            // loading finishes.
            SingletonMonoBehaviour<LoadAssets>.Instance.LoadSprite(avatarFileName, (Sprite sp) => {
                bgImage.sprite = sp;
            });
            lstObjs.Add(avatarIconObj);
        }
    }
}
