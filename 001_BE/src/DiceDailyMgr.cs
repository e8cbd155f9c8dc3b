/*
 * Holds a set of dice transforms assigned in the Unity inspector.
 */
using UnityEngine;
using DG.Tweening;

public class DiceDailyMgr : MonoBehaviour
{
    [SerializeField] Transform[] dices;

    public void spin()
    {
    }
 }
