using UnityEngine;

// The bar along the top of every screen: the up arrow, the settings, statistics, achievements
// and leaderboard buttons, the online alert and the cart for the premium upgrade
public class ActionBar : MonoBehaviour
{
	// Static instance of this script
	public static ActionBar Instance { get; private set; }

	[SerializeField]
	private GameObject mUpArrowButton;
	[SerializeField]
	private GameObject mCartButton;
	[SerializeField]
	private GameObject mAlertButton;

	[SerializeField]
	private CanvasScreen mSettingsScreen;
	[SerializeField]
	private CanvasScreen mStatisticsScreen;


	void Awake()
	{
		Instance = this;
	}


	public void ShowUpArrow(bool show)
	{
		mUpArrowButton.SetActive(show);
	}

	public void SetCartVisibility(bool visible)
	{
		mCartButton.SetActive(visible);
	}

	// Shows the alert when there is online activity to look at
	public void SetAlert(bool alert)
	{
		mAlertButton.SetActive(alert);
	}


	// Called when clicking on the up arrow
	public void OnClickUpArrow()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		MainScreenManager.GoUp(false);
	}

	// Called when clicking on the settings button
	public void OnClickSettings()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		MainScreenManager.OpenFromRight(mSettingsScreen);
	}

	// Called when clicking on the statistics button
	public void OnClickStatistics()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		MainScreenManager.OpenFromRight(mStatisticsScreen);
	}

	// Called when clicking on the achievements button
	public void OnClickAchievements()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		OnlineManager.Instance.ShowAchievements();
	}

	// Called when clicking on the leaderboards button
	public void OnClickLeaderboards()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		OnlineManager.Instance.ShowLeaderboards();
	}

	// Called when clicking on the alert
	public void OnClickAlert()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		OnlineManager.Instance.ShowOnlineInbox();
	}

	// Called when clicking on the cart
	public void OnClickCart()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		UpgradePopup.Instance.Open();
	}
}
