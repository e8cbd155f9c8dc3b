/*
 * Runs the betting window of a two-sided dice mini game. Keypad input builds moneyBetting for the
 * open side, addMoneyToBeted sends it through UITaiXiuProcess, and countdowns and resetTX drive
 * each round. Awake creates a separate dice object with its own camera before OnEnable uses it. A
 * result flows from ThrowDiceFromResult through DiceMgr.ThrowDice to the TriggerShowResult
 * callback, while listResult holds the history that feeds the note strip and the neighbour
 * lookups. The shared flags canOpenBetTable, iscamDice3DShowing, waitShowResult and isMove control
 * which calls take effect.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;
using KBEngine;
using Lean;
using UnityEngine;
using UnityEngine.UI;

public class UITaiXiuManager : BSingleton<UITaiXiuManager> {
#region declare var
    /// <summary>
    /// Tells which side's input table is open. Empty means neither.
    /// </summary>
    public enum betCaseTaiXiu {
        empty = 0,
        tai = 1,
        xiu = 2
    }

    /// <summary>
    /// Index into the two-element team and bet arrays of TAIXIU_INFO: xiu is element 0 and tai is
    /// element 1.
    /// </summary>
    public enum TaiXiuInDex {
        xiu = 0,
        tai = 1
    }
    [SerializeField] GameObject Dice3DPrefab;
    [SerializeField] GameObject soiCauPrefab;
    [SerializeField] GameObject xephangPrefab;
    [SerializeField] GameObject huongDanPrefab;
    [SerializeField] GameObject infoPrefab;
    [SerializeField] GameObject chitietPhien;
    [SerializeField] Text textWin;
    [HideInInspector] public Camera camDice3D;
    [HideInInspector] public Transform transDiceDrag;
    /// <summary>
    /// The drag child's starting world position, restored each time the window is enabled.
    /// </summary>
    private Vector3 defaultPos;
    /// <summary>
    /// Whether the dice camera should render. Update uses it to turn the camera on or off by window
    /// order.
    /// </summary>
    private bool iscamDice3DShowing = false;
    
    private MiniGameDrag dragObj;

    private Vector3 delta3D;
    private Vector3 prePosition3D;
    
    [SerializeField] Transform anchorTaiXiu;
    private betCaseTaiXiu currentCase = betCaseTaiXiu.empty;

    public GameObject betTable;

    #region for tai
    public Text txtTaiCCU;
    public Text txtTaiTotalBeted;
    public Text txtTaiBeted;
    public Text txtTaiBetInput;
    #endregion

    #region for xiu
    public Text txtXiuCCU;
    public Text txtXiuTotalBeted;
    public Text txtXiuBeted;
    public Text txtXiuBetInput;
    #endregion

    /// <summary>
    /// The amount typed into the open table. It is cleared when a table opens or closes and after
    /// each submission.
    /// </summary>
    private long moneyBetting;
    /// <summary>
    /// Running total sent this round, reset by resetTX.
    /// </summary>
    private long moneyBeted;

    public Text timerTextScoring;
    
    GameObject Dice3D;

    public Text timerTextBetting;
    public Text timerTextBetting_Status;

    /// <summary>
    /// Sum of the three dice. Values of 11 and up count as tai in ShowWinEffect.
    /// </summary>
    int result;
    

    [Header("Show Result")]
    [SerializeField] GameObject taiTransform;
    [SerializeField] GameObject xiuTransform;
    //check flow ket qua
    private bool waitShowResult = false;
#region list data
    public List<TaiXiuHistory> listResult = new List<TaiXiuHistory>();

    public List<NoteLuotUIView> lstNotes = new List<NoteLuotUIView>();
#endregion


#endregion
    protected override void Awake()
    {
        base.Awake();
        InitDice3D();
    }

    /// <summary>
    /// The dice object is placed at the origin, rotated 90° on x, and parented to this window's
    /// parent as a sibling. Its first child is the part that follows the window.
    /// </summary>
    private void InitDice3D()
    {
        Dice3D = Instantiate(Dice3DPrefab, Vector3.zero, Quaternion.Euler(new Vector3(90f,0f,0f)));
        Dice3D.transform.SetParent(this.transform.parent);
        
        camDice3D = Dice3D.GetComponent<Camera>();
        transDiceDrag = Dice3D.transform.GetChild(0);
        defaultPos = transDiceDrag.position;
    }

    public void CloseMiniGame()
    {
        MiniGameMgr.Instance.CloseMiniGame(gameObject.name);
    }

    public void SetPlayXu()
    {
        UITaiXiuProcess.Instance.SetMoneyType(CARDDEF.MONEY.Gold_Xu_Bac);
        SetColor();
    }

    public void SetPlayRuby()
    {
        UITaiXiuProcess.Instance.SetMoneyType(CARDDEF.MONEY.Cash_Ruby);
        SetColor();
    }

    /// <summary>
    /// Totals are yellow for Gold_Xu_Bac and red for any other money type.
    /// </summary>
    void SetColor()
    {
        if(UITaiXiuProcess.Instance.curMoneyType == CARDDEF.MONEY.Gold_Xu_Bac)
        {
            txtTaiTotalBeted.color = Color.yellow;
            txtXiuTotalBeted.color = Color.yellow;
        }
        else
        {
            txtTaiTotalBeted.color = Color.red;  
            txtXiuTotalBeted.color = Color.red;  
        }
    }


    public void OnPressOpenSoiCau()
    {
        OpenPrefab(soiCauPrefab);
        SoicauMgr.Instance.updateGrid();
    }

    public void OnPressOpenXephang()
    {
        OpenPrefab(xephangPrefab);
    }

    public void OnPressOpenHDSD()
    {
        OpenPrefab(huongDanPrefab);
    }

    public void OnPressOpenInfo()
    {
        OpenPrefab(infoPrefab);
    }

    public void OpenChiTietPhien(long matchID)
    {
        OpenPrefab(chitietPhien);
        ChiTietPhienMgr.Instance.GetDetail(matchID);
    }


    /// <summary>
    /// Does nothing if the prefab or the popup canvas is missing. Otherwise the pooled instance is
    /// stretched to fill the canvas (anchors 0..1, zero offsets), its local scale and position are
    /// reset after parenting, and it is made the last sibling so it draws on top.
    /// </summary>
    void OpenPrefab(GameObject prefab)
    {
        Transform parent = UIManager.Instance.GetCanvas(UIManager.UIModuleType.Popup);
        if(prefab != null && parent != null)
        {
            var instance = LeanPool.Spawn(prefab);
            instance.transform.SetParent(parent);

            RectTransform rect = instance.GetComponent<RectTransform>();
            rect.anchorMax = new Vector2(1f, 1f);
            rect.anchorMin = new Vector2(0f, 0f);
            rect.offsetMax = Vector2.zero;
            rect.offsetMin = Vector2.zero;

            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;

            instance.transform.SetAsLastSibling();
            instance.SetActive(true);
        }
    }
#region common func
    /// <summary>
    /// Awake has already run by now, so transDiceDrag and camDice3D exist for the reset.
    /// </summary>
    void OnEnable()
    {
        SetColor();

        transDiceDrag.position = defaultPos;

        resetTX();
    }

    /// <summary>
    /// The dice object is a sibling rather than a child, so disabling this window wouldn't hide it.
    /// Its camera is switched off explicitly here.
    /// </summary>
    public void OnDisable() 
    {
        if(Dice3D != null)
        {
            camDice3D.enabled = false;
        } 

        iscamDice3DShowing = false;   
    }

    void Start()
    {
        if(dragObj == null)
        {
            dragObj = this.gameObject.GetComponent<MiniGameDrag>();
        }

        resetTX();

        // Each popup is spawned and then closed straight away, so none is visible at start.
        OnPressOpenSoiCau();
        SoicauMgr.Instance.CloseSoiCau();

        OpenPrefab(chitietPhien);
        ChiTietPhienMgr.Instance.ClosePopup();
    }

    /// <summary>
    /// The dice camera renders only while dice are showing and this window's sibling index equals
    /// MiniGameMgr's last index, meaning it is in front. Behind another mini game the camera is
    /// turned off.
    /// </summary>
    void Update()
    {   
        if(this.transform.GetSiblingIndex() < MiniGameMgr.Instance.LastSiblingIndex && iscamDice3DShowing)
        {
            camDice3D.enabled = false;
        }
        else if(this.transform.GetSiblingIndex() == MiniGameMgr.Instance.LastSiblingIndex && iscamDice3DShowing)
        {
            camDice3D.enabled = true;
        }

        onDragDice3D();
    }
    /// <summary>
    /// While the window is moving, the anchor's screen point from the main camera is converted into
    /// the dice camera's world space, with the drag child's local z as depth, so the dice follow
    /// the UI. isMove starts true, so this runs every frame until a ChatOnOff tween finishes.
    /// </summary>
    public void onDragDice3D()
    {
        if(isMove || dragObj != null && dragObj.isDragging)
        {
            Vector3 screenPos = Camera.main.WorldToScreenPoint(anchorTaiXiu.position);
            transDiceDrag.position = camDice3D.ScreenToWorldPoint (new Vector3(screenPos.x, screenPos.y, transDiceDrag.localPosition.z));
        }
    }
#endregion

#region betting managerment
    public void openBetTai()
    {
        openBetTable(betCaseTaiXiu.tai);
    }

    public void openBetXiu()
    {
        openBetTable(betCaseTaiXiu.xiu);
    }

    /// <summary>
    /// When currentCase is empty, this falls through to the xiu table.
    /// </summary>
    public void changeInputTable()
    {
        if(currentCase == betCaseTaiXiu.tai)
        {
            openBetTable(betCaseTaiXiu.tai);
        } 
        else
        {
            openBetTable(betCaseTaiXiu.xiu);
        }
    }

    bool canOpenBetTable = true;

    /// <summary>
    /// Blocked while canOpenBetTable is false, which is set by countDownScore and SetOpenTable and
    /// cleared again by resetTX. The chosen side's input is cleared and the other side shows "0".
    /// </summary>
    void openBetTable(betCaseTaiXiu betCase)
    {
        if(!canOpenBetTable)
            return;
        currentCase = betCase;
        switch(betCase)
        {
            case betCaseTaiXiu.tai:
            if(currentCase == betCaseTaiXiu.tai)
            {
                moneyBetting = 0;
                txtTaiBetInput.text = string.Empty;
                txtXiuBetInput.text = "0";
            }
            else
            {
                return;
            }
            break;

            case betCaseTaiXiu.xiu:
            if(currentCase == betCaseTaiXiu.xiu)
            {
                moneyBetting = 0;
                txtTaiBetInput.text = "0";
                txtXiuBetInput.text = string.Empty;
            }
            else
            {
                return;
            }
            break;
        }
        
        betTable.SetActive(true);
    }

    public void closeTable()
    {
        moneyBetting = 0;

        txtTaiBetInput.text = "0";
        txtXiuBetInput.text = "0";
        
        betTable.SetActive(false);
    }

    /// <summary>
    /// Fills player counts and totals from the arrays by TaiXiuInDex and hides the dice view.
    /// </summary>
    public void UpdateTX(TAIXIU_INFO info)
    {
        result = 0;

        camDice3D.enabled = false;
        iscamDice3DShowing = false;

        txtXiuCCU.text = info.team[(int)TaiXiuInDex.xiu].ToString();
        txtXiuTotalBeted.text = Utilities.formatMoney(info.bet[(int)TaiXiuInDex.xiu]);

        txtTaiCCU.text = info.team[(int)TaiXiuInDex.tai].ToString();
        txtTaiTotalBeted.text = Utilities.formatMoney(info.bet[(int)TaiXiuInDex.tai]);
    }

    public void OnGetTXBetInfo(long low_team, long hi_team)
    {
        txtXiuBeted.text = Utilities.formatMoney(low_team);
        txtTaiBeted.text = Utilities.formatMoney(hi_team);
        KBEngine.Event.fireOut(KBEngine.EventName.UI.UIUpdate.UpdateMoney);
    }

    /// <summary>
    /// Appends a digit: 12 followed by 5 gives 125. With no side open the value still changes, but
    /// nothing is displayed.
    /// </summary>
    public void addMoneyToBetting1(int money)
    {
        moneyBetting = moneyBetting*10+money;

        switch (currentCase)
        {
            case betCaseTaiXiu.tai:
                txtTaiBetInput.text = Utilities.formatMoney(moneyBetting);
                break;
            case betCaseTaiXiu.xiu:
                txtXiuBetInput.text = Utilities.formatMoney(moneyBetting);
                break;
        }
    }

    /// <summary>
    /// Appends three zeros: 125 becomes 125000.
    /// </summary>
    public void multiplyBy1k()
    {
        moneyBetting = moneyBetting*1000;

        switch (currentCase)
        {
            case betCaseTaiXiu.tai:
                txtTaiBetInput.text = Utilities.formatMoney(moneyBetting);
                break;
            case betCaseTaiXiu.xiu:
                txtXiuBetInput.text = Utilities.formatMoney(moneyBetting);
                break;
        }       
    }

    /// <summary>
    /// Integer division drops the last digit: 125 becomes 12, and 0 stays 0.
    /// </summary>
    public void subMoneyFromBetting()
    {
        moneyBetting = moneyBetting/10;

        switch (currentCase)
        {
            case betCaseTaiXiu.tai:
                txtTaiBetInput.text = Utilities.formatMoney(moneyBetting);
                break;
            case betCaseTaiXiu.xiu:
                txtXiuBetInput.text = Utilities.formatMoney(moneyBetting);
                break;
        }
    }

    /// <summary>
    /// Adds a chip amount: 125 plus 500 gives 625.
    /// </summary>
    public void addMoneyToBetting2(int money)
    {
        moneyBetting += money;

        switch (currentCase)
        {
            case betCaseTaiXiu.tai:
                txtTaiBetInput.text = Utilities.formatMoney(moneyBetting);
                break;
            case betCaseTaiXiu.xiu:
                txtXiuBetInput.text = Utilities.formatMoney(moneyBetting);
                break;
        }
    }

    /// <summary>
    /// Sends the typed amount to the chosen side.
    /// </summary>
    public void addMoneyToBeted()
    {
        // With no side chosen nothing is sent, but the typed amount is still discarded and the
        // table is closed.
        switch (currentCase)
        {
            case betCaseTaiXiu.tai:
                moneyBeted += moneyBetting;
                txtTaiBetInput.text = "0";
                UITaiXiuProcess.Instance.DatTai(moneyBetting);
                break;
            case betCaseTaiXiu.xiu:
                moneyBeted += moneyBetting;
                txtXiuBetInput.text = "0";
                UITaiXiuProcess.Instance.DatXiu(moneyBetting);
                break;
        }

        moneyBetting = 0;
        betTable.SetActive(false);
    }

    /// <summary>
    /// Returns the window to its between-rounds state. Bets, inputs, result and dice view are
    /// cleared, timers and win marks are hidden, and the bet table is unlocked again.
    /// </summary>
    public void resetTX()
    {
        result = 0;

        camDice3D.enabled = false;
        iscamDice3DShowing = false;

        moneyBeted = 0;
        moneyBetting = 0;

        txtTaiCCU.text = "0";

        txtTaiBeted.text = "0";
        txtTaiTotalBeted.text = "0";
        txtTaiBetInput.text = "0";


        txtXiuCCU.text = "0";

        txtXiuBeted.text = "0";
        txtXiuBetInput.text = "0";
        txtXiuTotalBeted.text = "0";


        betTable.SetActive(false);

        currentCase = betCaseTaiXiu.empty;

        timerTextBetting.gameObject.SetActive(false);
        taiTransform.SetActive(false);
        xiuTransform.SetActive(false);
        timerTextBetting_Status.gameObject.SetActive(false);
        timerTextScoring.transform.parent.gameObject.SetActive(false);

        canOpenBetTable = true;
        KBEngine.Event.fireOut(KBEngine.EventName.UI.UIUpdate.UpdateMoney);
        if(textWin != null) {
            textWin.text = string.Empty;
        }
    }

   /// <summary>
   /// If dice from the last round are still on screen, the round is reset first. StopAllCoroutines
   /// ends any running countdown, including the scoring one, so only one timer ticks.
   /// </summary>
   public void countDownBetting(float time)
   {
    
        if(camDice3D.enabled)
        {
            resetTX();
        }
        
       timerTextBetting.gameObject.SetActive(true);
       StopAllCoroutines();
       this.StartCoroutine(countDownEnum(time ,timerTextBetting));
   }

   public void DisableEffectTaixiu()
   {
       taiTransform.SetActive(false);
       xiuTransform.SetActive(false);
   }
   public void countDownBetting_Status(string status)
   {
       timerTextBetting_Status.gameObject.SetActive(true);
       timerTextBetting_Status.text = status;
   }

   public void SetOpenTable(bool isOpen) {
       canOpenBetTable = isOpen;
   }
   /// <summary>
   /// Locks the bet table for the scoring phase. The coroutine is started only while the object is
   /// active, because Unity cannot start a coroutine on an inactive object.
   /// </summary>
   public void countDownScore(float time)
   {
        this.canOpenBetTable = false;
        if(!timerTextScoring.transform.parent.gameObject.activeSelf)
            timerTextScoring.transform.parent.gameObject.SetActive(true);
        StopAllCoroutines();
        if(gameObject.activeSelf)
            this.StartCoroutine(countDownEnum(time ,timerTextScoring));
   }

   /// <summary>
   /// Counts down once per second, padding single digits: 12 shows as "00:12" and 5 as "00:05". The
   /// last value shown is 1.
   /// </summary>
   IEnumerator countDownEnum(float time, Text counterText)
   {
       while(time>0)
       {
           counterText.text = time>9? "00:" + time: "00:0" + time;
           time--;
           yield return new WaitForSeconds (1);
       }
   }
#endregion
    /// <summary>
    /// Returns at once if the window is hidden. The score is the dice sum, for example 3+4+5=12. If
    /// the trend panel is active, only its grid is refreshed and no throw is animated. In that case
    /// TriggerShowResult is not called and waitShowResult stays true.
    /// </summary>
    public void ThrowDiceFromResult(long matchId, List<byte> diceArr)
    {
        if(!this.gameObject.activeSelf)
            return;
        if(ChiTietPhienMgr.Instance != null)
            ChiTietPhienMgr.Instance.ClosePopup();
        if(SoicauMgr.Instance != null)
            SoicauMgr.Instance.CloseSoiCau();
        UIManager.Instance.CloseMiniPage("PopupPage");
        waitShowResult = true;
        timerTextBetting.gameObject.SetActive(false);
        timerTextBetting_Status.gameObject.SetActive(false);
        result = diceArr[0] + diceArr[1] + diceArr[2];
        listResult.Add(new TaiXiuHistory(matchId, diceArr));
        if(SoicauMgr.Instance.isActiveAndEnabled) {
            SoicauMgr.Instance.updateGrid();
        }
        else {
            this.transform.SetAsLastSibling();
            camDice3D.enabled = true;
            iscamDice3DShowing = true;
            // TriggerShowResult runs as the callback once the throw animation ends.
            DiceMgr.Instance.ThrowDice(new int[]{Convert.ToInt32(diceArr[0]), Convert.ToInt32(diceArr[1]), Convert.ToInt32(diceArr[2])}, TriggerShowResult);
        }
        
    }

    /// <summary>
    /// Only when the dice view is off, this shows the newest history entry without animation. It
    /// uses the stored score rather than the current result.
    /// </summary>
    public void ShowDiceFromResult()
    {
        if(!camDice3D.enabled)
        {
            if(listResult.Count == 0) {
                return;
            }
            DiceMgr.Instance.SetDiceResultWithoutThrow(new int[]{listResult[listResult.Count - 1].dice1, listResult[listResult.Count - 1].dice2, listResult[listResult.Count - 1].dice3});
            camDice3D.enabled = true;
            iscamDice3DShowing = true;
            result = listResult[listResult.Count - 1].score;
            ShowWinEffect(result);
            timerTextScoring.text = result.ToString();
            UpdateNoteList();
        }                                 
    }

    /// <summary>
    /// waitShowResult makes this act once per throw, even if the callback fires again.
    /// </summary>
    public void TriggerShowResult() 
    {
        if(waitShowResult)
        {
            countDownBetting_Status(GameData.LanguageData.GetContent(122));
            timerTextScoring.transform.parent.gameObject.SetActive(true);
            ShowWinEffect(result);
            timerTextScoring.text = result.ToString();
            UpdateNoteList();
            waitShowResult = false;
        }
        
    }

    /// <summary>
    /// The caller's list becomes the history itself and is sorted in place by OrderByTime.
    /// </summary>
    public void AddResut(List<TaiXiuHistory> lstInfo)
    {
        listResult = lstInfo;
        listResult.Sort(TaiXiuHistory.OrderByTime);
        if(SoicauMgr.Instance.isActiveAndEnabled)
            SoicauMgr.Instance.updateGrid();

        UpdateNoteList();
    }

    /// <summary>
    /// The last usable slot is kept for the current-round marker, so at most Count−1 of the newest
    /// results are shown. With 5 slots and 10 results, startIndex is 6, results 6 to 9 fill slots 0
    /// to 3, and slot 4 is current. With 2 results, slots 0 and 1 are filled, slot 2 is current and
    /// slots 3 and 4 are hidden.
    /// </summary>
    public void UpdateNoteList()
    {
        int lstLength = lstNotes.Count;
        int startIndex = 0;
        if(listResult.Count >= lstLength) {
            startIndex = listResult.Count - lstLength + 1;
        }
        int index = 0;
        for(int i = startIndex; i < listResult.Count; i++) {
            var item = listResult[i];
            if(index < lstLength - 1) {
                if(item.isTai) {
                    lstNotes[index].SetTai();
                }
                else {
                    lstNotes[index].SetXiu();
                }
                // The match id is copied to a local so each listener opens its own match.
                long matchID = item.matchID;
                lstNotes[index].AddListener(() => {
                    OpenChiTietPhien(matchID);
                });
                index++;
            }
            
        }
        lstNotes[index].SetCurrent();
        for(int i = index + 1; i < lstLength; i++) {
            lstNotes[i].SetActive(false);
        }
    }

    /// <summary>
    /// Returns the id of the neighbouring entry in listResult. It returns 0 if the id is not found
    /// or has no neighbour in that direction. For example, with ids 7, 8, 9, asking for 8 gives 9
    /// with isNext, or 7 without it.
    /// </summary>
    public long GetMatchId(long matchId, bool isNext = true) {
        for(int i = 0; i < listResult.Count; i++) {
            if(listResult[i].matchID == matchId) {
                if(isNext && i < listResult.Count - 1) {
                    return listResult[i+1].matchID;
                }
                else if(!isNext && i > 0) {
                    return listResult[i-1].matchID;
                }
            }
        }
        return 0;
    }

    public void ShowWinEffect(int result)
    {
        // A sum of 12 shows tai and a sum of 10 shows xiu.
        taiTransform.SetActive(result>=11);
        xiuTransform.SetActive(result<11);
    }

    bool isMove = true;

    public void UpdateMatchInfo(long matchId, TaiXiuMatchInfo info)
    {
        ChiTietPhienMgr.Instance.UpdateMatchInfo(matchId, info);
    }

    public void UpdateChiTietPhien(List<TaiXiuMatchDetail> lstLow, List<TaiXiuMatchDetail> lstHi, int page, int maxPage)
    {
        ChiTietPhienMgr.Instance.UpdateData(lstLow, lstHi, page, maxPage);
    }

    /// <summary>
    /// The text jumps to y −190, rises to −90 over 3 s and then hides. Gains get a "+" and are
    /// green, and zero is also green. Losses are red.
    /// </summary>
    public void SetMoneyWin(int winMoney, byte unit)
    {
        if(textWin != null)
        {
            textWin.transform.DOLocalMoveY(-190, 0).OnComplete(() => {
                textWin.gameObject.SetActive(true);
            });

            if(winMoney > 0) {
                textWin.text = "+" + Utilities.formatMoney_default(winMoney);
            }
            else {
                textWin.text = Utilities.formatMoney_default(winMoney);
            }
            
            textWin.color = winMoney < 0? Color.red : Color.green;
            textWin.transform.DOLocalMoveY(-90, 3).OnComplete(() => {
                textWin.gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Slides the window 2.5 world units right when chat is on and left when it is off, over 0.2 s.
    /// isMove stays true until the slide ends, so the dice keep up.
    /// </summary>
    public void ChatOnOff(bool isOn)
    {
        isMove = true;
        var rect = this.gameObject.GetComponent<RectTransform>();
        float moveValue = isOn?2.5f:-2.5f;
        moveValue = this.transform.position.x + moveValue;
        this.transform.DOMoveX(moveValue, 0.2f).OnComplete(()=> {
            isMove = false;
        });
    }

    
}
