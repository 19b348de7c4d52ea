/*
 * Drives the settings screen. It mirrors stored UserSettings into toggles and color swatches,
 * writes changes back on each tap, and runs one color picker shared by the theme color and the
 * five dice colors. Opening the picker records which target it edits, and saving reads that record
 * to decide where the color goes. Back presses close the picker first, and every display refresh
 * closes it too.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsAndInfo : CanvasScreen {
    #region Cached GameObject References

    [SerializeField] private Toggle mSoundToggle = null;
    [SerializeField] private Toggle mScoreHintToggle = null;
    [SerializeField] private Toggle mAutoShowToggle = null;
    [SerializeField] private Toggle mFasterAIToggle = null;
    [SerializeField] private Toggle mSilentAIToggle = null;

    [SerializeField] private Image mThemeButtonImage = null;
    [SerializeField] private Image[] mDiceColorImages = null;

    [SerializeField] private GameObject mColorPickerScreen = null;
    [SerializeField] private HSVPicker mColorPicker = null;
    [SerializeField] private Image mColorPickerColorImage = null;

    [SerializeField] private TextMeshProUGUI mGoogleButtonText = null;

    #endregion

    private bool mColorPickerForTheme; // true if we're currently trying to open the color picker for theme color changes
    /// <summary>
    /// Only read when mColorPickerForTheme is false.
    /// </summary>
    private int mColorPickerChosenDiceIndex; // used to save which dice we're choosing a color for

    /// <summary>
    /// Runs before the screen appears, so the controls match current settings when it opens.
    /// </summary>
    public override void OnShowScreenBefore() {
        UpdateDisplay();
    }

    // if color selection is open then we disable it instead of quick exit
    public override bool OnBackPressed() {
        // Returning true tells the caller the back press was consumed by closing the picker; false
        // leaves handling to the caller.
        if (mColorPickerScreen.activeSelf) {
            AudioManager.Instance.PlaySound(AudioManager.Clip.Click);

            mColorPickerScreen.SetActive(false);

            return true;
        }

        return false;
    }

    // update current button states based on whether features are on or off
    public void UpdateDisplay() {
        // Every refresh closes the color picker, so both saving and resetting end with it hidden.
        mColorPickerScreen.SetActive(false);

        mSoundToggle.isOn = UserSettings.SoundEnabled;
        mScoreHintToggle.isOn = UserSettings.ScoreHintsEnabled;
        mAutoShowToggle.isOn = UserSettings.AutoShowCardEnabled;
        mFasterAIToggle.isOn = UserSettings.FasterAIEnabled;
        mSilentAIToggle.isOn = UserSettings.SilentAIEnabled;
        mThemeButtonImage.color = UserSettings.ThemeColor;
        for (int i = 0; i < 5; i++) {
            mDiceColorImages[i].color = UserSettings.GetDiceColor(i);
        }

        // The label reflects the sign-in state at the time of the refresh.
        mGoogleButtonText.text = Social.localUser.authenticated ? "Sign Out" : "Sign In";
    }

    public void OnClickSoundToggle(bool value) {
        UserSettings.SetSoundEnabled(value);
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
    }

    public void OnClickScoreHintToggle(bool value) {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        UserSettings.SetScoreHintsEnabled(value);
    }

    public void OnClickAutoShowToggle(bool value) {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        UserSettings.SetAutoShowSetting(value);
    }

    public void OnClickFasterAIToggle(bool value) {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        UserSettings.SetFasterAIEnabled(value);
    }

    public void OnClickSilentAIToggle(bool value) {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        UserSettings.SetSilentAIEnabled(value);
    }

    public void OnClickThemeColorButton() {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        OpenColorPicker(true);
    }

    public void OnClickGooglePlayGamesButton() {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        if (!Social.localUser.authenticated) {
            // The sign-in result comes back through LoginSuccessCheck; only a failure shows
            // anything.
            OnlineManager.Instance.SignIn(LoginSuccessCheck, false);
        } else {
            OnlineManager.Instance.SignOut();
        }
    }

    private void LoginSuccessCheck(bool success) {
        if (!success) {
            OnlineManager.Instance.ShowConnectionError();
        }
    }

    public void OnClickDiceColorButton(int index) {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        // The range matches the five dice swatches; other indices still click but open nothing.
        if (index >= 0 && index < 5) {
            OpenColorPicker(false, index);
        }
    }

    public void OnClickDiceColorResetButton() {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        // The refresh pulls the reset colors into the swatches.
        UserSettings.ResetDiceColors();
        UpdateDisplay();
    }

    public void OnClickCreditsLink(string address) {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);

        Application.OpenURL(address);
    }

    /// <summary>
    /// Discards the picked color and leaves the stored settings untouched.
    /// </summary>
    public void OnClickColorPickerCloseWithoutSaving() {
        mColorPickerScreen.SetActive(false);
    }

    public void OnClickColorPickerSave() {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);

        // Uses the target recorded by OpenColorPicker; the picker's preview image holds the chosen
        // color.
        if (mColorPickerForTheme) {
            UserSettings.SetThemeColor(mColorPickerColorImage.color);
        } else {
            UserSettings.SetDiceColor(mColorPickerChosenDiceIndex, mColorPickerColorImage.color);
        }

        mColorPickerScreen.SetActive(false);
        UpdateDisplay();
    }

    /// <summary>
    /// diceIndex is ignored when choosingTheme is true; the picker starts from the stored color of
    /// the chosen target.
    /// </summary>
    private void OpenColorPicker(bool choosingTheme, int diceIndex = 0) {
        mColorPickerForTheme = choosingTheme;
        mColorPickerChosenDiceIndex = diceIndex;

        mColorPickerScreen.SetActive(true);

        if (choosingTheme) {
            mColorPicker.AssignColor(UserSettings.ThemeColor);
        } else {
            mColorPicker.AssignColor(UserSettings.GetDiceColor(diceIndex));
        }
    }
}
