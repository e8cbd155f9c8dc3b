/*
 * Builds the lobby's game-button grid and switches it between pages. On enable, it loads the
 * buttons from the MainRoom, MainMiniGame and MainSlot lists into lstBtns, skipping any with no
 * image URL. It then shows the current page, or MainMenu if none is set, by grouping the matching
 * buttons into pooled containers that slide in one every timeSortPerItem seconds. Each page change
 * moves the slot-service listener from the old page's key to the new one's. Jackpot amounts
 * arriving through OnGetJackpotInfo are routed to buttons by scene name, and ChangePage is ignored
 * while a slide-in runs.
 */
using KBEngine;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using GameData;
using static GameData.Slot;
using DG.Tweening;
using Event = KBEngine.Event;
using Logger = Utils.Logger;

public class GameCardMenuPanel : BSingleton<GameCardMenuPanel>
{
		public int minmenu = 0;
		public int maxmenu = 0;
		[SerializeField]
		MainPageButton[] pageButtons;
		[SerializeField]
		Transform parentList;
		[SerializeField]
		Transform ButtonTempList;

		[SerializeField]
		ScrollRect scrollRect;

		Coroutine coroutine;
		List<GameButtonItem> lstBtns = new List<GameButtonItem> ();
		List<GameButtonContanner> lstContanners = new List<GameButtonContanner> ();
		GameButtonData.PageType curPage = GameButtonData.PageType.NONE;
		float timeSortPerItem = 0.15f;
		bool isShowingContainer = false;

		void Start ()
		{		
		}

		/// <summary>
		/// Gives the slot-service page number: MainMenu 1, MainSlot 2, MainMiniGame 3, and 0 for
		/// any other page, which RegisterSlotService treats as no listener.
		/// </summary>
		short slotPage (GameButtonData.PageType pageType)
		{
				short ret = 0; // none
				if (pageType == GameButtonData.PageType.MainMenu) {
						ret = 1;
				} else if (pageType == GameButtonData.PageType.MainSlot) {
						ret = 2;
				} else if (pageType == GameButtonData.PageType.MainMiniGame) {
						ret = 3;
				}
				return ret;
		}

		/// <summary>
		/// The old page's listener is removed before the new one is added, so at most one key is
		/// registered from here at a time.
		/// </summary>
		void RegisterSlotService (GameButtonData.PageType oldpageType, GameButtonData.PageType newpageType)
		{
				if (oldpageType != GameButtonData.PageType.NONE) {
						var page = slotPage (oldpageType);
						if (page > 0) {
								// The key is the negated page number, so MainSlot sends -2;
								// MainRoom maps to 0 and never sends a request.
								int key = -(ushort)page;
								Event.fireIn (EventName.Avatar.RemoveServiceInfoListenerReq, (ushort)BE.ServiceType.SLOT, key);
						}
				}

				if (newpageType != GameButtonData.PageType.NONE) {
						var page = slotPage (newpageType);
						if (page > 0) {
								int key = -(ushort)page;
								Event.fireIn (EventName.Avatar.AddServiceInfoListenerReq, (ushort)BE.ServiceType.SLOT, key);
						}
				}
		}

		/// <summary>
		/// curPage survives OnDisable, so re-enabling restores the last page shown, not MainMenu.
		/// </summary>
		void OnEnable ()
		{		
				var pt = curPage;
				if (pt == GameButtonData.PageType.NONE) {
						pt = GameButtonData.PageType.MainMenu;
				}
				LoadPage (pt, () => {
						ShowContaner (pt);
				});
				// Listeners are bound by method name, so these strings must match the public
				// method names below.
				Event.registerOut (EventName.UI.SPIN.OnGetJackpotInfo, this, "OnGetJackpotInfo");
				Event.registerOut (MiniGameMgr.OnMiniGameClose, this, "OnMiniGameClose");
		}

		public void OnMiniGameClose (string gameName)
		{
		}

		void OnDisable ()
		{
				// Only the listener is dropped here; curPage keeps its value for the next
				// OnEnable.
				RegisterSlotService (curPage, GameButtonData.PageType.NONE);
				Event.deregisterOut (EventName.UI.SPIN.OnGetJackpotInfo, this, "OnGetJackpotInfo");
				Event.deregisterOut (MiniGameMgr.OnMiniGameClose, this, "OnMiniGameClose");
		}

