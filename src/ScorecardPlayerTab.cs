/*
 * Displays one player's name, score, picture and turn or winner marker in a scorecard header tab,
 * and tints the tab to show whether that player's card is being viewed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// allows for cached  references to the player information objects found along the top of a scorecard
public class ScorecardPlayerTab : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI mName = null;

    [SerializeField]
    private TextMeshProUGUI mScoreText = null;
    [SerializeField]
    private Image mImage = null;

    [SerializeField]
    private Image mTabImage = null;

    [SerializeField]
    private GameObject mTurnObject = null;
    [SerializeField]
    private GameObject mWinnerObject = null;

    /// <summary>
    /// White tints that change only opacity: 0.8 for the viewed tab, 0.475 for the others.
    /// </summary>
    private readonly Color mTabColorActive = new Color(1.0f, 1.0f, 1.0f, 0.8f);
    private readonly Color mTabColorInactive = new Color(1.0f, 1.0f, 1.0f, 0.475f);

    public void SetName(string name) {
        mName.text = name;
    }

    public string GetName() {
        return mName.text;
    }

    public void SetScore(int score, bool preview) {
        // Preview scores use the scorecard's selected color, so a pending choice stands apart from
        // a committed total.
        mScoreText.color = preview ? Scorecard.SelectedScoreColor : Scorecard.NormalScoreColor;
        mScoreText.text = score.ToString();
    }

    public void SetImage(Texture2D texture) {
        // Builds a sprite over the whole texture with a centered pivot; a new sprite is made on
        // every call.
        Sprite newSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        mImage.sprite = newSprite;
    }

    public void SetTurn(bool isThierTurn) {
        // Turn and winner markers exclude each other: each setter hides the other marker before
        // showing its own.
        mWinnerObject.SetActive(false);
        mTurnObject.SetActive(isThierTurn);
    }

    public void SetWinner(bool isWinner) {
        mTurnObject.SetActive(false);
        mWinnerObject.SetActive(isWinner);
    }

    public void SetActiveView(bool isViewing) {
        mTabImage.color = isViewing ? mTabColorActive : mTabColorInactive;
    }
}
