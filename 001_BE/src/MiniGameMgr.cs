/*
 * Loads, spawns, opens and closes mini-game panels under the MiniGame canvas. OpenMiniGame refuses
 * a game that is still loading, answers at once for one already open, can close the others first,
 * and has GetItem load the prefab and spawn it from LeanPool stretched over the canvas. Each game
 * is wrapped in a MiniGameItem that animates the open and close and despawns on close. Closing
 * updates isMiniGameOpen and fires the close and money-update events. Games are keyed by their
 * lower-cased name in both Loadings and miniGames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KBEngine;
using Lean;
using UnityEngine;

public class MiniGameMgr : BSingleton<MiniGameMgr> 
{
    private Transform canvasParent;

    /// <summary>
    /// Event names fired through KBEngine with the game name as argument.
    /// </summary>
    public static readonly string OnMiniGameOpen = "MiniGameMgr.OnMiniGameOpen";
    public static readonly string OnMiniGameClose = "MiniGameMgr.OnMiniGameClose";

    GameObject spawnedGame;

    /// <summary>
    /// Sibling index of the panel most recently brought to the front, set by GetItem and the drag
    /// scripts.
    /// </summary>
    int _lastSiblingIndex = 0;

    [HideInInspector]
    public bool isMiniGameOpen = false;

    /// <summary>
    /// Lower-cased names of games whose load or open animation hasn't finished yet.
    /// </summary>
    List<string> Loadings = new List<string>();
    class MiniGameItem
    {
        public MiniGameItem(GameObject go, string game_name)
        {
            gameObject = go;
            // Animation is enabled only when a "RectView" child or a single child exists, but it
            // resizes the root's RectTransform, not that child.
            Transform child = go.transform.Find("RectView");
            if (child == null && go.transform.childCount == 1)
            {
                child = go.transform.GetChild(0);
            }

            if (child != null)
            {
                recTrans = gameObject.GetComponent<RectTransform>();
                // The open size is the root's width from sizeDelta and its current rect height;
                // animations run between zero size and this.
                maxSize = new Vector2(recTrans.sizeDelta.x, recTrans.rect.height);
                minSize = new Vector2(0, 0);
            }
            this.game_name = game_name;
        }

        public GameObject gameObject { get; set; }

        public string game_name { get; set; }

        RectTransform recTrans { get; set; }

        public bool activeSelf
        {
            get
            {
                return gameObject.activeSelf;
            }
            set
            {
                gameObject.SetActive(value);
            }
        }
        Vector2 maxSize, minSize;
        bool isPlayAnim
        {
            get
            {
                return recTrans != null;
            }
        }
        public void Open(System.Action finish)
        {
            if (isPlayAnim)
            {
                Utilities.animOpen(recTrans, minSize, maxSize, finish);
            }
            else
            {
                // Without animation the item is just activated and finish runs at once.
                activeSelf = true;
                finish();
            }
        }

        public void Close(System.Action<bool> finish, bool immediate = false)
        {
            // An inactive item reports false and nothing is despawned.
            if (!activeSelf)
            {
                finish(false);
                return;
            }

            if (isPlayAnim && !immediate)
            {
                // The object goes back to the pool only after the close animation ends; immediate
                // skips the animation.
                Utilities.animClose(recTrans, minSize, () =>
                {
					LeanPool.Despawn(gameObject, 0);
					finish(true);					
                });
            }
            else
            {
                LeanPool.Despawn(gameObject, 0);
				finish(true);
            }
        }
    }
    
    Dictionary<string, MiniGameItem> miniGames = new Dictionary<string, MiniGameItem>();

    protected override void Awake()
    {
        base.Awake();

        // Falls back to the object tagged "MiniGame" when UIManager has no MiniGame canvas.
        canvasParent = SingletonMonoBehaviour<UIManager>.Instance.GetCanvas(UIManager.UIModuleType.MiniGame);

        if (canvasParent == null)
        {
            GameObject minigameTag = GameObject.FindGameObjectWithTag("MiniGame");
            canvasParent = minigameTag.transform;
        }
    }

    public int LastSiblingIndex
    {
        get
        {
            return _lastSiblingIndex;
        }
        set
        {
            _lastSiblingIndex = value;
        }
    }

    public void GetItem(string key, System.Action<GameObject> callback, System.Action<int, float> progress = null)
	{
        // Spawns and lays out the loaded prefab; callback gets null when either the prefab or the
        // canvas is missing.
        Action<GameObject> onPrefabLoaded = (go) =>
        {
            if(go != null && canvasParent != null)
            {                
                spawnedGame = LeanPool.Spawn(go);
                spawnedGame.transform.SetParent(canvasParent);
                spawnedGame.transform.localScale = Vector3.one;
                RectTransform rect = spawnedGame.GetComponent<RectTransform>();
                // Anchors 0..1 with zero offsets stretch the panel over the whole canvas; z is set
                // to 0 to keep it in the canvas plane.
                rect.anchorMin = new Vector2(0.0f, 0);
                rect.anchorMax = new Vector2(1, 1);
                rect.offsetMin = new Vector2(0, 0);
                rect.offsetMax = new Vector2(0, 0);
                rect.localPosition = new Vector3(rect.localPosition.x, rect.localPosition.y, 0);
                spawnedGame.transform.SetAsLastSibling();
                // The new panel goes on top and its index is recorded as the front-most one.
                _lastSiblingIndex = spawnedGame.transform.GetSiblingIndex();

                callback(spawnedGame);
            }
            else
            {
                callback(null);
            }
        };

        // Without asset bundles the prefab is loaded from a folder named after the key, e.g. key
        // "Poker" gives "MiniGames/Poker/Poker"; with bundles the key is used as is.
        if (!LocalConfig.Ins.useAssetBunlde)
        {
            SingletonMonoBehaviour<LoadAssets>.Instance.LoadResouce<GameObject>("MiniGames/" + key + "/" + key, onPrefabLoaded, progress);
        }
        else
        {
            SingletonMonoBehaviour<LoadAssets>.Instance.LoadResouce<GameObject>(key, onPrefabLoaded, progress);
        }
    }

    public void OpenMiniGame(string game_name, Action<bool> finish, System.Action<int, float> progress = null, bool closeOther = false)
    {
        string dicKey = game_name.ToLower();

        // A second request while the same game is loading is dropped without calling finish.
        if (Loadings.Contains(dicKey))
        {
            return;
        }

        if (canvasParent == null)
        {
            Utils.Logger.LogDebug("OpenMiniGame", game_name, "canvasParent == null");
            finish(false);
            return;
        }

        // A game already active answers true at once, with no load, wait panel or open event.
        if (miniGames.ContainsKey(dicKey) && miniGames[dicKey].activeSelf)
        {
            isMiniGameOpen = true;
            finish(true);
            return;
        }

        UIManager.ShowWaitPanel();
        // Marked as loading before the asynchronous load so repeated calls are dropped above until
        // it ends.
        Loadings.Add(dicKey);

        if (closeOther)
        {
            foreach (var item in miniGames)
            {
                if (item.Value.activeSelf)
                {
                    // Other open games close without animation before the new one loads.
                    CloseMiniGame(item.Value, null, true);
                }
            }
        }

        GetItem(game_name, (go) =>
        {
            if (go == null)
            {
                Utils.Logger.LogDebug("OpenMiniGame", game_name, "go == null");
                finish(false);
                UIManager.CloseWaitPanel();
                // On failure the name leaves Loadings so the game can be opened again later.
                Loadings.Remove(dicKey);
            }
            else
            {
                MiniGameItem miItem;
                if (!miniGames.ContainsKey(dicKey))
                {
                    miItem = new MiniGameItem(go, game_name);
                    miniGames.Add(dicKey, miItem);
                }
                else
                {
                    miItem = miniGames[dicKey];
                }

                // After the open finishes: set the flag, fire the open event, call finish, close
                // the wait panel, then allow new requests for this game.
                miItem.Open(() =>
                {
                    isMiniGameOpen = true;
                    KBEngine.Event.fireOut(OnMiniGameOpen, game_name);

                    finish(true);

                    UIManager.CloseWaitPanel();

                    Loadings.Remove(dicKey);
                });
            }
        }, progress);
    }

    public void CloseMiniGame(string game_name, System.Action<bool> finish = null, bool immediate = false)
    {
        string dicKey = game_name.ToLower();
        
        // Matches the first item whose name is a case-insensitive prefix of the requested name,
        // e.g. "TaiXiu(Clone)" matches the item "TaiXiu".
        MiniGameItem miItem = miniGames.Values.FirstOrDefault(x => game_name.ToLower().StartsWith(x.game_name.ToLower()));
        if (miItem != null)
        {
            CloseMiniGame(miItem, finish, immediate);
        }
        else if (finish != null)
        {
            // A name with no matching item counts as closed.
            finish(true);
        }
    }

    private void CloseMiniGame(MiniGameItem miItem, Action<bool> finish = null, bool immediate = false)
    {
        if (miItem == null)
        {
            if (finish != null)
            {
                finish(false);
            }
            return;
        }
        miItem.Close((isClose) =>
        {
            // Recomputed from every item after this one closes, so the flag stays true while any
            // other game is still active.
            MiniGameItem openItem = miniGames.Values.FirstOrDefault(x => x.activeSelf == true);
            isMiniGameOpen = (openItem != null);

            // The money-update and close events are fired only when the item was really closed,
            // not when it was already inactive.
            if (isClose)
            {
                KBEngine.Event.fireOut(EventName.UI.UIUpdate.UpdateMoney);
                KBEngine.Event.fireOut(OnMiniGameClose, miItem.game_name);
            }

            if (finish != null)
            {
                finish(isClose);
            }
        }, immediate);
    }
}
