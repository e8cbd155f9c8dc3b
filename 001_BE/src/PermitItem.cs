/*
 * Keeps its GameObject active only while every listed config permission and every listed user
 * permission is allowed, rechecking in Awake, Start and OnEnable.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PermitItem : MonoBehaviour {
    public List<string> permitNames;
    public List<string> permitUsers;
    bool bAllow = true;

	void Awake()
    {
        if (permitNames == null)
        {
            permitNames = new List<string>();
        }
        if (permitUsers == null)
        {
            permitUsers = new List<string>();
        }
        SetAllow();
    }
	// Use this for initialization
	void Start () {
        SetAllow();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    void OnEnable()
    {
        SetAllow();
    }

    void SetAllow()
    {
        bAllow = true;
        // Stops at the first name the game config refuses: with names {a, b} and b refused, the
        // item is hidden and users are not checked. Empty lists leave it shown.
        foreach (string item in permitNames)
        {
            bAllow = ClientApp.gameConfig.isAllow(item);
            if (!bAllow)
            {
                break;
            }
        }
        if(bAllow && permitUsers.Count > 0)
        {
            foreach (string item in permitUsers)
            {
                bAllow = ClientApp.Misrv.user.isAllow(item);
                if (!bAllow)
                {
                    break;
                }
            }
        }
        // Once the object is deactivated here, OnEnable runs again only if something else
        // activates it.
        this.gameObject.SetActive(bAllow);
    }
}
