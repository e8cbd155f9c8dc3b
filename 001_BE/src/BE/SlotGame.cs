using System;
using System.Collections.Generic;
using KBEngine;
using UnityEngine;

namespace BE
{
    public enum SlotReturnCode
    {
        Ok,
        InSpin,
        NoGold,
    }

    /// <summary>Kind of a reel symbol, as the game data's Symbol.WILDTYPE numbers it.</summary>
    public enum SymbolType
    {
        Normal = 0,
        WildCell = 1,
        WildColumn = 2,
        WildFixed = 3,
        Scatter = 4,
        Bonus = 5,
    }

    /// <summary>One symbol of the machine: its data id, the object shown for it and its kind.</summary>
    public class Symbol
    {
        public Symbol(int id, GameObject prefab, SymbolType type)
        {
            this.id = id;
            this.prefab = prefab;
        }

        public int id;
        public GameObject prefab;
    }

    /// <summary>A pay line: the row it crosses on each reel, and its colour (hex RRGGBB).</summary>
    public class Line
    {
        public Line(int[] pos, string color)
        {
            this.pos = pos;
        }

        public int[] pos;
        /// <summary>Shown while the line is a winning line (made by SlotGame.MarkerCreate).</summary>
        public GameObject marker;
    }

    /// <summary>One reel: the symbols (indexes into SlotGame.Symbols) shown top to bottom.</summary>
    public class Reel
    {
        public Reel(SlotGame slot, int index, int rows)
        {
            this.slot = slot;
            Cells = new List<int>();
            for (int i = 0; i < rows; i++) Cells.Add(0);
            GameObject go = new GameObject("Reel" + index);
            go.transform.SetParent(slot.transform);
            root = go.transform;
        }

        readonly SlotGame slot;
        readonly Transform root;
        readonly List<GameObject> shown = new List<GameObject>();
        public List<int> Cells { get; private set; }

        /// <summary>Stops at once on the symbols already shown.</summary>
        public void Stop()
        {
        }

        /// <summary>Stops on the given symbols (indexes into Symbols), top to bottom.</summary>
        public void StopOn(List<int> symbols)
        {
            for (int i = 0; i < Cells.Count && i < symbols.Count; i++)
            {
                Cells[i] = symbols[i];
            }
            Show();
        }

        public void SetCell(int row, int symbol)
        {
            if (row >= 0 && row < Cells.Count)
            {
                Cells[row] = symbol;
                Show();
            }
        }

        public void Destroy()
        {
            Clear();
            if (root) UnityEngine.Object.Destroy(root.gameObject);
        }

        void Clear()
        {
            foreach (GameObject go in shown)
            {
                if (slot.Pool != null) slot.Pool.Despawn(go);
            }
            shown.Clear();
        }

        /// <summary>Puts each cell's symbol object on the reel, one cell height apart.</summary>
        public void Show()
        {
            Clear();
            if (slot.Pool == null)
            {
                return;
            }
            for (int row = 0; row < Cells.Count; row++)
            {
                Symbol symbol = slot.GetSymbol(Cells[row]);
                if (symbol == null || symbol.prefab == null)
                {
                    continue;
                }
                GameObject go = slot.Pool.Spawn(symbol.prefab, root);
                go.transform.localPosition = new Vector3(0, -row * slot.CellHeight, 0);
                shown.Add(go);
            }
        }
    }

    /// <summary>What the last spin won, as the reels show it.</summary>
    public class GameResult
    {
        public List<Line> Wins = new List<Line>();
        /// <summary>Free spins played and granted by the reels themselves (server rounds are the manager's).</summary>
        public int FreeSpinCount;
        public int FreeSpinTotalCount;

        public bool InFreeSpin()
        {
            return FreeSpinCount < FreeSpinTotalCount;
        }
    }

    /// <summary>
    /// The reels of a slot machine. A spin runs until the server's result is in (the manager's
    /// isWaittingResponse) and MinSpinTime has passed; the reels then stop one by one on the result
    /// (OnReelStop), the winning lines light up (OnSpinEnd), each due splash is shown in turn
    /// (OnSplashShow / OnSplashHide) and the round ends (OnSplashEnd).
    /// </summary>
    public class SlotGame : MonoBehaviour
    {
        public const int SPLASH_WIN = 0;
        public const int SPLASH_HUGEWIN = 1;
        public const int SPLASH_JACKPOT = 2;
        const int SplashKinds = 3;

        public SlotGameMgr slotMgr;
        public int ReelCount = 5;
        public int RowCount = 3;
        public float MinSpinTime = 2.5f;
        public float ReelStopInterval = 0.2f;
        public float CellHeight = 100f;

