using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic; // For LinkedList

public class PopupManager : MonoBehaviour
{
	// Static instance of this script
	public static PopupManager Instance { get; private set; }
	/// <summary>
	/// A static counter, so ids stay distinct across instances; -1 marks a popup that was never
	/// shown.
	/// </summary>
	private static int mOnId = 0;
	
	[SerializeField]
	private GameObject mBackgroundObject;
	[SerializeField]
	private GameObject mWindowObject;

	[SerializeField]
	private Image mWindowImage;
	
	[SerializeField]
	private TextMeshProUGUI mTitleText;
	[SerializeField]
	private TextMeshProUGUI mMessageText;
	[SerializeField]
	private TextMeshProUGUI mButtonOneText;
	[SerializeField]
	private TextMeshProUGUI mButtonTwoText;
	[SerializeField]
	private TextMeshProUGUI mButtonThreeText;
	
	[SerializeField]
	private GameObject mButtonOneObject;
	[SerializeField]
	private GameObject mButtonTwoObject;
	[SerializeField]
	private GameObject mButtonThreeObject;
	
	private PopupInfo mActivePopup;
	
	private LinkedList<PopupInfo> mInactiveInfoPool = new LinkedList<PopupInfo>();
	private LinkedList<PopupInfo> mActiveInfoPool = new LinkedList<PopupInfo>();

	
	// Disables the background at the start
	void Awake()
	{
		// The last Awake sets the shared instance.
		Instance = this;
		
		mBackgroundObject.SetActive(false);
	}
	
	
	// Shows only the background
	public void ShowBackground()
	{
		if (!mBackgroundObject.activeSelf)
		{
			// Hiding the window leaves a bare background, which HideBackground can remove later.
			mWindowObject.SetActive(false);
			mBackgroundObject.SetActive(true);
		}
	}

	// Hides the background if a popup is not showing
	public void HideBackground()
	{
		// The background stays while a popup window is showing.
		if (!mWindowObject.activeSelf)
			mBackgroundObject.SetActive(false);
	}





	// Popup templates, by their number of buttons
	public static class Template
	{
		/// <summary>
		/// Each value equals its button count, so it can be passed as buttonCount.
		/// </summary>
		public const int Loading = 0;
		public const int OkButton = 1;
		public const int OkCancelButton = 2;
		public const int OkCancelHideButton = 3;
	}

	// Importance of the popup
	public enum Importance
	{
		Standard,
		AlwaysOnTop,	// Keeps the last AlwaysOnTop popup on top unless busy
		HideOnBusy,		// Like standard, but will not show at all if currently busy
		HideOnBusyOrNew	// Normally hides on busy. If new, hides and never opens
	};

	// Stores popup information
	private class PopupInfo
	{
		public int Id;
		public int ButtonCount = 1;
		public Importance Importance;
		public string TitleText = string.Empty;
		public string MessageText = string.Empty;
		public string ButtonOneText = string.Empty;
		public string ButtonTwoText = string.Empty;
		public string ButtonThreeText = string.Empty;
		public Action ButtonOneFunction;
		public Action ButtonTwoFunction;
		public Action ButtonThreeFunction;
		public Action BusyHideFunction;
	}



