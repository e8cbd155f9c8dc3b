/*
 * Tweens the object down to scalefactor while pressed and back to full scale on release, using
 * DOTween.
 */
using UnityEngine;
using DG.Tweening;

public class UIScaleOnPress : MonoBehaviour
{
    public float scalefactor = 0.9f;
    public float time = 0.2f;

    public void OnPress(bool pressed)
	{
		if (pressed)
		{
		   transform.DOScale(Vector3.one * scalefactor, time).SetEase(Ease.OutBounce);
        }
        else
		{
			// Release always returns to Vector3.one, not to whatever scale the object had before
			// the press.
			transform.DOScale(Vector3.one, time).SetEase(Ease.OutElastic);
        }
	}

    void OnPointerDown()
	{
        transform.DOScale(Vector3.one * scalefactor, time).SetEase(Ease.OutBounce);
    }

	void OnPointerUp()
	{
		transform.DOScale(Vector3.one, time).SetEase(Ease.OutElastic);
    }
}
