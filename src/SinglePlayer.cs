using UnityEngine;

public class SinglePlayer : CanvasScreen
{
	[SerializeField]
	private Scorecard mScorecard;


	// Called when clicking on a play button: 1 player plays solo, 2 to 4 play you against computers
	public void OnClickPlay(int players)
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);

		if (MainScreenManager.OpenFromRight(mScorecard))
			mScorecard.NewSinglePlayerGame(players);
	}
}
