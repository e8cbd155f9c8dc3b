using KBEngine;

namespace lib_mini_poker
{
    /// <summary>Mini poker's name for the slot win types: a spin without a winning hand.</summary>
    public static class MiniPokerWinType
    {
        public const CARDDEF.SPIN.WINTYPE MPWT_NULL = CARDDEF.SPIN.WINTYPE.NONE;
    }
}
