using UnityEngine;

// The popup offering the premium upgrade, which banishes all ads
public class UpgradePopup : MonoBehaviour
{
	// Static instance of this script
	public static UpgradePopup Instance { get; private set; }

	public bool IsOpen { get { return gameObject.activeSelf; } }


	// Hidden at the start
	void Awake()
	{
		Instance = this;
		gameObject.SetActive(false);
	}


	// Shows the popup and keeps the store's service running while it is open
	public void Open()
	{
		gameObject.SetActive(true);
		StoreManager.Instance.StartBackgroundService();
	}

	public void Close()
	{
		gameObject.SetActive(false);
		StoreManager.Instance.StopBackgroundService();
	}

	// Closes the popup if it is open
	public bool OnBackPressed()
	{
		if (!IsOpen)
			return false;

		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		Close();
		return true;
	}


	// Called when clicking on the buy button
	public void OnClickBuy()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		StoreManager.Instance.StartPurchase(StoreManager.ProductIdPremiumUpgrade);
	}

	// Called when clicking on the restore purchases button
	public void OnClickRestore()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		StoreManager.Instance.StartRestore();
	}

	// Called when clicking on the close button
	public void OnClickClose()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		Close();
	}
}
