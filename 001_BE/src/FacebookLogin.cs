/*
 * Wraps the Facebook SDK login in a lazily created singleton that reports the outcome through one
 * four-string callback. Login stores the callback, initializes the SDK first when needed, and then
 * requests read permissions. HandleResult pulls the user id and token from the result and calls
 * back with the derived values or with four empty strings.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public sealed class FacebookLogin
{
	private static FacebookLogin _ins;

	public static FacebookLogin Instance
	{
		get
		{
			if (_ins == null)
			{
				_ins = new FacebookLogin();
			}

			return _ins;
		}
	}

	private System.Action<string, string, string, string> onfinish;

	public void Login(System.Action<string, string, string, string> callback)
	{
		onfinish = callback;
		if (!FB.IsInitialized)
		{
			FB.Init(OnInitComplete);
		}
		else
		{
			OnLogin();
		}
	}

	void OnLogin()
	{
		FB.ActivateApp();
		FB.LogInWithReadPermissions(new List<string>() {"public_profile", "email", "user_friends"}, HandleResult);
	}

	void OnInitComplete()
	{
		OnLogin();
	}

	public void HandleResult(IResult result)
	{
		if (result != null && !string.IsNullOrEmpty(result.RawResult))
		{
			Debug.Log("Success Response");

			var dicResult = result.ResultDictionary;

			string accountname = "0";
			string accesstoken = string.Empty;

			// Both key spellings are checked for the id and for the token; when both spellings are
			// present, the snake_case one wins.
			if (dicResult.ContainsKey("user_id"))
			{
				accountname = dicResult["user_id"].ToString();
			}
			else if (dicResult.ContainsKey("userID"))
			{
				accountname = dicResult["userID"].ToString();
			}

			if (dicResult.ContainsKey("access_token"))
			{
				accesstoken = dicResult["access_token"].ToString();
			}
			else if (dicResult.ContainsKey("accessToken"))
			{
				accesstoken = dicResult["accessToken"].ToString();
			}

			//NOTE: check null
			if (!string.IsNullOrEmpty(accountname) && !string.IsNullOrEmpty(accesstoken))
			{
				string sFull = accountname;
				string sShort = accountname.Substring(0, 5);
				// With id 1234567890 and token abc, this gives the short name 12345 and the token
				// 1234567890.fb.abc.
				string sToken = string.Format("{0}.fb.{1}", accountname, accesstoken);

				Utils.Logger.LogInfo(accountname, accountname, sFull, sShort);
				onfinish(accountname, sFull, sShort, sToken);
				return;
			}
		}

		if (result != null)
		{
			if (!string.IsNullOrEmpty(result.Error))
				Debug.LogError("Error Response: " + result.Error);
			else if (result.Cancelled)
				Debug.LogWarning("Cancelled Response: " + result.Error);
			else
				Debug.LogWarning("Empty Response: " + result.Error);
		}

		// On this failure path the callback still hears back, with empty strings, before message
		// 1107 is shown.
		onfinish(string.Empty, string.Empty, string.Empty, string.Empty);
		MessageMgr.ShowMess(1107, 0f);
	}
}
