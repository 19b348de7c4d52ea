using UnityEngine;
using UnityEngine.UI;

public class PassAndPlay : CanvasScreen
{
	[SerializeField]
	private Image[] mPlayersButtonImages;
	[SerializeField]
	private InputField[] mPlayerNameInputs;
	
	[SerializeField]
	private Scorecard mScorecard;

	// Stores the selected amount of players
	private int mPlayers;
	private readonly Color mSelectedColor = new Color(0f, 1f, 0f, 1f);
	private readonly Color mUnselectedColor = new Color(1f, 1f, 1f, 1f);


	// Sets the default selection of two players
	private void Start()
	{
		SetPlayerAmount(2);
		for (int i = 0; i < Scorecard.kMaxPassAndPlayPlayers; ++i)
		{
			// Restores the saved name for every slot, whether or not it is visible.
			mPlayerNameInputs[i].text = UserSettings.GetPassAndPlayName(i, false);
			mPlayerNameInputs[i].ForceLabelUpdate();
		}
	}


	// Called when clicking on a player amount
	public void OnClickPlayers(int amount)
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);

		SetPlayerAmount(amount);
	}

	// Sets the amount of players, shows the correct player name input boxes,
	// and also hilights the selected number of players
	public void SetPlayerAmount(int amount)
	{
		for (int i = 0; i < Scorecard.kMaxPassAndPlayPlayers; ++i)
		{
			mPlayerNameInputs[i].ForceLabelUpdate();
		}

		mPlayers = amount;
		for (int i = 0; i < mPlayersButtonImages.Length; ++i)
			mPlayersButtonImages[i].color = (amount - 2 == i) ? mSelectedColor : mUnselectedColor;
		// Inputs 0 and 1 always stay visible. Input i shows when there are more than i players, so
		// 3 players shows input 2 and hides input 3.
		for (int i = 2; i < mPlayerNameInputs.Length; ++i)
			mPlayerNameInputs[i].gameObject.SetActive(i + 1 <= mPlayers);
	}


	// Called when clicking on the play button
	public void OnClickPlay()
	{
		// Fail silently if somehow we have an incorrect number of players
		if (mPlayers < Scorecard.kMinPassAndPlayPlayers || mPlayers > Scorecard.kMaxPassAndPlayPlayers)
			return;
	
		// All four names are saved, including those in hidden inputs, so at least four inputs must
		// exist.
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);

		// Save the names
		UserSettings.SetPassAndPlayNames(
			mPlayerNameInputs[0].text,
			mPlayerNameInputs[1].text,
			mPlayerNameInputs[2].text,
			mPlayerNameInputs[3].text);

		// The game starts only if the scorecard screen actually opened.
		if (MainScreenManager.OpenFromRight(mScorecard))
			mScorecard.NewPassAndPlayGame(mPlayers);
	}
}
