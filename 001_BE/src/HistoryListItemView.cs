/*
 * Shows one transaction history row from a HISTORY_DATA record, choosing the currency icon from
 * the history type and offering an info button for rows that carry extra data.
 */
using UnityEngine;
using UnityEngine.UI;

public class HistoryListItemView : MonoBehaviour {
	public Text magdText;//Mã GD
	public Text thoigianText;//Thời gian
	public Text dichvuText;//Dich vu
	public Text phatsinhText;//Phat sinh
	public Text soduText;//So du
	public Text motaText;//MOTA
	public Image iconBac;
	public Image iconRuby;
	public Button btnInfo;

	private KBEngine.HISTORY_DATA mdata;
	void Awake()
	{
		// The info button starts hidden and is shown only by SetData, for rows with extra data.
		btnInfo.gameObject.SetActive(false);
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnEnable()
	{		
	}

	void OnDisable()
	{
		
	}
	
	public void SetData(KBEngine.HISTORY_DATA data, HistoryMgr.Htype hType)
	{
		mdata = data;
		magdText.text = data.transIDShow;
		thoigianText.text = data.historyTime;
		string serviceName = GameData.GameInfos.ServiceName(data.serviceID);
		// A service id with no name falls back to language entry 2218.
		if(string.IsNullOrEmpty(serviceName))
		{
			serviceName = GameData.LanguageData.GetContent(2218);//hoan tra
		}
		dichvuText.text = serviceName;
		phatsinhText.text = Utilities.formatMoney(data.transMoney);
		soduText.text = Utilities.formatMoney(data.money);
		motaText.text = data.desc;
		// The three cash history types show the ruby icon; every other type shows the bac icon.
		if(hType == HistoryMgr.Htype.PayCash || hType == HistoryMgr.Htype.PlayCash || hType == HistoryMgr.Htype.TopupCash)
		{
			iconRuby.gameObject.SetActive(true);
			iconBac.gameObject.SetActive(false);
		}
		else
		{
			iconRuby.gameObject.SetActive(false);
			iconBac.gameObject.SetActive(true);
		}

		btnInfo.gameObject.SetActive(data.extra_data_type > 0 && !string.IsNullOrEmpty(data.extra_data));
	}

	public void SetActive(bool active)
	{
		this.transform.gameObject.SetActive(active);
	}

	/// <summary>
	/// Only extra_data_type 1 opens the card view; other types with data show the button, but
	/// clicking it does nothing here.
	/// </summary>
	public void OnInfoClick()
	{
		if (mdata.extra_data_type == 1 && !string.IsNullOrEmpty(mdata.extra_data))
		{
			ViewCardUI.ShowCard(mdata.extra_data);
		}
	}
}
