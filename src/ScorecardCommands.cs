/*
 * Runs one player's dice tray on a scorecard: it rolls five dice, tracks which are held, gives
 * each die a color, animates the reveal, and scores the dice for any category the Scorecard asks
 * about. Start wires the serialized scene objects into the mRolledDice array. After that the UI
 * images also serve as state: a die is held when its border is visible, and shown when its face
 * is. A roll permutes mDiceOrder, draws faces, derives colors from the mDice table and starts the
 * AnimateDice coroutine. When the coroutine finishes it detects five of a kind, sets the bonus
 * state the scoring getters read, refreshes the card and hands off to the computer player when
 * needed. RollsLeft of 3 means the turn has not been rolled yet, which blocks selection and makes
 * every score 0.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles all logic on a per player card basis
/// </summary>
public class ScorecardCommands : MonoBehaviour {
    #region Cached GameObject References

    /// <summary>
    /// these are all set in the inspector
    /// </summary>

    [SerializeField] private Scorecard mScorecard = null;
    [SerializeField] private GameObject mDiceSection = null;
    [SerializeField] private GameObject mWinnerSection = null;
    [SerializeField] private TextMeshProUGUI mRematchText = null;
    [SerializeField] private TextMeshProUGUI mWaitingText = null;
    [SerializeField] private TextMeshProUGUI mWinnerText = null;
    [SerializeField] private TextMeshProUGUI mRollLeftText = null;
    [SerializeField] private TextMeshProUGUI mEndTurnText = null;
    [SerializeField] private GameObject mRollButton = null;
    [SerializeField] private GameObject mEndTurnButton = null;
    [SerializeField] private GameObject mActiveButton = null;
    [SerializeField] private GameObject mWaitingButton = null;
    [SerializeField] private GameObject mRematchButton = null;
    [SerializeField] private GameObject mRemoveButton = null;
    [SerializeField] private GameObject mMainMenuButton = null;

    /// <summary>
    /// Indexed by face value minus one, so face 1 uses element 0; SetDieValue reads it this way.
    /// </summary>
    [SerializeField] private Sprite[] mDiceSprites = new Sprite[6];
    /// <summary>
    /// One container per die; Start expects each to carry an Image on itself for the border, a
    /// second Image below it for the face, and an Animator in its children.
    /// </summary>
    [SerializeField] private GameObject[] mDiceContainers = new GameObject[5];

    #endregion

    /// <summary>
    /// Runtime state and cached components for one die slot; because this is a struct held in an
    /// array, fields are written through mRolledDice[i] directly rather than through a local copy.
    /// </summary>
    private struct GameDie
    {
        public Animator Animations; // reference to animation controller on this die

        public Image BorderImage; // reference to this die's image component which shows selection border
        public Image FaceImage; // reference to this die's image component which shows face image
        /// <summary>
        /// 1 to 6 once a value is set; 0 before the first value in this component's life.
        /// </summary>
        public int FaceValue; // current face value of this die
        public int ColorValue; // current color value of this die
    }

    private GameDie[] mRolledDice;

    /// <summary>
    /// Tints that keep an image's own colors but hide it or show it fully; several checks below
    /// test only the alpha channel.
    /// </summary>
    private readonly Color AlphaZero = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    private readonly Color AlphaFull = new Color(1.0f, 1.0f, 1.0f, 1.0f);

    /// <summary>
    /// Hashed once so Animator.Play does not resolve the state name from a string on every roll.
    /// </summary>
    private readonly int RollAnimationHash = Animator.StringToHash("DieRoll");

    /// <summary>
    /// Indexed by RollsLeft, so 2 rolls left shows element 2; SetRolls only writes entries 1 to 3
    /// to the label.
    /// </summary>
    private readonly string[] RollButtonMessages = { "No rolls left", "Roll (1 left)", "Roll (2 left)", "Roll (3 left)" };
    private readonly string[] EndTurnMessages = { "Select a score category", "End Turn" };
    private readonly string[] RematchMessages = { "Replay", "Rematch" };
    /// <summary>
    /// UpdateView picks one by priority: sending first, then resend, then refresh, otherwise plain
    /// waiting.
    /// </summary>
    private readonly string[] WaitingMessages = { "Sending your turn...", "Waiting on other player", "Tap to resend turn", "Tap to refresh game" };

    // color value for each die order (5), then by face value (6)
    private int[,] mDice = {
        { 1, 2, 3, 4, 5, 1 },
        { 2, 3, 4, 5, 1, 2 },
        { 3, 4, 5, 1, 2, 3 },
        { 4, 5, 1, 2, 3, 4 },
        { 5, 1, 2, 3, 4, 5 }
    };

    /// <summary>
    /// Each entry picks the mDice row used for the die in that slot, and RollDice only swaps
    /// entries, so the values stay a permutation of 0 to 4. Example: if slot 2 holds order 1 and
    /// rolls a 3, its color is mDice[1, 2] = 4.
    /// </summary>
    private int[] mDiceOrder = { 0, 1, 2, 3, 4 }; // initial starting dice orders, randomized later

    public int RollsLeft { get; private set; } // how many roll attempts are left
    public bool IsAnimatingDice { get; private set; } // if the dice are animating or not

    public int FiveOfAKindFace { get; private set; } // the face value of Five of a Kind, if there is one
    /// <summary>
    /// True while AnimateDice or UpdateFiveOfAKindBonus has stored a bonus face; every finished
    /// roll resets it before checking again.
    /// </summary>
    public bool IsBonusFiveOfAKind { get { return mBonusFiveFace != 0; } }

    // setup basics and class pointers
    public void Start() {
        IsAnimatingDice = false;
        mDiceSection.SetActive(true);
        mWinnerSection.SetActive(false);

        mRolledDice = new GameDie[5];

        for (int i = 0; i < 5; i++) {
            // save die information from the GameObjects in the scene
            mRolledDice[i].BorderImage = mDiceContainers[i].GetComponent<Image>();
            // GetComponentsInChildren lists the container's own Image first, so element 1 is the
            // first child Image, used as the face, while element 0 is the border cached above.
            mRolledDice[i].FaceImage = mDiceContainers[i].GetComponentsInChildren<Image>()[1];
            mRolledDice[i].Animations = mDiceContainers[i].GetComponentInChildren<Animator>();
        }

        // Must run after the array is filled, because Reset hides and deselects through the cached
        // images.
        Reset(); // start a new game
    }

    public int GetDieValue(int index) {
        return mRolledDice[index].FaceValue;
    }

    public void SetDieValue(int index, int value) {
        mRolledDice[index].FaceValue = value;
        // value must be 1 to 6, since both the sprite and the mDice column are indexed by value
        // minus one; the color comes from the die's current order row. Only the color number is
        // set here, not the face tint, which AnimateDice or UpdateDiceColors applies.
        mRolledDice[index].FaceImage.sprite = mDiceSprites[value - 1];
        mRolledDice[index].ColorValue = mDice[mDiceOrder[index], value - 1];
    }

    public int GetDieColor(int index) {
        return mRolledDice[index].ColorValue;
    }

    public void SetDieColor(int index, int value) {
        mRolledDice[index].ColorValue = value;
        // value is 1 to 5 while the user's color list is zero-based; unlike SetDieValue this tints
        // the face at once, which also makes it visible.
        mRolledDice[index].FaceImage.color = UserSettings.GetDiceColor(value - 1);
    }

    public void SetWinnerText(string text) {
        mWinnerText.text = text;
        // A single player shows Replay; any other player count shows Rematch.
        mRematchText.text = RematchMessages[mScorecard.PlayerCount == 1 ? 0 : 1];
    }

    // reset the player for a new round
    public void Reset() {
        HideDice();
        ClearSelections();
        SetRolls(3);
    }

    public void HideDice() {
        for (int i = 0; i < 5; i++) {
            // Hiding the border also drops any selection, since selection is read from the border
            // alpha.
            mRolledDice[i].BorderImage.color = AlphaZero;
            mRolledDice[i].FaceImage.color = AlphaZero;
        }
    }

    public void ShowDice() {
        for (int i = 0; i < 5; i++) {
            // Faces come back with a plain white tint rather than the die colors; UpdateDiceColors
            // or the next reveal applies color.
            mRolledDice[i].FaceImage.color = AlphaFull;
        }
    }

    public void SetRolls(int amount) {
        // Clamped to 0..3. At 0 the label is not rewritten; UpdateView runs instead and hides the
        // roll button because RollsLeft is no longer above 0.
        RollsLeft = Mathf.Clamp(amount, 0, 3);
        if (RollsLeft == 0) {
            UpdateView();
        } else {
            mRollLeftText.text = RollButtonMessages[RollsLeft];
        }
    }

    public void ClearSelections() {
        for (int i = 0; i < 5; i++) {
            mRolledDice[i].BorderImage.color = AlphaZero;
        }
    }

    /// <summary>
    /// Chooses which controls this card shows. At game over it switches to the winner section, with
    /// the remove button only for online games. Otherwise the dice section stays and the buttons
    /// depend on whose turn it is and whose card is viewed.
    /// </summary>
    public void UpdateView() {
        if (mScorecard.GameOver) {
            mDiceSection.SetActive(false);
            mWinnerSection.SetActive(true);
            mRematchButton.SetActive(true);
            mMainMenuButton.SetActive(true);
            mRemoveButton.SetActive(mScorecard.IsOnlineGame);

            mRollButton.SetActive(false);
            mEndTurnButton.SetActive(false);
            mActiveButton.SetActive(false);
            mWaitingButton.SetActive(false);
        } else {
            mWinnerSection.SetActive(false);
            mDiceSection.SetActive(true);
            mRematchButton.SetActive(false);
            mMainMenuButton.SetActive(false);
            mRemoveButton.SetActive(false);

            // Rolling controls appear only when all three hold: the viewed card is the one whose
            // turn it is; in a single player game it is player 0's turn, not the computer's; and
            // online, the turn belongs to this device's seat.
            if (mScorecard.PlayerView == mScorecard.PlayerTurn &&
                    (mScorecard.Type != Scorecard.GameType.Singleplayer ||
                            mScorecard.PlayerTurn == 0) &&
                    (!mScorecard.IsOnlineGame ||
                            mScorecard.PlayerTurn == mScorecard.OnlineSelfPlayer)) {
                mRollButton.SetActive(RollsLeft > 0);
                // End Turn appears once rolls run out or a score is picked; its label asks for a
                // category until one is selected.
                mEndTurnButton.SetActive(RollsLeft == 0 || mScorecard.HasSelectedScore());
                mEndTurnText.text = EndTurnMessages[mScorecard.HasSelectedScore() ? 1 : 0];
                mActiveButton.SetActive(false);
                mWaitingButton.SetActive(false);
            } else {
                mRollButton.SetActive(false);
                mEndTurnButton.SetActive(false);

                // Offline, or on this device's own online turn, the active button replaces the
                // waiting message. The exception is a single player game showing the computer's
                // card during its own turn, which falls through to the waiting button with the
                // most pressing network state.
                if ((!mScorecard.IsOnlineGame || mScorecard.PlayerTurn == mScorecard.OnlineSelfPlayer) &&
                        (mScorecard.Type != Scorecard.GameType.Singleplayer || mScorecard.PlayerTurn != mScorecard.PlayerView)) {
                    mWaitingButton.SetActive(false);
                    mActiveButton.SetActive(true);
                } else {
                    mWaitingButton.SetActive(true);
                    if (mScorecard.SendingTurn) {
                        mWaitingText.text = WaitingMessages[0];
                    } else if (mScorecard.NeedToResendTurn) {
                        mWaitingText.text = WaitingMessages[2];
                    } else if (mScorecard.CanRefreshGame) {
                        mWaitingText.text = WaitingMessages[3];
                    } else {
                        mWaitingText.text = WaitingMessages[1];
                    }
                    mActiveButton.SetActive(false);
                }
            }
        }
    }

    public bool IsDieSelected(int index) {
        // Held state lives only in the border image: any visible alpha counts as held.
        return mRolledDice[index].BorderImage.color.a > 0.0f;
    }

    public void SetDieSelected(int index, bool selected) {
        // Ignored before the first roll of a turn, while RollsLeft is still 3.
        if (RollsLeft < 3) {
            mRolledDice[index].BorderImage.color = !selected ? AlphaZero : AlphaFull;
        }
    }

    // set the chosen die to the opposite select state from what it was
    public void ToggleDie(int index) {
        // ignore taps while the computer player is taking its turn
        if (mScorecard.Type == Scorecard.GameType.Singleplayer && mScorecard.PlayerTurn > 0) {
            return;
        }

        // as long as it's not the first roll of a turn
        if (RollsLeft < 3) {
            // and as long as the player isn't tapping an empty die slot after a Five of a Kind exists (extreme edge case)
            if (mRolledDice[index].FaceImage.color.a > 0.0f) {
                // Flips the border alpha, which is exactly what IsDieSelected and RollDice read.
                mRolledDice[index].BorderImage.color = IsDieSelected(index) ? AlphaZero : AlphaFull;
                AudioManager.Instance.PlaySound(AudioManager.Clip.SelectDie);
            }
        }
    }

    /// <summary>
    /// Scratch counters shared by the scoring cases; each case zeroes the slots it uses before
    /// counting, so results never carry over between calls.
    /// </summary>
    private int[] mVarietyFaceValueChecker = new int[6]; // used to check for variety face values efficiently
    private int[] mVarietyColorChecker = new int[5]; // used to check for variety colors efficiently

    /// <summary>
    /// 0 means no bonus; otherwise a face value from 1 to 6.
    /// </summary>
    private int mBonusFiveFace = 0; // holds the face value for 5 of a kind bonuses
    /// <summary>
    /// While true, the house, painted house, straight, rainbow, flush and four of a color
    /// categories score as if their condition were met.
    /// </summary>
    private bool mBonusIsJoker = false; // used to tell if a 5 of a kind bonus is currently a joker (wild)

    /// <summary>
    /// Rebuilds the bonus state from the current dice outside a roll animation. A bonus face needs
    /// all five faces equal and the scorecard's five of a kind status at 50. The joker flag also
    /// needs GetSinglesScore for that face to be something other than -1. Both require at least one
    /// roll this turn, because GetScoreForVariety returns 0 while RollsLeft is 3.
    /// </summary>
    public void UpdateFiveOfAKindBonus() {
        int val = GetScoreForVariety(Scorecard.Variety.FiveOfAKind);
        if (RollsLeft < 3 && val == 50 && mScorecard.GetFiveOfAKindStatus() == 50) {
            mBonusFiveFace = mRolledDice[0].FaceValue;
            mBonusIsJoker = mScorecard.GetSinglesScore(mBonusFiveFace) != -1;
        } else {
            mBonusFiveFace = val == 50 && mScorecard.GetFiveOfAKindStatus() == 50 ? mRolledDice[0].FaceValue : 0;
            mBonusIsJoker = false;
        }
    }

    /// <summary>
    /// Exposes the slot-to-row mapping so it can be copied or restored with SetDiceOrder.
    /// </summary>
    public int GetDiceOrder(int index) { return mDiceOrder[index]; }

    /// <summary>
    /// Each argument must be 0 to 4, because the values index mDice rows.
    /// </summary>
    public void SetDiceOrder(int one, int two, int three, int four, int five) {
        mDiceOrder[0] = one;
        mDiceOrder[1] = two;
        mDiceOrder[2] = three;
        mDiceOrder[3] = four;
        mDiceOrder[4] = five;
    }

    // attempt to roll dice, regenerating new values and color layouts
    public void RollDice() {
        // Ignored mid-animation or with no rolls left, so repeated taps cannot start a second
        // roll.
        if (IsAnimatingDice || RollsLeft <= 0) {
            return;
        }

        // Read once so the whole roll is either counted or skipped as a unit.
        bool recordStat = mScorecard.ShouldRecordStatistics;

        // First roll of a turn: all five order entries are shuffled, since nothing can be held
        // yet.
        if (RollsLeft == 3) {
            // Fisher Yates shuffle
            for (int i = 5; i > 1; i--) {
                // Random.Range with ints excludes the upper bound, so j is 0..i-1 and the swap
                // partner is always among the entries not yet fixed.
                int j = Random.Range(0, i);
                int one = mDiceOrder[j];
                mDiceOrder[j] = mDiceOrder[i - 1];
                mDiceOrder[i - 1] = one;
            }
        } else {
            bool rolledDieThisRoll = false;
            // On later rolls each unheld slot swaps its order with the next unheld slot, rotating
            // orders left among unheld dice. Held dice keep their order, and with it their colors.
            // Example: with nothing held, [a,b,c,d,e] becomes [b,c,d,e,a].
            for (int i = 0; i < 5; i++) {
                if (IsDieSelected(i)) {
                    continue;
                } else {
                    rolledDieThisRoll = true;
                }

                for (int j = i + 1; j < 5; j++) {
                    if (IsDieSelected(j)) {
                        continue;
                    }

                    int swap = mDiceOrder[i];
                    mDiceOrder[i] = mDiceOrder[j];
                    mDiceOrder[j] = swap;
                    break;
                }
            }

            // With every die held nothing is rerolled, and the roll is not spent.
            if (!rolledDieThisRoll) {
                return;
            }
        }

        if (recordStat) {
            mScorecard.DeviceStatistics.RollAmount++;
        }

        // Spent before values change; at 0 this also refreshes the view through SetRolls.
        SetRolls(RollsLeft - 1);

        // Sound is skipped only on the computer's turn in a single player game with silent AI on;
        // the same test guards the five of a kind sound.
        if (mScorecard.Type != Scorecard.GameType.Singleplayer ||
                mScorecard.PlayerTurn == 0 ||
                !UserSettings.SilentAIEnabled) {
            AudioManager.Instance.PlaySound(AudioManager.Clip.RollDice);
        }

        for (int i = 0; i < 5; i++) {
            if (IsDieSelected(i)) {
                if (recordStat) {
                    // Held dice keep their values but still count as held in the statistics; face
                    // and color are 1-based, hence the minus one.
                    mScorecard.DeviceStatistics.HeldFaces[mRolledDice[i].FaceValue - 1]++;
                    mScorecard.DeviceStatistics.HeldColors[mRolledDice[i].ColorValue - 1]++;
                }
                continue;
            }

            // The upper bound 7 is exclusive, so faces are 1 to 6.
            SetDieValue(i, Random.Range(1, 7));
            mRolledDice[i].ColorValue = mDice[mDiceOrder[i], mRolledDice[i].FaceValue - 1];

            if (recordStat) {
                mScorecard.DeviceStatistics.RolledFaces[mRolledDice[i].FaceValue - 1]++;
                mScorecard.DeviceStatistics.RolledColors[mRolledDice[i].ColorValue - 1]++;
            }
        }

        // Values are final here; the coroutine only reveals them and evaluates bonuses.
        StartCoroutine(AnimateDice());
    }

    /// <summary>
    /// One instance reused by every yield instead of allocating a new wait for each step.
    /// </summary>
    private YieldInstruction waitForSecondsAnimation = new WaitForSeconds(0.06f);

    /// <summary>
    /// Hides the rerolled faces, then reveals them one by one 0.06 s apart. It then checks for five
    /// of a kind, refreshes the card and, on a computer turn, asks the computer for its next move.
    /// </summary>
    private IEnumerator AnimateDice() {
        IsAnimatingDice = true;

        for (int i = 0; i < 5; i++) {
            if (IsDieSelected(i) == false) {
                mRolledDice[i].FaceImage.color = AlphaZero;
            }
        }

        // reveal each rolled die in dice order, playing its roll animation
        for (int i = 0; i < 5; i++) {
            // Order values are used here as die indices, so the reveal sequence follows the
            // current permutation.
            int die = mDiceOrder[i];

            if (IsDieSelected(die)) {
                continue;
            }

            // Revealing means restoring the user's color for this die; the Animator state restarts
            // from time 0.
            mRolledDice[die].FaceImage.color = UserSettings.GetDiceColor(mRolledDice[die].ColorValue - 1);
            mRolledDice[die].Animations.Play(RollAnimationHash, 0, 0.0f);

            yield return waitForSecondsAnimation;
        }

        // Bonus state is rebuilt from scratch after every roll.
        mBonusIsJoker = false;
        mBonusFiveFace = 0;

        // Holds the shared face when all five match, else 0. Example: 6,6,6,6,6 gives 6, while
        // 6,6,6,6,2 gives 0.
        FiveOfAKindFace = mRolledDice[0].FaceValue;
        for (int i = 1; i < 5; i++) {
            if (mRolledDice[0].FaceValue != mRolledDice[i].FaceValue) {
                FiveOfAKindFace = 0;
                break;
            }
        }

        if (FiveOfAKindFace != 0) { // five of a kind is found
            // Status 0 counts the roll as a wasted five of a kind in the statistics. Any other
            // status plays the sound, and status 50 also records the bonus face and possibly the
            // joker flag.
            if (mScorecard.GetFiveOfAKindStatus() == 0) {
                if (mScorecard.ShouldRecordStatistics) {
                    mScorecard.DeviceStatistics.FiveOfAKindWastes++;
                }
            } else {
                if (mScorecard.Type != Scorecard.GameType.Singleplayer ||
                        mScorecard.PlayerTurn == 0 ||
                        !UserSettings.SilentAIEnabled) {
                    AudioManager.Instance.PlaySound(AudioManager.Clip.FiveOfAKind);
                }

                if (mScorecard.GetFiveOfAKindStatus() == 50) {
                    mBonusFiveFace = FiveOfAKindFace;
                    if (mScorecard.GetSinglesScore(mBonusFiveFace) != -1) {
                        mBonusIsJoker = true;
                    }
                }
            }
        }

        // The card is refreshed only after the bonus flags are set, because the variety getters
        // read them.
        mScorecard.UpdateCard(mScorecard.PlayerTurn, true);
        // Cleared before handing off to the computer player, since RollDice refuses to run while
        // it is set.
        IsAnimatingDice = false;

        if (mScorecard.IsComputerTurn) {
            ComputerAI.Instance.DoNextMove(true);
        }
    }

    public void EndTurn() {
        // The click plays only when the scorecard accepts the end of turn.
        if (mScorecard.EndTurn()) {
            AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        }
    }

    public void ReturnToActiveCard() {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        // Switches the view back to the player whose turn it is.
        mScorecard.UpdateCard(mScorecard.PlayerTurn, true);
    }

    public void OnClickWaitingButton() {
        // Resending takes priority over refreshing, matching the label order in UpdateView; a tap
        // during plain waiting does nothing.
        if (mScorecard.NeedToResendTurn) {
            AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
            mScorecard.TakeTurn();
        } else if (mScorecard.CanRefreshGame) {
            AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
            mScorecard.TryUpdatingGame();
        }
    }

    public void OnClickRematch() {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        mScorecard.StartRematch();
    }

    public void OnClickMainMenu() {
        AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
        MainScreenManager.ResetScreens();
    }

    public void OnClickRemove() {
        // Only online games can be removed; after the match is dismissed the screens reset.
        if (mScorecard.IsOnlineGame) {
            AudioManager.Instance.PlaySound(AudioManager.Clip.Click);
            OnlineManager.Instance.DismissMatch(mScorecard.OnlineMatch);
            MainScreenManager.ResetScreens();
        }
    }

    public void UpdateDiceColors() {
        // Die 0's face alpha stands for whether the dice are on screen, so hidden dice stay
        // transparent when a color setting changes.
        if (mRolledDice[0].FaceImage.color.a > 0.0f) {
            for (int i = 0; i < mRolledDice.Length; i++) {
                mRolledDice[i].FaceImage.color = UserSettings.GetDiceColor(mRolledDice[i].ColorValue - 1);
            }
        }
    }

    #region Scoring Getters

    // returns the amount of a certain die value you have on these dice by multipying selected value by the amount of dice found
    public int GetScoreForSingles(int faceValue) {
        // Before the first roll of a turn the dice still hold earlier values, so this and the
        // other getters report 0.
        if (RollsLeft == 3) { // if no rolls have been tried yet
            return 0;
        }

        int amount = 0;

        for (int i = 0; i < 5; i++) {
            if (mRolledDice[i].FaceValue == faceValue) {
                amount++;
            }
        }

        // Example: faces 3,3,5,3,1 with faceValue 3 give 3 × 3 = 9.
        return amount * faceValue;
    }

    // returns the sum of all selected color dice
    public int GetScoreForColors(int colorValue) {
        if (RollsLeft == 3) { // if no rolls have been tried yet
            return 0;
        }

        int amount = 0;

        // Sums faces, not counts: a 5 and a 2 of color 4 give 7 for colorValue 4.
        for (int i = 0; i < 5; ++i) {
            if (mRolledDice[i].ColorValue == colorValue) {
                amount += mRolledDice[i].FaceValue;
            }
        }

        return amount;
    }

    // Scoring all Varieties that return a set value if this is true, or return a value that mostly is 0
    public int GetScoreForVariety(Scorecard.Variety type) {
        if (RollsLeft == 3) { // if no rolls have been tried yet
            return 0;
        }

        switch (type) {
            // Scores the sum of all five faces when any face appears at least four times; five of
            // a kind qualifies because its count passes through 4.
            case Scorecard.Variety.FourOfAKind: {
                for (int i = 0; i < 6; i++) {
                    mVarietyFaceValueChecker[i] = 0;
                }

                int sum = 0;
                bool found = false;

                for (int i = 0; i < 5; i++) {
                    sum += mRolledDice[i].FaceValue;
                    mVarietyFaceValueChecker[mRolledDice[i].FaceValue - 1]++;

                    if (mVarietyFaceValueChecker[mRolledDice[i].FaceValue - 1] == 4) {
                        found = true;
                    }
                }

                return found ? sum : 0;
            }
            case Scorecard.Variety.FourOfAColor: {
                int sum = 0;

                // A joker five of a kind counts as the color condition met and scores the face
                // sum.
                if (mBonusIsJoker) {
                    for (int i = 0; i < 5; i++) {
                        sum += mRolledDice[i].FaceValue;
                    }

                    return sum;
                } else {
                    for (int i = 0; i < 5; i++) {
                        mVarietyColorChecker[i] = 0;
                    }

                    bool found = false;

                    for (int i = 0; i < 5; i++) {
                        sum += mRolledDice[i].FaceValue;
                        mVarietyColorChecker[mRolledDice[i].ColorValue - 1]++;

                        if (mVarietyColorChecker[mRolledDice[i].ColorValue - 1] == 4) {
                            found = true;
                        }
                    }

                    return found ? sum : 0;
                }
            }
            case Scorecard.Variety.FullHouse: {
                if (mBonusIsJoker) {
                    return 25;
                }

                for (int i = 0; i < 6; i++) {
                    mVarietyFaceValueChecker[i] = 0;
                }

                for (int i = 0; i < 5; i++) {
                    mVarietyFaceValueChecker[mRolledDice[i].FaceValue - 1]++;
                }

                bool found3of = false;
                bool found2of = false;

                // Needs one face three times and another twice; five of a kind gives a single
                // count of 5 and fails unless it is a joker.
                for (int i = 0; i < 6; i++) {
                    if (mVarietyFaceValueChecker[i] == 2) {
                        found2of = true;
                    } else if (mVarietyFaceValueChecker[i] == 3) {
                        found3of = true;
                    }
                }

                return (found2of && found3of ? 25 : 0);
            }
            case Scorecard.Variety.PaintedHouse: {
                if (mBonusIsJoker) {
                    return 25;
                }

                for (int i = 0; i < 5; i++) {
                    mVarietyColorChecker[i] = 0;
                }

                for (int i = 0; i < 5; i++) {
                    mVarietyColorChecker[mRolledDice[i].ColorValue - 1]++;
                }

                bool found3of = false;
                bool found2of = false;

                // Same test as FullHouse but over the five colors.
                for (int i = 0; i < 5; i++) {
                    if (mVarietyColorChecker[i] == 2) {
                        found2of = true;
                    } else if (mVarietyColorChecker[i] == 3) {
                        found3of = true;
                    }
                }

                return (found2of && found3of ? 25 : 0);
            }
            case Scorecard.Variety.Straight: {
                if (mBonusIsJoker) {
                    return 40;
                }

                for (int i = 0; i < 6; i++) {
                    mVarietyFaceValueChecker[i] = 0;
                }

                for (int i = 0; i < 5; i++) {
                    // Marks presence only, so duplicates collapse into one.
                    mVarietyFaceValueChecker[mRolledDice[i].FaceValue - 1] = 1;
                }

                int amountFound = 0;
                for (int i = 0; i < 6; i++) {
                    if (mVarietyFaceValueChecker[i] == 1) {
                        amountFound++;
                    }
                }

                // Five distinct faces out of six leaves exactly one missing; it is a straight when
                // the missing face is 1 (2 to 6) or 6 (1 to 5). Example: 1,2,3,4,6 misses 5 and
                // scores 0.
                if (amountFound == 5) {
                    if (mVarietyFaceValueChecker[0] == 0 || mVarietyFaceValueChecker[5] == 0) {
                        return 40;
                    }
                }

                return 0;
            }
            case Scorecard.Variety.Rainbow: {
                if (mBonusIsJoker) {
                    return 35;
                }

                for (int i = 0; i < 5; i++) {
                    mVarietyColorChecker[i] = 0;
                }

                for (int i = 0; i < 5; i++) {
                    // Any color seen twice ends the check early with 0; otherwise five dice over
                    // five colors means each color appears once.
                    mVarietyColorChecker[mRolledDice[i].ColorValue - 1]++;

                    if (mVarietyColorChecker[mRolledDice[i].ColorValue - 1] > 1) {
                        return 0;
                    }
                }

                return 35;
            }
            // Always the sum of the five faces, with no condition.
            case Scorecard.Variety.Chance: {
                int sum = 0;
                for (int i = 0; i < 5; i++) {
                    sum += mRolledDice[i].FaceValue;
                }

                return sum;
            }
            case Scorecard.Variety.Flush: {
                if (mBonusIsJoker) {
                    return 45;
                }

                // Every die must share die 0's color.
                for (int i = 1; i < 5; i++) {
                    if (mRolledDice[0].ColorValue != mRolledDice[i].ColorValue) {
                        return 0;
                    }
                }

                return 45;
            }
            // Does not read the bonus flags; it only tests that all five faces match.
            case Scorecard.Variety.FiveOfAKind:
                for (int i = 1; i < 5; i++) {
                    if (mRolledDice[0].FaceValue != mRolledDice[i].FaceValue) {
                        return 0;
                    }
                }

                return 50;
            // Any other category scores 0 through this getter.
            default:
                return 0;
        }
    }

    #endregion
}
