/*
 * Forwards each room and battle callback to the UIChanLeManager singleton. Only room entry waits
 * on the UI: the player list is passed on once GamePlayPage reports it is visible, and a false
 * result drops it.
 */
using System.Collections.Generic;
using KBEngine;
using UnityEngine;

/// <summary>
/// Game process for this mode: relays the room events to UIChanLeManager, as UIBaCayProcess does
/// for its table.
/// </summary>
public sealed class UIChanLeProcess : UIGameProcess
{
    public override void OnRoomEnter(ushort roomNo, int mainHand, List<PLAYER_INFOS> infos)
    {
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage("GamePlayPage", (visible) =>
        {
            if (visible)
            {
                // roomNo and infos are captured, so the values from this call are used when the
                // page shows.
                BSingleton<UIChanLeManager>.Instance.OnRoomEnter(roomNo, infos);
            }
        });
    }
    public override void OnPlayerEnterRoom(ushort roomNo, PLAYER_INFOS info)
    {
        // The remaining handlers forward at once and drop roomNo.
        BSingleton<UIChanLeManager>.Instance.OnPlayerEnterRoom(info);
    }
    public override void OnLeaveService(ushort retcode)
    {
        // retcode is not used; every leave-service call maps to onChangeRoom(1, 0).
        BSingleton<UIChanLeManager>.Instance.onChangeRoom(1, 0);
    }
    public override void OnPlayerLeaveRoom(ushort roomNo, int playerID)
    {
        BSingleton<UIChanLeManager>.Instance.onPlayerLeaveRoom(playerID);
    }
    public override void OnBattlePrepared(ushort roomNo)
    {
        BSingleton<UIChanLeManager>.Instance.OnBattlePrepared();
    }
    public override void OnBattleStop(ushort roomNo)
    {
        BSingleton<UIChanLeManager>.Instance.OnBattleStop();
    }
    public override void OnRegisterLeaveRoom(int playerID, ushort error_code)
    {
        BSingleton<UIChanLeManager>.Instance.onRegisterLeaveRoom(playerID, error_code);
    }
    public override void OnCancelLeaveRoom(int playerid, ushort error_code)
    {
        BSingleton<UIChanLeManager>.Instance.onCancelLeaveRoom(playerid, error_code);
    }
    public override void OnGetMatchData(MATCH_DATA matchdata)
    {
        BSingleton<UIChanLeManager>.Instance.onGetMatchData(matchdata);
    }
}
