/*
 * Runs a client slot machine screen: it picks a bet service for a money type, enters and leaves
 * that server service, sends spins and turns the replies into reels, win counters and mode
 * changes. SetSlotData loads the machine and picks a first service; OnEnterService then enables
 * the buttons and asks for the saved bag state. A spin press starts the local reels, the request
 * follows 2 s later, SSSpinResp stores serverResult and the won items, and OnSpinEnd shows the
 * win. OnSplashEnd or CloseBonus then call ProcessNextRound, which uses the spin state and the
 * item bag to switch between normal, free, extra and minigame rounds. serviceId, SlotServiceIdx,
 * moneyType, serverResult, itemBags, currentSpinType, AutoPlayTemp and the TimeOverId watchdog are
 * shared by all of these paths.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameData;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using KBEngine;
using Event = KBEngine.Event;
using Logger = Utils.Logger;
#endregion

namespace BE
{
  public abstract class SlotGameMgr : MonoBehaviour
  {
    /// <summary>
    /// Class game
    /// </summary>
    public SlotGame Slot;

    /// <summary>
    /// Minimum seconds between two spins. GetInterval adds 2 while auto-spin is on, and the spin
    /// watchdog waits NextRoundTime + 4 seconds, so with 6 these are 8 s and 10 s.
    /// </summary>
    public int NextRoundTime = 6;
    /// <summary>
    /// Animated number displays ticked every frame in Update. Win, WinEffectText and
    /// BigWinEffectText are always built in Start; BalanceMoney and JackPot are built only when
    /// their text fields are assigned, so they can stay null.
    /// </summary>
    protected BENumber Win, WinEffectText, BigWinEffectText, BalanceMoney, JackPot;
    public int uiState;


    public GameObject ShowBonusGame;
    public GameObject ShowFree;
    public Text FreeText;
    public Text TichluyText;
    public UISGOption uISGOption;
    public UIBonusGame uIBonusgame;
    public UIFreeSpin uIFreeSpin;
    public UISGPayTable uISGPayTable;
    public UISGShop uISGShop;
    public UISGSplash uISGSplash;
    public UIHistory HisMgr;

    public BEObjectPool ObjectPool;
    public LogCSV logcsv;

    public TLMN_SwipeFinger swipefinger;

    public Text textLine, textBet, textTotalBet, textTotalWin, textWin, textWinExtra, textBigWin, textGold, textInfo, textJackPot, textPhienNumber;
    public Button btnSpin;
    public Toggle toggleAutoSpin;
    public Toggle toggleAutoSpinFree;
    public Toggle toggleMusic;
    public GameObject Common;
    public GameObject iconbac;
    public GameObject iconruby;
    public GameObject Textchoibac;
    public GameObject Textchoiruby;
    public GameObject BangCuoc;
    public Action onPressSpin;
    public Text txtavatarName;
    public Button btnchoibac;
    public GameObject btnchoncuoc;
    public Transform choncuoc;
    public Image IconBac;
    public Image IconRuby;
    [SerializeField] private Transform HugeEffect;
    [SerializeField] private Transform NormalEffect;
    [SerializeField] private Transform JackpotEffect;
    [SerializeField] private Transform EffectMiniSlot;
    [SerializeField] private Transform NormalEffect_MiniSlot;

    /// <summary>
    /// Time of the last spin press that passed the busy and interval checks; isNextTimeRound
    /// measures from here.
    /// </summary>
    private DateTime startSpin;

    /// <summary>
    /// TimerHeap id of the running spin watchdog, where 0 means none. Every path that deletes the
    /// timer also resets this to 0, so the &gt; 0 checks stay valid.
    /// </summary>
    private uint TimeOverId = 0;

    /// <summary>
    /// Set when the player confirms leaving while the reels still turn; OnSplashEnd then replays
    /// MessageQuitResult(0) to finish the exit.
    /// </summary>
    bool WaitForQuit = false;

    /// <summary>
    /// Alternates between 0 and 1 in OnButtonChoiBac to pick which money type the next press
    /// selects.
    /// </summary>
    int click = 0;
    int sid1;
    /// <summary>
    /// Running sum of extra-round wins (moneyWin[1]) shown in textWinExtra. It goes back to 0 when
    /// an extra round returns to normal play.
    /// </summary>
    int money_save = 0;
    #region Values
    [HideInInspector]
    public bool isWaittingResponse = false;

    [HideInInspector]
    public int SlotIdx = 0;

    [HideInInspector]
    public int SlotServiceIdx = -1;
    
    /// <summary>
    /// Server id of the entered service, where 0 means none. EnterService, LeaveService, SSSpin and
    /// ProcessNextRound all skip their work while it is 0.
    /// </summary>
    protected UInt16 serviceId = 0;

    [HideInInspector]
    public GameData.Slot.Machine myMachine = null;//Data game vd: Game Anh em Số, Đại Tài Phú,...
    [HideInInspector]
    public GameData.Slot.Machine extraMachine = null;

    [HideInInspector]
    public ServerResult serverResult = null;

    /// <summary>
    /// Selected currency. It filters slotServices for the bet buttons and picks cash or gold in
    /// getMoney; only SetMoneyType changes it, and only when a matching service exists.
    /// </summary>
    protected CARDDEF.MONEY moneyType;

    [HideInInspector]
    public int currentItemId = 0;

    [HideInInspector]
    public GameData.Slot.SpinData curSpinData = null;//Dùng để chek số dòng thắng,.....

    public CARDDEF.SPIN.TYPE currentSpinType = CARDDEF.SPIN.TYPE.NORMAL;//Kiếm tra kiểu truyền vào (thường, bonus, extram freee)

    /// <summary>
    /// Item id to held count. SSOpenUIResp clears and refills it, SSSpinResp adds to it, and
    /// ProcessNextRound takes one item each time it opens an item round.
    /// </summary>
    private Dictionary<int, int> itemBags = new Dictionary<int, int>();

    [HideInInspector]
    public SLOT_BAGDATA slotBag = null;//Dùng để chek số dòng thắng,.....

    /// <summary>
    /// Auto-spin setting remembered across mode changes and app pauses, then written back into
    /// toggleAutoSpin when normal or extra play resumes.
    /// </summary>
    bool AutoPlayTemp = false;
    long preMoney = 0;
    /// <summary>
    /// Sum of moneyWin[0] over every spin reply; OnSpinEnd writes it into textPhienNumber.
    /// </summary>
    long winMoney = 0;      
    #endregion

    #region Unity callback
    
    /// <summary>
    /// When false, BackToMenu closes through MiniGameMgr without a confirm popup, and
    /// OnMiniGameClose is neither registered nor deregistered.
    /// </summary>
    protected bool isScense = true;//Kiểm tra xem là số hay minigame
    /// <summary>
    /// Gives every assigned sub-panel a back reference to this manager, then finds or adds an
    /// object pool. Slot has no null check and must be assigned in the scene.
    /// </summary>
    protected virtual void Awake()
    {
      if (uISGOption != null)
      {
        uISGOption.slotMgr = this;
      }
      if (uIBonusgame != null)
      {
        uIBonusgame.slotMgr = this;
      }
      if (uIFreeSpin != null)
      {
        uIFreeSpin.slotMgr = this;
      }
      if (uISGOption != null)
      {
        uISGOption.slotMgr = this;
      }
      if (uISGPayTable != null)
      {
        uISGPayTable.slotMgr = this;
      }
      if (uISGShop != null)
      {
        uISGShop.slotMgr = this;
      }
      if (uISGSplash != null)
      {
        uISGSplash.slotMgr = this;
      }
      if (HisMgr != null)
      {
        HisMgr.slotMgr = this;
      }
      if (ObjectPool == null)
      {
        ObjectPool = FindObjectOfType(typeof(BEObjectPool)) as BEObjectPool;
        if (ObjectPool == null)
        {
          ObjectPool = gameObject.AddComponent<BEObjectPool>();
        }
      }
      Slot.slotMgr = this;
    }

    /// <summary>
    /// Builds the number displays before OnStart runs, so subclass overrides can already use Win
    /// and the other counters.
    /// </summary>
    void Start()
    {
      isScense = true;

      textInfo.text = string.Empty;
      if(txtavatarName!=null)
        txtavatarName.text = ClientApp.thePlayer.name;
      if (textGold != null)
      {
        BalanceMoney = new BENumber(BENumber.IncType.VALUE, "#,##0", 0.0d, 10000000000.0d, 0.0d);
        BalanceMoney.AddUIText(textGold);
      }
      if (textJackPot != null)
      {
        JackPot = new BENumber(BENumber.IncType.VALUE, "##,#0", 0.0d, 10000000000.0d, 0.0d);
        JackPot.AddUIText(textJackPot);
      }
      if (textWinExtra != null) {
        textWinExtra.gameObject.SetActive(false);
      }

      DisableEffect();
      DisableEffect_minislot();

      Win = new BENumber(BENumber.IncType.VALUE, "#,##0", 0.0d, 10000000000.0d, 0.0d);
      WinEffectText = new BENumber(BENumber.IncType.VALUE, "#,##0", 0.0d, 10000000000.0d, 0.0d);
      BigWinEffectText = new BENumber(BENumber.IncType.VALUE, "#,##0", 0.0d, 10000000000.0d, 0.0d);
      Win.AddUIText(textTotalWin);

      // With NextRoundTime under 30, this makes the first spin press pass the interval check at
      // once.
      startSpin = DateTime.Now.AddSeconds(-30);//phòng trường hợp ngâm doạng chust tắt mợ app xóa cache rồi vào lại.
      OnStart();
      if (BangCuoc != null)
      {
        BangCuoc.SetActive(false);
      }
    }

    /// <summary>
    /// Hides the three main win overlays; any of them may be unassigned.
    /// </summary>
    public void DisableEffect()
    {
      if (NormalEffect != null)
      {
        NormalEffect.gameObject.SetActive(false);
      }
      if (HugeEffect != null)
      {
        HugeEffect.gameObject.SetActive(false);
      }
      if (JackpotEffect != null)
      {
        JackpotEffect.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Hides the mini-slot overlays that OnButtonSpin and ShowWinEffect turn on.
    /// </summary>
    public void DisableEffect_minislot()
    {
      if (NormalEffect_MiniSlot != null) {
        NormalEffect_MiniSlot.gameObject.SetActive(false);
      }
      if (EffectMiniSlot != null) {
        EffectMiniSlot.gameObject.SetActive(false);
      }
    }
    
    /// <summary>
    /// Hook for subclasses, called at the end of Start after the counters exist.
    /// </summary>
    public virtual void OnStart()
    {
    }

    /// <summary>
    /// Ticks the counters, then starts spins from a swipe or from auto-play; because both paths go
    /// through OnButtonSpin, they keep the same busy and interval rules.
    /// </summary>
    void Update()
    {
      if (Win != null) Win.Update();
      if (WinEffectText != null) WinEffectText.Update();
      if (BigWinEffectText != null) BigWinEffectText.Update();
      if (BalanceMoney != null) BalanceMoney.Update();
      if (JackPot != null) JackPot.Update();  

      #region Swipe
      if (!Slot.InSpin && swipefinger && swipefinger.SwipeDown)
      {
        OnButtonSpin();      
      }
      if (currentSpinType == CARDDEF.SPIN.TYPE.NORMAL) {
       
      }
      // During an extra round this runs every frame, so the money button stays disabled and the
      // auto-spin toggle is set back to AutoPlayTemp each frame.
      if (currentSpinType == CARDDEF.SPIN.TYPE.EXTRA) {
        ButtonEnable_Extra(false);
      }
      
      // Auto-play runs while either auto toggle is on or the game is in free spins. Slot.Spinable
      // and the interval check make sure at most one spin starts per interval.
      if (toggleAutoSpin.isOn || (toggleAutoSpinFree != null && toggleAutoSpinFree.isOn || Slot.gameResult.InFreeSpin()))
      {
        if (Slot.Spinable() == true && isNextTimeRound() == true)
        {
          OnButtonSpin();
        }
      }
      #endregion

      OnUpdate();
    }

    /// <summary>
    /// True once the time since the last press reaches GetInterval, for example 6 s for a manual
    /// spin and 8 s under auto-spin when NextRoundTime is 6.
    /// </summary>
    bool isNextTimeRound()
    {
      return GetTimeSpin() >= GetInterval();
    }

    double GetTimeSpin()
    {
      return (DateTime.Now - startSpin).TotalSeconds;
    }

    public virtual void OnUpdate()
    {      
    }

    /// <summary>
    /// Popup callback, where 0 confirms leaving. During a spin the exit is deferred through
    /// WaitForQuit and auto-spin is stopped; otherwise it leaves the service first, because
    /// LeaveService needs serviceId and SlotServiceIdx still set, then clears them and loads the
    /// main menu.
    /// </summary>
    public virtual void MessageQuitResult(int value)
    {
      if (value == 0 && Slot.InSpin == true)
      {
        WaitForQuit = true;
        toggleAutoSpin.isOn = false;

        MessageMgr.ShowPopup(GameData.LanguageData.FixMessID.ThongBaoId, GameData.LanguageData.ClientString.id_20025, null, MessageMgr.MsgType.None, null);
      }
      else
      {
        WaitForQuit = false;
        if (value == 0)
        {
          Slot.InSplashShow = false;
          LeaveService();
          SlotServiceIdx = -1;
          serviceId = 0;

          Slot.DisableEffect();
          DisableEffect();
          DisableEffect_minislot();
          StartCoroutine(OnLeaveRoom());
        }
      }
    }

    /// <summary>
    /// Registers for server events again and re-enters the service left in OnDisable, if a bet was
    /// already chosen.
    /// </summary>
    void OnEnable()
    {
      registerOutEvents();

      if(SlotServiceIdx >= 0)
      {
        EnterService();
        Slot.SetRandomSymbolToReel();
      }
    }

    /// <summary>
    /// Stops the reels first, which also runs OnSplashEnd, then leaves the service, drops the event
    /// handlers, turns off auto-spin and cancels the watchdog so nothing fires while the screen is
    /// inactive.
    /// </summary>
    void OnDisable()
    {
      if (Slot.InSpin == true) {
        StopReel();
      }
      
      if(SlotServiceIdx >= 0)
      {
        Logger.LogDebug("LeaveService", serviceId,SlotServiceIdx);
        LeaveService();
      }
      deregisterOutEvents();
      if (toggleAutoSpin != null)
      {
        toggleAutoSpin.isOn = false;
      }
      if (TimeOverId > 0) {
        TimerHeap.DelTimer(TimeOverId);
        TimeOverId = 0;
      }

      if (isScense) {
        Event.deregisterOut(MiniGameMgr.OnMiniGameClose, this, "OnMiniGameClose");
      }


    }
    /// <summary>
    /// Leaves the service and resets both ids, so nothing later treats this screen as still
    /// entered.
    /// </summary>
    private void OnDestroy()
    {
      if (SlotServiceIdx >= 0)
      {
        Utils.Logger.LogDebug("LeaveService", serviceId, SlotServiceIdx);
        LeaveService();
      }
      SlotServiceIdx = -1;
      serviceId = 0;
      if (logcsv != null) logcsv.Release();
    }
    #endregion

    #region Button_Slot
    /// <summary>
    /// Call button SPIN
    /// </summary>
    public virtual void OnButtonSpin()
    {
      // A spin already running is refused with a popup.
      if (Slot.InSpin == true)
      {
        MessageMgr.ShowPopup(LanguageData.GetContent(LanguageData.ClientString.id_20003), LanguageData.GetContent(LanguageData.ClientString.id_20004), MessageMgr.MsgType.Ok, null);
        return;
      }
      // A press before the interval has passed is refused, which also limits swipe and auto-play
      // spins.
      if (isNextTimeRound() == false)
      {
        MessageMgr.ShowPopup(LanguageData.GetContent(LanguageData.ClientString.id_20003), LanguageData.GetContent(LanguageData.ClientString.id_20010), MessageMgr.MsgType.Ok, null);
        return;
      }
      // The timestamp is set before Slot.Spin is checked, so a refused Slot.Spin such as NoGold
      // still restarts the wait.
      startSpin = DateTime.Now;
      if (onPressSpin != null)
      {
        onPressSpin();
      }
      BEAudioManager.SoundPlay((int)AudioClip.Button);
      Slot.InSplashShow = false;
      DisableEffect();
      if (EffectMiniSlot != null) {
        EffectMiniSlot.gameObject.SetActive(true);
      }
      if (NormalEffect_MiniSlot != null)
      {
        NormalEffect_MiniSlot.gameObject.SetActive(false);
      }

      // Slot.Spin animates the reels and checks the local state. Only a spin it accepts is sent,
      // 2 s after the reels start (ServerSpin), so the reels are already moving while the server answers.
      SlotReturnCode spinResult = Slot.Spin();
      if (spinResult == SlotReturnCode.Ok)
      {
        StartCoroutine(ServerSpin(Slot.Line));//Chạy quay
        if (TimeOverId > 0) TimerHeap.DelTimer(TimeOverId);
        // Only one watchdog exists at a time. With NextRoundTime 6 it fires after 10000 ms and
        // forces the reels to stop if no result ends the spin first.
        TimeOverId = TimerHeap.AddTimer((UInt32)((NextRoundTime + 4)*1000), 0, OnTimeOver);
        ButtonEnable(false);
        UpdateUI();
        // In free spins the info text shows the used and total free spin counts; otherwise it is
        // cleared.
        if (Slot.gameResult.InFreeSpin())
        {
          textInfo.text = GameData.LanguageData.GetContent(
            LanguageData.ClientString.id_20002,
            Slot.gameResult.FreeSpinCount,Slot.gameResult.FreeSpinTotalCount
            );
        }
        else
        {
          textInfo.text = string.Empty;
        }
      }
      else
      {
        if (spinResult == SlotReturnCode.InSpin)
        {
          MessageMgr.ShowPopup(LanguageData.ClientString.id_20003, LanguageData.ClientString.id_20004);
        }
        else if (currentSpinType == CARDDEF.SPIN.TYPE.NORMAL && spinResult == SlotReturnCode.NoGold)
        {
          MessageMgr.ShowPopup(LanguageData.ClientString.id_20003, LanguageData.ClientString.id_20005);
        }
      }
    }

    /// <summary>
    /// Watchdog callback. It turns off both auto toggles so the forced stop does not start a new
    /// spin at once, then stops the reels through StopReel.
    /// </summary>
    protected void OnTimeOver()
    {
      toggleAutoSpin.isOn = false;
      if (toggleAutoSpinFree != null)
      {
        toggleAutoSpinFree.isOn = false;
      }
      StopReel();
      TimeOverId=0;
    }

    /// <summary>
    /// Waits 2 s, clears the old result so OnSpinEnd cannot show it again, then sends the spin.
    /// Convert.ToByte throws an OverflowException for a line count above 255.
    /// </summary>
    public IEnumerator ServerSpin(int line)
    {
      isWaittingResponse = false;
      yield return new WaitForSeconds(2f);
      serverResult = null;
      SSSpin(Convert.ToByte(line));
    }

    /// <summary>
    /// Call button Shop
    /// </summary>
    public virtual void OnButtonShop()
    {
      BEAudioManager.SoundPlay((int)AudioClip.Button);
      if (uISGShop != null) uISGShop.Show();
    }

    #region PayTable
    /// <summary>
    /// Call button Option
    /// </summary>
    public virtual void OnButtonOption()
    {
      BEAudioManager.SoundPlay((int)AudioClip.Button);
      if (uISGOption != null) uISGOption.Show();
    }

    /// <summary>
    /// Turns on the effect and sound for one win type and hides the others. NORMAL also shows the
    /// mini-slot overlay, and any other win type leaves the effects unchanged.
    /// </summary>
    public void ShowWinEffect(CARDDEF.SPIN.WINTYPE result) {

      switch (result)
      {
        case CARDDEF.SPIN.WINTYPE.HUGE:    
          if (BigWinEffectText != null) BigWinEffectText.AddUIText(textBigWin);
          if (HugeEffect != null) 
          {
            HugeEffect.gameObject.SetActive(true);
            BEAudioManager.SoundPlay((int)AudioClip.HugeBonus);
          }
          if (NormalEffect != null) NormalEffect.gameObject.SetActive(false);
          if (JackpotEffect != null) JackpotEffect.gameObject.SetActive(false);    
          break;
        case CARDDEF.SPIN.WINTYPE.NORMAL:      
          if (NormalEffect_MiniSlot != null)
          {
            NormalEffect_MiniSlot.gameObject.SetActive(true);
            BEAudioManager.SoundPlay((int)AudioClip.NormalBonus);
          }

          if (NormalEffect != null) 
          {
            NormalEffect.gameObject.SetActive(true);
            BEAudioManager.SoundPlay((int)AudioClip.NormalBonus);
          }
          if (WinEffectText != null) WinEffectText.AddUIText(textWin);
          if (HugeEffect != null) HugeEffect.gameObject.SetActive(false);
          if (JackpotEffect != null) JackpotEffect.gameObject.SetActive(false);
          break;
        case CARDDEF.SPIN.WINTYPE.JACKPOT:          
          if (JackpotEffect != null)
          {
            JackpotEffect.gameObject.SetActive(true);           
            BEAudioManager.SoundPlay((int)AudioClip.JackpotLarge);
          }
          if (HugeEffect != null) HugeEffect.gameObject.SetActive(false);
          if (NormalEffect != null) NormalEffect.gameObject.SetActive(false);         
          break;
      }
    }

    /// <summary>
    /// Call button PayTable
    /// </summary>
    public virtual void OnButtonPayTable()
    {
      BEAudioManager.SoundPlay((int)AudioClip.Button);
      if (uISGPayTable!=null) uISGPayTable.Show(Slot);
    }

    /// <summary>
    /// Nút chọi màu xám và màu đỏ
    /// </summary>
    public virtual void OnButtonChoiBac() {
      // click starts at 0, so the first press selects Gold_Xu_Bac and sets click to 1, and the
      // next press selects Cash_Ruby and sets it back to 0. The labels and the counter change even
      // when the switch is refused during a spin.
      if (click > 0) {
        Textchoiruby.SetActive(false);
        Textchoibac.SetActive(true);
        iconbac.SetActive(true);
        iconruby.SetActive(false);
        SetMoneyCash();
        click--;
      } else {
        Textchoiruby.SetActive(true);
        Textchoibac.SetActive(false);
        iconbac.SetActive(false);
        iconruby.SetActive(true);
        SetMoneyGold();
        click++;
      }
    }

    /// <summary>
    /// Logic about movable game
    /// </summary>
    public void SetMoneyCash()
    {
      // Refused while spinning. On success the cheapest service of the cash type becomes the bet
      // through SetBetData; otherwise a popup names the machine's scene.
      if (Slot.InSpin == true)
      {
        MessageMgr.ShowPopup(LanguageData.ClientString.id_20003, LanguageData.ClientString.id_20004);
        return;
      }

      if (SetMoneyType(CARDDEF.MONEY.Cash_Ruby) > -1)
      {
        SetBetData();
      }
      else
        MessageMgr.ShowPopup(LanguageData.ClientString.id_20003, LanguageData.ClientString.id_20009, myMachine.sceneName);
    }

    /// <summary>
    /// Logic about movable game
    /// </summary>
    public void SetMoneyGold()
    {
      // Same flow as SetMoneyCash, for Gold_Xu_Bac.
      if (Slot.InSpin == true)
      {
        MessageMgr.ShowPopup(LanguageData.ClientString.id_20003, LanguageData.ClientString.id_20004);
        return;
      }

      if (SetMoneyType(CARDDEF.MONEY.Gold_Xu_Bac) > -1)
      {
        SetBetData();
      }
      else
        MessageMgr.ShowPopup(LanguageData.ClientString.id_20003, LanguageData.ClientString.id_20009, myMachine.sceneName);
    }

    /// <summary>
    /// Logic about movable game
    /// </summary>
    protected void SetBetData() {
      // Collects the services of the current money type and sorts them by minBet. Only the
      // cheapest one is entered, and the gold text turns red for Cash_Ruby and white otherwise. An
      // empty list changes nothing.
      List<GameData.Slot.Service> selectedServices = new List<GameData.Slot.Service>();
      for (int i = 0; i < slotServices.Count; i++) {
        if (slotServices[i].moneyType == moneyType) {
          selectedServices.Add(slotServices[i]);
        }
      }
      selectedServices = selectedServices.OrderBy(o => o.minBet).ToList();

      for (int i = 0; i < selectedServices.Count; i++) {
        if (i == 0) {
          textGold.color = moneyType == CARDDEF.MONEY.Cash_Ruby ? Color.red : Color.white;
          sid1 = selectedServices[i].id;
          SetBetServceId(sid1);
        }
      }
    }

    /// <summary>
    /// Call  Line change
    /// </summary>
    public virtual void OnButtonMaxLine()
    {
      BEAudioManager.SoundPlay((int)AudioClip.Button);
      // Sets the line count to the total number of lines the machine defines.
      Slot.LineSet(Slot.Lines.Count);
      UpdateUI();
    }

    /// <summary>
    /// Call  Line change
    /// </summary>
    public virtual void OnButtonLines()
    {
      BEAudioManager.SoundPlay((int)AudioClip.Button);
      Slot.LineSet(Slot.Line + 1);
      UpdateUI();
    }

    /// <summary>
    /// Call button bet to next indext
    /// </summary>
    public virtual void OnButtonBet()
    {
      // Moves to the next service of the same money type after the current index, and wraps to the
      // first match. For types [Cash, Gold, Cash] with index 2 on Cash, no later match exists, so
      // index 0 is chosen. With no matching service, serviceIndexes[0] throws.
      List<int> serviceIndexes = new List<int>();
      for (int i = 0; i < slotServices.Count; i++)
      {
        if (slotServices[i].moneyType == this.moneyType)
        {
          serviceIndexes.Add(i);
          if (i > this.SlotServiceIdx)
          {
            UnitBet(i);
            return;
          }
        }
      }
      UnitBet(serviceIndexes[0]);
    }

    /// <summary>
    /// Rebuilds the bet picker: old buttons are destroyed, and one button labeled with minBet is
    /// made per service of the current money type. idex is copied inside the loop so each click
    /// handler keeps its own index instead of sharing i.
    /// </summary>
    public void OpenChoncuoc() {
      BangCuoc.SetActive(true);
      foreach (Transform child in choncuoc)
      {
        Destroy(child.gameObject);
      }
      for (int i = 0; i < slotServices.Count; i++)
      {
        int idex = i;
        if (slotServices[i].moneyType == this.moneyType)
        {
          GameObject betButton = Instantiate(btnchoncuoc);
          betButton.GetComponent<SelectBetSlot>().SelectBetSlotButton.onClick.AddListener(() => {
            UnitBet(idex);
            BangCuoc.SetActive(false);
          });
          Text text = betButton.transform.GetComponent<SelectBetSlot>().MoneyText;
          text.text = slotServices[i].minBet.ToString();
          betButton.transform.SetParent(choncuoc);
          betButton.transform.localScale = Vector3.one;
        }
      }
    }
    /// <summary>
    /// Gọi bên menu
    /// </summary>
    /// <param name="serviceID"></param>
    public virtual void SetBetServceId(int serviceID) {
      // Turns a server service id into its list index and switches to it; an unknown id changes
      // nothing.
      for (int i = 0; i < slotServices.Count; i++)
      {
        if (slotServices[i].id == serviceID)
        {
          Logger.LogDebug("SetBetServceId",SlotServiceIdx,i);
          UnitBet(i);
          break;
        }
      }
    }

    /// <summary>
    /// Set tiền chơi
    /// </summary>
    /// <param name="mType"></param>
    /// <returns></returns>
    public virtual int SetMoneyType(CARDDEF.MONEY mType)
    {
      // Finds the first service of the requested type and returns its index, or -1. Only on a
      // match does it swap the currency icons and store the new moneyType.
      int retIdx = -1;
      for (int i = 0; i < slotServices.Count; i++)
      {
        if (slotServices[i].moneyType == mType)
        {
          retIdx = i;
          break;
        }
      }

      if (retIdx >= 0)
      {
        if (mType == CARDDEF.MONEY.Cash_Ruby)
        {
          if (IconBac != null)
          {
            IconBac.gameObject.SetActive(false);
          }
          if (IconRuby != null)
          {
            IconRuby.gameObject.SetActive(true);
          }
        }
        else
        {
          if (IconBac != null)
          {
            IconBac.gameObject.SetActive(true);
          }
          if (IconRuby != null)
          {
            IconRuby.gameObject.SetActive(false);
          }
        }
        moneyType = mType;
        return retIdx;
      }
      return retIdx;
    }

    /// <summary>
    /// Show Bonus - FreeBonus
    /// </summary>
    public virtual void OnShowBonus()
    {
      BEAudioManager.SoundPlay((int)AudioClip.Button);
      ShowBonusGame.SetActive(true);
    }

    /// <summary>
    /// Show Bonus - FreeBonus
    /// </summary>
    public virtual void OnShowFree()
    {
      // Locks manual spin and auto-spin and turns on the free-spin auto toggle, so Update keeps
      // spinning by itself.
      btnSpin.interactable = false;
      toggleAutoSpin.interactable = false;
      ShowFree.SetActive(true);
      toggleAutoSpinFree.isOn = true;
    }

    void OpenPrefab_BonusGame(GameObject prefab)
    {
      Transform UIPopupParent = SingletonMonoBehaviour<UIManager>.Instance.UImodules[2];

      
      if (prefab != null && UIPopupParent != null)
      {
        GameObject popup = Lean.LeanPool.Spawn(prefab);
        popup.transform.SetParent(UIPopupParent);
        RectTransform rect = popup.GetComponent<RectTransform>();
        rect.anchorMax = new Vector2(1f, 1f);
        rect.anchorMin = new Vector2(0f, 0f);
        rect.offsetMax = Vector2.zero;
        rect.offsetMin = Vector2.zero;
        popup.transform.localScale = Vector3.one;
        popup.transform.localPosition = Vector3.zero;
        popup.transform.SetAsLastSibling();
      }
      
    }
    /// <summary>
    /// End Bonus (Enter minigame)
    /// </summary>
    public void CloseBonus()
    {
      // The bonus panel's auto-play choice is saved before the panel closes. OnSpinEnd then
      // refreshes the balance and ProcessNextRound leaves the minigame once the bonus has
      // finished.
      AutoPlayTemp = uIBonusgame.AutoPlay;
      ShowBonusGame.SetActive(false);
      OnSpinEnd();
      ProcessNextRound();
    }

  

    /// <summary>
    /// Present jackpot win
    /// </summary>
    /// <param name="delta"></param>
    public virtual void OnDoubleGameEnd(float delta)
    {
    }

    /// <summary>
    /// Hide splash
    /// </summary>
    /// <param name="value"> id splash</param>
    public virtual void OnSplashHide(int value)
    {
      // Clears the splash after a fixed 0.5 s through SlotSplashHide.
      StartCoroutine(SlotSplashHide(value, 0.5f));
    }

    /// <summary>
    /// Toggle
    /// </summary>
    /// <param name="value"></param>
    public virtual void AutoSpinToggled(bool value)
    {
      // Switching auto-spin on locks the buttons. Switching it off unlocks them only when no spin
      // is running, so a running spin unlocks them later through its own end.
      BEAudioManager.SoundPlay((int)AudioClip.Button);
      if (!value) {
        if (!Slot.InSpin) {
          ButtonEnable(true);
        }
      } else {
        ButtonEnable(false);
      }
    }
    #endregion

    public virtual void UpdateUI()
    {
      // Shows the line count, the bet per line and the total bet from the current Slot values.
      if (textLine != null) textLine.text = Slot.Line.ToString();
      if (textBet != null) textBet.text = Utilities.formatMoney_default(Slot.RealBet);
      if (textTotalBet != null) textTotalBet.text = Utilities.formatMoney_default(Slot.TotalBet);
    }

    public virtual void ButtonEnable(bool bEnable)
    {
      // toggleAutoSpinFree and btnchoibac are used without null checks here, so both must be
      // assigned.
      btnSpin.interactable = bEnable;
      toggleAutoSpinFree.interactable = bEnable;
      btnchoibac.interactable = bEnable;
    }

    /// <summary>
    /// bEnable only controls the money button; the auto-spin toggle is always made usable and set
    /// to AutoPlayTemp.
    /// </summary>
    public virtual void ButtonEnable_Extra(bool bEnable)
    {
      toggleAutoSpin.interactable = true;
      toggleAutoSpin.isOn = AutoPlayTemp;

      btnchoibac.interactable = bEnable;
    }
    public virtual void OnReelStop(int value)
    {
      BEAudioManager.SoundPlay((int)AudioClip.ReelStop);
    }
    /// <summary>
    /// Shows or hides the Common object to match the music toggle.
    /// </summary>
    public void OnOffMusic()
    {
      if(toggleMusic.isOn == true)
      {
        Common.SetActive(true);
      }
      else
      {
        Common.SetActive(false);
      }
    }
    /// <summary>
    /// Cancels the watchdog and refreshes the balance and the session total. Without a stored
    /// result it only unlocks the buttons. With a result it updates the win counters and effects
    /// for every type except MINIGAME, then the mode-specific counters.
    /// </summary>
    public virtual void OnSpinEnd()
    {
      if (TimeOverId > 0) {
        TimerHeap.DelTimer(TimeOverId);
        TimeOverId = 0;
      }
      Event.fireOut(EventName.UI.UIUpdate.UpdateMoney);

      if(BalanceMoney!= null)
      {
        BalanceMoney.ChangeTo(getMoney());
      }
      if (textPhienNumber != null)
      {
        textPhienNumber.text = Utilities.formatMoney_default(winMoney);
      }

      Slot.Gold = getMoney();
      if (serverResult == null)
      {
        ButtonEnable(true);
      }
      else {
        Logger.LogDebug(currentSpinType);
        if (currentSpinType == CARDDEF.SPIN.TYPE.MINIGAME) {
        } else {
          Slot.Gold = getMoney();
          Win.ChangeTo(serverResult.moneyWin);
          WinEffectText.ChangeTo(serverResult.moneyWin);
          BigWinEffectText.ChangeTo(serverResult.moneyWin);
          UpdateUI();

          ShowWinEffect(serverResult.winType);
          if (EffectMiniSlot != null) {
            EffectMiniSlot.gameObject.SetActive(false);
          }
          switch (currentSpinType) {
            case CARDDEF.SPIN.TYPE.NORMAL:
              break;
            case CARDDEF.SPIN.TYPE.FREE:
              // Free spins left = server spinState + held items of this kind × spins per item. For
              // example 3 + 2 × 5 = 13.
              int itemNumber = 0;
              int spinning = serverResult.spinState;

              if (itemBags.ContainsKey(currentItemId))
              {
                itemNumber = itemBags[currentItemId];
                spinning += (myMachine.GetGameType(currentItemId).spinState * itemNumber);
              }

              FreeText.text = spinning.ToString();
              break;

            case CARDDEF.SPIN.TYPE.EXTRA:
              // In extra rounds moneyWin must hold at least two entries. Entry 1 is this spin's
              // extra win and is added to money_save, so 100 then 200 gives 300. Entry 0, when
              // positive, replaces the win shown.
              List<int> moneyWins = serverResult.spinData.moneyWin;
              textTotalWin.text = moneyWins[1].ToString();

              int extraWin = moneyWins[1];

              money_save += extraWin;        
 
              textWinExtra.text = money_save.ToString();

              int nextSmoney = moneyWins[0];
              int nextSpin = serverResult.spinState;
              textInfo.text = LanguageData.GetContent(LanguageData.ClientString.id_33018) + " " + nextSpin + " " + LanguageData.GetContent(LanguageData.ClientString.id_33019);
              if (nextSmoney > 0)
              {
                Win.ChangeTo(nextSmoney);
                if (textPhienNumber != null) {
                  textPhienNumber.text = nextSmoney.ToString();
                }
              }
              else
              {
                Win.ChangeTo(extraWin);
              }
              break;
          }
        }
      }
    }

    /// <summary>
    /// Show angpow
    /// </summary>
    /// <param name="value"></param>
    public virtual void OnSplashShow(int value)
    {
      // Plays the splash sound and passes the splash id and the Slot to the splash panel.
      BEAudioManager.SoundPlay((int)AudioClip.Splash);
      if (uISGSplash != null) uISGSplash.Show(value, Slot);
    }

    /// <summary>
    /// End show angpow
    /// </summary>
    public virtual void OnSplashEnd()
    {
      // In free spins only the counter text is updated, while Update keeps auto-play going.
      // Otherwise it finishes a pending quit, or moves to the next round and unlocks the buttons
      // after the rest of the interval. For example, with a 6 s interval and 4.5 s gone, the
      // unlock waits 1500 ms. Under auto-spin it returns early and leaves the next spin to Update.
      if (Slot.gameResult.InFreeSpin())
      {
        textInfo.text = LanguageData.GetContent(
            LanguageData.ClientString.id_20002,
            Slot.gameResult.FreeSpinCount, Slot.gameResult.FreeSpinTotalCount
            );
      }
      else
      {
        if (WaitForQuit)
        {
          MessageQuitResult(0);
        }
        else
        {
          ProcessNextRound();
          if (toggleAutoSpin.isOn) return;
          double remainTimeToSpin = GetInterval() - GetTimeSpin();
          if (remainTimeToSpin < 0)
          {
            ButtonEnable(true);
          }
          else
          {
            TimerHeap.AddTimer((UInt32)(remainTimeToSpin * 1000), 0, () => { ButtonEnable(true); });
          }
        }
      }
    }

    /// <summary>
    /// Back to lobby
    /// </summary>
    public virtual void BackToMenu()
    {
      // Leaving is refused during a spin. A normal scene asks for confirmation through
      // MessageQuitResult, and a minigame closes at once through MiniGameMgr.
      if (Slot.InSpin == false)
      {
        if (isScense) {
          MessageMgr.ShowPopup(LanguageData.ClientString.id_20006, LanguageData.ClientString.id_20007, MessageMgr.MsgType.OkCancel, MessageQuitResult);
        }
        else
          BSingleton<MiniGameMgr>.Instance.CloseMiniGame(myMachine.sceneName);
      }
      else
      {
        MessageMgr.ShowPopup(LanguageData.ClientString.id_20003, LanguageData.ClientString.id_20004, null, MessageMgr.MsgType.None, null);
      }
    }

    /// <summary>
    /// Waits 0.1 s, then loads the MainMenu scene.
    /// </summary>
    protected virtual IEnumerator OnLeaveRoom()
    {
      yield return new WaitForSeconds(0.1f); 
      StartCoroutine(ClientApp.Ins.ChangeScene("MainMenu"));
    }
    /// <summary>
    /// Hide splash
    /// </summary>
    /// <param name="value"></param>
    /// <param name="fDelay"></param>
    /// <returns></returns>
    public virtual IEnumerator SlotSplashHide(int value, float fDelay)
    {
      // Delays of 0.01 s or less are skipped. The splash at this index is then reset and
      // SplashActive is counted up.
      if (fDelay > 0.01) yield return new WaitForSeconds(fDelay);
      Slot.SplashCount[value] = 0;
      Slot.SplashActive++;
      Slot.InSplashShow = false;
    }

    /// <summary>
    /// Needs myMachine set and SlotServiceIdx valid; with -1 the list index throws.
    /// </summary>
    public GameData.Slot.Service GetSlotService {
      get {
        return this.myMachine.Slots[this.SlotIdx].Services[this.SlotServiceIdx];
      }
    }

    /// <summary>
    /// Services of the current slot; every bet method reads through this and needs myMachine set.
    /// </summary>
    public List<GameData.Slot.Service> slotServices {
      get {
        return this.myMachine.Slots[this.SlotIdx].Services;
      }
    }

    #region Init
    /// <summary>
    /// The index is passed through the asynchronous load, so each result lands at its own position
    /// whatever the load order.
    /// </summary>
    void LoadSymbol(string symbolName, int index, Action<int, GameObject> callback) {
      LoadAssets.Instance.LoadResouce<GameObject>(symbolName, (obj) => {
        callback(index, obj);
      });
    }

    /// <summary>
    /// Entry point that binds the machine data. OnSetSlotData runs only after every symbol prefab
    /// has loaded.
    /// </summary>
    public void SetSlotData(GameData.Slot.Machine sdata)
    {
      myMachine = sdata;
      InitMachine(sdata, () => {
        OnSetSlotData();
      });

      if (isScense) {
        Event.registerOut(MiniGameMgr.OnMiniGameClose, this, "OnMiniGameClose");
      }
      
    }

    /// <summary>
    /// Locks the buttons and rebuilds the paylines, but only when more than one line is defined, so
    /// with one line Lines stays empty and no markers are made. Symbols load asynchronously, and
    /// nLoaded counts the callbacks so the reels are filled and Onfinish runs once, after the last
    /// one. With zero symbols Onfinish never runs.
    /// </summary>
    void InitMachine(GameData.Slot.Machine sdata, Action Onfinish = null)
    {
      ButtonEnable(false);
      Slot.Lines.Clear();
      List<GameData.Slot.Line> lines = sdata.GetLines();

      if (lines.Count > 1)
      {
        for (int i = 0; i < lines.Count; i++)
        {
          // Each pos element is converted through its text form to an int, and every line gets a
          // random color code.
          int[] pos = lines[i].pos.Select(x => int.Parse(x.ToString())).ToArray();
          Line line = new Line(pos, GetRandomHexColor());
          Slot.Lines.Insert(i, line);
        }
        Slot.MarkerCreate();
      }

      List<GameData.Slot.Symbol> symbols = sdata.GetSymbol();//Get data các symbol
      Slot.Symbols.Clear();
      int nLoaded = 0;
      for (int i = 0; i < symbols.Count; i++)
      {
        LoadSymbol(symbols[i].iconName, i,(idx,prefab) =>
        {
          GameData.Slot.Symbol data = symbols[idx];
          if(prefab == null)
          {
            Debug.LogError("Resources not exits: " + data.iconName);
            // A missing symbol prefab falls back to the slotItemDefault resource, so the reel
            // keeps a symbol in that position.
            prefab = (GameObject)Resources.Load("slotItemDefault", typeof(GameObject));
          }
          Symbol symbol = new Symbol(data.id, prefab, (SymbolType)data.WildType);
          Slot.SymbolInsert(idx, symbol);
        
          nLoaded++;
          if(nLoaded == symbols.Count)
          {
            Slot.SetRandomSymbolToReel();
            if(Onfinish!=null)
            Onfinish();
          }
        });
      }
    }

    /// <summary>
    /// Auto-spin gets 2 s more than a manual spin, for example 8 s instead of 6 s.
    /// </summary>
    protected virtual int GetInterval()
    {
      if (toggleAutoSpin.isOn)
      {
        return NextRoundTime + 2;
      }
      else
      {
        return NextRoundTime;
      }
    }

    /// <summary>
    /// Prefers Cash_Ruby and falls back to Gold_Xu_Bac. Unlike SetBetData, it enters the first
    /// matching service in list order, not the cheapest one.
    /// </summary>
    protected virtual void OnSetSlotData()
    {
      int slotIdx = SetMoneyType(CARDDEF.MONEY.Cash_Ruby);
      if (slotIdx == -1)
        slotIdx = SetMoneyType(CARDDEF.MONEY.Gold_Xu_Bac);

      if (slotIdx > -1)
        UnitBet(slotIdx);
    }

    /// <summary>
    /// Forced stop used by the watchdog, failed actions and OnDisable. It cancels the watchdog,
    /// halts every reel, clears the spin flags and runs OnSplashEnd so the next-round and quit
    /// logic still happens.
    /// </summary>
    void StopReel()
    {
      if (TimeOverId > 0) {
        TimerHeap.DelTimer(TimeOverId);
        TimeOverId = 0;
      }
      isWaittingResponse = true;
      for (int i = 0; i < Slot.Reels.Count; i++)
      {
        Slot.Reels[i].Stop();
      }

      Slot.InSplashShow = false;
      Slot.InSpin = false;

      OnSplashEnd();
    }

    /// <summary>
    /// Leaves the old service while serviceId and SlotServiceIdx still point at it, then enters the
    /// new one with the buttons locked until OnEnterService succeeds. The bet resets to the
    /// service's minBet on one line, the Win counter is capped at jackpotInit, and the jackpot
    /// counter returns to 0 with a delta of 10.
    /// </summary>
    void UnitBet(int newindex)
    {
      if (SlotServiceIdx == newindex) return;
      Logger.LogDebug("UnitBet", SlotServiceIdx, newindex);
      if (serviceId > 0)
      {
        Logger.LogDebug("LeaveService", serviceId, SlotServiceIdx);
        LeaveService();
      }

      SlotServiceIdx = newindex;

      serviceId = GetSlotService.ServiceId;
      ButtonEnable(false);

      EnterService();

      Slot.Gold = getMoney();
      if (BalanceMoney != null)
      {
        BalanceMoney.ChangeTo(getMoney());
      }

      Win.MaxSet(GetSlotService.jackpotInit);
      Win.ChangeTo(0);

      Slot.RealBet = GetSlotService.minBet;
      Slot.LineSet(1);

      UpdateUI();

      if (JackPot != null)
      {
        JackPot.SetDelta(10f);
        JackPot.ChangeTo(0);
      }
    }
    #endregion
    public void OnMiniGameClose(string minigameName) {
    }

    /// <summary>
    /// Takes the first six characters of a new GUID in its default format, which are hex digits
    /// such as 3f2a9c.
    /// </summary>
    public string GetRandomHexColor() {
      return Guid.NewGuid().ToString().Substring(0, 6);
    }
    /// <summary>
    /// Opens the slot popup page and asks for history page 1.
    /// </summary>
    public void OpenRank() {
      SingletonMonoBehaviour<UIManager>.Instance.ShowPage("PopupSlotPage");
      SSGetHistory(1);
    }

    /// <summary>
    /// Does nothing until a spin result is stored.
    /// </summary>
    public void ProcessNextRound() {
      if (this.serverResult != null) {
        ProcessNextRound(this.currentSpinType, this.serverResult.spinState, false);
      }
    }

    /// <summary>
    /// First decides whether the current round is over. MINIGAME ends on BONUS_FINISH, FREE on
    /// FREE_FINISH and EXTRA on NORMAL_FINISH, while NORMAL and other types always count as over.
    /// An unfinished round stays unless forceOpen reopens the same type from the saved bag. A
    /// finished round asks the service for the next item id: 0 or unknown spin data gives NORMAL,
    /// and otherwise the item's spin type is used and one item is taken from the bag.
    /// </summary>
    public void ProcessNextRound(CARDDEF.SPIN.TYPE curSpinType, int spinState, bool forceOpen = false) {
      if (this.serviceId == 0) return;
      if (this.SlotServiceIdx == -1) return;
      bool isNormalFinish = false;
      switch (curSpinType) {
        case CARDDEF.SPIN.TYPE.MINIGAME:
          isNormalFinish = spinState == (int)CARDDEF.SLOT_SPINSTATE.BONUS_FINISH;
          break;
        case CARDDEF.SPIN.TYPE.FREE:
          isNormalFinish = spinState == (int)CARDDEF.SLOT_SPINSTATE.FREE_FINISH;
          break;
        case CARDDEF.SPIN.TYPE.EXTRA:
          isNormalFinish = spinState == (int)CARDDEF.SLOT_SPINSTATE.NORMAL_FINISH;
          if (isNormalFinish) {
            if (textPhienNumber != null) {
              textPhienNumber.text ="0";
            }
            this.Slot.DisableEffect();
          }
          break;
        case CARDDEF.SPIN.TYPE.NORMAL:
          isNormalFinish = true;
          break;
        default:
          isNormalFinish = true;
          break;
      }
      if (!isNormalFinish && !forceOpen) return;


      CARDDEF.SPIN.TYPE nextSpinType;
      int itemID = 0;
      if (!isNormalFinish)
      {
        nextSpinType = curSpinType; // force open BonusGame (view effect in raking)
      }
      else {
        itemID = this.GetSlotService.GetNextItemID(this.itemBags);
        this.curSpinData = this.myMachine.GetGameType(itemID);
        
        if (itemID == 0) {
          nextSpinType = CARDDEF.SPIN.TYPE.NORMAL;
        }
        else {
          this.curSpinData = this.myMachine.GetGameType(itemID);
          if (this.curSpinData == null) {
            nextSpinType = CARDDEF.SPIN.TYPE.NORMAL;
          }
          else {
            nextSpinType = this.curSpinData.spinType;
            if (nextSpinType == CARDDEF.SPIN.TYPE.MINIGAME) {
              this.slotBag.spinState = 0;
            }              
          }
          if (itemBags.ContainsKey(itemID))
          {
            itemBags[itemID]--;
            if (itemBags[itemID] <= 0) {
              itemBags.Remove(itemID);
            }
          }
        }
      }
      
      Logger.LogWarning("ProcessNextRound", curSpinType.ToString(), nextSpinType.ToString(), "spinState:" + spinState, itemID,
        (this.curSpinData != null ? ("miniGameID:" + curSpinData.miniGameID.ToString()) : "curSpinData isnull"),
        "isFinish: " + isNormalFinish.ToString());
      // When the next type equals the current one and nothing is forced, it returns before
      // currentItemId, the UI or serverResult change.
      if ((nextSpinType == curSpinType) && !forceOpen) return;

      if (!forceOpen)
      {
        // A forced reopen skips closing, because no earlier state on screen is being left.
        CloseSpinState(nextSpinType, curSpinType);
      }

      this.currentItemId = itemID;
      OpenSpinState(nextSpinType, curSpinType, forceOpen);
      // The result is cleared after use, so a later ProcessNextRound() without a new reply does
      // nothing.
      this.serverResult = null;
    }

    /// <summary>
    /// Shows the UI for the new round type and stores it as currentSpinType last. FREE shows the
    /// spin count from the item data or from the saved bag. EXTRA loads the extra machine, and
    /// NORMAL after EXTRA reloads the main machine and resets the extra win sum.
    /// </summary>
    public void OpenSpinState(CARDDEF.SPIN.TYPE openSpinType, CARDDEF.SPIN.TYPE closeSpinType, bool forceOpen) {
      switch (openSpinType) {
        case CARDDEF.SPIN.TYPE.MINIGAME:
          this.OnShowBonus();
          this.uIBonusgame.AutoPlay = AutoPlayTemp;
          break;
        case CARDDEF.SPIN.TYPE.FREE:
          this.btnSpin.interactable = false;
          this.toggleAutoSpin.interactable = false;
          if (ShowFree != null) ShowFree.SetActive(true);
          // A round reopened from the saved bag (forceOpen) has no item spin data: the bag holds the spins left.
          int spinning = this.curSpinData != null ? this.curSpinData.spinState : this.slotBag.spinState;
          if (this.itemBags.ContainsKey(this.currentItemId))
          {
            // Adds the spins of further held items of the same kind, for example 5 + 2 × 5 = 15.
            spinning += (this.itemBags[this.currentItemId] * curSpinData.spinState);
          }
          FreeText.text = spinning.ToString();

          break;
        case CARDDEF.SPIN.TYPE.EXTRA:
          // The extra machine is always taken from the first slot's extraMachineID, whichever slot
          // is selected.
          this.extraMachine = GameData.AsData<GameData.Slot.Machine>
            .Get(this.myMachine.Slots[0].extraMachineID);

          textInfo.text = LanguageData.GetContent(LanguageData.ClientString.id_33017);
          InitMachine(extraMachine, () => {
            //convert slotBag extra data
            if (forceOpen && this.slotBag != null) {
              List<List<int>> spinData = this.slotBag.spinData;
              if (spinData.Count > 0 && spinData[0].Count > 0) {             
                // Restores saved reels. spinData[0][0] is the id passed to each symbol, and each
                // entry of spinData[1] packs the reel position in its high 16 bits and the symbol
                // in its low 16 bits, so 131077 (0x00020005) gives position 2 and symbol 5.
                int id = spinData[0][0];
                List<int> posLines = spinData[1];
                foreach (int data in posLines) {
                  int index = data >> 16;
                  int symbol = ((short)data);
                  Slot.SetSymbolToReel(index, symbol,id);
                }
              }
            }
          });
          btnSpin.interactable = true;
          toggleAutoSpin.isOn = AutoPlayTemp;
          textWinExtra.gameObject.SetActive(true);
          textTotalWin.gameObject.SetActive(false);
          TichluyText.text = LanguageData.GetContent(LanguageData.ClientString.id_33020);
          break;
        case CARDDEF.SPIN.TYPE.NORMAL:
          if (closeSpinType == CARDDEF.SPIN.TYPE.EXTRA) {
            // Auto-spin stays off until the main machine's symbols have loaded, then AutoPlayTemp
            // is restored.
            toggleAutoSpin.isOn = false;
            InitMachine(this.myMachine, () => {
              toggleAutoSpin.isOn = AutoPlayTemp;
            });
            TichluyText.text = LanguageData.GetContent(LanguageData.ClientString.id_33021);
            textWinExtra.gameObject.SetActive(false);
            textTotalWin.gameObject.SetActive(true);
            money_save = 0;
            textWinExtra.text = money_save.ToString();
          }
          else if (closeSpinType != CARDDEF.SPIN.TYPE.NORMAL)
          {
            Logger.LogDebug(isScense, toggleAutoSpin.isOn, AutoPlayTemp);
            toggleAutoSpin.isOn = AutoPlayTemp;
          }
          if (ShowFree != null) ShowFree.SetActive(false);
          break;
      }

      this.currentSpinType = openSpinType;
    }


    /// <summary>
    /// Saves or clears the auto-spin setting for the round being left. Leaving MINIGAME takes the
    /// bonus panel's choice, FREE unlocks the buttons and stops auto-spin, and NORMAL hides the
    /// effects, saves the toggle and turns auto-spin off until OpenSpinState restores it.
    /// </summary>
    public void CloseSpinState(CARDDEF.SPIN.TYPE openSpinType, CARDDEF.SPIN.TYPE closeSpinType) {
      switch (closeSpinType) {
        case CARDDEF.SPIN.TYPE.MINIGAME:
          AutoPlayTemp = uIBonusgame.AutoPlay;
          toggleAutoSpin.isOn = false;
          break;
        case CARDDEF.SPIN.TYPE.FREE:
          if (ShowFree != null) ShowFree.SetActive(false);
          this.btnSpin.interactable = true;
          this.toggleAutoSpin.interactable = true;
          toggleAutoSpin.isOn = false;
          break;
        case CARDDEF.SPIN.TYPE.EXTRA:
          AutoPlayTemp = toggleAutoSpin.isOn;
          toggleAutoSpin.isOn = AutoPlayTemp;
          break;
        case CARDDEF.SPIN.TYPE.NORMAL:
          DisableEffect();
          Slot.DisableEffect();
          AutoPlayTemp = toggleAutoSpin.isOn;
          toggleAutoSpin.isOn = false;
          break;
      }
    }
    #endregion

    #region Send-> Receive message
    /// <summary>
    /// Register function receiver event
    /// </summary>
    public void registerOutEvents()
    {
      // Handlers are bound by method name, so renaming a handler below breaks the binding.
      // OnEnable and OnDisable keep this and deregisterOutEvents paired.
      Event.registerOut(EventName.UI.Base.OnEnterService, this, "OnEnterService");
      Event.registerOut(EventName.UI.SPIN.SSSpinResp, this, "SSSpinResp");
      Event.registerOut(EventName.UI.SPIN.SSGetHistoryResp, this, "SSGetHistoryResp");
      Event.registerOut(EventName.UI.SPIN.OnGetJackpotInfo, this, "OnGetJackpotInfo");
      Event.registerOut(EventName.UI.SPIN.SSX2ChanceResp, this, "OnSSX2Chance");
      Event.registerOut(EventName.UI.Base.SMOnActionFaild, this, "SMOnActionFaild");
      Event.registerOut(EventName.UI.SPIN.SSOpenUIResp, this, "SSOpenUIResp");
    }

    /// <summary>
    /// Unregister function receiver event
    /// </summary>
    public void deregisterOutEvents()
    {
      Event.deregisterOut(EventName.UI.Base.OnEnterService, this, "OnEnterService");
      Event.deregisterOut(EventName.UI.SPIN.SSSpinResp, this, "SSSpinResp");
      Event.deregisterOut(EventName.UI.SPIN.SSGetHistoryResp, this, "SSGetHistoryResp");
      Event.deregisterOut(EventName.UI.SPIN.OnGetJackpotInfo, this, "OnGetJackpotInfo");
      Event.deregisterOut(EventName.UI.SPIN.SSX2ChanceResp, this, "OnSSX2Chance");
      Event.deregisterOut(EventName.UI.Base.SMOnActionFaild, this, "SMOnActionFaild");
      Event.deregisterOut(EventName.UI.SPIN.SSOpenUIResp, this, "SSOpenUIResp");
    }
    #endregion

    #region Slot service
    public void EnterService()
    {
      // Sends the enter request only for a chosen service and subscribes to its service info. The
      // reply arrives through OnEnterService.
      if (serviceId > 0)
      {
        ClientApp.Ins.CallToServer("EnterServiceReq", new object[] { serviceId, 0, 0, 0 });
        AddServiceInfoListenerReq(serviceId);
      }
    }
    public void LeaveService()
    {
      // Needs both a service id and an index, so it is a no-op once MessageQuitResult or OnDestroy
      // have reset them.
      if (serviceId > 0 && SlotServiceIdx > -1)
      {
        RemoveServiceInfoListener(serviceId);
        ClientApp.Ins.CallToServer("LeaveServiceReq", new object[] { serviceId });
      }
    }

    public Int64 getMoney()
    {
      // Cash_Ruby reads the player's cash; any other type reads gold.
      if (this.moneyType == CARDDEF.MONEY.Cash_Ruby)
      {
        return ClientApp.thePlayer.cash;
      }
      else
      {
        return ClientApp.thePlayer.gold;
      }
    }
    #endregion

    #region Util
    public void SSSpin(byte lines)
    {
      // Records the balance before the request and sends the spin only once a service is entered.
      preMoney = getMoney();
      if (serviceId > 0)
      {
        ClientApp.Ins.CallToServer("SSSpinReq", new object[] { serviceId, lines});
      }
    }

    /// <summary>
    /// Sends the same spin request as SSSpin, but with a picked position instead of a line count.
    /// </summary>
    public void SpinMiniGame(byte posIndex) {
      if (serviceId > 0) {
        ClientApp.Ins.CallToServer("SSSpinReq", new object[] { serviceId, posIndex });
      }
    }

    public void SSX2Chance(int userArg)
    {
      // This request carries only userArg, without the service id.
      ClientApp.Ins.CallToServer("SSX2ChanceReq", new object[] { userArg });
    }

    public void SSOpenUIReq() {
      // Asks for the saved bag state, which arrives through SSOpenUIResp; OnEnterService calls it
      // after a successful enter.
      ClientApp.Ins.CallToServer("SSOpenUIReq", new object[] { this.serviceId });
    }

    public void SSGetHistory(int index)
    {
      ClientApp.Ins.CallToServer("SSGetHistoryReq", new object[] { serviceId, index });
    }

    public void AddServiceInfoListenerReq(int sid)
    {
      // Subscription and unsubscription go out as inward events tagged with the SLOT service type.
      Event.fireIn(EventName.Avatar.AddServiceInfoListenerReq, (ushort)ServiceType.SLOT, sid);
    }
    public void RemoveServiceInfoListener(int sid)
    {
      Event.fireIn(EventName.Avatar.RemoveServiceInfoListenerReq, (ushort)ServiceType.SLOT, sid);
    }
    #endregion

    #region Event
    /// <summary>
    /// Ignores services of other machines. itemID and itemHeld are parallel lists that replace the
    /// bag, and the saved round is then reopened with forceOpen.
    /// </summary>
    public void SSOpenUIResp(UInt16 serviceId, SLOT_BAGDATA slotBag, List<int> itemID, List<int> itemHeld, UInt16 errorCode)
    {
      if (!myMachine.ContentService(serviceId)) return;
      // The bag is the state now; a result left by an earlier normal spin is no longer current.
      this.serverResult = null;
      this.slotBag = slotBag;
      this.itemBags.Clear();
      for (int i = 0; i < itemID.Count; i++) {
        this.AddItemBag(itemID[i], itemHeld[i], serviceId);
      }

      ProcessNextRound(slotBag.spinType, slotBag.spinState, true);
    }

    /// <summary>
    /// Repeated ids add up, so ids 7 and 7 with counts 1 and 2 hold 3.
    /// </summary>
    void AddItemBag(int itemid,int itemNum,int serviceId) {
      Logger.LogWarning("SlotGameMgr", "AddItemBag", "itemid: " + itemid, "Item Number: " + itemNum, "Service ID" + serviceId);
      if (this.itemBags.ContainsKey(itemid))
      {
        this.itemBags[itemid] += itemNum;
      }
      else
      {
        this.itemBags.Add(itemid, itemNum);
      }
    }

    /// <summary>
    /// Adds moneyWin[0] to the session total, stores the result, adds any won items to the bag and
    /// marks the reply as received.
    /// </summary>
    public void SSSpinResp(Int64 matchId, UInt16 serviceId, Int32 userArg, Int32 spinType, Byte endSession, SLOT_SPINDATA spinData)
    {
      if (!myMachine.ContentService(serviceId)) return;
      winMoney += spinData.moneyWin[0];

      Logger.LogInfo("SlotGameMgr.SSSpinResp", serviceId, spinData.spinType.ToString(), "userArg: " + userArg.ToString(),
        "spinState: " + spinData.spinState, 
        string.Format("moneyWin: {0}", RendaLia.MIUtils.JsonSerialize(spinData.moneyWin)),
        spinData.showLine.Count, spinData.slot.Count, "wintype:" + spinData.option);
      ApplyResult(matchId, serviceId, userArg, spinType, spinData);
      for(int i = 0; i < spinData.itemID.Count; i++) {
        this.AddItemBag(spinData.itemID[i], spinData.itemHeld[i], serviceId);
      }

      isWaittingResponse = true;
    }

    protected virtual void ApplyResult(Int64 matchId, UInt16 serviceId, Int32 userArg, Int32 spinType, SLOT_SPINDATA spinData)
    {
      // Extra-round replies are read against extraMachine and all others against myMachine.
      if (spinType == (int)CARDDEF.SPIN.TYPE.EXTRA) {
        serverResult = new ServerResult(this.extraMachine);
      }
      else {
        serverResult = new ServerResult(this.myMachine);
      }
      serverResult.matchId = matchId;
      serverResult.serviceId = serviceId;
      serverResult.userArg = userArg;

      serverResult.spinData = spinData;

      Logger.LogInfo("ApplyResult", Facebook.MiniJSON.Json.Serialize(serverResult));
    }

    public void SSGetHistoryResp(UInt16 serviceId, List<SlotHistory> lsthistory, Int32 index, Int32 maxPage)
    {
      // Replies for other services are ignored; the page goes to the history panel when one is
      // assigned.
      if (!myMachine.ContentService(serviceId)) return;
      if (HisMgr != null) HisMgr.ShowHistory(lsthistory, index, maxPage);
    }

    public void SMOnActionFaild(UInt16 serviceId, CARDDEF.ACTION actionId, CARDDEF.ERROR_CODE errorCode)
    {
      if (!myMachine.ContentService(serviceId)) return;
      // Any failed action on this service stops the reels at once through StopReel.
      if (errorCode != CARDDEF.ERROR_CODE.SUCCESS)
      {     
        StopReel();
      }
    }

    /// <summary>
    /// On success the buttons unlock and the bag state is requested. NOTDEF shows a generic popup.
    /// Any other error shows its message and retries the enter after 2000 ms, and this repeats
    /// until the enter succeeds.
    /// </summary>
    public void OnEnterService(UInt16 serviceId, UInt16 errorCode)
    {
      if (!myMachine.ContentService(serviceId)) return;
      switch(CARDDEF.getErrorCode(errorCode))
      {
        case CARDDEF.ERROR_CODE.SUCCESS:
          ButtonEnable(true);
          SSOpenUIReq();
          break;
        case CARDDEF.ERROR_CODE.NOTDEF:
          MessageMgr.ShowPopup(LanguageData.ClientString.id_30000, LanguageData.ClientString.id_65535, new object[] { serviceId, "EnterService", errorCode }, MessageMgr.MsgType.None, null);
          break;
        default:
          MessageMgr.ShowPopup(errorCode);
          TimerHeap.AddTimer(2000, 0, () =>
          {
            EnterService();
          });
          break;
      }
    }

    /// <summary>
    /// lstSid and lstMoney are parallel lists. The first update after UnitBet keeps the delta of 10
    /// because the target is still 0; later updates to an idle counter with a positive target
    /// switch it to a delta of 0.001.
    /// </summary>
    public void OnGetJackpotInfo(List<UInt16> lstSid, List<int> lstMoney)
    {
      if (JackPot == null) return;
      if (!lstSid.Contains(serviceId)) return;
      int idex = lstSid.IndexOf(serviceId);
      if (idex < lstMoney.Count) {

        if (JackPot.InChange() == false && JackPot.Current() >= 0 && JackPot.Target() > 0) {
          JackPot.SetDelta(0.001f);
        }
        JackPot.ChangeTo(lstMoney[idex]);
      }

    }

    public void OnSSX2Chance(UInt16 serviceId, int money, List<short> result, int state, UInt16 error)
    {
      if (!myMachine.ContentService(serviceId)) return;
      
    }
    #endregion

    void OnApplicationFocus(bool hasFocus)
    {
      // Only records the pause flag; nothing else reacts to focus changes.
      isPaused = !hasFocus;

      if (isPaused) {
        return;
      }
    }

    bool isPaused = false;
    /// <summary>
    /// True when the app paused while a watchdog ran, so resuming starts a new one.
    /// </summary>
    bool isPauseInSpin = false;
    /// <summary>
    /// Pausing stops the reel animation, saves the auto-spin setting and cancels the watchdog.
    /// Resuming restores both and starts a full-length watchdog of NextRoundTime + 4 s, not the
    /// time that was left.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
      Logger.LogDebug(pauseStatus, toggleAutoSpin.isOn, AutoPlayTemp, TimeOverId);
      isPaused = pauseStatus;
      if (isPaused)
      {
        Slot.PauseSpin();
        AutoPlayTemp = toggleAutoSpin.isOn;
        if (TimeOverId > 0) {
          isPauseInSpin = true;
          TimerHeap.DelTimer(TimeOverId);
          TimeOverId = 0;
        }
      }
      else
      {
        Slot.ResumseSpin();
        toggleAutoSpin.isOn = AutoPlayTemp;
        if (isPauseInSpin) {
          TimeOverId = TimerHeap.AddTimer((UInt32)((NextRoundTime + 4) * 1000), 0, OnTimeOver);
        }
        isPauseInSpin = false;
      }
    }

  }
}
