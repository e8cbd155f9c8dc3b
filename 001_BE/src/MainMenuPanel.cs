/*
 * Drives the main menu's player header, showing name, gold, cash and avatar. It keeps them current
 * through KBEngine events registered in OnEnable and removed in OnDisable. It also handles the
 * logout confirmation and the music switch.
 */
using KBEngine;
using UnityEngine;
using UnityEngine.UI;
using Event = KBEngine.Event;

public class MainMenuPanel : BSingleton<MainMenuPanel>
{

	[SerializeField]
    private Toggle
        ToggleButton;

    [SerializeField]
    private Toggle
        MusicOnOFF;

    [SerializeField]
    private GameObject
        AudioManagerOnOff;

    [SerializeField]
    private Text
        playerNameText,
        moneyText,
        cashText,
        deviceText;

    public Button
        btnLogout;

    public Image avatarImage;

    /// <summary>
    /// RemoveAllListeners clears only runtime listeners; persistent ones set in the Inspector still
    /// fire.
    /// </summary>
    private void Start()
    {
        //hủy event cũ
        btnLogout.onClick.RemoveAllListeners();
        btnLogout.onClick.AddListener(OnLogout);
	}

	void OnLogout ()
	{	
			// Only result 0 from the popup returns to login; any other result just closes it.
			MessageMgr.ShowPopup (20006, 20007, null, MessageMgr.MsgType.OkCancel, delegate(int ok) {
					if (ok == 0) {
							ClientApp.Ins.BackToLogin ();
					}
			});
			
	}

	

	void OnEnable ()
	{
		DisplayInfo ();
				// The handlers are found by name, so these strings must match the public method
				// names.
				Event.registerOut (EventName.Avatar.Propety.setgold, this, "setGold");
				Event.registerOut (EventName.Avatar.Propety.setcash, this, "setCash");
				Event.registerOut (EventName.UI.UIUpdate.ChangeAvatar, this, "OnChangeAvatar");
				Event.registerOut (EventName.UI.UIUpdate.UpdateMoney, this, "UpdateMoney");

		if ((avatarImage != null)
				 && (ClientApp.Ins != null)
				 && (ClientApp.Ins.avatarSpite != null)
				) {
				//có khả năng trường hợp này không phải là lần đầu khởi tạo mà là back về từ scene khác
				//sau khi thay đổi avatar trong scene cũ in_main này. nên việc gán lại avatar trong prefab cũ là cần thiết.
				avatarImage.sprite = ClientApp.Ins.avatarSpite;
		}
	}

	/// <summary>
	/// Without a client or player it returns early, leaving the texts as they were.
	/// </summary>
	void DisplayInfo ()
	{
		if (ClientApp.Ins == null) {
			return;
		}
		if (ClientApp.thePlayer == null) {
			return;
		}
		playerNameText.text = ClientApp.thePlayer.name;
		UpdateMoney ();
	}

	void OnDisable ()
	{
		Event.deregisterOut (EventName.Avatar.Propety.setgold, this, "setGold");
		Event.deregisterOut (EventName.Avatar.Propety.setcash, this, "setCash");
		Event.deregisterOut (EventName.UI.UIUpdate.ChangeAvatar, this, "OnChangeAvatar");
		Event.deregisterOut (EventName.UI.UIUpdate.UpdateMoney, this, "UpdateMoney");
	}

	/// <summary>
	/// Gold changes are not shown while a mini game is open, and the passed values are ignored in
	/// favour of the player's current ones.
	/// </summary>
	public void setGold (long oldGold, long newGold)
	{
		if (!MiniGameMgr.Instance.isMiniGameOpen) {
			UpdateMoney ();
		}	
	}

	public void setCash (long oldCash, long newCash)
	{
		if (!MiniGameMgr.Instance.isMiniGameOpen) {
			UpdateMoney ();
		}
	}

	/// <summary>
	/// Both texts are re-read from ClientApp.thePlayer, so one call refreshes gold and cash
	/// together.
	/// </summary>
	public void UpdateMoney ()
	{
		cashText.text = ClientApp.thePlayer.cash.formatMoney_default ();
		moneyText.text = ClientApp.thePlayer.gold.formatMoney_default ();
	}

	public void SetToggleOn()
	{
		ToggleButton.isOn = true;
	}

    /// <summary>
    /// The switch enables or disables the whole audio manager object rather than changing a volume.
    /// </summary>
    public void MUSICONOFF()
    {
        if (MusicOnOFF.isOn)
        {
            AudioManagerOnOff.SetActive(true);
        }
        else
        {
            AudioManagerOnOff.SetActive(false);
        }
    }

    /// <summary>
    /// Cập nhật hình ảnh avatar của userinfo trên main panel.
    /// </summary>
    public void OnChangeAvatar() {
			// If no avatar sprite is set on the client, the current image is kept.
			if ((avatarImage != null) && (ClientApp.Ins.avatarSpite != null)) {
					avatarImage.sprite = ClientApp.Ins.avatarSpite;
			}
    }
}
