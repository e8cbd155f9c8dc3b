/*
 * Returns this popup's object to LeanPool when closed, instead of destroying it.
 */
using UnityEngine;
using Lean;

public class XepHangTaiXiuMgr : MonoBehaviour {
    
    public void ClosePopup()
    {
        LeanPool.Despawn(gameObject);
    }
}
