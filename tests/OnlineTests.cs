/*
 * Plays online games between two simulated phones by switching between players with
 * GameTest.Start, which quits the running app and loads a fresh scene with that player's
 * PlayerPrefs file and Play Games player, while the Play Games folder stays shared. The helpers
 * chain sign-in, match set-up and popup dismissal, and StartAndLook waits two simulated seconds so
 * popups about the other player's moves appear before the screen is checked. Tests cover sign-in,
 * random matching, invitations, turn-based and score-challenge games played to the end, rematch,
 * removal, and achievements and scores earned while signed out.
 */
using System;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using Xunit;

// Google Play Games: two players, each on a phone of their own, taking turns as they start the app
public class OnlineTests : GameTest
{
    // Starts the app as the player and lets the notifications of what the other did arrive
    private void StartAndLook(string player)
    {
        Start(player);
        // Engine.Wait runs frames on the simulated clock, so the two seconds cost no real time.
        Do("wait 2");
    }

    private void SignIn(string player)
    {
        Start(player);
        Do("MainMenu.OnClickSignIn");
    }

    private void RandomOpponent(string player, int variant)
    {
        SignIn(player);
        // Variant 1 gives a turn-based match and variant 2 a score challenge, as
        // RandomOpponentsMeetInOneMatch checks through Card.Type.
        Do("MainMenu.OnClickNewOnlineGame", "OnlineMenu.OnClickVariant " + variant, "OnlineMenu.OnClickRandomMatch");
    }

    // Alice waits for an opponent, Bob joins and has the first turn
    private void StartMatch(int variant)
    {
        RandomOpponent("Alice", variant);
        // The second player asking for a random match of the same variant joins the first one's
        // waiting match and has the first turn.
        RandomOpponent("Bob", variant);
    }

    // Shows the game of the popup that tells the player about it
    private void Show(string message)
    {
        Assert.Contains(message, Screen);
        // Button 1 opens the game the popup tells about; InvitedPlayerDeclinesAndTheInviterIsTold
        // shows button 2 declining instead.
        Do("PopupManager.OnClickButton 1");
    }

    // A turn-based game: Bob starts, then each plays their turn when the other has played theirs
    private void PlayTurnBasedGame()
    {
        StartMatch(1);
        PlayTurn(Boxes[0]);
        // With 20 boxes, Bob fills Boxes[0] before the loop and Boxes[turn + 1] in each pass up to
        // turn 18, while Alice fills Boxes[turn] in every pass; so at turn 19 only Alice plays,
        // and the game ends on her phone.
        for (int turn = 0; turn < Boxes.Length; turn++)
        {
            StartAndLook("Alice");
            Show("It's your turn against Bob!");
            PlayTurn(Boxes[turn]);
            if (turn + 1 < Boxes.Length)
            {
                StartAndLook("Bob");
                Show("It's your turn against Alice!");
                PlayTurn(Boxes[turn + 1]);
            }
        }
    }

    [Fact]
    public void SigningInAndOutUpdatesTheMainMenuAndTheSettingsButton()
    {
        SignIn("Alice");
        Assert.Contains("[New Online Game] [Online Games and Invitations]", Screen);
        // Restarting the app keeps the sign-in, so the online buttons are still shown.
        Start("Alice");
        Assert.Contains("[New Online Game]", Screen);

        Do("ActionBar.OnClickSettings");
        Assert.Contains("[Sign Out]", Screen);
        Do("SettingsAndInfo.OnClickGooglePlayGamesButton");
        Assert.Contains("[Sign In]", Screen);
        Do("back");
        Assert.Contains("[Sign in to Google Play Games]", Screen);
        // Signing out from settings also lasts across a restart.
        Start("Alice");
        Assert.Contains("[Sign in to Google Play Games]", Screen);
    }

    [Fact]
    public void FailedSignInShowsTheConnectionError()
    {
        // Makes sign-in fail for this test only, as GameTest's constructor clears the variable for
        // each test.
        Environment.SetEnvironmentVariable("PLAYGAMES_SIGNIN_FAILS", "1");
        Start();

        // With sign-in failing, the request ends in an error popup over the main menu, not on an
        // online screen.
        Do("MainMenu.OnClickNewOnlineGame");

        Assert.Contains("Google Play Games Error", Screen);
        Assert.StartsWith("== MainMenu ==", Screen);
    }

