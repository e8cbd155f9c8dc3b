/*
 * Displays one friend entry with a name, a picture downloaded from a URL and a selection toggle,
 * and keeps the friend's ID alongside the selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendsUIView : MonoBehaviour {
	public Image friendImage;
	public Text friendName;
    public Toggle friendSelect;
    string friendId;

    public string FriendId
    {
        get
        {
            return friendId;
        }

        set
        {
            friendId = value;
        }
    }

    public bool IsSelected
    {
        get
        {
            return friendSelect.isOn;
        }

        set
        {
            friendSelect.isOn = value;
        }
    }

    public void setName(string Name){
		friendName.text = Name;
	}

	public void setImage(string imageUrl){
		StartCoroutine (fetchProfilePic (imageUrl));
	}

	/// <summary>
	/// Waits for the download; on success the whole texture becomes a sprite pivoted at its centre,
	/// and on error the existing image is left unchanged.
	/// </summary>
	IEnumerator fetchProfilePic(string url){
		WWW www = new WWW (url);
		yield return www;
		if (string.IsNullOrEmpty (www.error))
			friendImage.overrideSprite=Sprite.Create (www.texture, new Rect (0, 0, www.texture.width, www.texture.height), new Vector2 (0.5f,0.5f));
	}

	// Use this for initialization
	void Start () {
        // Each entry starts unselected.
        friendSelect.isOn = false;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
