/*
 * Holds one milestone row's money text and select button for other code to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemMilestone : MonoBehaviour {
    
    public Text MoneyText;
    public Button MilestoneSelectButton;

}
