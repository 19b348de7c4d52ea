using UnityEngine;
using UnityEngine.UI;

public class OnlineMenu : CanvasScreen
{
	// This section is used for the variant type buttons
	[SerializeField]
	private Scorecard mScorecard;
	[SerializeField]
	private Image[] mVariationButtonImages;
	private readonly Color mSelectedColor = new Color(0f, 1f, 0f, 1f);
	private readonly Color mUnselectedColor = new Color(1f, 1f, 1f, 1f);
	/// <summary>
	/// Set to 1 in Start, before any click.
	/// </summary>
	private uint mVariant;
	
	
	// Sets the initial value of the variant type
	private void Start()
	{
		// Initially set to the first variant
		SetVariant(1u);
	}
	
	
	
	// Sets the current variant
	public void SetVariant(uint type)
	{
		mVariant = type;
		
		// Variant 1 highlights the first button and 2 the second; any other value leaves both
		// white.
		mVariationButtonImages[0].color = (type == 1u) ? mSelectedColor : mUnselectedColor;
		mVariationButtonImages[1].color = (type == 2u) ? mSelectedColor : mUnselectedColor;
	}

	// Called when clicking on a variant type
	public void OnClickVariant(int type)
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		// A negative int wraps to a large uint here, which selects neither button.
		SetVariant((uint)type);
	}

	// Called when clicking on the random opponent button
	public void OnClickRandomMatch()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		OnlineManager.Instance.StartMatchmaking(mVariant);
	}
	
	// Called when clicking on the invite opponent games button
	public void OnClickInvite()
	{
		AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
		OnlineManager.Instance.ShowInvitationScreen(mVariant);
	}

}
