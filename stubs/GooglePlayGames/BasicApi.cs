// Stand-in for the Google Play Games service: the client configuration (the delegates that
// receive invitations and match updates from other players) and an achievement's state.
// Settings are read by PlayGamesPlatform: PLAYGAMES_FOLDER, PLAYGAMES_PLAYER, PLAYGAMES_SIGNIN_FAILS.
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames.BasicApi
{
    // Called when another player invites the signed-in player to a match
    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);

    // Called when another player changes one of the signed-in player's matches
    public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);

    public class PlayGamesClientConfiguration
    {
        internal InvitationReceivedDelegate InvitationDelegate { get; private set; }
        internal MatchDelegate MatchDelegate { get; private set; }

        public class Builder
        {
            private PlayGamesClientConfiguration mConfiguration = new PlayGamesClientConfiguration();

            public Builder WithInvitationDelegate(InvitationReceivedDelegate invitationDelegate)
            {
                mConfiguration.InvitationDelegate = invitationDelegate;
                return this;
            }

            public Builder WithMatchDelegate(MatchDelegate matchDelegate)
            {
                mConfiguration.MatchDelegate = matchDelegate;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return mConfiguration;
            }
        }
    }

    public class Achievement
    {
        internal Achievement(bool unlocked)
        {
            IsUnlocked = unlocked;
        }

        public bool IsUnlocked { get; private set; }
    }
}
