/*
 * Declares the DanhBienCase values that PlayerManager.SetDanhBienCase switches on.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public partial class PlayerManager
{
    public enum DanhBienCase
    {
        flippedCard,
        battleStop,
        chuaRequestDanhBien,
        receivedRequestedDanhBien,
        acceptedDanhBien
    };
}
