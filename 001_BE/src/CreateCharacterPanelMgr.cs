/*
 * Drives the character-creation panel: the first time it is enabled, it fills a container with one
 * avatar toggle per icon entry, and switching a toggle on records that icon in SelectedIcon.
 * CreateCharacter sends the typed name together with SelectedIcon to the client app once the
 * validator accepts the name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CreateCharacterPanelMgr : BSingleton<CreateCharacterPanelMgr>
{
	[SerializeField]
	private GameObject avatarObject;

	[SerializeField]
	private GameObject avatarParent;

	/// <summary>
	/// Stays 0 until some toggle is switched on, so creating a character without picking an icon
	/// sends icon 0.
	/// </summary>
	private uint _iconId;

	[HideInInspector]
	public uint SelectedIcon
	{
		get { return _iconId; }
		set
		{
			_iconId = value;

			Utils.Logger.LogDebug("SelectedIcon", value);
		}
	}

	private List<GameObject> lstObjs = new List<GameObject>();

	private void OnEnable()
	{
		ShowAvatarIconList();
	}

	public void CreateCharacter(InputField charName)
	{
		// The name goes to the validator with the bounds 6 and 14; a rejected name shows message
		// 1117 and contacts nothing.
		if (RendaLia.MIUtils.Validator.CharacterIsValid(charName.text, 6, 14))
		{
			ClientApp.Ins.CreateCharacter(charName.text, SelectedIcon);
		}
		else
		{
			MessageMgr.ShowMess(1117, 0f);
		}
	}

	/// <summary>
	/// Runs from OnEnable and instantiates one toggle per avatar icon in the data map the first time
	/// the panel is enabled; later calls keep the toggles already in lstObjs.
	/// </summary>
	public void ShowAvatarIconList()
	{
		if (lstObjs.Count > 0) return;
		foreach (var pair in GameData.GameData<GameData.AvatarIcon>.dataMap)
		{
			int iconId = pair.Key;
			string spriteName = pair.Value.name;
			var go = Instantiate(avatarObject);
			go.transform.SetParent(avatarParent.transform);
			go.transform.localScale = Vector3.one;
			go.SetActive(true);

			Image bgImage = go.transform.Find("Background").GetComponent<Image>();

			var toggle = go.GetComponent<Toggle>();

			// Only the switch-on event is handled, so a toggle turning off never clears the
			// selection; iconId is a fresh local on each iteration, so each closure keeps its own
			// id.
			toggle.onValueChanged.AddListener((value) =>
			{
				if (value)
				{
					SelectedIcon = (uint) iconId;
				}
			});
			SingletonMonoBehaviour<LoadAssets>.Instance.LoadSprite(spriteName, (sp) => { bgImage.sprite = sp; }, null);
			lstObjs.Add(go);
		}
	}
}