		/// <summary>
		/// lstSid and lstMoney are read as parallel lists. An entry is skipped when its service is
		/// not on the current page, it has no machine, or its index is past the end of lstMoney.
		/// Amounts are grouped per scene name, so a scene with two services gets a list of two
		/// amounts in arrival order.
		/// </summary>
		public void OnGetJackpotInfo (List<ushort> lstSid, List<int> lstMoney)
		{
				Dictionary<string, List<object>> lstDicInfo = new Dictionary<string, List<object>> ();
				for (var i = 0; i < lstSid.Count; i++) {
						var sid = lstSid [i];
						var service = AsData<Service>.Get (sid);
						if (service != null && service.IsPage (slotPage (curPage))) {
								var gs = Machine.GetItem (service.slotID);
								if (gs != null && i < lstMoney.Count) {
										if (!lstDicInfo.ContainsKey (gs.sceneName)) {
												lstDicInfo.Add (gs.sceneName, new List<object> ());
										}
										lstDicInfo [gs.sceneName].Add (lstMoney [i]);
								}
						}
				}
				UpdateSlotJackpotButton (lstDicInfo);
		}

		void UpdateSlotJackpotButton (Dictionary<string, List<object>> dicSlot)
		{
				foreach (var item in dicSlot) {
						Logger.LogDebug (item.Key);
						// The match ignores case, and buttons with an empty objectName never
						// match.
						var btn = lstBtns.Find (x => !String.IsNullOrEmpty (x.objectName) && x.objectName.ToLower () == item.Key.ToLower ());
						if (btn != null) {
								Logger.LogDebug ("found ", item.Key, btn.objectName);
								btn.UpdateTextInfo (item.Key, item.Value);
						} else {
								Logger.LogDebug ("not found button ", item.Key);
						}
				}
		}

		/// <summary>
		/// Old buttons go back to the pool and every page's buttons are rebuilt unparented;
		/// LoadContanner places them later. The callback runs synchronously once loading ends.
		/// </summary>
		void LoadPage (GameData.GameButtonData.PageType page, Action callback = null)
		{
				foreach (var item in lstBtns) {
						ContentMgr.Instance.Despawn (item.gameObject);
				}
				lstBtns.Clear ();
				var lstData = GameButtonData.GetList (new List<GameButtonData.PageType> () {
						GameButtonData.PageType.MainRoom,
						GameButtonData.PageType.MainMiniGame,
						GameButtonData.PageType.MainSlot
				});
				if (lstData != null && lstData.Count > 0) {
						for (var i = 0; i < lstData.Count; i++) {
								var item = lstData [i];
								if (String.IsNullOrEmpty (item.ImageUrl)) {
										continue;
								}
								LoadItem (item, i, false);
						}
				}
				if (callback != null) {
						callback ();
				}
		}

		/// <summary>
		/// Collumn buttons use the GameButton_Collumn prefab and every other type GameButton_Cell.
		/// The object is named after ImageUrl, which LoadPage ensures is not empty.
		/// </summary>
		private void LoadItem (GameData.GameButtonData mData, int order, bool isDummy = false)
		{
				var strItem = "GameButton_Cell";
				if (mData.typeOfButton == GameButtonData.ButtonType.Collumn) {
						strItem = "GameButton_Collumn";
				}
				var buttonObject = ContentMgr.Instance.GetItem (strItem);
				buttonObject.name = mData.ImageUrl;

				var menuButton = buttonObject.GetComponent<GameButtonItem> ();
				menuButton.SetData (mData, null);
				lstBtns.Add (menuButton);
		}

		/// <summary>
		/// Buttons are parked under ButtonTempList and hidden before their containers are
		/// despawned, so they outlive the containers and can be reused for the next page.
		/// </summary>
		void DestroyContanner ()
		{
				foreach (var item in lstBtns) {
						item.transform.SetParent (ButtonTempList);
						item.gameObject.SetActive (false);
				}
				foreach (var item in lstContanners) {
						ContentMgr.Instance.Despawn (item.gameObject);
				}
				lstContanners.Clear ();
		}

		/// <summary>
		/// NONE and MainMenu show every loaded button, while other pages show only buttons whose
		/// typeOfPage equals the page.
		/// </summary>
		void LoadContanner (GameButtonData.PageType page)
		{
				var lstLoad = new List<GameButtonItem> ();
				for (int i = 0; i < lstBtns.Count; i++) {
						var btn = lstBtns [i];
						if (page == GameData.GameButtonData.PageType.NONE || page == GameData.GameButtonData.PageType.MainMenu) {
								lstLoad.Add (btn);
						} else if (page == btn.buttonData.typeOfPage) {
								lstLoad.Add (btn);
						}
				}
				lstLoad.Sort (GameButtonOrder);

				for (int i = 0; i < lstLoad.Count; i++) {
						AddContanner (lstLoad [i]);
				}				
		}

