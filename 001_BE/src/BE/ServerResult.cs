/*
 * Presents one slot spin result from the server as read-only views over a spin-data record, with
 * the Machine supplying symbol lookup. Most properties reread the spin data on each access, while
 * symbol ids from the show set are cached once computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KBEngine;
using static GameData.Slot;

namespace BE
{
    public class ServerResult
    {
        public ServerResult(Machine info)
        {
            this.Info = info;
        }

        public Machine Info { get; set; }
		public Int64 matchId { get; set; }
		/// <summary>
		/// serviceId系列接口
		/// </summary>
		public ushort serviceId { get; set; }
		private int _userArg;
		public int userArg
		{
			get
			{
				return _userArg;
			}
			set
			{
				_userArg = value;
			}
		}
		public SLOT_SPINDATA spinData { get; set; }
		public CARDDEF.SPIN.TYPE spinType
		{
			get
			{
				return spinData.spinType;
			}
		}
		/// <summary>
		/// 中奖线条数
		/// </summary>
		public int lineNumber
		{
			get
			{
				// Shares the backing field with userArg, so setting userArg also sets the win line
				// count.
				return _userArg;
			}	
		}
		/// <summary>
		/// 状态
		/// </summary>
		public int spinState
		{
			get
			{
				return spinData.spinState;
			}
		}
		/// <summary>
		/// 服务器发来的symbol下标
		/// </summary>
		public List<int> SymbolIndexs 
		{
			get
			{
				return Info.GetSymbol(spinData.slot).ToList();
			}
		}
		/// <summary>
		/// 中线的符号下标
		/// </summary>
		public List<int> lineWinIndexs
		{
			get
			{
				// Parses each showLine element's text, so an element whose text is "3" yields 3.
				return spinData.showLine.Select(x => int.Parse(x.ToString())).ToList();
			}
		}
		/// <summary>
		/// 中奖类型
		/// </summary>
		public CARDDEF.SPIN.WINTYPE winType
		{
			get
			{
				return spinData.wintype;
			}
		}
		public int moneyWin
		{
			get
			{
				// Only normal spins report the first moneyWin entry; other spin types report 0.
				if(spinType == CARDDEF.SPIN.TYPE.NORMAL)
					return spinData.moneyWin[0];
				else
					return 0;
			}
		}
		//随机的符号ids
		private List<int> _setSymbols;
		public List<int> setSymbols
		{
			get
			{
				// Computed once, so assigning a new spinData later leaves this list stale.
				if(_setSymbols == null)
				{
					_setSymbols = Set.GetSymbolIds(spinData.showSet);
				}
                return _setSymbols;
			}
		}
    }
}