	// Creates a popup
	public int CreatePopup(int buttonCount, Importance importance, string titleText, string messageText, string buttonOneText=null, Action buttonOneFunction=null, string buttonTwoText=null, Action buttonTwoFunction=null, string buttonThreeText=null, Action buttonThreeFunction=null, Action busyHideFunction=null)
	{
		// If we are busy and this popup hides if busy, cancel
		if (mActiveInfoPool.First != null && (importance == Importance.HideOnBusy || importance == Importance.HideOnBusyOrNew))
		{
			// If given an action to run when hidden due to being busy, run it 
			if (busyHideFunction != null)
				busyHideFunction();
				
			// Busy means any popup is active. This popup is never shown, and RemovePopup(-1)
			// matches nothing.
			return -1;
		}
		
		// Retreive an inactive element from the list
		PopupInfo info;
		// PopupInfo objects are pooled; every field is overwritten below, so nothing carries over
		// from an earlier popup.
		if (mInactiveInfoPool.Count == 0)
			info = new PopupInfo();
		else
		{
			info = mInactiveInfoPool.First.Value;
			mInactiveInfoPool.RemoveFirst();
		}
		
		// Store the information
		info.Id = mOnId++;
		info.ButtonCount = buttonCount;
		info.Importance = importance;
		// Null texts fall back to defaults; an empty string is kept as given.
		info.TitleText = (titleText != null) ? titleText : "Alert!";
		info.MessageText = (messageText != null) ? messageText : string.Empty;
		info.ButtonOneText = (buttonOneText != null) ? buttonOneText : "OK";
		info.ButtonTwoText = (buttonTwoText != null) ? buttonTwoText : "Cancel";
		info.ButtonThreeText = (buttonThreeText != null) ? buttonThreeText : "Hide";
		info.ButtonOneFunction = buttonOneFunction;
		info.ButtonTwoFunction = buttonTwoFunction;
		info.ButtonThreeFunction = buttonThreeFunction;
		info.BusyHideFunction = busyHideFunction;
		
		// If the active popup is a HideOnBusyOrNew, release it in favour of the new one
		if (mActivePopup != null && mActivePopup.Importance == Importance.HideOnBusyOrNew)
		{
			// Call the busy hide function if it exists
			if (mActivePopup.BusyHideFunction != null)
				mActivePopup.BusyHideFunction();
			
			// Only a popup that passed the busy check displaces an active HideOnBusyOrNew, which
			// runs its busy hide action first.
			RemovePopup(mActivePopup.Id);
		}
		
		// AlwaysOnTop pops will find the topmost AlwaysOnTop and insert before that one
		if (importance == Importance.AlwaysOnTop)
		{
			// The new popup goes after the leading run of AlwaysOnTop popups and ahead of all
			// others. With [Top1, Std1], adding Top2 gives [Top1, Top2, Std1], so Top1 stays
			// displayed.
			var iter = mActiveInfoPool.First;
			for (; iter != null; iter = iter.Next)
			{
				if (iter.Value.Importance != Importance.AlwaysOnTop)
					break;
			}
			
			if (iter != null)
				mActiveInfoPool.AddBefore(iter, info);
			else
				mActiveInfoPool.AddLast(info);
		}
		// Standard popups are always added last
		else
		{
			// A Standard popup waits until every popup ahead of it is removed.
			mActiveInfoPool.AddLast(info);
		}
		
		// Refresh the display
		UpdateActivePopup();
		
		// Return the Id of this popup
		return info.Id;
	}
	
	// Removes the popup with the associated id
	public void RemovePopup(int id)
	{
		// An unknown id removes nothing but still refreshes the display.
		for (var iter = mActiveInfoPool.First; iter != null; iter = iter.Next)
		{
			if (iter.Value.Id == id)
			{
				// Return to the inactive list
				mInactiveInfoPool.AddFirst(iter.Value);
				// The info goes back to the pool, so callers keep only the id and never the
				// object.
				mActiveInfoPool.Remove(iter);
				break;
			}
		}
		
		UpdateActivePopup();
	}
	
	// Updates the currently displayed popup to the topmost popup
	private void UpdateActivePopup()
	{
		// With no popups the background is hidden; otherwise the first entry in the list is the
		// one displayed.
		if (mActiveInfoPool.Count == 0)
		{
			mActivePopup = null;
			mBackgroundObject.SetActive(false);
			return;
		}
		
		// Update and show the new top message
		mActivePopup = mActiveInfoPool.First.Value;

		mWindowImage.color = UserSettings.ThemeColor;
		
		mTitleText.text = mActivePopup.TitleText;
		mMessageText.text = mActivePopup.MessageText;
		
		mButtonOneText.text = mActivePopup.ButtonOneText;
		mButtonTwoText.text = mActivePopup.ButtonTwoText;
		mButtonThreeText.text = mActivePopup.ButtonThreeText;
		
		mButtonOneObject.SetActive(mActivePopup.ButtonCount > 0);
		mButtonTwoObject.SetActive(mActivePopup.ButtonCount > 1);
		mButtonThreeObject.SetActive(mActivePopup.ButtonCount > 2);
		
		mBackgroundObject.SetActive(true);
		mWindowObject.SetActive(true);
	}
	
	// Called when clicking the button
	public void OnClickButton(int button)
	{
		if (mActivePopup == null)
			return;
		
		// The action is read before RemovePopup replaces mActivePopup. Running it afterwards lets
		// it open a new popup that is displayed.
		Action func = null;
		// Numbers other than 1 to 3 just close the popup.
		switch (button)
		{
		case 1:
			func = mActivePopup.ButtonOneFunction;
			break;
		case 2:
			func = mActivePopup.ButtonTwoFunction;
			break;
		case 3:
			func = mActivePopup.ButtonThreeFunction;
			break;
		}
		RemovePopup(mActivePopup.Id);
		
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);

		// Invoke the function after removing the popup
		if (func != null)
			func();
	}
	
	
	// Clicks the popup's last button if possible
	public bool OnBackPressed()
	{
		if (mActivePopup == null)
			return false;

		// Back presses the highest visible button, for example Cancel on an OK/Cancel popup. A
		// Loading popup has no buttons, so back is consumed without closing it.
		if (mActivePopup.ButtonCount > 0)
			OnClickButton(mActivePopup.ButtonCount);
		return true;
	}
}
