using UnityEngine;

// Base of every main screen. A screen shows and hides its canvas rather than its GameObject,
// so its Awake and Start have run before it is first opened.
public class CanvasScreen : MonoBehaviour
{
	// A new task screen closes the screens that are not new tasks when it opens
	[SerializeField]
	private bool mIsNewTask;
	// Room kept at the bottom of the screen for the banner ad
	[SerializeField]
	private GameObject mAdSpace;

	private Canvas mCanvas;

	public bool IsOpen { get; private set; }
	public bool IsNewTask { get { return mIsNewTask; } }


	// Screens start closed
	private void Awake()
	{
		mCanvas = GetComponent<Canvas>();
		mCanvas.enabled = false;
	}


	// Opens the screen without a transition
	public void OpenInstantly()
	{
		OnShowScreenBefore();
		mCanvas.enabled = true;
		IsOpen = true;
		OnShowScreenAfter();
	}

	// Closes the screen without a transition (toLeft is the way it would slide out)
	public void CloseInstantly(bool toLeft)
	{
		OnClosingBefore();
		mCanvas.enabled = false;
		IsOpen = false;
		OnClosingAfter();
	}

	// Keeps room for the banner ad while one is showing
	public void SetAdSpace()
	{
		mAdSpace.SetActive(AdManager.Instance.IsBannerShowing);
	}


	// Called when the screen is about to be shown
	public virtual void OnShowScreenBefore()
	{
	}

	// Called once the screen is shown
	public virtual void OnShowScreenAfter()
	{
	}

	// Called when the screen is about to be closed
	public virtual void OnClosingBefore()
	{
	}

	// Called once the screen is closed
	public virtual void OnClosingAfter()
	{
	}

	// Called on the back key; returns true if the screen used it
	public virtual bool OnBackPressed()
	{
		return false;
	}
}
