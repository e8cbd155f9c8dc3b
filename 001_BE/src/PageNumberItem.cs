using System;
using UnityEngine;
using UnityEngine.UI;


    /// <summary>
    /// One page-number button; the click reports its ID to OnClick.
    /// </summary>
    public class PageNumberItem : MonoBehaviour
    {
        public Image Actived;
        public Text Number;
        public int ID;
        public Action<int> OnClick;

        void Awake()
        {
           
        }

        // Use this for initialization
        void Start()
        {
            // Start shows the ID set in the inspector, so a SetPage call before Start is redrawn
            // with the same value; the highlight is left to the list, which may have set it already.
            Number.text = ID.ToString();
        }
        public void ButtonClick()
        {
            if (OnClick != null)
            {
                OnClick(ID);
            }
        }
        public void SetPage(int page)
        {
            ID = page;
            if (Number != null)
            {
                Number.text = page.ToString();
            }
            

        }
        public void SetActived(bool active)
        {
            if (Actived != null)
            {
                Actived.gameObject.SetActive(active);
            }
            else
            {
               Utils.Logger.LogError("Actived isnull");
            }
        }
    }
