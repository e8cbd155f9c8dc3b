using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class betSliderManager : BSingleton<betSliderManager>
{
    public Slider slider;
    public Text currentValueText;
    [SerializeField]
    Text cuoc1Text;
    [SerializeField]
    Text cuoc2Text;
    [SerializeField]
    Text cuoc3Text;
    [SerializeField]
    Text AllInText;
    public float currentValue;
    int allInt;
    public void initSlider(GameData.RoomServices gameinfo)
    {
        AllInText.transform.parent.gameObject.SetActive(false);
        if (gameinfo != null)
        {
            int min = gameinfo.minBet;
            int max = gameinfo.maxBet;
            // Ten slider steps across the range, e.g. min 1000 and max 11000 give step 1000.
            int step = (max - min) / 10;
            setSLiderUnit(min, max, step);
        }
        
    }
    int UnitPerSlide = 500;
    void setSLiderUnit(int min,int max, int step)
    {
        currentValue = min;
        slider.minValue = min;
        slider.maxValue = max;
        currentValueText.text = currentValue.ToString();
        UnitPerSlide = step;
        // Preset bets at 80%, 60% and 30% of the range; with 1000 to 11000 they are 9000, 7000 and
        // 4000.
        cuoc1Text.text = (max - 0.2f * (max - min)).ToString();
        cuoc2Text.text = (max - 0.4f * (max - min)).ToString();
        cuoc3Text.text = (max - 0.7f * (max - min)).ToString();
        AllInText.text = Utilities.formatMoney(max);
        allInt = max;
    }
    public void onChangeSliderBet()
    {
        // Snaps to the nearest step counted from the minimum, e.g. 3400 with min 500 and step 1000 becomes 3500.
        currentValue = slider.minValue + Mathf.Round((slider.value - slider.minValue) / UnitPerSlide) * UnitPerSlide;
        // The maximum, which may lie off the steps, is a stop too: a value nearer to it than to its step takes it.
        if (slider.maxValue - slider.value < Mathf.Abs(slider.value - currentValue))
            currentValue = slider.maxValue;
        // The all-in label shows only when the snapped value exactly equals the maximum.
        if (currentValue == allInt)
        {
            AllInText.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            AllInText.transform.parent.gameObject.SetActive(false);
        }
        currentValueText.text = currentValue.ToString();
    }
}
