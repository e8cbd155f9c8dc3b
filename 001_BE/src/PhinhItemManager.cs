using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class PhinhItemManager : MonoBehaviour
{
    [SerializeField] private Sprite[] phinhSpriteList;

    private Image phinhImage;
    public int currentMoney;
    private int[] moneyMilestones = new int[] { 1000, 5000, 10000, 50000, 100000, 500000, 1000000, 5000000, 10000000, 50000000 };

    void Start()
    {
        phinhImage = GetComponent<Image>();
        resetPhinh();
    }

    public void resetPhinh()
    {
        currentMoney = 0;
        phinhImage.sprite = phinhSpriteList[0];
    }

    public void setPhinh(int money)
    {
        currentMoney += money;

        bool isSuccess = false;

        // Picks sprite i when the running total lies below milestone i+1 and not below milestone i;
        // for example, 7000 lies between 5000 and 10000 and gives sprite 1, and 5000 gives sprite 1
        // too. Totals below 5000 give sprite 0.
        for (int i = 0; i < moneyMilestones.Length - 1; i++)
        {
            if (currentMoney < moneyMilestones[i + 1])
            {
                phinhImage.sprite = phinhSpriteList[i];
                isSuccess = true;
                break;
            }
        }

        // A total from the last milestone up shows the last sprite.
        if (!isSuccess)
        {
            phinhImage.sprite = phinhSpriteList[phinhSpriteList.Length - 1];
        }
    }
}
