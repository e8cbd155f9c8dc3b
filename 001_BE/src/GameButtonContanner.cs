/*
 * Parents game buttons into a grid until the count set by SetRowCount is reached, and records
 * which button type the group holds so callers can find a matching container that is not yet full.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameButtonContanner : MonoBehaviour {
  
  public GridLayoutGroup gridGroup;

  int NumObj;

  GameData.GameButtonData.ButtonType btnType;

  void Start () {

  }

  // Update is called once per frame
  void Update () {
    
  }

  /// <summary>
  /// The count is both the grid constraint and the capacity; a count of 1 gets 690-high cells
  /// instead of 315. Resetting NumObj does not detach existing children.
  /// </summary>
  public void SetRowCount(int rowcount, GameData.GameButtonData.ButtonType type) {
    gridGroup.constraintCount = rowcount;
    float height = 315;
    if (rowcount == 1) {
      height = 690;
    }
    gridGroup.cellSize = new Vector2(315, height);
    btnType = type;
    NumObj = 0;
  }

  public bool AddObject(GameObject gameButton) {
    // Rejects the button once the tally equals the capacity, so call SetRowCount first.
    if (NumObj == gridGroup.constraintCount) {
      return false;
    }
    NumObj++;
    gameButton.transform.SetParent(this.transform);
    gameButton.transform.localScale = Vector3.one;
    gameButton.SetActive(true);
    return true;
  }

  public void SetActive(bool active) {
    this.gameObject.SetActive(active);
  }

  public bool isActive() {
    return this.gameObject.activeSelf;
  }

  public bool isFull() {
    return (gridGroup.constraintCount == NumObj);
  }

  public bool isSameType(GameData.GameButtonData.ButtonType type) {
    return (btnType == type);
  }
}
