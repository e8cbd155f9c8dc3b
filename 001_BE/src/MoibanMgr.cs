/*
 * Lets the player log in to Facebook, browse invitable friends one page at a time and send an app
 * request to the selected ones. Login initialises the SDK if needed, then either fetches friends
 * straight away or logs in with read permissions. A successful login stores the user id in
 * PlayerPrefs, and each friend fetch reads it back from there. Each Graph API page replaces the
 * shown items, which are pooled through ContentMgr, and leaves the next page's URL in NextUrl for
 * the More button.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine.UI;
public class MoibanMgr : MonoBehaviour
{

    [SerializeField]
    Button btnSelectAll;
    [SerializeField]
    Button btnInvite;
    [SerializeField]
    Button btnShare;
    [SerializeField]
    Button btnLogin;
    [SerializeField]
    Button btnHelp;
    [SerializeField]
    Button btnMore;

    public Scrollbar scrollBar;

    public Transform ContentView;

    public int ItemCount = 0;

    private string user_id;


    List<FriendsUIView> lstfriendUI = new List<FriendsUIView>();

    /// <summary>
    /// SelectAll flips this, and each page fetch resets it, so the first press after a new page
    /// selects everything.
    /// </summary>
    private bool isSelectedAll = false;

    void Start()
    {
        btnLogin.onClick.AddListener(FacebookLogin);

        btnMore.onClick.AddListener(GetNext);

        btnSelectAll.onClick.AddListener(SelectAll);

        btnInvite.onClick.AddListener(Invite);
    }

    void SelectAll()
    {
        isSelectedAll = !isSelectedAll;
        foreach(var v in lstfriendUI)
        {
            v.IsSelected = isSelectedAll;
        }
    }


    void OnDestroy()
    {
        // The same methods as Start added, so each listener is found and removed.
        btnLogin.onClick.RemoveListener(FacebookLogin);

        btnMore.onClick.RemoveListener(GetNext);

        btnSelectAll.onClick.RemoveListener(SelectAll);

        btnInvite.onClick.RemoveListener(Invite);
    }

    void Update()
    {

    }

    void OnDisable()
    {
        ClearListObject();
    } 

    /// <summary>
    /// Items go back to the ContentMgr pool rather than being destroyed; OnDisable and every
    /// successful page fetch call this.
    /// </summary>
    void ClearListObject()
    {
        foreach(var item in lstfriendUI)
        {
            SingletonMonoBehaviour<ContentMgr>.Instance.Despawn(item.gameObject);
        }
        lstfriendUI.Clear();

    }

    /// <summary>
    /// Each entry is read as a dictionary with name, id and picture.data.url keys.
    /// </summary>
    void DisplayData(List<object> lstObjects) 
    {

        foreach (object obj in lstObjects)
        {
            var entry = obj as Dictionary<string, object>;
            string friedName = entry["name"].ToString();

            var picture = (Dictionary<string, object>)entry["picture"];
            var data = picture ["data"] as Dictionary<string, object>;
            string dataUrl = data ["url"].ToString();

            var friendUI = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem("FriendUIDetail");
            if(friendUI != null)
            {
                friendUI.transform.SetParent(ContentView);
            }
            // SetParent keeps the world transform, so z and scale are reset afterwards to sit flat
            // in the list at normal size.
            friendUI.transform.localPosition = new Vector3(friendUI.transform.localPosition.x, friendUI.transform.localPosition.y,
                0);
            friendUI.transform.localScale = Vector3.one;
            FriendsUIView friendview = friendUI.GetComponent<FriendsUIView>();
            friendview.setName(friedName);
            friendview.setImage(dataUrl);
            friendview.IsSelected = false;
            friendview.FriendId = entry["id"].ToString();
            lstfriendUI.Add(friendview);
        }          
    }
    void FacebookLogin()
    {
        
        // FB.Init calls OnInitComplete when it finishes, so both branches continue the same way.
        if (!FB.IsInitialized)
        {
            FB.Init(OnInitComplete, OnHideUnity);
            
        }
        else
        {
            OnInitComplete();
        }

    }

    /// <summary>
    /// A session that is already logged in skips the login dialog and reuses the user id saved by
    /// an earlier HandleResult.
    /// </summary>
    private void OnInitComplete()
    {
        FB.ActivateApp();
        if (FB.IsLoggedIn)
        {
            FaceBookGetFriend();
            return;
        }

        FB.LogInWithReadPermissions(new List<string>()
        {
            "public_profile",
            "email",
            "user_friends"
            
        }, HandleResult);

    }

    private void OnHideUnity(bool isGameShown)
    {
    }

    protected void HandleResult(IResult result)
    {
        if (result == null)
        {
            return;
        }
        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.LogError("Error Response: " + result.Error);
        }
        else if (result.Cancelled)
        {
            Debug.LogWarning("Cancelled Response: " + result.Error);
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            // The id is kept in PlayerPrefs because FaceBookGetFriend reads it from there,
            // including in later sessions.
            user_id = result.ResultDictionary["user_id"].ToString();
            PlayerPrefs.SetString("fb_userid", user_id);
            FaceBookGetFriend();
        }
        else
        {
            Debug.LogWarning("Empty Response: " + result.Error);
        }
    }


    void FaceBookGetFriend()
    {
        user_id = PlayerPrefs.GetString("fb_userid");

        FaceBookGetFriend(string.Format("/{0}/invitable_friends", user_id));
    }

    string NextUrl = string.Empty;

    void FaceBookGetFriend(string url)
    {

        // A new page starts unselected, matching the fresh items that DisplayData adds.
        isSelectedAll = false;

        FB.API(url, Facebook.Unity.HttpMethod.GET, (IGraphResult result) =>
               {
                     if (!string.IsNullOrEmpty(result.Error))
                     {
                         Debug.LogError("Error Response: " + result.Error);
                         return;
                     }

                     // Only a response without an error replaces the list; a failed fetch leaves
                     // the current page and NextUrl as they were.
                     ClearListObject();

                     // The scrollbar moves to value 1 so a new page is not shown at the old page's
                     // scroll position.
                     scrollBar.value = 1;
                     // This is cleared before parsing, so a response with no paging.next leaves
                     // GetNext with nothing to follow.
                     NextUrl = string.Empty;
                     if(result.ResultDictionary.ContainsKey("data"))
                     {
                         var friendList = result.ResultDictionary["data"] as List<object>;
                         DisplayData(friendList);
                         if(result.ResultDictionary.ContainsKey("paging"))
                         {
                               var paging = result.ResultDictionary["paging"] as Dictionary<string, object>;
                               if(paging.ContainsKey("next"))
                               {
                                  NextUrl = paging["next"].ToString();
                               }
                         }
                     }

               });
    }

    /// <summary>
    /// Does nothing on the last page, where NextUrl is empty.
    /// </summary>
    void GetNext()
    {
        if(!string.IsNullOrEmpty(NextUrl))
        {
            FaceBookGetFriend(NextUrl);
        }
    }

    void inviteOne(string[] recipients)
    {

        string message = "I Just got  points! Can you beat it?";
       
        string title = "Friend Smash Challenge!";
        FB.AppRequest(message, 
                      OGActionType.SEND, 
                      string.Empty, 
                      recipients,
            "{\"challenge_score\":0}", 
            title,
            delegate(IAppRequestResult result) {
        });

    }




    #region

    void Invite()
    {
        // Recipients are the FriendId values of items selected on the current page only, since
        // earlier pages were despawned.
        List<string> recipients = new List<string>();
        foreach(var v in lstfriendUI)
        {
            if(v.IsSelected)
            {
                recipients.Add(v.FriendId);
                Utils.Logger.Warning("select id:" + v.FriendId, true);
            }
        }

        string message = "I Just got  points! Can you beat it?";
       
        string title = "Friend Smash Challenge!";
        FB.AppRequest(message, 
                      OGActionType.SEND, 
                      string.Empty, 
                      recipients,
            "{\"challenge_score\":0}", 
            title,
            delegate(IAppRequestResult result) {
        });
    }

    #endregion
}
