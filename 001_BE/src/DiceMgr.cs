/*
 * Runs one throw of several dice and reports when all of them have landed. Awake takes each die's
 * Thrower, Spinner and Dice components into lists that share the order of dieces, and subscribes
 * OnShowNumber to each die. ThrowDice stores the callback, resets poses from the first config,
 * assigns the wanted faces and triggers spin and throw. Each reported number is collected, and
 * once every die has reported, the stored callback runs. ThrowDice must run before any die
 * reports, because it creates lstNumbers.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiceMgr : SingletonMonoBehaviour<DiceMgr>
{
    [SerializeField]
    private GameObject[] dieces;
        
    /// <summary>
    /// Parallel to dieces, like spinnerList and diceList: index i always means the same die.
    /// </summary>
    private List<DiceMaster.Thrower> throwerList = new List<DiceMaster.Thrower>();

    private List<DiceMaster.Spinner> spinnerList = new List<DiceMaster.Spinner>();

    private List<DiceMaster.Dice> diceList = new List<DiceMaster.Dice>();
        
    public List<TaixiuConfig> configList = new List<TaixiuConfig>();

    Vector3[] fixedRotationResult = new Vector3[] {
        new Vector3(0,90f,0),//0
        new Vector3(270f,0,0),//1
        new Vector3(0,180f,0),//2
        new Vector3(0,0,0),//3
        new Vector3(90f,0,0),//4
        new Vector3(0,270f,0)//5
    };

    [SerializeField]
    private int result1 = 0;

    [SerializeField]
    private int result2 = 0;

    [SerializeField]
    private int result3 = 0;

    private List<int> lstNumbers;
    private System.Action OnFinish;

    public override void Awake()
    {
        base.Awake();

        //Init
        for (int i = 0; i < dieces.Length; i++)
        {
            throwerList.Add(dieces[i].GetComponent<DiceMaster.Thrower>());
            spinnerList.Add(dieces[i].GetComponent<DiceMaster.Spinner>());

            DiceMaster.Dice dice = dieces[i].GetComponent<DiceMaster.Dice>();
            // Every entry in dieces needs a Dice component, because the listener is attached with
            // no null check.
            dice.onShowNumber.AddListener(OnShowNumber);
            diceList.Add(dice);
        }
    }
        
    private void OnGUI()
    {
    }
        
    /// <summary>
    /// result needs an entry for each die, and at least three because of the log line; each call
    /// replaces any earlier callback.
    /// </summary>
    public void ThrowDice(int[] result, System.Action OnFinish)
    {
        this.OnFinish = OnFinish;
        
        Debug.LogWarning(result[0] + " " + result[1] + " " + result[2]);
        // Only the first config is used, so its posList, rotateList and spinList each need one
        // entry per die.
        TaixiuConfig config = this.configList[0];

        ResetTrans(config);

        // A fresh list per throw keeps reports from an earlier throw out of the count.
        lstNumbers = new List<int>();
        for (int i = 0; i < spinnerList.Count; i++)
        {
            //Apply result
            diceList[i].face = result[i];

            //Apply throw force/dir
            spinnerList[i].axis = config.spinList[i];
            spinnerList[i].Trigger();

            //Throw dice
            throwerList[i].Trigger();
        }
    }

    public void OnShowNumber(int number)
    {
        lstNumbers.Add(number);
        // With three dice the third report fires OnFinish once; a fourth would make the count 4
        // and fire nothing.
        if (lstNumbers.Count == dieces.Length)
        {
            if (OnFinish != null)
                OnFinish();
        }
    }

    /// <summary>
    /// Sets faces only: no reset, no trigger and no callback, and it looks components up again
    /// instead of using diceList.
    /// </summary>
    public void SetDiceResultWithoutThrow(int[] result)
    {
        for (int i = 0; i < spinnerList.Count; i++)
        {
            //Apply result
            dieces[i].GetComponent<DiceMaster.Dice>().face = result[i];
        }
    }

    private void ResetTrans(TaixiuConfig config)
    {
        for(int i=0; i<dieces.Length; i++)
        {
            dieces[i].transform.localPosition = config.posList[i];
            // rotateList holds Euler angles in degrees, turned into a rotation here.
            dieces[i].transform.localRotation = Quaternion.Euler(config.rotateList[i]);
        }
    }
}
