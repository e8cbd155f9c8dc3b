/*
 * Returns the assigned object go to the LeanPool when the close button is pressed.
 */
using UnityEngine;

public class ClosePopup : MonoBehaviour
{
    [SerializeField] private GameObject go;

    public void OnPressClosePopup()
    {
        Lean.LeanPool.Despawn(go);
    }
}