    [Theory]
    [InlineData(1, "It's your turn against Bob!")]
    [InlineData(2, "Bob has accepted the score challenge invitation!")]
    public void RandomOpponentsMeetInOneMatch(int variant, string aliceIsTold)
    {
        RandomOpponent("Alice", variant);
        Assert.Contains("Auto-Matching", Screen);

        RandomOpponent("Bob", variant);
        Assert.StartsWith("== Scorecard ==", Screen);
        // Text joins the visible texts of a tab, so "Bob 0 (turn)" is Bob's name, score and turn
        // mark.
        Assert.Equal("Alice 0", Text("Tab1"));
        Assert.Equal("Bob 0 (turn)", Text("Tab2"));
        PlayTurn(Boxes[0]);

        StartAndLook("Alice");
        Show(aliceIsTold);
        // The popup Alice is shown, and the card type, both follow the variant: 1 gives
        // OnlineTurnBased, 2 OnlineGameBased.
        Assert.Equal(variant == 1 ? Scorecard.GameType.OnlineTurnBased : Scorecard.GameType.OnlineGameBased, Card.Type);
        // Alice now has her turn with all three rolls left.
        Assert.Contains("[Roll (3 left)]", Screen);
    }

    [Fact]
    public void InvitedPlayerAcceptsAndPlays()
    {
        SignIn("Bob");
        SignIn("Alice");
        // Do returns the printed lines, which include the invitation screen's line naming Bob.
        Assert.Contains("Play Games: invitation screen invites Bob", Do("MainMenu.OnClickNewOnlineGame", "OnlineMenu.OnClickInvite"));
        Assert.Contains("Invitation Sent", Screen);

        StartAndLook("Bob");
        Assert.Contains("invited to play a turn-based game by Alice", Screen);
        // Button 1 accepts the invitation and opens its game with Bob on turn.
        Do("PopupManager.OnClickButton 1");

        Assert.Equal("Bob 0 (turn)", Text("Tab2"));
        PlayTurn(Boxes[0]);
        StartAndLook("Alice");
        Show("It's your turn against Bob!");
    }

    [Fact]
    public void InvitedPlayerDeclinesAndTheInviterIsTold()
    {
        SignIn("Bob");
        SignIn("Alice");
        Do("MainMenu.OnClickNewOnlineGame", "OnlineMenu.OnClickVariant 2", "OnlineMenu.OnClickInvite");

        StartAndLook("Bob");
        Assert.Contains("score challenge", Screen);
        // Button 2 declines, and Alice is told on her next start.
        Do("PopupManager.OnClickButton 2");

        StartAndLook("Alice");
        Assert.Contains("Bob declined your game invitation.", Screen);
    }

    [Fact]
    public void TurnBasedGameEndsWithTheWinnerOnBothPhones()
    {
        PlayTurnBasedGame();
        Assert.True(Card.GameOver);
        string winner = Text("WinnerText");
        // The winner line is one of these three texts, depending on the random dice.
        Assert.Matches("^(Alice wins!|Bob wins!|It's a tie!)$", winner);

        StartAndLook("Bob");
        Show("Your game with Alice is finished.");
        // Bob's phone must show the same winner line as Alice's.
        Assert.Equal(winner, Text("WinnerText"));
        Assert.Contains("[Rematch] [Remove] [Main Menu]", Screen);
        Do("ActionBar.OnClickStatistics");
        // The finished match counts once in Bob's statistics under the turn-based games.
        Assert.Contains("Online Turn Based Games: 1", Screen);
    }

    [Fact]
    public void ScoreChallengeEndsWhenBothCardsAreFull()
    {
        StartMatch(2);
        // In a score challenge Bob fills his whole card without waiting for Alice, and the card
        // then waits on her.
        foreach (string box in Boxes)
        {
            PlayTurn(box);
        }
        Assert.Contains("[Waiting on other player]", Screen);

        StartAndLook("Alice");
        Show("Bob has accepted the score challenge invitation!");
        foreach (string box in Boxes)
        {
            PlayTurn(box);
        }
        // Alice's card is full, yet the game is not over on her phone until Bob's phone has seen
        // her card.
        Assert.False(Card.GameOver);

        StartAndLook("Bob");
        Show("Alice has completed their scorecard in the score challenge!");
        Assert.True(Card.GameOver);
        string winner = Text("WinnerText");

        StartAndLook("Alice");
        Show("Your game with Bob is finished.");
        Assert.Equal(winner, Text("WinnerText"));
        Do("ActionBar.OnClickStatistics");
        Assert.Contains("Online Challenge Games: 1", Screen);
    }

