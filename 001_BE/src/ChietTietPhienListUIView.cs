/*
 * Shows one bet from a round's detail as a list row with its time, bettor name, amount bet and
 * amount returned, and makes the row visible on each update.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;
using Randoms = UnityEngine.Random;
using KBEngine;
using RendaLia;


public class ChietTietPhienListUIView : MonoBehaviour
{

    [SerializeField]
    private Text thoigian;
    [SerializeField]
    private Text TenNguoiDat;
    [SerializeField]
    private Text TienDat;
    [SerializeField]
    private Text TienHoan;

    // Use this for initialization
    void Awake()
    {
    }
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdatePhien(TaiXiuMatchDetail chitietPhien)
    {
        SetActive(true);
        // Only the 24-hour time of day appears, with no date.
        thoigian.text = MIUtils.GetTime((int) chitietPhien.timeBet).ToString("HH:mm:ss");
        TenNguoiDat.text = chitietPhien.name;
        TienDat.text = Utilities.formatMoney(chitietPhien.moneyBet);
        TienHoan.text = Utilities.formatMoney(chitietPhien.moneyRet);
    }
    /// <summary>
    /// Hides or shows the whole row at once.
    /// </summary>
    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }


}
