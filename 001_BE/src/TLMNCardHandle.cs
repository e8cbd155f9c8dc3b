/*
 * Drives one playing card's image, face and raised or resting position, with its pool lifetime.
 * ShowCard and RotateCardInfo put a face sprite on the card and ShowBackCard puts the back sprite
 * on it. A click flips the clicked flag and passes the card to the UITLMNManager.OnClickCard
 * callback. EnableClickCard raises or lowers the card with its outline against posStart.
 * UpdateLocalPosition must be used to move the card, so that later raise and reset calls work from
 * the new place.
 */
using DG.Tweening;
using KBEngine;
using Lean;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TLMNCardHandle : MonoBehaviour
{
    public CardInfo cardInfo;
    public TLMN_SwipeFinger SwipeControl;
    Image imgCard;
    Button btnCard;
    /// <summary>
    /// Resting position, first read in Awake. SetNormalPosition returns the card here and
    /// SetPositionChooseCard raises it from here.
    /// </summary>
    Vector3 posStart;
    Transform tf;
    public int idPosition;
    [SerializeField] Outline outLine;
    /// <summary>
    /// Selection flag. Clicks toggle it, EnableClickCard sets it directly and SetEnableClick clears
    /// it.
    /// </summary>
    public bool clicked;
    public ushort RoundId;

    void Awake()
    {
        imgCard = GetComponent<Image>();
        btnCard = GetComponent<Button>();
        outLine = GetComponent<Outline>();
        tf = transform;
        posStart = tf.localPosition;
    }

    /// <summary>
    /// Clicks are switched off first, so a card being revealed can't be selected. The tint is reset
    /// to white, clearing any grey from SetColor().
    /// </summary>
    public void ShowCard(CardInfo cardInfo, bool isRotate = true)
    {
        SetEnableClick(false);
        this.cardInfo = cardInfo;
        if(isRotate)
        {
            RotateCardInfo();
        }
        else
        {
            imgCard.transform.DORotate(new Vector3(imgCard.transform.rotation.x, 0, imgCard.transform.rotation.z), 0).OnComplete(() => {
                imgCard.sprite = Utilities.loadCardSprite(cardInfo);
            });
        }
        SetColor(Color.white);
    }

    /// <summary>
    /// Turns the card edge-on over 0.35 s and swaps the sprite while it is invisible. It then turns
    /// back to face forward after a further 0.35 s delay, which gives a flip of about one second in
    /// all.
    /// </summary>
    public void RotateCardInfo()
    {
        imgCard.transform.DORotate(new Vector3(imgCard.transform.rotation.x, 90, imgCard.transform.rotation.z), 0.35f).OnComplete(() => {
            
            imgCard.sprite = Utilities.loadCardSprite(cardInfo);
            imgCard.transform.DORotate(new Vector3(imgCard.transform.rotation.x, 0, imgCard.transform.rotation.z), 0.35f).SetDelay(0.35f);
        });
    }

    public void SetColor(UnityEngine.Color color)
    {
        imgCard.color = color;
    }

    public void SetColor()
    {
        SetColor(Color.gray);
    }

    public void SetPosition(int position)
    {
        idPosition = position;
    }

    public int GetPosition()
    {
        return idPosition;
    }

    public void ShowBackCard()
    {
        SetEnableClick(false);
        var uri = "PlayingCards/matsau1";
        SingletonMonoBehaviour<LoadAssets>.Instance.LoadSprite(uri, (Sprite sprite) =>
        {
            if (sprite == null)
            {
                Debug.LogWarning("not found sprite" + uri);
            }
            else
            {
                imgCard.sprite = sprite;
            }
        });
    }

    public void UpdateLocalPosition(Vector3 pos)
    {
        tf.localPosition = pos;
        posStart = pos;
    }

    public void SetNormalPosition()
    {
        tf.localPosition = posStart;
        EnableHighLight(false);
    }

    /// <summary>
    /// Changing clickability always clears the clicked flag, so a card that was raised is not
    /// counted as chosen any more.
    /// </summary>
    public void SetEnableClick(bool isEnable)
    {
        clicked = false;
        btnCard.enabled = isEnable;
    }

    /// <summary>
    /// Only the flag changes here. Raising or lowering the card is left to whoever handles
    /// UITLMNManager.OnClickCard, for example through EnableClickCard.
    /// </summary>
    public void OnClickCard()
    {
        clicked = !clicked;

        if (UITLMNManager.OnClickCard != null)
        {
            UITLMNManager.OnClickCard.Invoke(this);
        }
    }

    public void EnableClickCard(bool isEnable)
    {
        clicked = isEnable;

        if (clicked)
        {
            SetPositionChooseCard();
        }
        else
        {
            SetNormalPosition();
        }
    }

    /// <summary>
    /// Lifts the card 20 units above posStart, whatever its current position is, so calling this
    /// again doesn't stack the lift.
    /// </summary>
    public void SetPositionChooseCard()
    {
        tf.localPosition = new Vector3(posStart.x, posStart.y + 20, posStart.z);
        EnableHighLight(true);
    }

    public void EnableHighLight(bool isEnable)
    {
        outLine.enabled = isEnable;
    }

    /// <summary>
    /// The outline is cleared before the object goes back to LeanPool, so a reused instance doesn't
    /// show up highlighted.
    /// </summary>
    public void DeSpawn()
    {
        EnableHighLight(false);
        LeanPool.Despawn(gameObject);
    }
}