        public List<Line> Lines = new List<Line>();
        public List<Symbol> Symbols = new List<Symbol>();
        public List<Reel> Reels = new List<Reel>();
        public GameResult gameResult = new GameResult();

        /// <summary>Pending splashes per kind; SplashActive is the kind being worked through.</summary>
        public int[] SplashCount = new int[SplashKinds];
        public int SplashActive = SplashKinds;

        public bool InSpin { get; set; }
        public bool InSplashShow { get; set; }

        public int Line { get; private set; }
        public int RealBet { get; set; }
        public long TotalBet
        {
            get { return (long)RealBet * Line; }
        }
        public long Gold { get; set; }

        enum State { Idle, Spinning, Stopping, Splash }
        State state = State.Idle;
        float stateTime;
        int nextReel;
        bool paused;
        GameObject markerRoot;

        public BEObjectPool Pool
        {
            get { return slotMgr != null ? slotMgr.ObjectPool : null; }
        }

        void Awake()
        {
            Line = 1;
        }

        public Symbol GetSymbol(int index)
        {
            return index >= 0 && index < Symbols.Count ? Symbols[index] : null;
        }

        /// <summary>Puts a loaded symbol at its place in the machine's symbol list.</summary>
        public void SymbolInsert(int index, Symbol symbol)
        {
            while (Symbols.Count <= index)
            {
                Symbols.Add(null);
            }
            Symbols[index] = symbol;
        }

        /// <summary>Number of paid lines, wrapping to 1 past the last line.</summary>
        public void LineSet(int line)
        {
            int max = Math.Max(1, Lines.Count);
            Line = line < 1 || line > max ? 1 : line;
        }

        public bool Spinable()
        {
            return !InSpin && !InSplashShow && state == State.Idle && !paused && Symbols.Count > 0;
        }

        public SlotReturnCode Spin()
        {
            if (InSpin || state != State.Idle)
            {
                return SlotReturnCode.InSpin;
            }
            bool paid = slotMgr == null || slotMgr.currentSpinType == CARDDEF.SPIN.TYPE.NORMAL;
            if (paid && !gameResult.InFreeSpin() && Gold < TotalBet)
            {
                return SlotReturnCode.NoGold;
            }
            if (gameResult.InFreeSpin())
            {
                gameResult.FreeSpinCount++;
            }
            else if (paid)
            {
                Gold -= TotalBet;
            }
            DisableEffect();
            gameResult.Wins.Clear();
            InSpin = true;
            SetState(State.Spinning);
            return SlotReturnCode.Ok;
        }

        public void PauseSpin()
        {
            paused = true;
        }

        public void ResumseSpin()
        {
            paused = false;
        }

        /// <summary>Makes one marker per line (hidden), under a "Lines" child.</summary>
        public void MarkerCreate()
        {
            if (markerRoot) Destroy(markerRoot);
            markerRoot = new GameObject("Lines");
            markerRoot.transform.SetParent(transform);
            for (int i = 0; i < Lines.Count; i++)
            {
                GameObject marker = new GameObject("Line" + i);
                marker.transform.SetParent(markerRoot.transform);
                marker.SetActive(false);
                Lines[i].marker = marker;
            }
        }

        /// <summary>Hides the winning-line markers.</summary>
        public void DisableEffect()
        {
            foreach (Line line in Lines)
            {
                if (line.marker) line.marker.SetActive(false);
            }
        }

        public void SetRandomSymbolToReel()
        {
            BuildReels(LayoutReels(), LayoutRows());
            if (Symbols.Count == 0)
            {
                return;
            }
            foreach (Reel reel in Reels)
            {
                for (int row = 0; row < reel.Cells.Count; row++)
                {
                    reel.Cells[row] = UnityEngine.Random.Range(0, Symbols.Count);
                }
                reel.Show();
            }
        }

        /// <summary>Restores a saved symbol (index into Symbols) on a reel's middle row; id is the saved round's id.</summary>
        public void SetSymbolToReel(int reel, int symbol, int id)
        {
            if (reel < 0 || reel >= Reels.Count)
            {
                Utils.Logger.LogWarning("SetSymbolToReel: no reel", reel, symbol, id);
                return;
            }
            Reels[reel].SetCell(Reels[reel].Cells.Count / 2, symbol);
        }

        /// <summary>Reels needed by the lines (one row digit per reel), else ReelCount.</summary>
        int LayoutReels()
        {
            return Lines.Count > 0 && Lines[0].pos.Length > 0 ? Lines[0].pos.Length : ReelCount;
        }

