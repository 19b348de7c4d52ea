/*
 * Connects the game to Google Play Games for sign-in, leaderboards, achievements, profile images
 * and two-player turn-based matches. Start sets the singleton and registers the invitation and
 * match callbacks, and most public calls first make sure the player is signed in, retrying through
 * SignIn when not. Every match result, whether it comes from the inbox, matchmaking, a rematch or
 * a notification, ends in OnMatchStarted, which picks a handler by match status. Popup ids, the
 * auto-match id and the pending turn match are kept in fields so later callbacks can close popups
 * or route results to the scorecard. A match's data byte count tells its stage: one byte means no
 * results yet.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using System.Collections;
using System;
using System.Collections.Generic;

public class OnlineManager : MonoBehaviour
{
    
    private const string LeaderboardHighScoreId = "LEADERBOARD_ID_PLACEHOLDER";

    [SerializeField] private Scorecard mScorecard;
    [SerializeField] private SettingsAndInfo mSettings;
    [SerializeField] private MainMenu mMainMenu;

    /// <summary>
    /// Variant saved by ShowInvitationScreen and StartMatchmaking so the retry after sign-in, whose
    /// callback only gets a bool, can repeat the request.
    /// </summary>
    private uint mMatchmakingVariant;
    /// <summary>
    /// Score of the leaderboard report in flight; 0 means none is pending, and
    /// ReportLeaderboardScore ignores calls while it is nonzero.
    /// </summary>
    private long mLeaderboardCurrentScore = 0;
    /// <summary>
    /// Invitation and match held while a sign-in started by a notification completes; the sign-in
    /// callbacks read them and then clear them.
    /// </summary>
    private Invitation mAutoLaunchInvitation = null;
    private TurnBasedMatch mAutoLaunchMatch = null;

    /// <summary>
    /// Id of the loading or "Auto-Matching" popup and of the match it tracks; -1 and an empty
    /// string mean no auto-match popup is tracked.
    /// </summary>
    private int mAutoMatchPopupId = -1;
    private string mAutoMatchId = string.Empty;

    /// <summary>
    /// Downloaded profile textures keyed by image address. Failed downloads are not stored, so the
    /// next request for that address tries again.
    /// </summary>
    private Dictionary<string, Texture2D> sUserImageCache = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Match whose turn, finish or acknowledgement is awaiting a reply, so OnTurnSent and
    /// OnTurnFinish can tell whether the open scorecard owns it. It holds only one match; a second
    /// call before the reply replaces it.
    /// </summary>
    private TurnBasedMatch mMatchTurn = null;

    /// <summary>
    /// PlayerPrefs key for a score that could not be reported. It is kept as four ints, with the
    /// score stored as slot 2 minus slot 0.
    /// </summary>
    private string mLeaderboardUnsentKey = "Lhs";
    
    #region Authenticate
            
    public static OnlineManager Instance
    {
        get;
        private set;
    }
    
    public bool Authenticating
    {
        get;
        private set;
    }

    public bool SilentlyAuthenticating
    {
        get;
        private set;
    }

    public bool Authenticated
    {
        get
        {
            // Read live from Unity's Social API, so it reflects the sign-in state at the moment of
            // the call.
            return Social.localUser.authenticated;
        }
    }

    public string LocalName
    {
        get
        {
            // "You" is shown in place of a name when no one is signed in.
            return Authenticated ? Social.localUser.userName : "You";
        }
    }

    private void Start()
    {
        Instance = this;

        Authenticating = false;
        SilentlyAuthenticating = false;

        // Invitations and match updates reach OnInvitationNotification and OnMatchNotification
        // through these delegates. The configuration has to be passed to InitializeInstance before
        // Activate makes Play Games the Social platform.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .WithInvitationDelegate(new InvitationReceivedDelegate(OnInvitationNotification))
            .WithMatchDelegate(new MatchDelegate(OnMatchNotification))
            .Build();

        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;

        PlayGamesPlatform.Activate();
        // Makes Social.ShowLeaderboardUI open this board directly instead of a list of boards.
        PlayGamesPlatform.Instance.SetDefaultLeaderboardForUI(LeaderboardHighScoreId);

        if (UserSettings.AutoLogin)
        {
            SignIn(null, true);
        }
    }

    /// <summary>
    /// Signs in through Play Games and reports the result to function. If already signed in,
    /// function gets true at once. A request made while another sign-in is pending returns without
    /// ever calling its function. A silent sign-in shows no background and passes the silent flag
    /// to Authenticate.
    /// </summary>
    public void SignIn(System.Action<bool> function, bool silent = false)
    {
        // Instance is set in Start, so calls made before Start do nothing.
        if (!Instance)
        {
            return;
        }

        if (Authenticated)
        {
            if (function != null)
            {
                function(true);
            }
            return;
        }
        
        if (Authenticating)
        {
            return;
        }

        Authenticating = true;
        SilentlyAuthenticating = silent;

        if (!silent)
        {
            PopupManager.Instance.ShowBackground();
        }

        PlayGamesPlatform.Instance.Authenticate((bool success) =>
            {
                // The background is hidden for silent sign-ins too, where it was never shown.
                PopupManager.Instance.HideBackground();

                Authenticating = false;
                SilentlyAuthenticating = false;
                
                // A failed sign-in turns auto-login off, so Start and OnApplicationPause stop
                // trying until the player signs in successfully.
                UserSettings.SetAutoLogin(success);
                    
                // Only one screen is refreshed: the main menu if it is open, otherwise settings if
                // they are open.
                if (mMainMenu.IsOpen)
                {
                    mMainMenu.UpdateOnlineSection();
                }
                else if (mSettings.IsOpen)
                {
                    mSettings.UpdateDisplay();
                }
                
                if (success)
                {
                    // Achievement reports are only started once a sign-in has succeeded.
                    AchievementManager.Instance.BeginReporting();
                }
                
                if (function != null)
                {
                    function(success);
                }
            }
        , silent);
    }

    /// <summary>
    /// Turns off auto-login so the next launch or resume does not sign the player back in.
    /// </summary>
    public void SignOut()
    {
        PlayGamesPlatform.Instance.SignOut();

        UserSettings.SetAutoLogin(false);
                    
        if (mMainMenu.IsOpen)
        {
            mMainMenu.UpdateOnlineSection();
        }
        else if (mSettings.IsOpen)
        {
            mSettings.UpdateDisplay();
        }
    }
    
    #endregion

    /// <summary>
    /// When the app resumes with auto-login on, it tries a silent sign-in again. SignIn returns at
    /// once if the player is still authenticated.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (!paused && UserSettings.AutoLogin)
        {
            SignIn(null, true);
        }
    }

    public void ShowConnectionError()
    {
        PopupManager.Instance.CreatePopup(
            PopupManager.Template.OkButton, 
            PopupManager.Importance.Standard, 
            "Google Play Games Error", "Google Play Games couldn't complete its task. " +
            "Please check your connection and try again.", 
            null, null, null, null, null, null, null);
    }

    #region Images

    /// <summary>
    /// Hands back the player's image through callback, along with the player number that was passed
    /// in so the caller can match the image to a slot. An empty address gives null right away and a
    /// cached address gives the stored texture without waiting. Any other address is downloaded in
    /// a coroutine and answered later.
    /// </summary>
    public void DownloadUserImage(int player, string address, System.Action<int, Texture2D> callback)
    {
        if (string.IsNullOrEmpty(address))
        {
            callback(player, null);
        }
        else if (sUserImageCache.ContainsKey(address))
        {
            callback(player, sUserImageCache[address]);
        }
        else
        {
            StartCoroutine(DownloadImage(player, address, callback));
        }
    }

    private IEnumerator DownloadImage(int player, string address, System.Action<int, Texture2D> callback)
    {
        WWW www = new WWW(address);

        yield return www;

        // A failed download gives null and is not cached.
        Texture2D image = string.IsNullOrEmpty(www.error) ? www.texture : null;
        if (image != null)
        {
            sUserImageCache[address] = image;
        }

        callback(player, image);
    }

    #endregion
    
    #region Leaderboards

    /// <summary>
    /// Also serves as the Authenticate callback, where the bool is the sign-in result. For example,
    /// a signed-out call authenticates; on true it runs again, finds the player authenticated and
    /// opens the UI; on false it shows the connection error.
    /// </summary>
    public void ShowLeaderboards(bool attemptToOpen = true)
    {
        if (!attemptToOpen)
        {
            ShowConnectionError();
        }
        else if (!Authenticated)
        {
            Social.localUser.Authenticate(ShowLeaderboards);
        }
        else
        {
            Social.ShowLeaderboardUI();
        }
    }

    /// <summary>
    /// Reports score, or the larger score saved after an earlier failed report, and removes the
    /// saved copy before sending. For example, a saved {300, x, 5300, y} holds 5000, so reporting
    /// 4000 sends 5000. A failed or signed-out report saves it again through LeaderboardSuccess.
    /// </summary>
    public void ReportLeaderboardScore(long score)
    {
        if (mLeaderboardCurrentScore != 0)
        {
            return;
        }

        if (PlayerPrefs.HasKey(mLeaderboardUnsentKey))
        {
            int[] data = PlayerPrefsX.GetIntArray(mLeaderboardUnsentKey);

            // Arrays that do not have exactly four entries are dropped without being used.
            if (data.Length == 4 && data[2] - data[0] > score)
            {
                score = data[2] - data[0];
            }

            PlayerPrefs.DeleteKey(mLeaderboardUnsentKey);
        }

        mLeaderboardCurrentScore = score;

        if (Authenticated)
        {
            Social.ReportScore(score, LeaderboardHighScoreId, LeaderboardSuccess);
        }
        else
        {
            LeaderboardSuccess(false);
        }
    }
    
    /// <summary>
    /// Runs after every report attempt. On failure it saves the current score as {r0, r1, score +
    /// r0, r3} with random r values; for example, score 5000 and r0 = 300 store 5300 in slot 2. It
    /// always clears the pending score so the next report can go ahead.
    /// </summary>
    private void LeaderboardSuccess(bool success)
    {
        if (!success)
        {
            int[] unsentData = new int[]
                {
                    UnityEngine.Random.Range(1, 1000),
                    UnityEngine.Random.Range(1, 2000),
                    0,
                    UnityEngine.Random.Range(1, 3000)
                };

            unsentData[2] = (int)mLeaderboardCurrentScore + unsentData[0];

            PlayerPrefsX.SetIntArray(mLeaderboardUnsentKey, unsentData);
            PlayerPrefs.Save();
        }

        mLeaderboardCurrentScore = 0;
    }

    #endregion

    #region Achievements
    
    /// <summary>
    /// Id of the achievement report in flight, or -1 when none is pending.
    /// </summary>
    private int mCurrentAchievementReporting = -1;

    public Achievement GetAchievement(string idKey)
    {
        return PlayGamesPlatform.Instance.GetAchievement(idKey);
    }
    
    public void ShowAchievements(bool attemptToOpen = true)
    {
        if (!attemptToOpen)
        {
            ShowConnectionError();
        }
        else if (!Authenticated)
        {
            Social.localUser.Authenticate(ShowAchievements);
        }
        else
        {
            Social.ShowAchievementsUI();
        }
    }

    /// <summary>
    /// Sends one achievement at a time. It returns false only when not signed in. While another
    /// report is pending it returns true without sending anything. Incremental achievements go
    /// through SetStepsAtLeast, so status is a step count that never lowers progress; others pass
    /// status to ReportProgress. The result reaches AchievementManager through AchievementSuccess.
    /// </summary>
    public bool ReportAchievement(int id, string idKey, int status, bool isIncremental)
    {
        if (!Authenticated)
        {
            return false;
        }

        if (mCurrentAchievementReporting != -1)
        {
            return true;
        }

        mCurrentAchievementReporting = id;

        if (isIncremental)
        {
            PlayGamesPlatform.Instance.SetStepsAtLeast(idKey, status, AchievementSuccess);
        }
        else
        {
            Social.ReportProgress(idKey, status, AchievementSuccess);
        }

        return true;
    }
    
    private void AchievementSuccess(bool success)
    {
        // Reports back with the id saved in ReportAchievement, then frees the slot for the next
        // report.
        AchievementManager.Instance.SetAchievementReported(mCurrentAchievementReporting, success);
        mCurrentAchievementReporting = -1;
    }
    
    #endregion
    
    #region Turn-Based Multiplayer

    /// <summary>
    /// Same bool-as-retry pattern as ShowLeaderboards, but it signs in through PlayGamesPlatform.
    /// Opening the inbox clears the action bar alert, and the chosen match goes to OnMatchStarted.
    /// </summary>
    public void ShowOnlineInbox(bool attemptToOpen = true)
    {
        if (!attemptToOpen)
        {
            ShowConnectionError();
        }
        else if (!Authenticated)
        {
            PlayGamesPlatform.Instance.Authenticate(ShowOnlineInbox);
        }
        else
        {
            ActionBar.Instance.SetAlert(false);
            SaveManager.TryRemovingInvalidSave();
            
            PlayGamesPlatform.Instance.TurnBased.AcceptFromInbox(OnMatchStarted);
        }
    }

    private int mInvitationPopupId = -1;

    public void ShowInvitationScreen(uint variant)
    {
        mMatchmakingVariant = variant;

        if (!Authenticated)
        {
            SignIn(RetryShowInvitationScreen);
        }
        else
        {
            // Asks for exactly one opponent picked from the invitation screen. The loading popup
            // is removed in OnInviting once the screen returns.
            PlayGamesPlatform.Instance.TurnBased.CreateWithInvitationScreen(1, 1, variant, OnInviting);

            mInvitationPopupId = PopupManager.Instance.CreatePopup(
                    PopupManager.Template.Loading, PopupManager.Importance.HideOnBusyOrNew,
                    "Invitations", "Connecting to Google Play Games...", 
                    null, null, null, null, null, null, null);
        }
    }

    private void OnInviting(bool success, TurnBasedMatch match)
    {
        if (mInvitationPopupId != -1)
        {
            PopupManager.Instance.RemovePopup(mInvitationPopupId);
            mInvitationPopupId = -1;
        }

        OnMatchStarted(success, match);
    }
    
    private void RetryShowInvitationScreen(bool success)
    {
        if (success)
        {
            ShowInvitationScreen(mMatchmakingVariant);
        }
        else
        {
            ShowConnectionError();
        }
    }

    /// <summary>
    /// Takes the turn with a single byte of 1 and passes it to the opponent, which changes the
    /// match data the notification code uses to describe what the opponent did.
    /// </summary>
    public void AcceptScoreChallengeInvitation(TurnBasedMatch match)
    {
        PlayGamesPlatform.Instance.TurnBased.TakeTurn(match, new byte[1] { 1 }, GetMatchOpponent(match).ParticipantId, OnTurnSent);
    }
        
    public void StartMatchmaking(uint variant)
    {
        mMatchmakingVariant = variant;

        if (!Authenticated)
        {
            SignIn(RetryStartMatchmaking);
        }
        else
        {
            mAutoMatchPopupId = PopupManager.Instance.CreatePopup(
                    PopupManager.Template.Loading, PopupManager.Importance.HideOnBusyOrNew,
                    "Creating Game", "Connecting to Google Play Games...", 
                    null, null, null, null, null, null, null);

            // Quick match with exactly one opponent. On failure the loading popup is closed here,
            // and OnMatchStarted then ignores the failed result. On success the popup stays up
            // until the auto-match or joined handling replaces it.
            PlayGamesPlatform.Instance.TurnBased.CreateQuickMatch(1, 1, variant, (bool success, TurnBasedMatch match) =>
            {
                if (!success)
                {
                    PopupManager.Instance.RemovePopup(mAutoMatchPopupId);
                    mAutoMatchPopupId = -1;
                    ShowConnectionError();
                }

                OnMatchStarted(success, match);
            });
        }
    }

    private void RetryStartMatchmaking(bool success)
    {
        if (success)
        {
            StartMatchmaking(mMatchmakingVariant);
        }
        else
        {
            ShowConnectionError();
        }
    }

    private int mRematchPopupId = -1;

    /// <summary>
    /// Fetches the current match first, and RematchStart sends the rematch only with that fresh
    /// copy. The loading popup is closed by whichever callback ends the chain.
    /// </summary>
    public void Rematch(TurnBasedMatch match)
    {
        PlayGamesPlatform.Instance.TurnBased.GetMatch(match.MatchId, RematchStart);

        mRematchPopupId = PopupManager.Instance.CreatePopup(
                PopupManager.Template.Loading, PopupManager.Importance.HideOnBusyOrNew,
                "Rematching", "Connecting to Google Play Games...", 
                null, null, null, null, null, null, null);
    }

    private void RematchStart(TurnBasedMatch match)
    {
        if (match == null)
        {
            // The error is shown only while the loading popup is still tracked.
            if (mRematchPopupId != -1)
            {
                PopupManager.Instance.RemovePopup(mRematchPopupId);
                mRematchPopupId = -1;
                PopupManager.Instance.CreatePopup(
                    PopupManager.Template.OkButton, 
                    PopupManager.Importance.Standard, 
                    "Rematching", "There was an error connecting to Google Play Games to get this match's information.", 
                    null, null, null, null, null, null, null);
            }
        }
        else
        {
            PlayGamesPlatform.Instance.TurnBased.Rematch(match, RematchResponse);
        }
    }

    private void RematchResponse(bool success, TurnBasedMatch match)
    {
        if (mRematchPopupId != -1)
        {
            PopupManager.Instance.RemovePopup(mRematchPopupId);
            mRematchPopupId = -1;
        }

        // A failed or empty rematch reply is put down to the opponent having refused or having
        // already requested a rematch.
        if (!success || match == null)
        {
            PopupManager.Instance.CreatePopup(
               PopupManager.Template.OkButton, 
               PopupManager.Importance.Standard, 
               "Rematching", "Your opponent has either refused a rematch or already sent a rematch request to you from this game.", 
               null, null, null, null, null, null, null);
        }
        else
        {
            OnMatchStarted(success, match);
        }
    }

    #endregion

    #region Notifications

    private void OnAutoAcceptSignIn(bool success)
    {
        // Accepts the invitation saved by OnInvitationNotification once sign-in succeeds; it is
        // cleared whether sign-in worked or not.
        if (success && mAutoLaunchInvitation != null)
        {
            PlayGamesPlatform.Instance.TurnBased.AcceptInvitation(mAutoLaunchInvitation.InvitationId, OnMatchStarted);
        }

        mAutoLaunchInvitation = null;
    }

    /// <summary>
    /// Handles turn-based invitations and ignores all other kinds. Auto-accepted ones are accepted
    /// at once, signing in first if needed. If a scorecard game is running or the store is busy,
    /// only the action bar alert is set. Otherwise a popup offers Accept, Decline or Hide, with
    /// variant 1 described as turn-based and any other variant as a score challenge.
    /// </summary>
    private void OnInvitationNotification(Invitation invitation, bool shouldAutoAccept)
    {
        if (invitation.InvitationType != Invitation.InvType.TurnBased)
        {
            return;
        }

        if (shouldAutoAccept)
        {
            if (!Authenticated)
            {
                mAutoLaunchInvitation = invitation;
                SignIn(OnAutoAcceptSignIn);
            }
            else
            {
                PlayGamesPlatform.Instance.TurnBased.AcceptInvitation(invitation.InvitationId, OnMatchStarted);
            }
        }
        else if ((mScorecard.IsOpen && !mScorecard.GameOver) || StoreManager.Instance.IsBusy)
        {
            SetActionBarAlert();
        }
        else
        {
            PopupManager.Instance.CreatePopup(
                PopupManager.Template.OkCancelHideButton, PopupManager.Importance.HideOnBusyOrNew, "Game Invitation",
                string.Format("You've been invited to play a <b>{0}</b> game by <b>{1}</b>.\n\n" +
                "If you hide this, you can decide what to do later on your games and invitations screen.", 
                invitation.Variant == 1 ? "turn-based" : "score challenge", invitation.Inviter.DisplayName), "Accept", () =>
                    {
                        PlayGamesPlatform.Instance.TurnBased.AcceptInvitation(invitation.InvitationId, OnMatchStarted);
                    }, "Decline", () =>
                    {
                        PlayGamesPlatform.Instance.TurnBased.DeclineInvitation(invitation.InvitationId);
                    },
                    "Hide", null, SetActionBarAlert);
        }
    }

    /// <summary>
    /// Opens the match saved by OnMatchNotification once sign-in succeeds; it is cleared either
    /// way.
    /// </summary>
    private void OnAutoLaunchSignIn(bool success)
    {
        if (success && mAutoLaunchMatch != null)
        {
            OnMatchStarted(true, mAutoLaunchMatch);
        }

        mAutoLaunchMatch = null;
    }

    /// <summary>
    /// A match is opened at once if the platform asks for it, if the open scorecard shows it, or if
    /// the auto-match popup is waiting for it. A closed scorecard still holding this match gets its
    /// data refreshed quietly. After that a running game, auto-matching or a busy store only sets
    /// the alert; otherwise a popup that depends on the match status offers to show the match.
    /// </summary>
    private void OnMatchNotification(TurnBasedMatch match, bool shouldAutoLaunch)
    {
        if (shouldAutoLaunch || (mScorecard.IsOpen && mScorecard.OnlineMatchId == match.MatchId) || (mAutoMatchPopupId != -1 && mAutoMatchId == match.MatchId))
        {
            if (!Authenticated)
            {
                mAutoLaunchMatch = match;
                SignIn(OnAutoLaunchSignIn);
            }
            else
            {
                OnMatchStarted(true, match);
            }
            
            return;
        }
        else if (!mScorecard.IsOpen && mScorecard.OnlineMatchId == match.MatchId)
        {
            mScorecard.SetupOnlineGame(match);
        }

        if ((mScorecard.IsOpen && !mScorecard.GameOver) || mAutoMatchPopupId != -1 || StoreManager.Instance.IsBusy)
        {
            SetActionBarAlert();
            return;
        }

        Participant opponent = GetMatchOpponent(match);

        // Matches hold one byte until a scorecard result has been written, so more than one byte
        // means there are results to show.
        bool hasResults = match.Data.Length > 1;

        switch (match.Status)
        {
            case TurnBasedMatch.MatchStatus.Complete:
            SaveManager.RemoveOnlineSavedGame(match.MatchId);

            // The popup is skipped once the player's own participant is already finished, meaning
            // the result has been acknowledged.
            if (match.Self.Status != Participant.ParticipantStatus.Finished)
            {
                PopupManager.Instance.CreatePopup(
                    PopupManager.Template.OkCancelButton, PopupManager.Importance.HideOnBusyOrNew, "Game Update",
                    string.Format("Your game with <b>{0}</b> is finished.",
                    opponent.DisplayName), "Show", () =>
                    {
                        OnMatchStarted(true, match);
                    }, "Hide", null, null, null, SetActionBarAlert);
            }
            break;

            case TurnBasedMatch.MatchStatus.Active:
            if (match.TurnStatus == TurnBasedMatch.MatchTurnStatus.MyTurn && opponent != null)
            {
                string message;

                // Variant 1 is a turn-based game. In a score challenge one byte means the opponent
                // has only accepted, and more means they have sent their scorecard.
                if (match.Variant == 1)
                {
                    message = "It's your turn against <b>{0}</b>!";
                }
                else if (match.Data.Length == 1)
                {
                    message = "<b>{0}</b> has accepted the score challenge invitation!";
                }
                else
                {
                    message = "<b>{0}</b> has completed their scorecard in the score challenge!";
                }

                PopupManager.Instance.CreatePopup(
                    PopupManager.Template.OkCancelButton, PopupManager.Importance.HideOnBusyOrNew, "Game Update",
                    string.Format(message, opponent.DisplayName), "Show", () =>
                    {
                        OnMatchStarted(true, match);
                    }, "Hide", null, null, null, SetActionBarAlert);
            }
            break;
            
            case TurnBasedMatch.MatchStatus.Cancelled:
            SaveManager.RemoveOnlineSavedGame(match.MatchId);
                    
            if (opponent != null && opponent.Status == Participant.ParticipantStatus.Declined)
            {
                PopupManager.Instance.CreatePopup(
                    PopupManager.Template.OkButton, PopupManager.Importance.HideOnBusyOrNew, "Invitation Declined",
                    string.Format("<b>{0}</b> declined your game invitation.", 
                    opponent.DisplayName), null, null, null, null, null, null, null);
                DismissMatch(match);
            }
            else if (!hasResults || opponent == null)
            {
                DismissMatch(match);
            }
            else
            {
                PopupManager.Instance.CreatePopup(
                    PopupManager.Template.OkCancelButton, PopupManager.Importance.HideOnBusyOrNew, "Online Game Canceled",
                    string.Format("Your game with <b>{0}</b> has been canceled.", 
                    opponent.DisplayName), "Show", () =>
                    {
                        OnMatchStarted(true, match);
                    }, "Remove", () =>
                    {
                        AcknowledgeFinish(match);
                    }, null, null, SetActionBarAlert);
            }
            break;

            // Deleted and expired matches go through OnMatchStarted, whose handlers dismiss them.
            case TurnBasedMatch.MatchStatus.Deleted:
            OnMatchStarted(true, match);
            break;

            case TurnBasedMatch.MatchStatus.Expired:
            OnMatchStarted(true, match);
            break;
        }
    }

    /// <summary>
    /// Central handler for every match result. It ignores failures and null matches and sends the
    /// rest to a handler for the match status. Statuses not listed here are ignored.
    /// </summary>
    private void OnMatchStarted(bool success, TurnBasedMatch match)
    {
        if (!success || match == null)
        {
            return;
        }
        
        switch (match.Status)
        {
            case TurnBasedMatch.MatchStatus.Active:
            HandleMatchActive(match);
            break;

            case TurnBasedMatch.MatchStatus.AutoMatching:
            HandleMatchAutoMatching(match);
            break;

            case TurnBasedMatch.MatchStatus.Cancelled:
            HandleMatchCanceled(match);
            break;

            case TurnBasedMatch.MatchStatus.Complete:
            HandleMatchComplete(match);
            break;

            case TurnBasedMatch.MatchStatus.Deleted:
            HandleMatchDeleted(match);
            break;

            case TurnBasedMatch.MatchStatus.Expired:
            HandleMatchExpired(match);
            break;
        }
    }

    private void SetActionBarAlert()
    {
        ActionBar.Instance.SetAlert(true);
    }
    
    /// <summary>
    /// Returns the first participant who is not the local player, or null when there is none yet,
    /// such as a match still auto-matching.
    /// </summary>
    private Participant GetMatchOpponent(TurnBasedMatch match)
    {
        foreach (Participant player in match.Participants)
        {
            if (player.ParticipantId != match.SelfParticipantId)
            {
                return player;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Removes the local save before dismissing the match on the server.
    /// </summary>
    public void DismissMatch(TurnBasedMatch match)
    {
        SaveManager.RemoveOnlineSavedGame(match.MatchId);
        
        PlayGamesPlatform.Instance.TurnBased.DismissMatch(match);
    }

    public void GetMatch(string matchId, Action<TurnBasedMatch> callback)
    {
        PlayGamesPlatform.Instance.TurnBased.GetMatch(matchId, callback);
    }

    /// <summary>
    /// Records the match so the reply can reach the scorecard. A non-null outcome ends the match
    /// with Finish, and otherwise the turn passes to nextPlayerId.
    /// </summary>
    public void TakeTurn(TurnBasedMatch match, byte[] data, string nextPlayerId, MatchOutcome outcome = null)
    {
        mMatchTurn = match;

        if (outcome != null)
        {
            PlayGamesPlatform.Instance.TurnBased.Finish(match, data, outcome, OnTurnFinish);
        }
        else
        {
            PlayGamesPlatform.Instance.TurnBased.TakeTurn(match, data, nextPlayerId, OnTurnSent);
        }
    }

    /// <summary>
    /// Sends the result to the scorecard with true for a finish, but only when the scorecard shows
    /// the recorded match; otherwise only failures are reported. AcknowledgeFinish also ends here.
    /// </summary>
    private void OnTurnFinish(bool success)
    {
        if (mMatchTurn != null && mScorecard.OnlineMatchId == mMatchTurn.MatchId)
        {
            mScorecard.TakeTurnCallback(success, true);
        }
        else if (!success)
        {
            ShowConnectionError();
        }

        mMatchTurn = null;
    }

    /// <summary>
    /// Same routing as OnTurnFinish with false for an ordinary turn. CancelAutoMatching and
    /// AcceptScoreChallengeInvitation also report here without recording a match, so unless a
    /// recorded turn is pending they only show an error on failure.
    /// </summary>
    private void OnTurnSent(bool success)
    {
        if (mMatchTurn != null && mScorecard.OnlineMatchId == mMatchTurn.MatchId)
        {
            mScorecard.TakeTurnCallback(success, false);
        }
        else if (!success)
        {
            ShowConnectionError();
        }

        mMatchTurn = null;
    }

    public void AcknowledgeFinish(TurnBasedMatch match)
    {
        mMatchTurn = match;
        SaveManager.RemoveOnlineSavedGame(match.MatchId);
        PlayGamesPlatform.Instance.TurnBased.AcknowledgeFinished(match, OnTurnFinish);
    }
    
    /// <summary>
    /// Handles an active match in four ways. With auto-match slots open, it takes the player's turn
    /// with an empty one-byte payload and no named next player, then shows the auto-match window. A
    /// not-yet-invited opponent is invited by taking that one-byte turn with their id. An already
    /// invited opponent gets a reminder popup. A joined opponent opens the scorecard.
    /// </summary>
    private void HandleMatchActive(TurnBasedMatch match)
    {
        if (match.AvailableAutomatchSlots > 0)
        {
            if (match.TurnStatus == TurnBasedMatch.MatchTurnStatus.MyTurn)
            {
                PlayGamesPlatform.Instance.TurnBased.TakeTurn(match, new byte[1], null, 
                success =>
                {
                    if (success)
                    {
                        // The tracked popup id is cleared so ShowAutomatchWindow creates its
                        // window for this match.
                        mAutoMatchPopupId = -1;
                        ShowAutomatchWindow(match);
                    }
                    else
                    {
                        ShowConnectionError();
                    }
                });
            }

            return;
        }

        Participant opponent = GetMatchOpponent(match);

        if (opponent == null)
        {
            return;
        }

        switch (opponent.Status)
        {
            case Participant.ParticipantStatus.NotInvitedYet:
            if (match.TurnStatus == TurnBasedMatch.MatchTurnStatus.MyTurn)
            {
                MainScreenManager.ResetScreens();
                PlayGamesPlatform.Instance.TurnBased.TakeTurn(match, new byte[1], opponent.ParticipantId, OnTurnSent);
                PopupManager.Instance.CreatePopup(
                    PopupManager.Template.OkButton, PopupManager.Importance.Standard, "Invitation Sent",
                    string.Format("You just sent an invitation to <b>{0}</b>!\n\nIf you're in a game when they respond, " +
                    "then an alert icon will show up on the top bar.", 
                    opponent.DisplayName), null, null, null, null, null, null, null);
            }
            break;
            
            case Participant.ParticipantStatus.Invited:
            PopupManager.Instance.CreatePopup(
                PopupManager.Template.OkButton, PopupManager.Importance.Standard, "Invitation already sent",
                string.Format("You've already sent an invitation to <b>{0}</b>.\n\nIf you're in a game when they respond, " +
                "then an alert icon will show up on the top bar.", 
                opponent.DisplayName), null, null, null, null, null, null, null);
            break;
            
            case Participant.ParticipantStatus.Joined:
            // The opponent has joined, so the auto-match popup and tracked id are cleared before
            // the scorecard opens.
            if (mAutoMatchPopupId != -1)
            {
                PopupManager.Instance.RemovePopup(mAutoMatchPopupId);
                mAutoMatchPopupId = -1;
                mAutoMatchId = string.Empty;
            }

            MainScreenManager.OpenFromRight(mScorecard, true);
            mScorecard.SetupOnlineGame(match);
            break;
        }
    }

    private void HandleMatchAutoMatching(TurnBasedMatch match)
    {
        if (match == null)
        {
            return;
        }

        ShowAutomatchWindow(match);
    }

    /// <summary>
    /// Creates the window only when no auto-match popup or no tracked match id is held, so repeated
    /// notifications do not stack windows. Hide stops tracking while the search goes on. Cancel
    /// also leaves the match.
    /// </summary>
    private void ShowAutomatchWindow(TurnBasedMatch match)
    {
        if (mAutoMatchPopupId == -1 || mAutoMatchId == string.Empty)
        {
            MainScreenManager.ResetScreens();
            mAutoMatchId = match.MatchId;
            mAutoMatchPopupId = PopupManager.Instance.CreatePopup(
                PopupManager.Template.OkCancelButton, PopupManager.Importance.AlwaysOnTop, "Auto-Matching",
                "Searching for a player...\n\nIf you hide this, the searching will continue and you'll be notified when an opponent is found.",
                "Hide", () =>
                {
                    mAutoMatchId = string.Empty;
                    mAutoMatchPopupId = -1;
                }, "Cancel", () =>
                {
                    mAutoMatchId = string.Empty;
                    mAutoMatchPopupId = -1;
                    CancelAutoMatching(match);
                }, null, null, null);
        }
    }
    
    /// <summary>
    /// Fetches the latest match because its turn status may have changed since the window opened.
    /// The player leaves during their turn if it is theirs, otherwise plainly, and the popup and
    /// tracked id are cleared in both branches.
    /// </summary>
    private void CancelAutoMatching(TurnBasedMatch match)
    {
        PlayGamesPlatform.Instance.TurnBased.GetMatch(match.MatchId,
            (TurnBasedMatch newMatch) =>
        {
            if (newMatch != null)
            {
                if (newMatch.TurnStatus == TurnBasedMatch.MatchTurnStatus.MyTurn)
                {
                    PlayGamesPlatform.Instance.TurnBased.LeaveDuringTurn(newMatch, null, OnTurnSent);
                }
                else
                {
                    PlayGamesPlatform.Instance.TurnBased.Leave(newMatch, OnTurnSent);
                }
            }
            else
            {
                ShowConnectionError();
            }

            if (mAutoMatchPopupId != -1)
            {
                PopupManager.Instance.RemovePopup(mAutoMatchPopupId);
                mAutoMatchPopupId = -1;
            }

            mAutoMatchId = string.Empty;
        });
    }
    
    /// <summary>
    /// A declined invitation is dismissed. A match whose data is not exactly one byte opens on the
    /// scorecard and its local save is removed. A one-byte match, which holds no results, is
    /// dismissed.
    /// </summary>
    private void HandleMatchCanceled(TurnBasedMatch match)
    {
        Participant opponent = GetMatchOpponent(match);

        if (opponent != null && opponent.Status == Participant.ParticipantStatus.Declined)
        {
            DismissMatch(match);
        }
        else if (match.Data.Length != 1)
        {
            MainScreenManager.OpenFromRight(mScorecard, true);
            mScorecard.SetupOnlineGame(match);
            SaveManager.RemoveOnlineSavedGame(match.MatchId);
        }
        else
        {
            DismissMatch(match);
        }
    }

    /// <summary>
    /// With results, the final scorecard is shown. Without them, the finish is acknowledged, which
    /// also removes the local save.
    /// </summary>
    private void HandleMatchComplete(TurnBasedMatch match)
    {
        if (match.Data.Length > 1)
        {
            MainScreenManager.OpenFromRight(mScorecard, true);
            mScorecard.SetupOnlineGame(match);
            SaveManager.RemoveOnlineSavedGame(match.MatchId);
        }
        else
        {
            AcknowledgeFinish(match);
        }
    }

    private void HandleMatchDeleted(TurnBasedMatch match)
    {
        DismissMatch(match);
    }

    private void HandleMatchExpired(TurnBasedMatch match)
    {
        DismissMatch(match);
    }

    #endregion
}
