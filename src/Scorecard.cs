/*
 * Runs the scorecard screen for a dice game in which each of up to four players fills 20 boxes:
 * six singles, five colors and nine varieties. Each player's boxes and running totals sit in a
 * PlayerScore. Tapping a box previews the score from the current dice, and EndTurn commits it,
 * moves the turn on, detects the end of the game, then records statistics and achievements. Local
 * games are saved and restored as flat int arrays. Online matches travel as a byte array of both
 * players' boxes, plus a per-device int array with the dice state. LoadOnlineMatchData rebuilds
 * the cards from both arrays, and TakeTurn sends the result back and hands control to
 * TakeTurnCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GooglePlayGames.BasicApi.Multiplayer;

public class Scorecard : CanvasScreen
{
    /// <summary>
    /// Text colors used by UpdateCard: black for committed scores, blue italic for hints on empty
    /// boxes, and red bold for the pending selection and every total it changes.
    /// </summary>
    public static readonly Color NormalScoreColor = new Color(0f, 0f, 0f, 1f);
    public static readonly Color HintScoreColor = new Color(0f, 0f, 1f, 1f);
    public static readonly Color SelectedScoreColor = new Color(1f, 0f, 0f, 1f);

    /// <summary>
    /// Bounds on the pass-and-play player count; the upper bound matches the four PlayerScore slots
    /// this screen allocates.
    /// </summary>
    public const int kMinPassAndPlayPlayers = 2;
    public const int kMaxPassAndPlayPlayers = 4;

    /// <summary>
    /// The (int) value of this enum is written into local saves at data[2] and cast back on load,
    /// so reordering members would change the meaning of existing saves. The two online kinds come
    /// from the match Variant, where 1 means turn based.
    /// </summary>
    public enum GameType { Singleplayer, PassAndPlay, OnlineTurnBased, OnlineGameBased }
    /// <summary>
    /// Each member's value is its index in the nine variety boxes, and those indices are used
    /// directly elsewhere: Straight 4, Rainbow 5, Chance 6, Flush 7, FiveOfAKind 8. Saved variety
    /// scores are stored in this order too.
    /// </summary>
    public enum Variety { FourOfAKind, FourOfAColor, FullHouse, PaintedHouse, Straight, Rainbow, Chance, Flush, FiveOfAKind }

    /// <summary>
    /// Per-game counters kept on this device for the local player only, because EndTurn gates every
    /// write behind ShouldRecordStatistics. They are stored alongside a saved game and added into
    /// the lifetime totals by AddGameStatistics when the game ends.
    /// </summary>
    public class GameStatistics
    {
        private const int OnVersion = 1; // Adding version / code-breaking change
        /// <summary>
        /// 30 slots = 1 version + RollAmount + FiveOfAKindWastes + 2 flags + 3 TurnEnds + 6
        /// RolledFaces + 5 RolledColors + 6 HeldFaces + 5 HeldColors.
        /// </summary>
        private const int Version1DataLength = 30;

        public int RollAmount = 0;
        public int FiveOfAKindWastes = 0;
        public bool FiveOfAKindFirstTurn = false;
        public bool FiveOfAKindLastTurn = false;
        /// <summary>
        /// Indexed by the rolls left when the turn was ended, clamped to 0..2; slot 2 therefore
        /// counts turns ended after the first roll.
        /// </summary>
        public int[] TurnEnds = new int[3];
        public int[] RolledFaces = new int[6];
        public int[] RolledColors = new int[5];
        public int[] HeldFaces = new int[6];
        public int[] HeldColors = new int[5];

        /// <summary>
        /// Clears the counters in place so the arrays keep their identity and sizes; called when
        /// any new game starts or an online match is set up fresh.
        /// </summary>
        public void Reset()
        {
            RollAmount = 0;
            FiveOfAKindWastes = 0;
            FiveOfAKindFirstTurn = false;
            FiveOfAKindLastTurn = false;
            for (int i = 0; i < TurnEnds.Length; i ++)
            {
                TurnEnds[i] = 0;
            }
            for (int i = 0; i < 6; i ++)
            {
                RolledFaces[i] = 0;
                HeldFaces[i] = 0;
            }
            for (int i = 0; i < 5; i++)
            {
                RolledColors[i] = 0;
                HeldColors[i] = 0;
            }
        }

        /// <summary>
        /// Writes the fields in a fixed order that LoadFromArray reads back slot by slot; adding a
        /// field means changing both methods and the length constant together.
        /// </summary>
        public int[] GetSaveArray()
        {
            int[] array = new int[Version1DataLength];

            int index = 0;
            array[index++] = OnVersion;
            array[index++] = RollAmount;
            array[index++] = FiveOfAKindWastes;
            array[index++] = (FiveOfAKindFirstTurn ? 1 : 0);
            array[index++] = (FiveOfAKindLastTurn ? 1 : 0);
            for (int i = 0; i < TurnEnds.Length; i ++)
            {
                array[index++] = TurnEnds[i];
            }
            for (int i = 0; i < RolledFaces.Length; i ++)
            {
                array[index++] = RolledFaces[i];
            }
            for (int i = 0; i < RolledColors.Length; i ++)
            {
                array[index++] = RolledColors[i];
            }
            for (int i = 0; i < HeldFaces.Length; i ++)
            {
                array[index++] = HeldFaces[i];
            }
            for (int i = 0; i < HeldColors.Length; i ++)
            {
                array[index++] = HeldColors[i];
            }

            // length 30
            return array;
        }

        /// <summary>
        /// Input shorter than 30 ints is ignored and the current values stay as they are. Element
        /// 0, the version, is skipped rather than checked, so the layout after it must match the
        /// version 1 order exactly.
        /// </summary>
        public void LoadFromArray(int[] data)
        {
            if (data.Length < Version1DataLength)
            {
                return;
            }

            int index = 1;
            RollAmount = data[index++];
            FiveOfAKindWastes = data[index++];
            // Only a stored 1 restores true; any other number reads as false.
            FiveOfAKindFirstTurn = (data[index++] == 1);
            FiveOfAKindLastTurn = (data[index++] == 1);
            for (int i = 0; i < TurnEnds.Length; i ++)
            {
                TurnEnds[i] = data[index++];
            }
            for (int i = 0; i < RolledFaces.Length; i ++)
            {
                RolledFaces[i] = data[index++];
            }
            for (int i = 0; i < RolledColors.Length; i ++)
            {
                RolledColors[i] = data[index++];
            }
            for (int i = 0; i < HeldFaces.Length; i ++)
            {
                HeldFaces[i] = data[index++];
            }
            for (int i = 0; i < HeldColors.Length; i ++)
            {
                HeldColors[i] = data[index++];
            }
        }
    }

    /////////////////////////////////////////
    // Private Class PlayerScore
    //
    // Keeps track of a player's score and allows some manipulation
    //
    private class PlayerScore
    {
        /// <summary>
        /// A column bonus is awarded once its subtotal reaches the threshold: for example, singles
        /// of 3, 8, 12, 16, 10 and 18 total 67, which is at least 63, so 35 is added.
        /// </summary>
        public const int SinglesBonusNeeded = 63;
        public const int SinglesBonusPoints = 35;
        public const int ColorsBonusNeeded = 65;
        public const int ColorsBonusPoints = 35;

        /// <summary>
        /// Pending selection: column 1 is singles, 2 colors, 3 variety, and -1 means nothing is
        /// selected. The score is computed from the dice when the box is tapped.
        /// </summary>
        private int mSelectedColumn;
        private int mSelectedIndex;
        private int mSelectedScore;
        private bool mSelectedBonusFiveOfAKind;

        /// <summary>
        /// Box scores: after Reset, -1 marks an unfilled box and 0 or more a committed score. New
        /// arrays hold zeros until Reset runs, and NewGameReset calls Reset.
        /// </summary>
        private int[] mSinglesScores = new int[6];
        private int[] mColorsScores = new int[5];
        private int[] mVarietyScores = new int[9];

        /// <summary>
        /// Number of boxes committed so far; with 6 + 5 + 9 = 20 boxes, 0 means first turn, 19 last
        /// turn and 20 a full card.
        /// </summary>
        private int mOnTurn = 0;

        public bool IsWinner = false;
        public bool IsWinnerByTie = false;

        public PlayerScore()
        {

        }

        public bool IsFirstTurn { get { return (mOnTurn == 0); } }
        public bool IsLastTurn { get { return (mOnTurn == 19); } }
        public bool IsComplete { get { return (mOnTurn == 20); } }

        /// <summary>
        /// Bonus properties hold -1 while the bonus is still undecided, then 0 or the bonus points.
        /// Each column total already includes its bonus once it is decided, so GrandTotal just adds
        /// the three totals and the five-of-a-kind bonus.
        /// </summary>
        public int SinglesSubtotal { get; private set; }
        public int SinglesBonus { get; private set; }
        public int SinglesTotal { get; private set; }
        public int ColorsSubtotal { get; private set; }
        public int ColorsBonus { get; private set; }
        public int ColorsTotal { get; private set; }
        public int VarietyTotal { get; private set; }
        public int BonusFiveOfAKind { get; private set; }
        public int GrandTotal { get { return SinglesTotal + ColorsTotal + VarietyTotal + BonusFiveOfAKind; } }

        /// <summary>
        /// The *Selected properties preview totals as if the pending selection were committed. Only
        /// the selected column adds mSelectedScore; the other columns return their committed
        /// values.
        /// </summary>
        public int SinglesSubtotalSelected { get { return SinglesSubtotal + (mSelectedColumn == 1 ? mSelectedScore : 0); } }
        /// <summary>
        /// The bonus is recomputed from the previewed subtotal rather than read from SinglesBonus:
        /// with a subtotal of 55 and 12 selected, 67 reaches 63 and shows 67 + 35 = 102.
        /// </summary>
        public int SinglesTotalSelected { get { return SinglesSubtotalSelected + (SinglesSubtotalSelected >= SinglesBonusNeeded ? SinglesBonusPoints : 0); } }
        public int ColorsSubtotalSelected { get { return ColorsSubtotal + (mSelectedColumn == 2 ? mSelectedScore : 0); } }
        public int ColorsTotalSelected { get { return ColorsSubtotalSelected + (ColorsSubtotalSelected >= ColorsBonusNeeded ? ColorsBonusPoints : 0); } }
        public int VarietyTotalSelected { get { return VarietyTotal + (mSelectedColumn == 3 ? mSelectedScore : 0); } }
        /// <summary>
        /// Swaps in the previewed total for the selected column only. The default branch covers no
        /// selection and falls back to the committed GrandTotal.
        /// </summary>
        public int GrandTotalSelected
        {
            get
            {
                int total;
                switch (mSelectedColumn)
                {
                    case 1: total = SinglesTotalSelected + ColorsTotal + VarietyTotal + BonusFiveOfAKind; break;
                    case 2: total = SinglesTotal + ColorsTotalSelected + VarietyTotal + BonusFiveOfAKind; break;
                    case 3: total = SinglesTotal + ColorsTotal + VarietyTotalSelected + BonusFiveOfAKind; break;
                    default: total = GrandTotal; break;
                }

                // A pending extra five of a kind adds its 100 points on top of any column preview.
                return total + (mSelectedBonusFiveOfAKind ? 100 : 0);
            }
        }

        /// <summary>
        /// Counts every box at or below zero, so unfilled boxes (-1) are counted together with
        /// scored zeros; on a full card it is just the number of zero scores.
        /// </summary>
        public int CountZeroScores()
        {
            int total = 0;

            for (int i = 0; i < 6; i++)
            {
                if (mSinglesScores[i] <= 0)
                {
                    total++;
                }
            }
            for (int i = 0; i < 5; i++)
            {
                if (mColorsScores[i] <= 0)
                {
                    total++;
                }
            }
            for (int i = 0; i < 9; i++)
            {
                if (mVarietyScores[i] <= 0)
                {
                    total++;
                }
            }

            return total;
        }

        /// <summary>
        /// Prepares the slot for a new game: all boxes to -1, totals to 0, both column bonuses back
        /// to undecided, and any selection and winner flags cleared.
        /// </summary>
        public void Reset()
        {
            Unselect();

            IsWinner = false;
            IsWinnerByTie = false;

            mOnTurn = 0;
            for (int i = 0; i < 6; i++)
            {
                mSinglesScores[i] = -1;
            }
            for (int i = 0; i < 5; i++)
            {
                mColorsScores[i] = -1;
            }
            for (int i = 0; i < 9; i++)
            {
                mVarietyScores[i] = -1;
            }

            SinglesSubtotal = 0;
            // -1 means the bonus is undecided; SetSinglesScore decides it once, and UpdateCard
            // shows the help object instead of a number while it stays -1.
            SinglesBonus = -1;
            SinglesTotal = 0;
            ColorsSubtotal = 0;
            ColorsBonus = -1;
            ColorsTotal = 0;
            VarietyTotal = 0;
            BonusFiveOfAKind = 0;
        }

        /// <summary>
        /// Only records the choice; nothing counts toward totals until AddSelected. The bonus flag
        /// adds 100 to GrandTotalSelected while the selection stands.
        /// </summary>
        public void SetSelected(int column, int index, int score, bool bonusFiveOfAKind)
        {

            mSelectedColumn = column;
            mSelectedIndex = index;
            mSelectedScore = score;
            mSelectedBonusFiveOfAKind = bonusFiveOfAKind;
        }

        /// <summary>
        /// Clears only the column and index, which is enough for HasSelected and the IsSelected
        /// checks to report no selection. The stored score and bonus flag are left as they were.
        /// </summary>
        public void Unselect()
        {
            mSelectedColumn = -1;
            mSelectedIndex = -1;
        }

        public bool IsSelected(int column)
        {
            return (column == mSelectedColumn);
        }

        public bool IsSelected(int column, int index)
        {
            return (column == mSelectedColumn && index == mSelectedIndex);
        }

        /// <summary>
        /// True only when both column and index are set, which is the condition EndTurn needs
        /// before committing a turn.
        /// </summary>
        public bool HasSelected()
        {
            return (mSelectedColumn != -1 && mSelectedIndex != -1);
        }

        /// <summary>
        /// Commits the pending box and advances the box counter. The counter goes up even when
        /// nothing is selected, and the switch then writes nothing, so callers check HasSelected or
        /// call SetSelected first.
        /// </summary>
        public void AddSelected()
        {
            mOnTurn ++;
            
            switch (mSelectedColumn)
            {
                case 1: SetSinglesScore(mSelectedIndex, mSelectedScore); break;
                case 2: SetColorScore(mSelectedIndex, mSelectedScore); break;
                case 3: SetVarietyScore(mSelectedIndex, mSelectedScore); break;
            }

            Unselect();
        }

        public int GetSinglesScore(int index)
        {
            return mSinglesScores[index];
        }

        public int GetColorsScore(int index)
        {
            return mColorsScores[index];
        }

        public int GetVarietyScore(int index)
        {
            return mVarietyScores[index];
        }

        /// <summary>
        /// True while the five-of-a-kind box is unfilled (-1) or holds a positive score; false only
        /// once it has been scored as zero.
        /// </summary>
        public bool CanGetFiveOfAKind()
        {
            return (mVarietyScores[8] != 0);
        }

        /// <summary>
        /// Adds the score to both the subtotal and the total, then decides the bonus the first time
        /// the column is full or the threshold is reached. Because scores are never negative, a
        /// bonus decided on reaching 63 stays correct as later boxes are added.
        /// </summary>
        private void SetSinglesScore(int index, int amount)
        {
            mSinglesScores[index] = amount;
            SinglesSubtotal += amount;
            SinglesTotal += amount;

            bool columnComplete = true;
            for (int i = 0; i < 6; i++)
            {
                if (mSinglesScores[i] == -1)
                {
                    columnComplete = false;
                    break;
                }
            }

            // Example: a full column that totals 58 locks the bonus at 0. Reaching 63 after four
            // boxes locks it at 35 and adds 35 to SinglesTotal. Later boxes add only their own
            // score.
            if (SinglesBonus == -1)
            {
                if (columnComplete || SinglesSubtotal >= SinglesBonusNeeded)
                {
                    SinglesBonus = (SinglesSubtotal >= SinglesBonusNeeded ? SinglesBonusPoints : 0);
                    SinglesTotal += SinglesBonus;
                }
            }
        }

        /// <summary>
        /// Same rule as the singles column with a threshold of 65 over five color boxes; the bonus
        /// is decided once and then only the box score is added.
        /// </summary>
        private void SetColorScore(int index, int amount)
        {
            mColorsScores[index] = amount;
            ColorsSubtotal += amount;
            ColorsTotal += amount;

            bool columnComplete = true;
            for (int i = 0; i < 5; i++)
            {
                if (mColorsScores[i] == -1)
                {
                    columnComplete = false;
                    break;
                }
            }

            if (ColorsBonus == -1)
            {
                if (columnComplete || ColorsSubtotal >= ColorsBonusNeeded)
                {
                    ColorsBonus = (ColorsSubtotal >= ColorsBonusNeeded ? ColorsBonusPoints : 0);
                    ColorsTotal += ColorsBonus;
                }
            }
        }

        /// <summary>
        /// Varieties have no bonus, so only the box and the total change.
        /// </summary>
        private void SetVarietyScore(int index, int amount)
        {
            mVarietyScores[index] = amount;
            VarietyTotal += amount;
        }

        /// <summary>
        /// Each extra five of a kind is worth 100; saves store the count, BonusFiveOfAKind / 100.
        /// </summary>
        public void AddBonusFiveOfAKind()
        {
            BonusFiveOfAKind += 100;
        }
    }

    /// <summary>
    /// Avatar shown for online players until a download replaces it, and used whenever a download
    /// returns no texture.
    /// </summary>
    [SerializeField]
    private Texture2D mDefaultUserTexture;

    /// <summary>
    /// The local and online player lists are mutually exclusive; each setup path activates one and
    /// points mPlayerList at it, and all later name and score updates go through mPlayerList.
    /// </summary>
    [SerializeField]
    private ScorecardPlayerList mLocalPlayerList;
    [SerializeField]
    private ScorecardPlayerList mOnlinePlayerList;

    private ScorecardPlayerList mPlayerList;

    [SerializeField]
    private ScorecardCommands mCommands;

    [SerializeField]
    private StatisticsScreen mStatisticsScreen;
    
    /// <summary>
    /// Five swatches tinted by UpdateColors from the user's chosen dice colors.
    /// </summary>
    [SerializeField]
    private Image[] mColorFields;
    [SerializeField]
    private TextMeshProUGUI[] mSinglesFieldTexts;
    [SerializeField]
    private TextMeshProUGUI[] mColorFieldTexts;
    [SerializeField]
    private TextMeshProUGUI[] mVarietyFieldTexts;
    [SerializeField]
    private TextMeshProUGUI mSinglesSubtotalText;
    [SerializeField]
    private TextMeshProUGUI mSinglesBonusText;
    [SerializeField]
    private TextMeshProUGUI mSinglesTotalText;
    [SerializeField]
    private GameObject mSinglesBonusHelpObject;
    [SerializeField]
    private GameObject mSinglesBonusScoreObject;
    [SerializeField]
    private TextMeshProUGUI mColorsSubtotalText;
    [SerializeField]
    private TextMeshProUGUI mColorsBonusText;
    [SerializeField]
    private TextMeshProUGUI mColorsTotalText;
    [SerializeField]
    private GameObject mColorsBonusHelpObject;
    [SerializeField]
    private GameObject mColorsBonusScoreObject;
    [SerializeField]
    private TextMeshProUGUI mVarietyTotalText;
    [SerializeField]
    private TextMeshProUGUI mBonusFiveOfAKindText;
    [SerializeField]
    private GameObject mBonusFiveOfAKindObject;

    /// <summary>
    /// Four slots are created in Start and reused for every game; only the first PlayerCount
    /// entries are reset and read.
    /// </summary>
    private PlayerScore[] mPlayerScores = new PlayerScore[4];

    /// <summary>
    /// Id of this game's local save, or -1 when there is nothing to save: online games, and
    /// finished local games after their save is removed.
    /// </summary>
    private int mSaveId = -1;

    /// <summary>
    /// mIsUpdatingGame lets only one match refresh run at a time. mFirstGameBasedTurn makes
    /// TakeTurn do nothing after a score challenge is accepted automatically.
    /// </summary>
    private bool mIsUpdatingGame = false;
    private bool mFirstGameBasedTurn = false;

    /// <summary>
    /// Sixteen names for computer opponents, picked without repeats for each new single-player game
    /// through the shuffled index array below.
    /// </summary>
    private readonly string[] mComputerOpponentNames = new string[] { "Computer", "Android", "Automaton", "Robot", "CPU", "AI", "Machine",
                                                                        "System", "Device", "Gadget", "Gizmo", "Contraption", "Mechanism",
                                                                        "Appliance", "Mainframe", "Calculator" };
    private int[] mComputerOpponentsShuffled = null;

    /// <summary>
    /// 110 ints = 26 header and dice values + 4 players × 21 (6 singles, 5 colors, 9 varieties, 1
    /// bonus count).
    /// </summary>
    private int[] mLocalGameData = new int[110];
    /// <summary>
    /// Four player names plus a type flag in slot 4.
    /// </summary>
    private string[] mLocalGameDataNames = new string[5];
    /// <summary>
    /// 44 ints = 23 header and dice values + 21 for this device's own player.
    /// </summary>
    private int[] mOnlineLocalData = new int[44];
    /// <summary>
    /// 42 bytes = 2 players × 21 box values, sent as the match data.
    /// </summary>
    private byte[] mOnlineMatchData = new byte[42];

    public GameType Type { get; private set; }
    public int PlayerCount { get; private set; }
    public int PlayerTurn { get; private set; }
    public int PlayerView { get; private set; }
    /// <summary>
    /// In single-player games seat 0 is the human and every higher seat is a computer opponent.
    /// </summary>
    public bool IsComputerTurn { get { return ((Type == GameType.Singleplayer) && (PlayerTurn > 0)); } }
    public bool GameOver { get; private set; }
    public bool IsOnlineGame { get { return (Type == GameType.OnlineGameBased || Type == GameType.OnlineTurnBased); } }
    public TurnBasedMatch OnlineMatch { get; private set; }
    /// <summary>
    /// Empty when the game is not online, because OnlineMatch is null for local games.
    /// </summary>
    public string OnlineMatchId { get { return (IsOnlineGame ? OnlineMatch.MatchId : string.Empty); } }
    /// <summary>
    /// Local games can always be restarted; online games defer to the match.
    /// </summary>
    public bool CanRematch { get { return (!IsOnlineGame || OnlineMatch.CanRematch); } }
    public bool SendingTurn { get; private set; }
    /// <summary>
    /// Set when a send failed or local data shows a turn that never reached the server, so the
    /// commands view can offer a resend.
    /// </summary>
    public bool NeedToResendTurn { get; private set; }
    /// <summary>
    /// Set when a refresh starts and cleared by SetupOnlineGame, so a refresh answer that arrives
    /// after the match was set up again is dropped.
    /// </summary>
    public bool CanRefreshGame { get; private set; }
    /// <summary>
    /// Seat 0 or 1 of this device's player in an online match; the opponent holds the other seat.
    /// </summary>
    public int OnlineSelfPlayer { get; private set; }
    public int OnlineOpponentPlayer { get; private set; }
    /// <summary>
    /// Achievements and statistics count only the device owner's turns: seat 0 locally
    /// (achievements only in single player), or the self seat online.
    /// </summary>
    public bool CanGainTurnAchievements { get { return ((Type == GameType.Singleplayer && PlayerTurn == 0) || (IsOnlineGame && PlayerTurn == OnlineSelfPlayer)); } }
    public bool ShouldRecordStatistics { get { return ((!IsOnlineGame && PlayerTurn == 0) || (IsOnlineGame && PlayerTurn == OnlineSelfPlayer)); } }

    /// <summary>
    /// Counters for the current game on this device, reset when a game starts and passed to
    /// SaveManager together with each save.
    /// </summary>
    public GameStatistics DeviceStatistics = new GameStatistics();

    /// <summary>
    /// Seats sharing the top score, filled by SetWinners; entry 0 is the seat shown when a game
    /// ends.
    /// </summary>
    private int[] mWinnerList = new int[4];

    /////////////////////////////////////////
    // Initialize
    //
    // Used by MonoBehaviour, will initialize variables
    //
    void Start()
    {
        // Initialize player scores

        for (int i = 0; i < 4; i++)
        {
            // Each slot stays at its construction state until NewGameReset calls Reset, which
            // marks every box as unfilled.
            mPlayerScores[i] = new PlayerScore();
        }

        // Zero players means no game is loaded yet, which OnShowScreenBefore checks before drawing
        // the card.
        PlayerCount = 0;
    }

    /// <summary>
    /// Runs before the screen appears: hides the banner ad, applies the current dice colors, and
    /// redraws the viewed card if a game exists, dropping any pending selection.
    /// </summary>
    public override void OnShowScreenBefore()
    {
        AdManager.Instance.HideBanner();

        UpdateColors();
        if (PlayerCount > 0)
        {
            UpdateCard(PlayerView, true);
        }
    }

    /// <summary>
    /// Resumes a computer opponent's move if the screen opens during its turn.
    /// </summary>
    public override void OnShowScreenAfter()
    {
        if (Type == GameType.Singleplayer && PlayerTurn > 0)
        {
            ComputerAI.Instance.DoNextMove(true);
        }
    }

    /// <summary>
    /// Stops a computer move in progress before saving, so a move cannot change the card after the
    /// save.
    /// </summary>
    public override void OnClosingBefore()
    {
        ComputerAI.Instance.CancelMove();

        TrySavingGame();
    }

    /// <summary>
    /// Brings the banner ad back once the screen has closed.
    /// </summary>
    public override void OnClosingAfter()
    {
        AdManager.Instance.ShowBanner();
    }

    #region Android Methods

    /// <summary>
    /// Only acts while the screen is open. Pausing saves and cancels any computer move. Resuming
    /// refreshes an active online match that is waiting on the opponent, or restarts the computer's
    /// move.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        if (!IsOpen) return;

        if (paused)
        {
            TrySavingGame();

            ComputerAI.Instance.CancelMove();
        }
        else
        {
            if (IsOnlineGame && PlayerTurn == OnlineOpponentPlayer && OnlineMatch.Status == TurnBasedMatch.MatchStatus.Active)
            {
                TryUpdatingGame();
            }
            else if (Type == GameType.Singleplayer && PlayerTurn > 0)
            {
                ComputerAI.Instance.DoNextMove(true);
            }
        }
    }

    #endregion

    #region Online

    /// <summary>
    /// Asks the online service for the latest state of the current match. Overlapping requests are
    /// dropped while one is in flight, and the commands view is refreshed so it can reflect the
    /// update in progress.
    /// </summary>
    public void TryUpdatingGame()
    {
        if (mIsUpdatingGame)
        {
            return;
        }

        // Allows the callback to apply its result; SetupOnlineGame clears it, so anything that
        // resets the match in the meantime cancels the refresh.
        CanRefreshGame = true;
        mIsUpdatingGame = true;

        mCommands.UpdateView();

        OnlineManager.Instance.GetMatch(OnlineMatch.MatchId, TryUpdatingGameCallback);

        // OnlineManyager will call TryUpdatingGameCallback when returned.
    }

    /// <summary>
    /// Applies a refreshed match only if the refresh was not cancelled, the screen still shows this
    /// online match, and the version changed. The same version means nothing new, so the card is
    /// left alone.
    /// </summary>
    private void TryUpdatingGameCallback(TurnBasedMatch match)
    {
        mIsUpdatingGame = false;
        if (!CanRefreshGame || match == null)
        {
            return;
        }

        if (!IsOpen || !IsOnlineGame || match.MatchId != OnlineMatch.MatchId || match.Version == OnlineMatch.Version)
        {
            return;
        }

        SetupOnlineGame(match);
    }

    /// <summary>
    /// Saves the current game for resuming later. Online games save only this device's view, from
    /// GetOnlineLocalData, keyed by match id.
    /// </summary>
    private void TrySavingGame()
    {
        if (GameOver)
        {
            // Do not save if game is already over.

            return;
        }

        if (IsOnlineGame)
        {
            SaveManager.SaveOnlineGame(OnlineMatch.MatchId, GetOnlineLocalData(), DeviceStatistics);
        }
        else if (mSaveId != -1)
        {
            // A local game is saved only once it has progressed: player 0 has committed a box, or
            // the dice were rolled this turn (fewer than 3 rolls left).
            if (mPlayerScores[0].IsFirstTurn == false || mCommands.RollsLeft < 3)
            {
                SaveManager.SaveLocalGame(mSaveId, GetLocalGameData(), GetLocalGameDataNames(), DeviceStatistics);
            }
        }
    }

    #endregion

    /// <summary>
    /// Tints the five color swatches and asks the commands view to recolor the dice, so both match
    /// the user settings.
    /// </summary>
    public void UpdateColors()
    {
        for (int i = 0; i < 5; i++)
        {
            mColorFields[i].color = UserSettings.GetDiceColor(i);
        }

        mCommands.UpdateDiceColors();
    }

    /// <summary>
    /// Starts a local game against 0 to 3 computer opponents with a fresh save id. The human is
    /// seat 0; a lone player is labelled "Score" and has no opponents.
    /// </summary>
    public void NewSinglePlayerGame(int players)
    {
        DeviceStatistics.Reset();

        PlayerCount = players;
        Type = GameType.Singleplayer;
        // A new id means this game saves to a slot of its own rather than over an earlier game.
        mSaveId = SaveManager.AssignId();
        OnlineMatch = null;

        mOnlinePlayerList.gameObject.SetActive(false);
        mLocalPlayerList.gameObject.SetActive(true);
        mPlayerList = mLocalPlayerList;

        mPlayerList.SetPlayerAmount(PlayerCount);

        if (players == 1)
        {
            mPlayerList.SetupPlayerInfo(0, "Score");
        }
        else
        {
            mPlayerList.SetupPlayerInfo(0, "You");

            // The index array is allocated once and refilled each game before it is shuffled.
            if (mComputerOpponentsShuffled == null)
            {
                mComputerOpponentsShuffled = new int[mComputerOpponentNames.Length];
            }

            for (int i = 0; i < mComputerOpponentsShuffled.Length; i++)
            {
                mComputerOpponentsShuffled[i] = i;
            }

            // Fisher-Yates shuffle: each step swaps position i-1 with a random position j in
            // 0..i-1. Random.Range with int arguments excludes the upper bound, so j stays below
            // i.
            for (int i = mComputerOpponentsShuffled.Length; i > 1; i--)
            {
                var j = Random.Range(0, i);
                var tmp = mComputerOpponentsShuffled[j];
                mComputerOpponentsShuffled[j] = mComputerOpponentsShuffled[i - 1];
                mComputerOpponentsShuffled[i - 1] = tmp;
            }

            // Opponents take shuffled positions 1 and up, so no two opponents share a name.
            for (int i = 1; i < players; i++)
            {
                mPlayerList.SetupPlayerInfo(i, mComputerOpponentNames[mComputerOpponentsShuffled[i]]);
            }
        }

        // Seat 0 moves first.
        NewGameReset(0);
    }
    
    /// <summary>
    /// Starts a local game for several humans sharing the device, with names from the user settings
    /// and a fresh save id.
    /// </summary>
    public void NewPassAndPlayGame(int players)
    {
        DeviceStatistics.Reset();

        PlayerCount = players;
        Type = GameType.PassAndPlay;
        mSaveId = SaveManager.AssignId();
        OnlineMatch = null;

        mOnlinePlayerList.gameObject.SetActive(false);
        mLocalPlayerList.gameObject.SetActive(true);
        mPlayerList = mLocalPlayerList;

        mPlayerList.SetPlayerAmount(PlayerCount);

        for (int i = 0; i < players; i++)
        {
            mPlayerList.SetupPlayerInfo(i, UserSettings.GetPassAndPlayName(i, true));
        }

        NewGameReset(0);
    }

    /// <summary>
    /// Callback target for avatar downloads as well as direct setup; a null texture falls back to
    /// the default avatar.
    /// </summary>
    private void SetupPlayerImage(int player, Texture2D texture)
    {
        if (texture == null)
        {
            texture = mDefaultUserTexture;
        }

        mOnlinePlayerList.SetupPlayerImage(player, texture);
    }

    /// <summary>
    /// Prepares the screen for an online match. Seats are derived from participant order, the turn
    /// from the match's turn status, and any refresh in flight is cancelled. A repeat call for the
    /// same match only swaps in the new match object; otherwise players, avatars and a fresh card
    /// are set up. Both paths pass the match data to SaveManager.
    /// </summary>
    public void SetupOnlineGame(TurnBasedMatch match)
    {
        mFirstGameBasedTurn = false;

        // This device is seat 0 when it is the first participant; this mapping is also used by
        // TakeTurn when it assigns results to participants 0 and 1.
        OnlineSelfPlayer = (match.SelfParticipantId == match.Participants[0].ParticipantId ? 0 : 1);
        OnlineOpponentPlayer = (OnlineSelfPlayer == 0 ? 1 : 0);
        // The turn is taken from the server's view, not from any saved local value.
        PlayerTurn = (match.TurnStatus == TurnBasedMatch.MatchTurnStatus.MyTurn ? OnlineSelfPlayer : OnlineOpponentPlayer);
        NeedToResendTurn = false;

        CanRefreshGame = false;
        mIsUpdatingGame = false;

        // Same match as the one already shown: keep players and card, and only hand the new data
        // on for reloading.
        if (IsOnlineGame && OnlineMatch != null && OnlineMatch.MatchId == match.MatchId)
        {
            // Just an update to an active match
            OnlineMatch = match;

            SaveManager.LoadOnlineSavedGame(match.MatchId, match.Data);

            return;
        }

        // Anything other than two participants cannot be played. A placeholder local card is
        // shown, and the popup's OK button returns to the main screens.
        if (match.Participants.Count != 2)
        {
            // Match didn't fully load? Return to main screen.
            mOnlinePlayerList.gameObject.SetActive(false);
            mLocalPlayerList.gameObject.SetActive(true);
            mPlayerList = mLocalPlayerList;
            PlayerCount = 2;
            mPlayerList.SetPlayerAmount(PlayerCount);

            mLocalPlayerList.SetupPlayerInfo(0, "Unknown #1");
            mLocalPlayerList.SetupPlayerInfo(1, "Unknown #2");

            mCommands.Reset();
            NewGameReset(0);

            PopupManager.Instance.CreatePopup(PopupManager.Template.OkButton, PopupManager.Importance.Standard,
                "Game Error", "There was a problem connecting both players. Please try again.", "OK", () =>
            {
                MainScreenManager.ResetScreens();
            });
            
            return;
        }

        // Reached only for a match not already shown, so this device's counters start over.
        DeviceStatistics.Reset();

        OnlineMatch = match;
        // Variant 1 is turn based, where turns alternate; anything else is the game-based
        // challenge, where the code lets each player fill their own card and send only on
        // finishing.
        Type = (match.Variant == 1 ? GameType.OnlineTurnBased : GameType.OnlineGameBased);
        SendingTurn = false;
        // Online games are stored under the match id instead of a local save slot.
        mSaveId = -1;

        PlayerCount = 2;

        mOnlinePlayerList.gameObject.SetActive(true);
        mLocalPlayerList.gameObject.SetActive(false);
        mPlayerList = mOnlinePlayerList;

        mPlayerList.SetPlayerAmount(PlayerCount);
        mPlayerList.SetupPlayerInfo(0, match.Participants[0].DisplayName);
        mPlayerList.SetupPlayerInfo(1, match.Participants[1].DisplayName);

        // Default avatars are shown at once; downloads that succeed replace them through
        // SetupPlayerImage.
        SetupPlayerImage(OnlineSelfPlayer, mDefaultUserTexture);
        SetupPlayerImage(OnlineOpponentPlayer, mDefaultUserTexture);

        var myPlayer = match.Participants[OnlineSelfPlayer].Player;
        if (myPlayer != null && !string.IsNullOrEmpty(myPlayer.AvatarURL))
        {
            OnlineManager.Instance.DownloadUserImage(OnlineSelfPlayer, myPlayer.AvatarURL, SetupPlayerImage);
        }
        var theirPlayer = match.Participants[OnlineOpponentPlayer].Player;
        if (theirPlayer != null && !string.IsNullOrEmpty(theirPlayer.AvatarURL))
        {
            OnlineManager.Instance.DownloadUserImage(OnlineOpponentPlayer, theirPlayer.AvatarURL, SetupPlayerImage);
        }

        // A one-byte payload on a game-based match marks a match with no scores yet, so the player
        // starts on their own card.
        if (match.Data.Length == 1 && Type == GameType.OnlineGameBased)
        {
            // New Match

            NewGameReset(OnlineSelfPlayer);

            // A zero marker when it is this device's turn leads to accepting the challenge
            // automatically. The flag stops TakeTurn from sending until the match is set up again.
            if (match.Data[0] == 0 && match.TurnStatus == TurnBasedMatch.MatchTurnStatus.MyTurn)
            {
                mFirstGameBasedTurn = true;
                OnlineManager.Instance.AcceptScoreChallengeInvitation(match);
            }
        }
        else
        {
            // Existing matches start from the server's turn, and saved scores are applied after
            // this reset.
            NewGameReset(PlayerTurn);
        }

        // Runs after the reset so saved scores are applied on top of a clean card.
        SaveManager.LoadOnlineSavedGame(match.MatchId, match.Data);
    }

    /// <summary>
    /// Clears the cards of the active players, makes firstTurn both the current and viewed player,
    /// resets the dice and redraws. Callers set PlayerCount and the player list beforehand.
    /// </summary>
    public void NewGameReset(int firstTurn)
    {
        for (int i = 0; i < PlayerCount; i++)
        {
            mPlayerScores[i].Reset();
        }

        GameOver = false;
        PlayerView = firstTurn;

        // SetTurn runs before mCommands.Reset and UpdateCard, which read PlayerTurn.
        SetTurn(firstTurn);

        mCommands.Reset();
        UpdateCard(PlayerTurn, true);
    }

    /// <summary>
    /// Fills the reused buffer for a local save. Slots 0-5 hold version 1, save id, type, player
    /// count, turn and rolls left. Slots 6-15 hold value/color pairs for the five dice, 16-20 held
    /// flags and 21-25 dice order. From 26 come 21-int blocks per player.
    /// </summary>
    public int[] GetLocalGameData()
    {
        int index = 0;
        // Save general
        mLocalGameData[index ++] = 1; // save file version
        mLocalGameData[index ++] = mSaveId;
        mLocalGameData[index ++] = (int) Type;
        mLocalGameData[index ++] = PlayerCount;
        mLocalGameData[index ++] = PlayerTurn;
        mLocalGameData[index ++] = mCommands.RollsLeft;

        // Save Dice
        mLocalGameData[index ++] = mCommands.GetDieValue(0);
        mLocalGameData[index ++] = mCommands.GetDieColor(0);
        mLocalGameData[index ++] = mCommands.GetDieValue(1);
        mLocalGameData[index ++] = mCommands.GetDieColor(1);
        mLocalGameData[index ++] = mCommands.GetDieValue(2);
        mLocalGameData[index ++] = mCommands.GetDieColor(2);
        mLocalGameData[index ++] = mCommands.GetDieValue(3);
        mLocalGameData[index ++] = mCommands.GetDieColor(3);
        mLocalGameData[index ++] = mCommands.GetDieValue(4);
        mLocalGameData[index ++] = mCommands.GetDieColor(4);
        mLocalGameData[index ++] = mCommands.IsDieSelected(0) ? 1 : 0;
        mLocalGameData[index ++] = mCommands.IsDieSelected(1) ? 1 : 0;
        mLocalGameData[index ++] = mCommands.IsDieSelected(2) ? 1 : 0;
        mLocalGameData[index ++] = mCommands.IsDieSelected(3) ? 1 : 0;
        mLocalGameData[index ++] = mCommands.IsDieSelected(4) ? 1 : 0;
        mLocalGameData[index ++] = mCommands.GetDiceOrder(0);
        mLocalGameData[index ++] = mCommands.GetDiceOrder(1);
        mLocalGameData[index ++] = mCommands.GetDiceOrder(2);
        mLocalGameData[index ++] = mCommands.GetDiceOrder(3);
        mLocalGameData[index ++] = mCommands.GetDiceOrder(4);

        // Save player's score(s)
        int score;
        // Only PlayerCount blocks are written; with fewer than four players the tail of the reused
        // buffer keeps whatever it held, and the loader stops after PlayerCount blocks.
        for (int j = 0; j < PlayerCount; j++)
        {
            for (int i = 0; i < 6; i ++)
            {
                score = mPlayerScores[j].GetSinglesScore(i);
                // Unfilled boxes (-1) are stored as 255, which the loader treats as empty by
                // accepting only 0 to 254.
                mLocalGameData[index ++] = (score == -1 ? 255 : score);
            }
            for (int i = 0; i < 5; i ++)
            {
                score = mPlayerScores[j].GetColorsScore(i);
                mLocalGameData[index ++] = (score == -1 ? 255 : score);
            }
            for (int i = 0; i < 9; i ++)
            {
                score = mPlayerScores[j].GetVarietyScore(i);
                mLocalGameData[index ++] = (score == -1 ? 255 : score);
            }
            // Stored as a count: a 200-point bonus is saved as 2 and restored by two calls to
            // AddBonusFiveOfAKind.
            mLocalGameData[index ++] = mPlayerScores[j].BonusFiveOfAKind / 100;
        }

        return mLocalGameData;
    }

    /// <summary>
    /// Names for the save: blanks beyond PlayerCount, then "0" in slot 4 for single player and "1"
    /// for any other type.
    /// </summary>
    public string[] GetLocalGameDataNames()
    {
        for (int i = 0; i < 4; i ++)
        {
            if (i >= PlayerCount)
            {
                mLocalGameDataNames[i] = string.Empty;
            }
            else
            {
                mLocalGameDataNames[i] = mPlayerList.GetName(i);                
            }
        }

        mLocalGameDataNames[4] = (Type == GameType.Singleplayer ? "0" : "1");

        return mLocalGameDataNames;
    }

    /// <summary>
    /// Restores a local save from GetLocalGameData's layout. It resets the card, restores the dice
    /// if they were on the table, and replays every stored box through SetSelected and AddSelected.
    /// Replaying rebuilds subtotals, bonuses and the box counter rather than reading them from the
    /// save.
    /// </summary>
    public void LoadLocalGameData(int[] data, string[] names)
    {
        if (data == null)
        {
            // Bad save data passed

            return;
        }

        // Slot 0, the version, is not read; every later slot is read at the version 1 position.
        mSaveId = data[1];
        Type = (GameType) data[2];
        mOnlinePlayerList.gameObject.SetActive(false);
        mLocalPlayerList.gameObject.SetActive(true);
        mPlayerList = mLocalPlayerList;

        PlayerCount = data[3];
        mPlayerList.SetPlayerAmount(PlayerCount);
        PlayerTurn = data[4];

        // The reset also resets the dice, so the stored roll count and dice are applied after it.
        NewGameReset(PlayerTurn);

        mCommands.SetRolls(data[5]);

        // With 3 rolls left the turn has not rolled yet, so the stored dice values are not
        // meaningful and the dice stay hidden.
        if (mCommands.RollsLeft >= 3)
        {
            mCommands.HideDice();
        }
        else
        {
            // Load Dice
            mCommands.ShowDice();
            mCommands.SetDieValue(0, data[6]);
            mCommands.SetDieColor(0, data[7]);
            mCommands.SetDieValue(1, data[8]);
            mCommands.SetDieColor(1, data[9]);
            mCommands.SetDieValue(2, data[10]);
            mCommands.SetDieColor(2, data[11]);
            mCommands.SetDieValue(3, data[12]);
            mCommands.SetDieColor(3, data[13]);
            mCommands.SetDieValue(4, data[14]);
            mCommands.SetDieColor(4, data[15]);
            mCommands.SetDieSelected(0, (data[16] == 1 ? true : false));
            mCommands.SetDieSelected(1, (data[17] == 1 ? true : false));
            mCommands.SetDieSelected(2, (data[18] == 1 ? true : false));
            mCommands.SetDieSelected(3, (data[19] == 1 ? true : false));
            mCommands.SetDieSelected(4, (data[20] == 1 ? true : false));
            mCommands.SetDiceOrder(data[21], data[22], data[23], data[24], data[25]);
        }

        // Load scores
        int index = 26;
        int score;
        // Each player's block is 21 ints starting at 26: player 1 starts at 47, player 2 at 68,
        // player 3 at 89.
        for (int j = 0; j < PlayerCount; j++)
        {
            for (int i = 0; i < 6; i ++)
            {
                score = data[index ++];
                if (score >= 0 && score < 255)
                {
                    // Each replayed box counts as a turn, so a card with 7 stored boxes ends with
                    // IsFirstTurn false and 7 committed; a bonus decided part-way comes out the
                    // same because scores only grow.
                    mPlayerScores[j].SetSelected(1, i, score, false);
                    mPlayerScores[j].AddSelected();
                }
            }
            for (int i = 0; i < 5; i ++)
            {
                score = data[index ++];
                if (score >= 0 && score < 255)
                {
                    mPlayerScores[j].SetSelected(2, i, score, false);
                    mPlayerScores[j].AddSelected();
                }
            }
            for (int i = 0; i < 9; i ++)
            {
                score = data[index ++];
                if (score >= 0 && score < 255)
                {
                    mPlayerScores[j].SetSelected(3, i, score, false);
                    mPlayerScores[j].AddSelected();
                }
            }
            // Re-adds 100 points per stored count; a count of 0 adds nothing.
            for (int i = data[index ++]; i > 0; i --)
            {
                mPlayerScores[j].AddBonusFiveOfAKind();
            }
        }
        // Stored names replace the list names when present; otherwise only the scores are updated.
        // The names array is indexed up to PlayerCount - 1.
        for (int i = 0; i < PlayerCount; i ++)
        {
            if (names != null && !string.IsNullOrEmpty(names[i]))
            {
                mPlayerList.SetupPlayerInfo(i, names[i], mPlayerScores[i].GrandTotal);
            }
            else
            {
                mPlayerList.SetScore(i, mPlayerScores[i].GrandTotal);
            }
        }

        // Refreshes the five-of-a-kind bonus state in the commands view now that the cards are
        // rebuilt.
        mCommands.UpdateFiveOfAKindBonus();

        PlayerView = PlayerTurn;
        UpdateCard(PlayerTurn, true);

        // If the save was made on a computer's turn, that opponent starts moving at once.
        if (Type == GameType.Singleplayer && PlayerTurn > 0)
        {
            ComputerAI.Instance.DoNextMove(true);
        }
    }

    /// <summary>
    /// Fills the reused 44-int buffer with this device's view of an online match. Slot 0 is the
    /// match version at save time, 1 the turn, 2 rolls left, 3-12 dice value/color pairs, 13-17
    /// held flags, 18-22 dice order, and 23-43 this player's 21 boxes.
    /// </summary>
    public int[] GetOnlineLocalData()
    {
        int index = 0;

        // Save general
        mOnlineLocalData[index ++] = (int)OnlineMatch.Version;
        // LoadOnlineLocalData compares this stored turn with the server's turn to detect a turn
        // that never reached the server.
        mOnlineLocalData[index ++] = PlayerTurn;
        mOnlineLocalData[index ++] = mCommands.RollsLeft;

        // Save Dice
        mOnlineLocalData[index ++] = mCommands.GetDieValue(0);
        mOnlineLocalData[index ++] = mCommands.GetDieColor(0);
        mOnlineLocalData[index ++] = mCommands.GetDieValue(1);
        mOnlineLocalData[index ++] = mCommands.GetDieColor(1);
        mOnlineLocalData[index ++] = mCommands.GetDieValue(2);
        mOnlineLocalData[index ++] = mCommands.GetDieColor(2);
        mOnlineLocalData[index ++] = mCommands.GetDieValue(3);
        mOnlineLocalData[index ++] = mCommands.GetDieColor(3);
        mOnlineLocalData[index ++] = mCommands.GetDieValue(4);
        mOnlineLocalData[index ++] = mCommands.GetDieColor(4);
        mOnlineLocalData[index ++] = mCommands.IsDieSelected(0) ? 1 : 0;
        mOnlineLocalData[index ++] = mCommands.IsDieSelected(1) ? 1 : 0;
        mOnlineLocalData[index ++] = mCommands.IsDieSelected(2) ? 1 : 0;
        mOnlineLocalData[index ++] = mCommands.IsDieSelected(3) ? 1 : 0;
        mOnlineLocalData[index ++] = mCommands.IsDieSelected(4) ? 1 : 0;
        mOnlineLocalData[index ++] = mCommands.GetDiceOrder(0);
        mOnlineLocalData[index ++] = mCommands.GetDiceOrder(1);
        mOnlineLocalData[index ++] = mCommands.GetDiceOrder(2);
        mOnlineLocalData[index ++] = mCommands.GetDiceOrder(3);
        mOnlineLocalData[index ++] = mCommands.GetDiceOrder(4);

        // Save player's score

        PlayerScore score = mPlayerScores[OnlineSelfPlayer]; // Local scorecard is only for local player's score

        int value;
        for (int i = 0; i < 6; i ++)
        {
            value = score.GetSinglesScore(i);
            mOnlineLocalData[index ++] = (value == -1 ? 255 : value);
        }
        for (int i = 0; i < 5; i ++)
        {
            value = score.GetColorsScore(i);
            mOnlineLocalData[index ++] = (value == -1 ? 255 : value);
        }
        for (int i = 0; i < 9; i ++)
        {
            value = score.GetVarietyScore(i);
            mOnlineLocalData[index ++] = (value == -1 ? 255 : value);
        }
        // As in local saves, the five-of-a-kind bonus is stored as a count of hundreds.
        mOnlineLocalData[index ++] = score.BonusFiveOfAKind / 100;

        return mOnlineLocalData;
    }

    /// <summary>
    /// Applies this device's saved view on top of the match data, but only for an active match and
    /// only when the saved version is close enough. It can take the turn back for this player,
    /// restores the dice, and merges saved boxes into this player's card.
    /// </summary>
    public void LoadOnlineLocalData(int[] data)
    {
        // Finished or cancelled matches keep whatever the match data produced.
        if (data == null || OnlineMatch.Status != TurnBasedMatch.MatchStatus.Active)
        {
            return;
        }

        // This should fix concerns about weird changes when tapping on recent games.
        if ((Type == GameType.OnlineTurnBased && OnlineMatch.Version != data[0]) ||
            (Type == GameType.OnlineGameBased && OnlineMatch.Version > data[0] + 3))
        {
            // Browse away
            return;
        }

        // Turn recorded when the local data was saved; PlayerTurn at this point came from the
        // server.
        int turn = data[1];

        // The else-if condition is the exact complement of the if, so whenever the turns differ
        // the turn goes to this device's player. A resend is flagged only when the stored turn
        // could not have been sent: a turn-based match, or a finished challenge card.
        if (turn != PlayerTurn)
        {
            if (Type == GameType.OnlineGameBased && mPlayerScores[OnlineSelfPlayer].IsComplete == false)
            {
                PlayerTurn = OnlineSelfPlayer;

                // Do not need to resend data as opponent will do it on finish.
            }
            else if (Type != GameType.OnlineGameBased || mPlayerScores[OnlineSelfPlayer].IsComplete == true)
            {
                // The server has not seen this player's last move, so the turn is kept here and
                // NeedToResendTurn lets it be sent again.
                PlayerTurn = OnlineSelfPlayer;

                NeedToResendTurn = true;
            }
        }

        // Assume the data isn't corrupt

        // Load dice & rolls
        mCommands.SetRolls(data[2]);
        // As with local saves, 3 rolls left means no dice are on the table yet.
        if (mCommands.RollsLeft >= 3)
        {
            mCommands.HideDice();
        }
        else
        {
            mCommands.ShowDice();

            mCommands.SetDieValue(0, data[3]);
            mCommands.SetDieColor(0, data[4]);
            mCommands.SetDieValue(1, data[5]);
            mCommands.SetDieColor(1, data[6]);
            mCommands.SetDieValue(2, data[7]);
            mCommands.SetDieColor(2, data[8]);
            mCommands.SetDieValue(3, data[9]);
            mCommands.SetDieColor(3, data[10]);
            mCommands.SetDieValue(4, data[11]);
            mCommands.SetDieColor(4, data[12]);
            mCommands.SetDieSelected(0, (data[13] == 1 ? true : false));
            mCommands.SetDieSelected(1, (data[14] == 1 ? true : false));
            mCommands.SetDieSelected(2, (data[15] == 1 ? true : false));
            mCommands.SetDieSelected(3, (data[16] == 1 ? true : false));
            mCommands.SetDieSelected(4, (data[17] == 1 ? true : false));
            mCommands.SetDiceOrder(data[18], data[19], data[20], data[21], data[22]);
        }

        // Load scores
        PlayerScore score = mPlayerScores[OnlineSelfPlayer];

        // The 21-int score block starts right after the 23 slots of turn and dice data.
        int index = 23;
        int value;
        for (int i = 0; i < 6; i ++)
        {
            value = data[index ++];
            if (value >= 0 && value < 255)
            {
                // Only boxes still empty are filled, so boxes already loaded from the match are
                // not counted twice and the totals stay right.
                if (score.GetSinglesScore(i) == -1)
                {
                    score.SetSelected(1, i, value, false);
                    score.AddSelected();
                }
            }
        }
        for (int i = 0; i < 5; i ++)
        {
            value = data[index ++];
            if (value >= 0 && value < 255)
            {
                if (score.GetColorsScore(i) == -1)
                {
                    score.SetSelected(2, i, value, false);
                    score.AddSelected();
                }
            }
        }
        for (int i = 0; i < 9; i ++)
        {
            value = data[index ++];
            if (value >= 0 && value < 255)
            {
                if (score.GetVarietyScore(i) == -1)
                {
                    score.SetSelected(3, i, value, false);
                    score.AddSelected();
                }
            }
        }
        value = data[index ++];
        // The bonus is taken from local data only if the match data gave none; otherwise the
        // counts would add together.
        if (score.BonusFiveOfAKind == 0)
        {
            for (; value > 0; value--)
            {
                score.AddBonusFiveOfAKind();
            }
        }
    }

    /// <summary>
    /// Packs both players' 21 box values into the reused 42-byte buffer, seat 0 first, for sending
    /// as match data; empty boxes become 255.
    /// </summary>
    public byte[] GetOnlineMatchData()
    {
        int index = 0;

        int value;
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 6; j ++)
            {
                value = mPlayerScores[i].GetSinglesScore(j);
                mOnlineMatchData[index ++] = (byte) (value == -1 ? 255 : value);
            }
            for (int j = 0; j < 5; j ++)
            {
                value = mPlayerScores[i].GetColorsScore(j);
                mOnlineMatchData[index ++] = (byte) (value == -1 ? 255 : value);
            }
            for (int j = 0; j < 9; j ++)
            {
                value = mPlayerScores[i].GetVarietyScore(j);
                mOnlineMatchData[index ++] = (byte) (value == -1 ? 255 : value);
            }
            // Bonus stored as a count of hundreds, one byte per player.
            mOnlineMatchData[index ++] = (byte) (mPlayerScores[i].BonusFiveOfAKind / 100);
        }

        // length 42

        return mOnlineMatchData;
    }

    // Updates card based on what another device has done (or loading online match data)
    public void LoadOnlineMatchData(byte[] matchData, int[] localData)
    {
        // Type is re-derived from the match variant because this can run for a match other than
        // the one last set up.
        Type = (OnlineMatch.Variant == 1 ? GameType.OnlineTurnBased : GameType.OnlineGameBased);

        // Some players are quick to hit "Rematch"
        if (matchData.Length > 1)
        {
            // In an active challenge this player's card comes from local data, so it is neither
            // reset nor read from the match bytes; in every other case both cards are rebuilt from
            // the bytes. A payload of one byte or less holds no scores and leaves the cards as
            // they were.
            bool b = (Type == GameType.OnlineGameBased && OnlineMatch.Status == TurnBasedMatch.MatchStatus.Active);

            if (b == false)
            {
                mPlayerScores[OnlineSelfPlayer].Reset();
            }

            mPlayerScores[OnlineOpponentPlayer].Reset();

            int index = 0;
            int value;

            for (int i = 0; i < PlayerCount; i++)
            {
                if (b && i == OnlineSelfPlayer)
                {
                    // Skips this player's 21-byte block so the next seat starts at the right
                    // offset.
                    index += 21; // Already loaded locally.
                }
                else
                {
                    for (int j = 0; j < 6; j ++)
                    {
                        // Values are bytes, so only the 255 check matters; 255 marks an empty box.
                        value = matchData[index ++];
                        if (value >= 0 && value < 255)
                        {
                            // Filling only empty boxes lets this pass and the local overlay run in
                            // either order without adding a score twice.
                            if (mPlayerScores[i].GetSinglesScore(j) == -1)
                            {
                                mPlayerScores[i].SetSelected(1, j, value, false);
                                mPlayerScores[i].AddSelected();
                            }
                        }
                    }
                    for (int j = 0; j < 5; j ++)
                    {
                        value = matchData[index ++];
                        if (value >= 0 && value < 255)
                        {
                            if (mPlayerScores[i].GetColorsScore(j) == -1)
                            {
                                mPlayerScores[i].SetSelected(2, j, value, false);
                                mPlayerScores[i].AddSelected();
                            }
                        }
                    }
                    for (int j = 0; j < 9; j ++)
                    {
                        value = matchData[index ++];
                        if (value >= 0 && value < 255)
                        {
                            if (mPlayerScores[i].GetVarietyScore(j) == -1)
                            {
                                mPlayerScores[i].SetSelected(3, j, value, false);
                                mPlayerScores[i].AddSelected();
                            }
                        }
                    }
                    value = matchData[index ++];
                    if (mPlayerScores[i].BonusFiveOfAKind == 0)
                    {
                        for (; value > 0; value--)
                        {
                            mPlayerScores[i].AddBonusFiveOfAKind();
                        }
                    }
                }
            }
        }

        // Now load local data (can overwrite match data being loaded here)
        LoadOnlineLocalData(localData);

        // Tabs show committed totals for both seats after the merge.
        mPlayerList.SetScore(0, mPlayerScores[0].GrandTotal);
        mPlayerList.SetScore(1, mPlayerScores[1].GrandTotal);

        // Applies the turn that the local overlay may have changed to the player list.
        SetTurn(PlayerTurn);

        // Special cases
        switch (OnlineMatch.Status)
        {
            case TurnBasedMatch.MatchStatus.Active:
            {
                // Both cards full while the match is still active means this device must report
                // the final result: winners are set and TakeTurn sends the outcome if the server
                // says it is this player's turn.
                if (mPlayerScores[0].IsComplete && mPlayerScores[1].IsComplete)
                {
                    GameOver = true;
                    SetWinners();
                    TakeTurn();
                }
                else if (Type == GameType.OnlineGameBased && mPlayerScores[OnlineSelfPlayer].IsComplete)
                {
                    // A finished challenge card hands the turn over: TakeTurn sends this card,
                    // provided the server says it is this device's turn.
                    PlayerTurn = OnlineOpponentPlayer;

                    TakeTurn();
                }
            } break;

            case TurnBasedMatch.MatchStatus.Complete:
            {
                // The server already ended the match: show the winners and acknowledge the finish
                // if this player is still joined.
                GameOver = true;
                SetWinners();

                if (OnlineMatch.Self.Status == Participant.ParticipantStatus.Joined)
                {
                    OnlineManager.Instance.AcknowledgeFinish(OnlineMatch);
                }
            } break;

            default:
            {
                // Any other status ends play with a cancelled message and no winners.
                SetCanceledMessage();

                GameOver = true;

                if (OnlineMatch.Self.Status == Participant.ParticipantStatus.Joined)
                {
                    OnlineManager.Instance.AcknowledgeFinish(OnlineMatch);
                }
            } break;
        }

        // Refreshes the five-of-a-kind bonus state in the commands view after the cards change.
        mCommands.UpdateFiveOfAKindBonus();

        // During an unfinished challenge the viewed card and its pending selection are kept, so an
        // update arriving mid-turn does not wipe the player's choice; otherwise the view jumps to
        // whoever has the turn.
        if (Type == GameType.OnlineGameBased && !mPlayerScores[OnlineSelfPlayer].IsComplete)
        {
            UpdateCard(PlayerView, false);
        }
        else
        {
            PlayerView = PlayerTurn;

            UpdateCard(PlayerView, true);
        }
    }

    /// <summary>
    /// Starts a new game of the same kind: local types reuse the player count, and online types ask
    /// the online service for a rematch.
    /// </summary>
    public void StartRematch()
    {
        switch (Type)  // this is the old game type
        {
            case GameType.Singleplayer:     NewSinglePlayerGame(PlayerCount); break;
            case GameType.PassAndPlay:      NewPassAndPlayGame(PlayerCount); break;

            case GameType.OnlineTurnBased:
            case GameType.OnlineGameBased:  OnlineManager.Instance.Rematch(OnlineMatch); break;
        }
    }

    /// <summary>
    /// Passing -1 to the player list hides the turn marker, which is what solo and finished games
    /// show.
    /// </summary>
    public void SetTurn(int index)
    {
        PlayerTurn = index;

        mPlayerList.SetTurn((PlayerCount == 1 || GameOver) ? -1 : index);
    }

    /// <summary>
    /// The methods below read the card of the player whose turn it is, not the viewed card.
    /// </summary>
    public bool HasSelectedScore()
    {
        return mPlayerScores[PlayerTurn].HasSelected();
    }

    /// <summary>
    /// Returns the raw five-of-a-kind box: -1 while unfilled after a reset, otherwise the committed
    /// score, where 0 means the box was scored empty.
    /// </summary>
    public int GetFiveOfAKindStatus() // <0, this is wasted
    {
        return mPlayerScores[PlayerTurn].GetVarietyScore(8);
    }

    /// <summary>
    /// Takes a face value from 1 to 6 and converts it to the 0-based box index: face 3 reads box 2.
    /// </summary>
    public int GetSinglesScore(int faceValue)
    {
        return mPlayerScores[PlayerTurn].GetSinglesScore(faceValue - 1);
    }

    public int GetColorsScore(int colorValue)
    {
        return mPlayerScores[PlayerTurn].GetColorsScore(colorValue - 1);
    }

    /// <summary>
    /// The enum value is the box index: FiveOfAKind reads box 8.
    /// </summary>
    public int GetVarietyScore(Variety type)
    {
        return mPlayerScores[PlayerTurn].GetVarietyScore((int) type);
    }

    /// <summary>
    /// Redraws only on a real tab change. UpdateCard(index, true) drops the turn player's pending
    /// selection, so switching tabs cancels a choice that has not been confirmed.
    /// </summary>
    public void OnClickPlayerTab(int index)
    {
        if (PlayerView != index)
        {
            UpdateCard(index, true);
        }
    }

    /// <summary>
    /// Draws the card for the given seat. A selected box shows its dice score in red bold, and its
    /// column totals and the turn player's tab show previews. Filled boxes show in black, and empty
    /// boxes show blue hints when allowed. The unselect flag drops the turn player's pending choice
    /// first.
    /// </summary>
    public void UpdateCard(int index, bool unselect)
    {
        if (unselect)
        {
            mPlayerScores[PlayerTurn].Unselect();
        }
        PlayerView = index;

        mPlayerList.SelectPlayer(index);

        PlayerScore score = mPlayerScores[index];

        // Hints appear only on the turn player's own card, when the setting is on and the dice
        // have been rolled at least once this turn.
        bool showHint = (PlayerTurn == PlayerView && UserSettings.ScoreHintsEnabled && mCommands.RollsLeft < 3);

        int value;

        for (int i = 0; i < 6; i ++) // singles
        {
            // Only the turn player's card can hold a selection, because the Select methods require
            // the viewed player to be the turn player.
            if (score.IsSelected(1, i))
            {
                value = mCommands.GetScoreForSingles(i + 1);

                mSinglesFieldTexts[i].color = SelectedScoreColor;
                mSinglesFieldTexts[i].fontStyle = FontStyles.Bold;
                mSinglesFieldTexts[i].text = value.ToString();

                mSinglesSubtotalText.color = SelectedScoreColor;
                mSinglesSubtotalText.text = score.SinglesSubtotalSelected.ToString();
                mSinglesTotalText.color = SelectedScoreColor;
                mSinglesTotalText.text = score.SinglesTotalSelected.ToString();

                // The tab shows the previewed grand total so the player sees what confirming would
                // give.
                mPlayerList.SetScore(PlayerTurn, mPlayerScores[PlayerTurn].GrandTotalSelected, true);

                if (mCommands.IsBonusFiveOfAKind)
                {
                    mBonusFiveOfAKindObject.SetActive(true);

                    mBonusFiveOfAKindText.color = SelectedScoreColor;
                    mBonusFiveOfAKindText.text = (score.BonusFiveOfAKind + 100).ToString();
                }
            }
            else
            {
                // Committed scores include 0; only -1 (unfilled) falls through to a hint or a
                // blank.
                value = score.GetSinglesScore(i);
                if (value >= 0)
                {
                    mSinglesFieldTexts[i].color = NormalScoreColor;
                    mSinglesFieldTexts[i].fontStyle = FontStyles.Normal;
                    mSinglesFieldTexts[i].text = value.ToString();
                }
                else if (showHint && (value = mCommands.GetScoreForSingles(i + 1)) > 0)
                {
                    mSinglesFieldTexts[i].color = HintScoreColor;
                    mSinglesFieldTexts[i].fontStyle = FontStyles.Italic;
                    // The rich-text position tag shifts hint text relative to committed scores;
                    // zero hints are not shown.
                    mSinglesFieldTexts[i].text = string.Format("<pos=-5>{0}", value);
                }
                else
                {
                    // Clears the text only; the color and style stay as last set and are replaced
                    // when the box next shows a score.
                    mSinglesFieldTexts[i].text = string.Empty;
                }
            }
        }

        for (int i = 0; i < 5; i ++) // colors
        {
            if (score.IsSelected(2, i))
            {
                value = mCommands.GetScoreForColors(i + 1);

                mColorFieldTexts[i].color = SelectedScoreColor;
                mColorFieldTexts[i].fontStyle = FontStyles.Bold;
                mColorFieldTexts[i].text = value.ToString();

                mColorsSubtotalText.color = SelectedScoreColor;
                mColorsSubtotalText.text = score.ColorsSubtotalSelected.ToString();
                mColorsTotalText.color = SelectedScoreColor;
                mColorsTotalText.text = score.ColorsTotalSelected.ToString();

                mPlayerList.SetScore(PlayerTurn, mPlayerScores[PlayerTurn].GrandTotalSelected, true);

                if (mCommands.IsBonusFiveOfAKind)
                {
                    mBonusFiveOfAKindObject.SetActive(true);

                    mBonusFiveOfAKindText.color = SelectedScoreColor;
                    mBonusFiveOfAKindText.text = (score.BonusFiveOfAKind + 100).ToString();
                }
            }
            else
            {
                value = score.GetColorsScore(i);
                if (value >= 0)
                {
                    mColorFieldTexts[i].color = NormalScoreColor;
                    mColorFieldTexts[i].fontStyle = FontStyles.Normal;
                    mColorFieldTexts[i].text = value.ToString();
                }
                else if (showHint && (value = mCommands.GetScoreForColors(i + 1)) > 0)
                {
                    mColorFieldTexts[i].color = HintScoreColor;
                    mColorFieldTexts[i].fontStyle = FontStyles.Italic;
                    mColorFieldTexts[i].text = string.Format("<pos=-5>{0}", value);
                }
                else
                {
                    mColorFieldTexts[i].text = string.Empty;
                }
            }
        }

        for (int i = 0; i < 9; i ++) // varieties
        {
            if (score.IsSelected(3, i))
            {
                value = mCommands.GetScoreForVariety((Variety) i);

                mVarietyFieldTexts[i].color = SelectedScoreColor;
                mVarietyFieldTexts[i].fontStyle = FontStyles.Bold;
                mVarietyFieldTexts[i].text = value.ToString();

                mVarietyTotalText.color = SelectedScoreColor;
                mVarietyTotalText.text = score.VarietyTotalSelected.ToString();

                mPlayerList.SetScore(PlayerTurn, mPlayerScores[PlayerTurn].GrandTotalSelected, true);

                if (mCommands.IsBonusFiveOfAKind)
                {
                    mBonusFiveOfAKindObject.SetActive(true);

                    mBonusFiveOfAKindText.color = SelectedScoreColor;
                    mBonusFiveOfAKindText.text = (score.BonusFiveOfAKind + 100).ToString();
                }
            }
            else
            {
                value = score.GetVarietyScore(i);
                if (value >= 0)
                {
                    mVarietyFieldTexts[i].color = NormalScoreColor;
                    mVarietyFieldTexts[i].fontStyle = FontStyles.Normal;
                    mVarietyFieldTexts[i].text = value.ToString();
                }
                else if (showHint && (value = mCommands.GetScoreForVariety((Variety) i)) > 0)
                {
                    mVarietyFieldTexts[i].color = HintScoreColor;
                    mVarietyFieldTexts[i].fontStyle = FontStyles.Italic;
                    mVarietyFieldTexts[i].text = string.Format("<pos=-5>{0}", value);
                }
                else
                {
                    mVarietyFieldTexts[i].text = string.Empty;
                }
            }
        }

        // Totals
        if (score.IsSelected(1) == false)
        {
            // Column totals are redrawn here only when no box in that column is selected, since
            // the selection branch above already wrote the previews.
            mSinglesSubtotalText.color = NormalScoreColor;
            mSinglesSubtotalText.text = score.SinglesSubtotal.ToString();
            // While the bonus is undecided a help object stands in for the number; once decided, 0
            // or 35 is shown.
            if (score.SinglesBonus == -1)
            {
                mSinglesBonusHelpObject.SetActive(true);
                mSinglesBonusScoreObject.SetActive(false);
            }
            else
            {
                mSinglesBonusHelpObject.SetActive(false);
                mSinglesBonusScoreObject.SetActive(true);
                mSinglesBonusText.text = score.SinglesBonus.ToString();
            }
            mSinglesTotalText.color = NormalScoreColor;
            mSinglesTotalText.text = score.SinglesTotal.ToString();
        }
        if (score.IsSelected(2) == false)
        {
            mColorsSubtotalText.color = NormalScoreColor;
            mColorsSubtotalText.text = score.ColorsSubtotal.ToString();
            if (score.ColorsBonus == -1)
            {
                mColorsBonusHelpObject.SetActive(true);
                mColorsBonusScoreObject.SetActive(false);
            }
            else
            {
                mColorsBonusHelpObject.SetActive(false);
                mColorsBonusScoreObject.SetActive(true);
                mColorsBonusText.text = score.ColorsBonus.ToString();
            }
            mColorsTotalText.color = NormalScoreColor;
            mColorsTotalText.text = score.ColorsTotal.ToString();
        }
        if (score.IsSelected(3) == false)
        {
            mVarietyTotalText.color = NormalScoreColor;
            mVarietyTotalText.text = score.VarietyTotal.ToString();
        }

        // Additional bonus for five of a kinds

        if (!(score.HasSelected() && mCommands.IsBonusFiveOfAKind))
        {
            // Without a pending extra five of a kind the bonus line shows only when some bonus is
            // committed.
            mBonusFiveOfAKindObject.SetActive(score.BonusFiveOfAKind != 0);
            if (mBonusFiveOfAKindObject.activeSelf)
            {
                mBonusFiveOfAKindText.color = NormalScoreColor;
                mBonusFiveOfAKindText.text = score.BonusFiveOfAKind.ToString();
            }
        }

        // Singles Total

        if (score.HasSelected() == false)
        {
            // Update player tab because a score has been confirmed

            mPlayerList.SetScore(PlayerTurn, mPlayerScores[PlayerTurn].GrandTotal);
        }

        // Refreshes the dice and buttons last, after the card state is final.
        mCommands.UpdateView();
    }
    
    /// <summary>
    /// Tap handlers block the human from picking boxes during a computer turn; the Select methods
    /// they call skip this check.
    /// </summary>
    public void OnClickSingleField(int index)
    {
        if (Type == GameType.Singleplayer && PlayerTurn > 0)
        {
            return;
        }

        SelectSingleField(index);
    }

    public void OnClickColorField(int index)
    {
        if (Type == GameType.Singleplayer && PlayerTurn > 0)
        {
            return;
        }

        SelectColorField(index);
    }

    public void OnClickVarietyField(int index)
    {
        if (Type == GameType.Singleplayer && PlayerTurn > 0)
        {
            return;
        }

        SelectVarietyField(index);
    }

    /// <summary>
    /// Toggles the selection of a singles box on the turn player's card. Taps are ignored while the
    /// dice animate, when viewing another card, before the first roll, or on a filled box.
    /// </summary>
    public void SelectSingleField(int index)
    {
        if (mCommands.IsAnimatingDice)
        {
            // Do nothing while the dice are rolling.
            return;
        }

        PlayerScore score = mPlayerScores[PlayerTurn];
        if (PlayerTurn != PlayerView || mCommands.RollsLeft == 3)
        {
            return;
        }
        if (score.GetSinglesScore(index) != -1)
        {
            return;
        }

        // Tapping the box already selected unselects it: UpdateCard is called with unselect true.
        // A new box stores the score from the dice and redraws without clearing.
        bool syncView = score.IsSelected(1, index);

        if (syncView == false)
        {
            // The face value is index + 1, so box 0 scores the ones, and the bonus flag records
            // whether this turn also earns an extra five of a kind.
            score.SetSelected(1, index, mCommands.GetScoreForSingles(index + 1), mCommands.IsBonusFiveOfAKind);
        }
        UpdateCard(PlayerTurn, syncView);

        // The sound plays for human turns, and for computer turns only when silent AI is off.
        if (Type != GameType.Singleplayer || PlayerTurn == 0 || UserSettings.SilentAIEnabled == false)
        {
            AudioManager.Instance.PlaySound(AudioManager.Clip.SelectCategory);
        }
        
    }

    /// <summary>
    /// Same toggle rules as SelectSingleField, for the five color boxes; the color value passed on
    /// is index + 1.
    /// </summary>
    public void SelectColorField(int index)
    {
        if (mCommands.IsAnimatingDice)
        {
            // Do nothing while the dice are rolling.
            return;
        }

        PlayerScore score = mPlayerScores[PlayerTurn];
        if (PlayerTurn != PlayerView || mCommands.RollsLeft == 3)
        {
            return;
        }
        if (score.GetColorsScore(index) != -1)
        {
            return;
        }

        bool syncView = score.IsSelected(2, index);

        if (syncView == false)
        {
            score.SetSelected(2, index, mCommands.GetScoreForColors(index + 1), mCommands.IsBonusFiveOfAKind);
        }
        UpdateCard(PlayerTurn, syncView);

        if (Type != GameType.Singleplayer || PlayerTurn == 0 || UserSettings.SilentAIEnabled == false)
        {
            AudioManager.Instance.PlaySound(AudioManager.Clip.SelectCategory);
        }
        
    }

    /// <summary>
    /// Same toggle rules for the nine variety boxes; the index converts directly to Variety.
    /// </summary>
    public void SelectVarietyField(int index)
    {
        if (mCommands.IsAnimatingDice)
        {
            // Do nothing while the dice are rolling.
            return;
        }

        PlayerScore score = mPlayerScores[PlayerTurn];
        if (PlayerTurn != PlayerView || mCommands.RollsLeft == 3)
        {
            return;
        }
        if (score.GetVarietyScore(index) != -1)
        {
            return;
        }

        bool syncView = score.IsSelected(3, index);

        if (syncView == false)
        {
            score.SetSelected(3, index, mCommands.GetScoreForVariety((Variety) index), mCommands.IsBonusFiveOfAKind);
        }
        UpdateCard(PlayerTurn, syncView);

        if (Type != GameType.Singleplayer || PlayerTurn == 0 || UserSettings.SilentAIEnabled == false)
        {
            AudioManager.Instance.PlaySound(AudioManager.Clip.SelectCategory);
        }
        
    }

    /// <summary>
    /// Commits the pending box and returns false if there is none. First it records statistics and
    /// turn achievements, which must read the state before the commit; then it commits, passes the
    /// turn or ends the game, and triggers the next online send, computer move or end-of-game
    /// bookkeeping.
    /// </summary>
    public bool EndTurn()
    {
        PlayerScore score = mPlayerScores[PlayerTurn];

        if (score.HasSelected() == false)
        {
            return false;
        }

        if (ShouldRecordStatistics)
        {
            // With a selection, RollsLeft is 0, 1 or 2: ending after the first roll counts in slot
            // 2 and after the third in slot 0; the clamp keeps any other value inside the array.
            DeviceStatistics.TurnEnds[Mathf.Clamp(mCommands.RollsLeft, 0, 2)] ++;

            // A five of a kind this turn is either an extra bonus or a positive score in box 8.
            // IsFirstTurn and IsLastTurn are read before AddSelected advances the counter.
            if (mCommands.IsBonusFiveOfAKind || (score.IsSelected(3, 8) && mCommands.GetScoreForVariety(Variety.FiveOfAKind) > 0))
            {
                if (score.IsFirstTurn)
                {
                    DeviceStatistics.FiveOfAKindFirstTurn = true;
                }
                else if (score.IsLastTurn)
                {
                    DeviceStatistics.FiveOfAKindLastTurn = true;
                }
            }
        }

        // These checks run before the commit, so BonusFiveOfAKind == 100 means one extra bonus was
        // already recorded and this turn brings another.
        if (CanGainTurnAchievements)
        {
            if (mCommands.IsBonusFiveOfAKind || (score.IsSelected(3, 8) && mCommands.GetScoreForVariety(Variety.FiveOfAKind) > 0))
            {
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.OldFaithfulDice);
                if (mCommands.RollsLeft == 2)
                {
                    AchievementManager.Instance.GainAchievement(AchievementManager.Id.PrecisionShooter);
                }
                if (score.BonusFiveOfAKind == 100)
                {
                    AchievementManager.Instance.GainAchievement(AchievementManager.Id.GoldenDice);
                }
                if (score.IsFirstTurn)
                {
                    AchievementManager.Instance.GainAchievement(AchievementManager.Id.SprintingAhead);
                }
                else if (score.IsLastTurn)
                {
                    AchievementManager.Instance.GainAchievement(AchievementManager.Id.StrongToTheFinish);
                }
            }
            // Rainbow achievement needs a positive Rainbow score while the dice also show five of
            // a kind.
            if (score.IsSelected(3, 5) && mCommands.GetScoreForVariety(Variety.Rainbow) > 0 && mCommands.FiveOfAKindFace != 0)
            {                
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.OverTheRainbow);
            }
            // Only the first matching achievement in this chain is granted per turn. The bonus
            // ones need the bonus still undecided and the previewed subtotal to reach the
            // threshold, so they mark the turn the bonus is earned.
            if (mCommands.RollsLeft == 2 && score.IsSelected(3, 7) && mCommands.GetScoreForVariety(Variety.Flush) > 0)
            {
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.PlainJane);
            }
            else if (score.IsSelected(3, 4) && mCommands.GetScoreForVariety(Variety.Straight) > 0 && mCommands.GetScoreForVariety(Variety.Rainbow) > 0)
            {
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.Illustraightor);
            }
            else if (score.SinglesBonus == -1 && score.IsSelected(1) && score.SinglesSubtotalSelected >= PlayerScore.SinglesBonusNeeded)
            {
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.BountyHunter);
            }
            else if (score.ColorsBonus == -1 && score.IsSelected(2) && score.ColorsSubtotalSelected >= PlayerScore.ColorsBonusNeeded)
            {
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.ColorStreak);
            }
        }

        // Commit comes after the achievement checks so they saw the pre-turn card, and the extra
        // bonus is added after the box.
        score.AddSelected();
        if (mCommands.IsBonusFiveOfAKind)
        {
            score.AddBonusFiveOfAKind();
        }

        // The tab now shows the committed total, replacing the preview.
        mPlayerList.SetScore(PlayerTurn, score.GrandTotal);
        if (CanGainTurnAchievements)
        {                
            // fixes so they can be earned at the start of a new game
            if (score.SinglesSubtotal >= 85)
            {
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.PowerRoller);
            }
            if (score.ColorsSubtotal >= 85)
            {
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.MasterPalette);
            }
            if (score.VarietyTotal >= 275)
            {
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.TheSpiceOfLife);
            }
            if (score.GrandTotal >= 750)
            {
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.DicePaintingProdigy);
            }

            // Full-card checks run once, on the turn that fills box 20; a full card with any zero
            // cannot earn the first achievement, and GrandTotal 5 is checked only then.
            if (score.IsComplete)
            {
                if (score.CountZeroScores() == 0)
                {
                    AchievementManager.Instance.GainAchievement(AchievementManager.Id.MasterStategist);
                }
                else if (score.GrandTotal == 5)
                {
                    AchievementManager.Instance.GainAchievement(AchievementManager.Id.PerfectScoreIfThisWasGolf);
                }

                // The leaderboard gets the device owner's total in single player or online;
                // pass-and-play leaves it at 0 and reports nothing.
                int score_amount = 0;
                if (Type == GameType.Singleplayer)
                {
                    score_amount = mPlayerScores[0].GrandTotal;
                }
                else if (IsOnlineGame)
                {
                    score_amount = mPlayerScores[OnlineSelfPlayer].GrandTotal;
                }

                if (score_amount > 0)
                {
                    OnlineManager.Instance.ReportLeaderboardScore(score_amount);
                }
            }
        }

        // Whether this device should send the match now; set to false for a challenge the player
        // is still filling.
        bool yourTurn = true;

        if (IsOnlineGame)
        {
            // End turn online
            if (Type == GameType.OnlineTurnBased)
            {
                // Turn-based play alternates; the game ends only when both cards are full.
                if (mPlayerScores[0].IsComplete && mPlayerScores[1].IsComplete)
                {
                    GameOver = true;
                    SetWinners();
                }
                else
                {
                    SetTurn(OnlineOpponentPlayer);
                }
            }
            else if (mPlayerScores[OnlineSelfPlayer].IsComplete == false)
            {
                // Challenge players fill their whole card before anything is sent, so the turn
                // stays here.
                yourTurn = false; // Game is still going but player has to wait.
            }
            else
            {
                // A finished challenge card is sent only if the server says it is this player's
                // turn; either way the turn marker moves to the opponent.
                yourTurn = OnlineMatch.TurnStatus == TurnBasedMatch.MatchTurnStatus.MyTurn;

                SetTurn(OnlineOpponentPlayer);

                if (mPlayerScores[OnlineOpponentPlayer].IsComplete)
                {
                    GameOver = true;
                    SetWinners();
                }
            }
        }
        else if (PlayerTurn + 1 < PlayerCount)
        {
            // Local seats go in order 0, 1, 2, 3.
            SetTurn(PlayerTurn + 1);
        }
        else if (score.IsComplete)
        {
            // Every player fills one box per round, so the last seat finishing its card means
            // every card is full.
            GameOver = true;
            SetWinners();

            if (IsOnlineGame == false)
            {
                // A finished local game is deleted from storage and has no save id, so later save
                // attempts do nothing.
                SaveManager.RemoveLocalSavedGame(mSaveId);

                mSaveId = -1;
            }
        }
        else
        {
            // Back to seat 0 for the next round.
            SetTurn(0);
        }

        // Clears dice and rolls for the next turn before redrawing.
        mCommands.Reset();

        if (GameOver)
        {
            // A finished game shows the first winner's card.
            PlayerView = mWinnerList[0];

            UpdateCard(PlayerView, true);
        }
        else
        {
            // With auto-show on the view follows the new turn; otherwise it stays on the card
            // being viewed and only the pending selection is cleared.
            if (UserSettings.AutoShowCardEnabled)
            {
                PlayerView = PlayerTurn;

                UpdateCard(PlayerView, true);
            }
            else
            {
                UpdateCard(PlayerView, true);
            }
        }

        if (IsOnlineGame)
        {
            if (yourTurn)
            {
                // Sends both cards, with the outcome when GameOver is set; statistics for online
                // games are added later in TakeTurnCallback.
                TakeTurn();
            }
        }
        else if (GameOver)
        {
            // Local games record statistics and achievements at once since there is nothing to
            // send.
            AddGameStatistics();

            CheckWinnerAchievements();
        }
        else if (Type == GameType.Singleplayer && PlayerTurn > 0)
        {
            // The next seat is a computer opponent, so its move starts now.
            ComputerAI.Instance.DoNextMove(true);
        }

        return true;
    }

    /// <summary>
    /// Adds the finished game to the lifetime statistics: mode counts, win/loss, score records,
    /// per-box totals, variety counts, five-of-a-kind counts and this device's roll counters. It
    /// then saves and refreshes the statistics screen if open.
    /// </summary>
    private void AddGameStatistics()
    {
        var statistics = StatisticsManager.Instance;

        // Statistics describe the device owner: seat 0 locally, the self seat online.
        var ourScore = mPlayerScores[IsOnlineGame ? OnlineSelfPlayer : 0];

        // Game Mode Stats

        switch (Type)
        {
            case GameType.Singleplayer:
            {
                statistics.IncreaseStat(StatisticsManager.Stat.SinglePlayerGames);

                if (PlayerCount == 1)
                {
                    statistics.IncreaseStat(StatisticsManager.Stat.SoloGames);
                }
                else
                {
                    // A single-player game against 3 computers counts 3 played, and 3 beaten only
                    // on an outright win.
                    statistics.IncreaseStat(StatisticsManager.Stat.ComputersPlayed, PlayerCount - 1);
                    if (ourScore.IsWinner && !ourScore.IsWinnerByTie)
                    {
                        statistics.IncreaseStat(StatisticsManager.Stat.ComputersBeaten, PlayerCount - 1);
                    }
                }
            } break;

            case GameType.PassAndPlay:
            {
                statistics.IncreaseStat(StatisticsManager.Stat.PassAndPlayGames);
                statistics.IncreaseStat(StatisticsManager.Stat.HumansPlayed, PlayerCount - 1);
                if (ourScore.IsWinner && !ourScore.IsWinnerByTie)
                {
                    statistics.IncreaseStat(StatisticsManager.Stat.HumansBeaten, PlayerCount - 1);
                }
            } break;

            case GameType.OnlineTurnBased:
            {
                statistics.IncreaseStat(StatisticsManager.Stat.OnlineTurnBasedGames);
                statistics.IncreaseStat(StatisticsManager.Stat.HumansPlayed);
                if (ourScore.IsWinner && !ourScore.IsWinnerByTie)
                {
                    statistics.IncreaseStat(StatisticsManager.Stat.HumansBeaten);
                }
            } break;

            case GameType.OnlineGameBased:
            {
                statistics.IncreaseStat(StatisticsManager.Stat.OnlineChallengeGames);
                statistics.IncreaseStat(StatisticsManager.Stat.HumansPlayed);
                if (ourScore.IsWinner && !ourScore.IsWinnerByTie)
                {
                    statistics.IncreaseStat(StatisticsManager.Stat.HumansBeaten);
                }
            } break;
        }

        // Win/Loss Stats

        if (PlayerCount > 1)
        {
            // Solo games record no win, loss or tie; a shared top score counts as a tie.
            if (ourScore.IsWinner)
            {
                if (ourScore.IsWinnerByTie)
                {
                    statistics.IncreaseStat(StatisticsManager.Stat.Tied);
                }
                else
                {
                    statistics.IncreaseStat(StatisticsManager.Stat.Won);
                }
            }
            else
            {
                statistics.IncreaseStat(StatisticsManager.Stat.Lost);
            }
        }

        // Score Stats

        int score = ourScore.GrandTotal;

        // Score records go through StatisticsManager: the total grows by this game's score, and
        // the highest and lowest are replaced when beaten.
        statistics.IncreaseStat(StatisticsManager.Stat.ScoreTotal, score);

        if (score > statistics.GetStat(StatisticsManager.Stat.HighestScore))
        {
            statistics.SetStat(StatisticsManager.Stat.HighestScore, score);
        }

        // A stored lowest score of 0 is treated as not yet set, so the first game's score replaces
        // it.
        if (statistics.GetStat(StatisticsManager.Stat.LowestScore) == 0 || score < statistics.GetStat(StatisticsManager.Stat.LowestScore))
        {
            statistics.SetStat(StatisticsManager.Stat.LowestScore, score);
        }

        // Basic Stats

        statistics.IncreaseStat(StatisticsManager.Stat.OnesScore, ourScore.GetSinglesScore(0));
        statistics.IncreaseStat(StatisticsManager.Stat.TwosScore, ourScore.GetSinglesScore(1));
        statistics.IncreaseStat(StatisticsManager.Stat.ThreesScore, ourScore.GetSinglesScore(2));
        statistics.IncreaseStat(StatisticsManager.Stat.FoursScore, ourScore.GetSinglesScore(3));
        statistics.IncreaseStat(StatisticsManager.Stat.FivesScore, ourScore.GetSinglesScore(4));
        statistics.IncreaseStat(StatisticsManager.Stat.SixesScore, ourScore.GetSinglesScore(5));
        statistics.IncreaseStat(StatisticsManager.Stat.Color1Score, ourScore.GetColorsScore(0));
        statistics.IncreaseStat(StatisticsManager.Stat.Color2Score, ourScore.GetColorsScore(1));
        statistics.IncreaseStat(StatisticsManager.Stat.Color3Score, ourScore.GetColorsScore(2));
        statistics.IncreaseStat(StatisticsManager.Stat.Color4Score, ourScore.GetColorsScore(3));
        statistics.IncreaseStat(StatisticsManager.Stat.Color5Score, ourScore.GetColorsScore(4));
        statistics.IncreaseStat(StatisticsManager.Stat.TotalSingles, ourScore.SinglesSubtotal);
        statistics.IncreaseStat(StatisticsManager.Stat.TotalColors, ourScore.ColorsSubtotal);
        statistics.IncreaseStat(StatisticsManager.Stat.TotalVariety, ourScore.VarietyTotal);

        // Singles/Colors Bonus

        if (ourScore.SinglesBonus > 0)
        {
            statistics.IncreaseStat(StatisticsManager.Stat.SinglesBonus);
        }
        if (ourScore.ColorsBonus > 0)
        {
            statistics.IncreaseStat(StatisticsManager.Stat.ColorsBonus);
        }

        // Variety Stats

        if (ourScore.GetVarietyScore(0) > 0)
        {
            statistics.IncreaseStat(StatisticsManager.Stat.FourOfAKind);
            statistics.IncreaseStat(StatisticsManager.Stat.FourOfAKindScore, ourScore.GetVarietyScore(0));
        }
        if (ourScore.GetVarietyScore(1) > 0)
        {
            statistics.IncreaseStat(StatisticsManager.Stat.FourOfAColor);
            statistics.IncreaseStat(StatisticsManager.Stat.FourOfAColorScore, ourScore.GetVarietyScore(1));
        }
        if (ourScore.GetVarietyScore(2) > 0)
        {
            statistics.IncreaseStat(StatisticsManager.Stat.FullHouse);
        }
        if (ourScore.GetVarietyScore(3) > 0)
        {
            statistics.IncreaseStat(StatisticsManager.Stat.PaintedHouse);
        }
        if (ourScore.GetVarietyScore(4) > 0)
        {
            statistics.IncreaseStat(StatisticsManager.Stat.Straight);
        }
        if (ourScore.GetVarietyScore(5) > 0)
        {
            statistics.IncreaseStat(StatisticsManager.Stat.Rainbow);
        }
        if (ourScore.GetVarietyScore(7) > 0)
        {
            statistics.IncreaseStat(StatisticsManager.Stat.Flush);
        }

        // Chance Stats

        statistics.IncreaseStat(StatisticsManager.Stat.ChanceScore, ourScore.GetVarietyScore(6));

        // Zero Score Stats

        statistics.IncreaseStat(StatisticsManager.Stat.ZeroScores, ourScore.CountZeroScores());

        // Five of a Kind Stats

        if (ourScore.GetVarietyScore(8) > 0)
        {
            // Five-of-a-kind count for the game is the box plus each extra bonus: box scored with
            // 200 bonus points gives 1 + 2 = 3.
            int score_amount = 1 + (ourScore.BonusFiveOfAKind == 0 ? 0 : ourScore.BonusFiveOfAKind / 100);

            statistics.IncreaseStat(StatisticsManager.Stat.FiveOfAKindGames);
            statistics.IncreaseStat(StatisticsManager.Stat.FiveOfAKindTotal, score_amount);

            if (score_amount > statistics.GetStat(StatisticsManager.Stat.FiveOfAKindMost))
            {
                statistics.SetStat(StatisticsManager.Stat.FiveOfAKindMost, score_amount);
            }
        }

        // Waste and first- and last-turn counters come from this device's statistics object, which
        // only the device owner's turns updated.
        statistics.IncreaseStat(StatisticsManager.Stat.FiveOfAKindWastes, DeviceStatistics.FiveOfAKindWastes);

        if (DeviceStatistics.FiveOfAKindFirstTurn)
        {
            statistics.IncreaseStat(StatisticsManager.Stat.FiveOfAKindFirstTurn);
        }
        if (DeviceStatistics.FiveOfAKindLastTurn)
        {
            statistics.IncreaseStat(StatisticsManager.Stat.FiveOfAKindLastTurn);
        }

        // Rolling Stats

        statistics.IncreaseStat(StatisticsManager.Stat.RollAmount, DeviceStatistics.RollAmount);

        // TurnEnds is indexed by rolls left, so the mapping runs backwards: 2 left means the turn
        // ended after the first roll.
        statistics.IncreaseStat(StatisticsManager.Stat.RollEndFirst, DeviceStatistics.TurnEnds[2]);
        statistics.IncreaseStat(StatisticsManager.Stat.RollEndSecond, DeviceStatistics.TurnEnds[1]);
        statistics.IncreaseStat(StatisticsManager.Stat.RollEndThird, DeviceStatistics.TurnEnds[0]);

        statistics.IncreaseStat(StatisticsManager.Stat.RolledOnes, DeviceStatistics.RolledFaces[0]);
        statistics.IncreaseStat(StatisticsManager.Stat.RolledTwos, DeviceStatistics.RolledFaces[1]);
        statistics.IncreaseStat(StatisticsManager.Stat.RolledThrees, DeviceStatistics.RolledFaces[2]);
        statistics.IncreaseStat(StatisticsManager.Stat.RolledFours, DeviceStatistics.RolledFaces[3]);
        statistics.IncreaseStat(StatisticsManager.Stat.RolledFives, DeviceStatistics.RolledFaces[4]);
        statistics.IncreaseStat(StatisticsManager.Stat.RolledSixes, DeviceStatistics.RolledFaces[5]);

        statistics.IncreaseStat(StatisticsManager.Stat.RolledColor1, DeviceStatistics.RolledColors[0]);
        statistics.IncreaseStat(StatisticsManager.Stat.RolledColor2, DeviceStatistics.RolledColors[1]);
        statistics.IncreaseStat(StatisticsManager.Stat.RolledColor3, DeviceStatistics.RolledColors[2]);
        statistics.IncreaseStat(StatisticsManager.Stat.RolledColor4, DeviceStatistics.RolledColors[3]);
        statistics.IncreaseStat(StatisticsManager.Stat.RolledColor5, DeviceStatistics.RolledColors[4]);

        statistics.IncreaseStat(StatisticsManager.Stat.HeldOnes, DeviceStatistics.HeldFaces[0]);
        statistics.IncreaseStat(StatisticsManager.Stat.HeldTwos, DeviceStatistics.HeldFaces[1]);
        statistics.IncreaseStat(StatisticsManager.Stat.HeldThrees, DeviceStatistics.HeldFaces[2]);
        statistics.IncreaseStat(StatisticsManager.Stat.HeldFours, DeviceStatistics.HeldFaces[3]);
        statistics.IncreaseStat(StatisticsManager.Stat.HeldFives, DeviceStatistics.HeldFaces[4]);
        statistics.IncreaseStat(StatisticsManager.Stat.HeldSixes, DeviceStatistics.HeldFaces[5]);

        statistics.IncreaseStat(StatisticsManager.Stat.HeldColor1, DeviceStatistics.HeldColors[0]);
        statistics.IncreaseStat(StatisticsManager.Stat.HeldColor2, DeviceStatistics.HeldColors[1]);
        statistics.IncreaseStat(StatisticsManager.Stat.HeldColor3, DeviceStatistics.HeldColors[2]);
        statistics.IncreaseStat(StatisticsManager.Stat.HeldColor4, DeviceStatistics.HeldColors[3]);
        statistics.IncreaseStat(StatisticsManager.Stat.HeldColor5, DeviceStatistics.HeldColors[4]);

        // Saves once after all increments, then refreshes the statistics screen if it is showing.
        statistics.Save();

        if (mStatisticsScreen.IsOpen)
        {
            mStatisticsScreen.UpdateText();
        }
    }

    /// <summary>
    /// Grants end-of-game achievements for the device owner, then decides on an interstitial ad.
    /// Outright winners can also earn margin-based achievements against the runner-up.
    /// </summary>
    public void CheckWinnerAchievements()
    {
        // Post achievements for winner

        AchievementManager.Instance.BeginReporting();

        // The name means the device owner, who may not have won; the checks below look at the
        // winner flags set by SetWinners.
        var winner = mPlayerScores[IsOnlineGame ? OnlineSelfPlayer : 0];

        if (winner.IsWinnerByTie)
        {
            AchievementManager.Instance.GainAchievement(AchievementManager.Id.TieDie);
        }
        else if (winner.IsWinner)
        {
            AchievementManager.Instance.GainAchievement(AchievementManager.Id.HonorRoll);

            // A winner with a zero five-of-a-kind box earns an extra achievement if any player
            // scored that box.
            if (winner.GetVarietyScore(8) == 0)
            {
                for (int i = 0; i < PlayerCount; i ++)
                {
                    if (mPlayerScores[i].GetVarietyScore(8) > 0)
                    {
                        // Beat someone who got a five of a kind

                        AchievementManager.Instance.GainAchievement(AchievementManager.Id.BrainOverBrawn);
                        break;
                    }
                }
            }

            int winnerScore = winner.GrandTotal;
            // Runner-up is the highest total strictly below the winner's: with 300, 90 and 250, it
            // is 250.
            int runnerUpScore = 0;

            for (int i = 0; i < PlayerCount; i ++)
            {
                int score = mPlayerScores[i].GrandTotal;

                if (score > runnerUpScore && score < winnerScore)
                {
                    runnerUpScore = score;
                }
            }

            // Winning by more than triple: 300 against 95 qualifies since 300 > 285. Otherwise a
            // gap of 10 or less earns the close-finish achievement: 300 against 292.
            if (winnerScore > (runnerUpScore * 3))
            {
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.DecisiveDice);
            }
            else if (winnerScore - runnerUpScore <= 10)
            {
                AchievementManager.Instance.GainAchievement(AchievementManager.Id.PhotoFinish);
            }
        }

        // When new achievements are being shown or the screen is closed, the ad counter is lowered
        // instead of showing an interstitial.
        if (AchievementManager.Instance.HasNewAchievement() || !IsOpen)
        {
            AdManager.Instance.LowerInterstitialCounter();
        }
        else
        {
            AdManager.Instance.TryInterstitial();
        }
    }

    #region Online

    /// <summary>
    /// Sends both cards to the online service with the opponent as next participant, and adds a
    /// result when the game is over. The reply comes through TakeTurnCallback.
    /// </summary>
    public void TakeTurn()
    {
        // After accepting a challenge automatically, sending is held off until SetupOnlineGame
        // clears this flag.
        if (mFirstGameBasedTurn == true)
        {
            // Autoaccepted a Score Challenge.
            return;
        }

        // Only the participant holding the server turn can submit; otherwise the call is ignored.
        if (OnlineMatch.TurnStatus != TurnBasedMatch.MatchTurnStatus.MyTurn)
        {
            // This method would come between the winner ending the game
            // and the loser acknowledging the game is over.
            return;
        }

        MatchOutcome matchOutcome = null;
        // Results go by seat: seat 0 is participant 0 and seat 1 participant 1, matching how
        // SetupOnlineGame assigned seats. Equal totals give both a tie.
        if (GameOver)
        {
            matchOutcome = new MatchOutcome();

            if (mPlayerScores[0].GrandTotal < mPlayerScores[1].GrandTotal)
            {
                matchOutcome.SetParticipantResult(OnlineMatch.Participants[0].ParticipantId, MatchOutcome.ParticipantResult.Loss);
                matchOutcome.SetParticipantResult(OnlineMatch.Participants[1].ParticipantId, MatchOutcome.ParticipantResult.Win);
            }
            else if (mPlayerScores[0].GrandTotal > mPlayerScores[1].GrandTotal)
            {
                matchOutcome.SetParticipantResult(OnlineMatch.Participants[0].ParticipantId, MatchOutcome.ParticipantResult.Win);
                matchOutcome.SetParticipantResult(OnlineMatch.Participants[1].ParticipantId, MatchOutcome.ParticipantResult.Loss);
            }
            else
            {
                matchOutcome.SetParticipantResult(OnlineMatch.Participants[0].ParticipantId, MatchOutcome.ParticipantResult.Tie);
                matchOutcome.SetParticipantResult(OnlineMatch.Participants[1].ParticipantId, MatchOutcome.ParticipantResult.Tie);
            }
        }

        // The send is marked as in progress, and the view and a background overlay are updated,
        // before the request goes out.
        NeedToResendTurn = false;
        SendingTurn = true;

        mCommands.UpdateView();

        PopupManager.Instance.ShowBackground();

        // The opponent is named as next participant whether or not the game is over.
        OnlineManager.Instance.TakeTurn(OnlineMatch, GetOnlineMatchData(), OnlineMatch.Participants[OnlineOpponentPlayer].ParticipantId, matchOutcome);

        // This method will call TakeTurnCallback when returned
    }

    /// <summary>
    /// Handles the send result: a failure flags a resend and shows an error, and a success that
    /// ended the game records statistics and achievements. Both paths refresh the commands view.
    /// </summary>
    public void TakeTurnCallback(bool success, bool gameOver)
    {
        PopupManager.Instance.HideBackground();
        SendingTurn = false;
        // Failure keeps the turn on this device with a resend flag; success clears it.
        NeedToResendTurn = !success;

        if (NeedToResendTurn)
        {
            PopupManager.Instance.CreatePopup(PopupManager.Template.OkButton, PopupManager.Importance.Standard,
                "Google Play Games Error", "Your turn couldn't be sent to google play games. Please check your connection then try sending it again.");
        }
        else if (gameOver)
        {
            // Online games record end-of-game statistics here, after the final turn has reached
            // the server.
            AddGameStatistics();

            CheckWinnerAchievements();
        }

        mCommands.UpdateView();
    }

    /// <summary>
    /// Shown when a match ended without a normal finish: no turn marker, and a cancelled message.
    /// </summary>
    private void SetCanceledMessage()
    {
        mPlayerList.SetTurn(-1);
        mCommands.SetWinnerText("Game canceled!");
    }

    #endregion


    /// <summary>
    /// Marks every seat that shares the top grand total as a winner, sets IsWinnerByTie when more
    /// than one does, fills mWinnerList in seat order and writes the winner text. A solo game just
    /// shows "Game Over!" with seat 0 as the one to display.
    /// </summary>
    private void SetWinners()
    {
        if (PlayerCount == 1)
        {
            mWinnerList[0] = 0;
            mCommands.SetWinnerText("Game Over!");
            return;
        }

        // First pass finds the highest total; starting at -1 lets a top score of 0 count.
        int highScore = -1;
        for (int i = 0; i < PlayerCount; i ++)
        {
            if (mPlayerScores[i].GrandTotal > highScore)
            {
                highScore = mPlayerScores[i].GrandTotal;
            }
        }

        // Records the seats at the high score in seat order.
        int winners = 0;

        for (int i = 0; i < PlayerCount; i ++)
        {
            if (mPlayerScores[i].GrandTotal == highScore)
            {
                mPlayerScores[i].IsWinner = true;
                mWinnerList[winners ++] = i;
            }
        }

        int total;
        // Counts how many seats share the top score; with totals 210, 250 and 250 this gives 2,
        // and seats 1 and 2 become tied winners.
        int ties = 0;
        for (int i = 0; i < PlayerCount; i ++)
        {
            total = mPlayerScores[i].GrandTotal;
            if (total > highScore)
            {
                highScore = total;
                ties = 1;
            }
            else if (total == highScore)
            {
                ties ++;
            }
        }

        // Rewrites the winner list and sets the tie flags now that the tie count is known.
        int waverTracker = 0;
        for (int i = 0; i < PlayerCount; i ++)
        {
            if (mPlayerScores[i].GrandTotal == highScore)
            {
                mPlayerScores[i].IsWinner = true;
                if (ties > 1)
                {
                    mPlayerScores[i].IsWinnerByTie = true;
                }
                mWinnerList[waverTracker] = i;
                waverTracker ++;
            }
        }

        string winDisplay;
        // Text depends on how many tie and how many play: a two-player tie just says it's a tie,
        // while a two-way tie among three or four names both players.
        switch (ties)
        {
            case 1:
            {
                winDisplay = mPlayerList.GetName(mWinnerList[0]);
                // The single-player label "You" takes "win!" and any other name "wins!".
                if (winDisplay == "You") winDisplay += " win!";
                else winDisplay += " wins!";
            } break;
            case 2:
            {
                if (PlayerCount == 2) winDisplay = "It's a tie!";
                else winDisplay = string.Format("{0} and {1} tie!", mPlayerList.GetName(mWinnerList[0]), mPlayerList.GetName(mWinnerList[1]));
            } break;
            case 3:
            {
                if (PlayerCount == 3) winDisplay = "Crazy three way tie!";
                else
                {
                    winDisplay = string.Format("{0}, {1}, and {2} tie!",
                        mPlayerList.GetName(mWinnerList[0]), mPlayerList.GetName(mWinnerList[1]), mPlayerList.GetName(mWinnerList[2]));
                }
            } break;
            case 4:
            {
                winDisplay = "Unbelievable four way tie!";
            } break;

            default:
            {
                winDisplay = "Unknown winner!";
            } break;
        }

        // Clears the turn marker and marks each tied or sole winner on the player list.
        mPlayerList.SetTurn(-1);
        for (int i = 0; i < ties; i ++)
        {
            mPlayerList.SetWinner(mWinnerList[i]);
        }

        mCommands.SetWinnerText(winDisplay);
    }
}