        int LayoutRows()
        {
            int rows = 0;
            foreach (Line line in Lines)
            {
                foreach (int p in line.pos) rows = Math.Max(rows, p + 1);
            }
            return rows > 0 ? rows : RowCount;
        }

        void BuildReels(int reels, int rows)
        {
            if (Reels.Count == reels && (reels == 0 || Reels[0].Cells.Count == rows))
            {
                return;
            }
            foreach (Reel reel in Reels) reel.Destroy();
            Reels.Clear();
            for (int i = 0; i < reels; i++)
            {
                Reels.Add(new Reel(this, i, rows));
            }
        }

        void SetState(State s)
        {
            state = s;
            stateTime = 0;
        }

        void Update()
        {
            if (paused || slotMgr == null)
            {
                return;
            }
            if (!InSpin && (state == State.Spinning || state == State.Stopping))
            {
                // The manager stopped the reels itself (StopReel) and ends the round on its own.
                SetState(State.Idle);
                return;
            }
            stateTime += Time.deltaTime;
            switch (state)
            {
                case State.Spinning:
                    if (stateTime >= MinSpinTime && slotMgr.isWaittingResponse)
                    {
                        PlaceResult();
                        nextReel = 0;
                        SetState(State.Stopping);
                    }
                    break;
                case State.Stopping:
                    if (stateTime >= ReelStopInterval || nextReel == 0)
                    {
                        if (nextReel < Reels.Count)
                        {
                            Reels[nextReel].StopOn(resultCells.Count > nextReel ? resultCells[nextReel] : Reels[nextReel].Cells);
                            slotMgr.OnReelStop(nextReel);
                            nextReel++;
                            stateTime = 0;
                        }
                        if (nextReel >= Reels.Count)
                        {
                            EndSpin();
                        }
                    }
                    break;
                case State.Splash:
                    if (!InSplashShow)
                    {
                        NextSplash();
                    }
                    break;
            }
        }

        List<List<int>> resultCells = new List<List<int>>();

        /// <summary>Reads the server's reels (one list of symbol ids per reel) as symbol indexes.</summary>
        void PlaceResult()
        {
            resultCells.Clear();
            ServerResult result = slotMgr.serverResult;
            if (result == null || result.spinData == null || result.spinData.slot == null)
            {
                return;
            }
            foreach (List<short> ids in result.spinData.slot)
            {
                resultCells.Add(result.Info.GetSymbol(ids));
            }
            if (resultCells.Count > 0)
            {
                BuildReels(resultCells.Count, resultCells[0].Count);
            }
        }

        void EndSpin()
        {
            InSpin = false;
            ServerResult result = slotMgr.serverResult;
            if (result != null)
            {
                foreach (int idx in result.lineWinIndexs)
                {
                    if (idx >= 0 && idx < Lines.Count)
                    {
                        gameResult.Wins.Add(Lines[idx]);
                        if (Lines[idx].marker) Lines[idx].marker.SetActive(true);
                    }
                }
                if (slotMgr.logcsv != null)
                {
                    slotMgr.logcsv.Add(DateTime.Now.ToString("s"), result.serviceId, result.matchId, RealBet, Line, result.moneyWin, result.winType);
                }
            }
            slotMgr.OnSpinEnd();

            for (int i = 0; i < SplashKinds; i++) SplashCount[i] = 0;
            if (result != null && result.moneyWin > 0)
            {
                switch (result.winType)
                {
                    case CARDDEF.SPIN.WINTYPE.HUGE: SplashCount[SPLASH_HUGEWIN] = 1; break;
                    case CARDDEF.SPIN.WINTYPE.JACKPOT: SplashCount[SPLASH_JACKPOT] = 1; break;
                    default: SplashCount[SPLASH_WIN] = 1; break;
                }
            }
            SplashActive = 0;
            InSplashShow = false;
            SetState(State.Splash);
            NextSplash();
        }

        /// <summary>Shows the next pending splash kind, or ends the round when none is left.</summary>
        void NextSplash()
        {
            while (SplashActive < SplashKinds && SplashCount[SplashActive] <= 0)
            {
                SplashActive++;
            }
            if (SplashActive >= SplashKinds)
            {
                SetState(State.Idle);
                slotMgr.OnSplashEnd();
                return;
            }
            int kind = SplashActive;
            InSplashShow = true;
            slotMgr.OnSplashShow(kind);
            if (slotMgr.uISGSplash == null)
            {
                // No splash panel to time it: hide it straight away.
                slotMgr.OnSplashHide(kind);
            }
        }
    }
}