    [Fact]
    public void RematchInvitesTheOpponentToAFreshGame()
    {
        PlayTurnBasedGame();

        // The rematch sends an invitation from the finished game.
        Do("ScorecardCommands.OnClickRematch");
        Assert.Contains("Invitation Sent", Screen);

        StartAndLook("Bob");
        Show("Your game with Alice is finished."); // the invitation, told meanwhile, waits behind the alert
        Assert.Contains("[(!) Online activity]", Screen);
        // The action-bar alert leads to the inbox, which accepts the waiting invitation and opens
        // a fresh card.
        Assert.Contains("Play Games: inbox accepts the invitation", Do("ActionBar.OnClickAlert"));
        Assert.False(Card.GameOver);
        Assert.Equal("Bob 0 (turn)", Text("Tab2"));
    }

    [Fact]
    public void CancelledAutomatchingIsNotJoined()
    {
        RandomOpponent("Alice", 1);
        // Button 2 cancels Alice's auto-matching, so her request no longer waits.
        Do("PopupManager.OnClickButton 2");
        Assert.DoesNotContain("Auto-Matching", Screen);

        RandomOpponent("Bob", 1);

        // Bob is not joined to Alice's cancelled request: he waits on his own, still on the main
        // menu.
        Assert.Contains("Auto-Matching", Screen);
        Assert.StartsWith("== MainMenu ==", Screen);
    }

    [Fact]
    public void RemovedMatchIsGoneForThePlayer()
    {
        PlayTurnBasedGame();
        string matchId = Card.OnlineMatchId;

        Do("ScorecardCommands.OnClickRemove");

        Assert.StartsWith("== MainMenu ==", Screen);
        TurnBasedMatch match = null;
        bool answered = false;
        // GetMatch answers through its callback once the coroutines run; RunUntilIdle drives
        // frames until nothing waits, and a removed match is answered with null.
        Scene.Get<OnlineManager>().GetMatch(matchId, m => { match = m; answered = true; });
        Engine.RunUntilIdle();
        Assert.True(answered);
        Assert.Null(match);
    }

    [Fact]
    public void AchievementsGainedSignedOutAreReportedAfterSignIn()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1");
        // Five 3s scored in variety field 8 while signed out earn the achievements checked below.
        PlayTurn("Scorecard.OnClickVarietyField 8", new[] { 3, 3, 3, 3, 3 });
        Do("back", "MainMenu.OnClickSignIn");

        // Opening achievements after sign-in prints the unlocks earned while signed out.
        string shown = Do("ActionBar.OnClickAchievements");

        Assert.Contains("Play Games achievement ACHIEVEMENT_ID_PRECISION_SHOOTER: unlocked", shown);
        Assert.Contains("Play Games achievement ACHIEVEMENT_ID_SPRINTING_AHEAD: unlocked", shown);
        Assert.Contains("Play Games achievement ACHIEVEMENT_ID_OLD_FAITHFUL_DICE: 1 steps", shown);

        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1");
        PlayTurn("Scorecard.OnClickVarietyField 8", new[] { 3, 3, 3, 3, 3 }); // reports the total, 2
        Assert.Contains("Play Games achievement ACHIEVEMENT_ID_OLD_FAITHFUL_DICE: 2 steps", Do("ActionBar.OnClickAchievements"));
    }

    [Fact]
    public void ScoreFinishedSignedOutIsSentWithTheNextOne()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1");
        // Boxes[19] is scored first, then Boxes[0] to Boxes[18], all with five 6s, calling
        // UpdateFiveOfAKindBonus after each of those 19 turns.
        PlayTurn(Boxes[19], new[] { 6, 6, 6, 6, 6 });
        for (int i = 0; i < 19; i++)
        {
            PlayTurn(Boxes[i], new[] { 6, 6, 6, 6, 6 });
            Dice.UpdateFiveOfAKindBonus();
        }
        // Tab1 reads "Score N", so cutting the "Score " prefix leaves the number.
        int first = int.Parse(Text("Tab1").Substring("Score ".Length));
        // A score finished while signed out is kept in PlayerPrefs under Lhs.
        Assert.True(PlayerPrefs.HasKey("Lhs"));

        SignIn("Alice");
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1");
        foreach (string box in Boxes)
        {
            PlayTurn(box);
        }
        // The second game, signed in and with seeded random dice, scores less than the first, so
        // the #1 entry below can only be the score held back.
        Assert.True(int.Parse(Text("Tab1").Substring("Score ".Length)) < first);

        Assert.Contains("Play Games leaderboard LEADERBOARD_ID_PLACEHOLDER #1: Alice " + first, Do("ActionBar.OnClickLeaderboards"));
        // Once sent, the held score's key is deleted.
        Assert.False(PlayerPrefs.HasKey("Lhs"));
    }
}