		/// <summary>
		/// The last container is reused while it has room and holds the same type. For example,
		/// sorted Cell, Cell, Collumn, Cell fills one Cell container, then starts a Collumn
		/// container and then a new Cell container.
		/// </summary>
		void AddContanner (GameButtonItem button)
		{
				GameButtonContanner con;
				var type = button.buttonData.typeOfButton;
				if (lstContanners.Count > 0) {
						con = lstContanners [lstContanners.Count - 1];
						if (!con.isFull () && con.isSameType (type)) {
								con.AddObject (button.gameObject);
								return;
						}
				}

				var containerObject = ContentMgr.Instance.GetItem ("GameButtonContanner");
				containerObject.transform.SetParent (parentList);
				containerObject.transform.localScale = Vector3.one;
				con = containerObject.GetComponent<GameButtonContanner> ();
				// Cells go two rows to a container, other types one; a pooled container keeps no old count.
				if (type == GameButtonData.ButtonType.Cell) {
						con.SetRowCount (2, type);
				} else {
						con.SetRowCount (1, type);
				}

				con.AddObject (button.gameObject);
				lstContanners.Add (con);
				// The near-zero alpha keeps the container hidden until moveItem's tween completes
				// and sets it to 1.
				con.GetComponent<CanvasGroup> ().alpha = 0.01f;
		}

		private void ShowContaner (GameButtonData.PageType page)
		{
				if (coroutine != null) {
						StopCoroutine (coroutine);
				}
				ChangeColorMenu (page);
				StartCoroutine (CR_ShowContainer (page));

				// This reads curPage before it is overwritten, so the old page's listener is the
				// one removed.
				RegisterSlotService (curPage, page);
				curPage = page;
		}

		/// <summary>
		/// isShowingContainer stays true until the delay after the last container, which blocks
		/// ChangePage for the whole sequence.
		/// </summary>
		IEnumerator CR_ShowContainer (GameButtonData.PageType page)
		{
				isShowingContainer = true;
				DestroyContanner ();
				LoadContanner (page);

				// The layout is forced here so the containers have their final positions before
				// moveItem copies them.
				Canvas.ForceUpdateCanvases ();
				foreach (var cCon in lstContanners) {
						cCon.SetActive (true);
						moveItem (cCon.transform);
						yield return new WaitForSeconds (timeSortPerItem);
				}
				isShowingContainer = false;
		}

		/// <summary>
		/// A clone is animated instead of the container, so the layout group keeps the real one in
		/// place. The clone ignores layout and starts 350 units right of the item's anchored x at
		/// the same world y. It tweens to the item over timeSortPerItem, then reveals the real item
		/// and destroys itself.
		/// </summary>
		private void moveItem (Transform item)
		{

				Transform copy = Instantiate (item);
				copy.SetParent (item.parent);
				copy.GetComponent<CanvasGroup> ().alpha = 1; 
    
				LayoutElement layout = copy.gameObject.AddComponent<LayoutElement> ();
    
				copy.position = item.position;
				copy.localScale = Vector3.one;
				copy.GetComponent<RectTransform> ().sizeDelta = item.GetComponent<RectTransform> ().sizeDelta; 
				copy.gameObject.GetComponent<LayoutElement> ().ignoreLayout = true;
				copy.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (item.GetComponent<RectTransform> ().anchoredPosition.x + 350, -item.GetComponent<RectTransform> ().anchoredPosition.y);
				// The world y is reset to the item's here, so only the x offset from the previous
				// line remains.
				copy.transform.position = new Vector3 (copy.transform.position.x, item.position.y, copy.transform.position.z);

				copy.DOMoveY (item.position.y, timeSortPerItem);
				copy.DOMoveX (item.position.x, timeSortPerItem).OnComplete (delegate() {
						item.GetComponent<CanvasGroup> ().alpha = 1;
						Destroy (copy.gameObject);
				});
		}

		/// <summary>
		/// The button for the shown page turns gold, and all others turn white.
		/// </summary>
		public void ChangeColorMenu (GameButtonData.PageType showpage)
		{
				foreach (MainPageButton item in pageButtons) {
						if (item.showPage == showpage) {
								item.ChangeColor (new Color32 (237, 177, 0, 255));			
						} else {
								item.ChangeColor (Color.white);
						}
				}
		}

		public void ChangePage (GameButtonData.PageType page)
		{
				if (isShowingContainer) {
						return;
				}
				if (page == curPage) {
						return; // dang o page hien tai . ko can load lai
				}
				ShowContaner (page);
		}

		/// <summary>
		/// Sorts ascending by showPage, then gameType, then order. Buttons equal on all three
		/// compare as 0, and List.Sort may leave them in any order.
		/// </summary>
		static int GameButtonOrder (GameButtonItem a, GameButtonItem b)
		{
    
				if (a.buttonData.showPage > b.buttonData.showPage) {
						return 1;
				}
				if (a.buttonData.showPage < b.buttonData.showPage) {
						return -1;
				}
				if (a.buttonData.gameType > b.buttonData.gameType) {
						return 1;
				}
				if (a.buttonData.gameType < b.buttonData.gameType) {
						return -1;
				}
				if (a.buttonData.order > b.buttonData.order) {
						return 1;
				}
				if (a.buttonData.order < b.buttonData.order) {
						return -1;
				}
				return 0;
		}

}
