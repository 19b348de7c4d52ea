using UnityEngine;
using System.Collections.Generic; // For LinkedList

public class MainScreenManager : MonoBehaviour
{
	public ActionBar ActionBarSetup;
	public CanvasScreen MainScreenSetup;

	private static ActionBar mActionBar;
	private static CanvasScreen mMainScreen;
	public static bool InScreenTransition = false;
	/// <summary>
	/// Stack of open screens: the main screen is first and the current screen is Last.
	/// </summary>
	private static LinkedList<CanvasScreen> mScreenList = new LinkedList<CanvasScreen>();

	
	
	// Called when the object is spawned
	// Sets up the action bar and opens the main screen
	private void Start()
	{
		mActionBar = ActionBarSetup;
		mActionBar.ShowUpArrow(false);

		mMainScreen = MainScreenSetup;
		mScreenList.AddLast(mMainScreen);
		mMainScreen.OpenInstantly();
	}




	// Backs out of the current screen, or exits to the main
	// menu if we are already there
	public static void GoUp(bool exitAtMainMenu)
	{
		// If we are in a transition, the player must be signing in
		if (InScreenTransition || (OnlineManager.Instance.Authenticating && !OnlineManager.Instance.SilentlyAuthenticating))
			return;

		// Reached only outside transitions and interactive sign-in; silent authentication does not
		// block going back.
		if (mScreenList.Last.Value != mMainScreen)
		{
			OpenFromLeft(mScreenList.Last.Previous.Value);
		}
		else if (exitAtMainMenu)
		{
			// At the main screen, moveTaskToBack sends the Android activity to the background
			// instead of quitting.
			using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
				jo.Call<bool>("moveTaskToBack", true);
			}
		}
	}

	// Closes the current screen and opens the referenced screen
	// beneath it
	public static bool OpenFromLeft(CanvasScreen screen)
	{
		// If we are in a transition, the player must be signing in
		if (InScreenTransition || mScreenList.Last.Previous == null || screen == mScreenList.Last.Value || (OnlineManager.Instance.Authenticating && !OnlineManager.Instance.SilentlyAuthenticating))
			return false;

		// The current screen is popped but the argument is not pushed, so callers pass the entry
		// now below it.
		mScreenList.Last.Value.CloseInstantly(false);
		mScreenList.RemoveLast();
		screen.SetAdSpace();
		screen.OpenInstantly();
		// The up arrow shows on every screen except the main one.
		mActionBar.ShowUpArrow(mScreenList.Last.Value != mMainScreen);
		return true;
	}

	// Opens the referenced main screen, closing the current screen
	public static bool OpenFromRight(CanvasScreen screen, bool force = false)
	{
		// If we already are on this screen, just return 
		if (screen == mScreenList.Last.Value)
			return true;

		// force skips only the transition and sign-in check; an already current screen returns
		// true even without it.
		if (!force)
		{
			// If we are in a transition, the player must be signing in
			if (InScreenTransition || (OnlineManager.Instance.Authenticating && !OnlineManager.Instance.SilentlyAuthenticating))
				return false;
		}

		// Store the last screen so we can close it later
		CanvasScreen prevScreen = mScreenList.Last.Value;

		// Remove this screen from the list if it is already there
		// New task screens will also close all screens that are not new tasks
		var iter = mScreenList.Last;
		// Walks from the end, removing any earlier copy of the screen. For example, with [Main, A,
		// B], opening A gives [Main, B, A]. A new-task screen also drops every screen that is not
		// a new task.
		while (iter != null)
		{
			if (iter.Value == screen || (screen.IsNewTask && !iter.Value.IsNewTask))
			{
				var nextIter = iter.Previous;
				mScreenList.Remove(iter);
				iter = nextIter;
			}
			else
			{
				iter = iter.Previous;
			}
		}

		// Close the old screen
		prevScreen.CloseInstantly(false);

		// Add the new screen and open it
		mScreenList.AddLast(screen);
		screen.SetAdSpace();
		screen.OpenInstantly();

		// Update the up arrow
		mActionBar.ShowUpArrow(mScreenList.Last.Value != mMainScreen);
		return true;
	}


	// Updates the ad space on the current canvas screen
	public static void UpdateAdSpace()
	{
		if (mScreenList.Last != null)
			mScreenList.Last.Value.SetAdSpace();
	}
	
	
	
	// Resets all main menu screens
	public static void ResetScreens()
	{
		if (mScreenList.Last.Value == mMainScreen)
			return;
		
		OpenFromLeft(mMainScreen);
		// After returning to the main screen, the stack is rebuilt so that it is the only entry.
		mScreenList.Clear();
		mScreenList.AddLast(mMainScreen);
	}


	// Called every frame, handles the back key
	public void Update()
	{
		// Escape goes to the first handler that consumes it: the popup, the upgrade popup, the
		// current screen, then GoUp.
		if (Input.GetKeyDown(KeyCode.Escape) && !PopupManager.Instance.OnBackPressed() && !UpgradePopup.Instance.OnBackPressed() && !mScreenList.Last.Value.OnBackPressed())
			GoUp(true);
	}
}
