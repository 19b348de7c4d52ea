using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic; // For Lists
using System.Text; // For StringBuilder

/// <summary>
/// Main menu screen: the online buttons follow the sign-in state, and saved local games are listed
/// with pooled buttons.
/// </summary>
public class MainMenu : CanvasScreen
{
	// Serializable fields are references to the main menu screens
	[SerializeField]
	private CanvasScreen mSinglePlayerScreen;
	[SerializeField]
	private CanvasScreen mPassAndPlayScreen;
	[SerializeField]
	private CanvasScreen mPlayOnlineScreen;
	[SerializeField]
	private CanvasScreen mHowToPlayScreen;
	[SerializeField]
	private Scorecard mScorecardScreen;

	// Online section
	[SerializeField]
	private GameObject mSignInButton;
	[SerializeField]
	private GameObject mOnlineChallengeButton;
	[SerializeField]
	private GameObject mOnlineActivityButton;
	// Saved local games section
	[SerializeField]
	private GameObject mSavedLocalGamesSection;
	[SerializeField]
	private Transform mPrefabSavedGameButton;
	[SerializeField]
	private Sprite mPrefabSavedSinglePlayerSprite;
	[SerializeField]
	private Sprite mPrefabSavedPassAndPlaySprite;
	private List<SavedGameButton> mSavedGameButtons = new List<SavedGameButton>();

	// Called when the screen is about to be shown
	public override void OnShowScreenBefore()
	{
		UpdateOnlineSection();
		AdManager.Instance.ShowBanner();
	}


