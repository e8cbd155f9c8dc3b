/*
 * Asset of per-die start positions, Euler start rotations and spin axes, indexed by die as DiceMgr
 * reads them.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TaixiuConfig", menuName = "GameConfiguration/TaixiuConfig", order = 1)]
public class TaixiuConfig : ScriptableObject
{
    public List<Vector3> posList = new List<Vector3>();
    public List<Vector3> rotateList = new List<Vector3>();
    public List<Vector3> spinList = new List<Vector3>();
}