	// Called when clicking on the single player button
	public void OnClickSinglePlayer()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		MainScreenManager.OpenFromRight(mSinglePlayerScreen);
	}


	// Called when clicking on the pass and play button
	public void OnClickPassAndPlay()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		MainScreenManager.OpenFromRight(mPassAndPlayScreen);
	}


	// Called when clicking on the how to play button
	public void OnClickHowToPlay()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		MainScreenManager.OpenFromRight(mHowToPlayScreen);
	}
		
		
	// Called when clicking on the sign in button (should not be visible if already signed in)
	public void OnClickSignIn()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		OnlineManager.Instance.SignIn(null, false);
	}

	// Called when clicking on the new online game button (signs in first if needed)
	public void OnClickNewOnlineGame()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		if (OnlineManager.Instance.Authenticated)
			ShowOnlineChallengeScreen(true);
		else
			OnlineManager.Instance.SignIn(ShowOnlineChallengeScreen, false);
	}
		
	// Called when clicking on the show online activity button
	public void OnClickShowOnlineActivity()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		OnlineManager.Instance.ShowOnlineInbox(true);
	}
	
	// Shows the online challenge screen
	private void ShowOnlineChallengeScreen(bool success)
	{
		if (success)
			MainScreenManager.OpenFromRight(mPlayOnlineScreen);
		else
			OnlineManager.Instance.ShowConnectionError();
	}

	// Called when clicking on a saved game's button
	private void OnClickLoadGame(int saveId)
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		// The save is loaded only if the scorecard screen actually opened; OpenFromRight refuses
		// during a transition or an interactive sign-in.
		if (MainScreenManager.OpenFromRight(mScorecardScreen))
			SaveManager.LoadLocalSavedGame(saveId);
	}





	// Update the online section
	public void UpdateOnlineSection()
	{
		bool authenticated = OnlineManager.Instance.Authenticated;

		// Exactly one state is visible: either the sign-in button, or the challenge and activity
		// buttons.
		mSignInButton.SetActive(!authenticated);
		mOnlineChallengeButton.SetActive(authenticated);
		mOnlineActivityButton.SetActive(authenticated);
	}

	// Called by the save manager when a saved game has been created
	public void AddSavedGame(int saveId, Scorecard.GameType type, string[] names)
	{
		mSavedLocalGamesSection.SetActive(true);

		SavedGameButton savedGameButton = null;
		// Reuse the first hidden button; a new one is instantiated only when every pooled button
		// is showing.
		foreach (SavedGameButton otherSavedGameButton in mSavedGameButtons)
		{
			if (otherSavedGameButton.IsHidden)
			{
				savedGameButton = otherSavedGameButton;
				break;
			}
		}

		if (savedGameButton == null)
		{
			savedGameButton = new SavedGameButton(mPrefabSavedGameButton, mSavedLocalGamesSection.transform, OnClickLoadGame);
			mSavedGameButtons.Add(savedGameButton);
		}

		savedGameButton.SetInfo(saveId, type, names, (type == Scorecard.GameType.Singleplayer) ? mPrefabSavedSinglePlayerSprite : mPrefabSavedPassAndPlaySprite);
	}

	// Called by the save manager when a saved game has been removed
	public void RemoveSavedGame(int saveId)
	{
		foreach (SavedGameButton button in mSavedGameButtons)
		{
			// Only the first button with this id is hidden.
			if (button.SaveId == saveId)
			{
				button.Hide();
				// The count is static, so it covers the buttons of every main menu instance.
				if (SavedGameButton.ActiveButtonCount == 0)
				{
					mSavedLocalGamesSection.SetActive(false);
				}
				break;
			}
		}
	}

	private class SavedGameButton
	{
		private Transform mPrefab;

		private Image mImage;
		private TextMeshProUGUI mDescription;

		private Button mMainButton;
		private Button mRemoveButton;
		
		
		// Creates a new saved game button instance
		public SavedGameButton(Transform prefab, Transform parent, System.Action<int> onClickFunction)
		{
			mPrefab = Instantiate(prefab);

			// The prefab must have children named Image, Description and RemoveButton, and a
			// Button on its root.
			mImage = mPrefab.FindChild("Image").GetComponent<Image>();
			mDescription = mPrefab.FindChild("Description").GetComponent<TextMeshProUGUI>();

			mMainButton = mPrefab.GetComponent<Button>();
			// The lambdas read SaveId at click time, so a reused button reports the id from its
			// latest SetInfo call.
			mMainButton.onClick.AddListener(() =>
				{
					onClickFunction(SaveId);
				});
			mRemoveButton = mPrefab.FindChild("RemoveButton").GetComponent<Button>();
			mRemoveButton.onClick.AddListener(() =>
				{
					AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
					SaveManager.RemoveLocalSavedGame(SaveId);
				});

			// Passing false keeps the prefab's local position, rotation and scale under the new
			// parent.
			this.mPrefab.SetParent(parent, false);
		}


		private static int sActiveCount = 0;
		public static int ActiveButtonCount { get { return sActiveCount; } }


		// Returns the save id of this button
		public int SaveId { get; private set; }

		// Returns whether this button is hidden
		public bool IsHidden { get { return !mPrefab.gameObject.activeSelf; } }
		
		
		// Assigns the save id and updates the text
		private static StringBuilder sStringBuilder = new StringBuilder(64);
		public void SetInfo(int saveId, Scorecard.GameType type, string[] names, Sprite sprite)
		{
			SaveId = saveId;

			mImage.sprite = sprite;
				
			// Refresh the name and description text
			if (type == Scorecard.GameType.Singleplayer)
			{
				mDescription.text = "Single Player";
			}
			else
			{
				// The builder is shared by all buttons, so it is emptied before each use.
				sStringBuilder.Remove(0, sStringBuilder.Length);
				sStringBuilder.Append("Pass and Play\n<size=60%>");
				// Stops at the first empty name or after kMaxPassAndPlayPlayers entries, so names
				// must hold that many unless an empty one comes first. For names A, B, "" the text
				// is "Pass and Play\n<size=60%>A, B</size>".
				for (int p = 0; p < Scorecard.kMaxPassAndPlayPlayers && names[p] != string.Empty; p++)
				{
					if (p != 0)
						sStringBuilder.Append(", ");
					sStringBuilder.Append(names[p]);
				}
				sStringBuilder.Append("</size>");
				mDescription.text = sStringBuilder.ToString();
			}
				
			// Show the button
			Show();
		}
		
		// Displays the button
		private void Show()
		{
			// Moving to last sibling places a reused button after the others, where a new one
			// would go.
			mPrefab.SetAsLastSibling();
			mPrefab.gameObject.SetActive(true);
			++sActiveCount;
		}
		
		// Hides the button
		public void Hide()
		{
			// The guard keeps a repeated Hide from lowering the active count twice.
			if (IsHidden)
				return;
			
			mPrefab.gameObject.SetActive(false);
			--sActiveCount;
		}
	}
}
