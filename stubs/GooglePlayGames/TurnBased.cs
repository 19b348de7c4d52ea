// Stand-in for the Google Play Games service: turn-based matches of two players, stored as files
// in the folder of PLAYGAMES_FOLDER (see PlayGamesStore), so two runs of the game with different
// PLAYGAMES_PLAYER play one match together. Every call works on the files at once and answers on
// the next frame. Quick matches join a waiting match of another player or open a new one with
// one open slot; the "invitation screen" invites the first other player known to the folder.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Player
    {
        // There are no pictures
        public string AvatarURL { get { return string.Empty; } }
    }

    public class Participant
    {
        public enum ParticipantStatus
        {
            NotInvitedYet,
            Invited,
            Joined,
            Declined,
            Left,
            Finished
        }

        internal Participant(string id, string name, ParticipantStatus status)
        {
            ParticipantId = id;
            DisplayName = name;
            Status = status;
            Player = new Player();
        }

        public string ParticipantId { get; private set; }
        public string DisplayName { get; private set; }
        public ParticipantStatus Status { get; private set; }
        public Player Player { get; private set; }
    }

    public class Invitation
    {
        public enum InvType
        {
            RealTime,
            TurnBased
        }

        internal Invitation(TurnBasedMatch match, Participant inviter)
        {
            InvitationId = match.MatchId;
            InvitationType = InvType.TurnBased;
            Variant = match.Variant;
            Inviter = inviter;
        }

        public string InvitationId { get; private set; }
        public InvType InvitationType { get; private set; }
        public uint Variant { get; private set; }
        public Participant Inviter { get; private set; }
    }

    public class MatchOutcome
    {
        public enum ParticipantResult
        {
            Win,
            Loss,
            Tie
        }

        internal Dictionary<string, ParticipantResult> Results = new Dictionary<string, ParticipantResult>();

        public void SetParticipantResult(string participantId, ParticipantResult result)
        {
            Results[participantId] = result;
        }
    }

    // A match as one player sees it, at the time it was read
    public class TurnBasedMatch
    {
        public enum MatchStatus
        {
            Active,
            AutoMatching,
            Cancelled,
            Complete,
            Expired,
            Deleted
        }

        public enum MatchTurnStatus
        {
            Complete,
            Invited,
            MyTurn,
            TheirTurn
        }

        internal TurnBasedMatch(MatchRecord record, string self)
        {
            MatchId = record.Id;
            Variant = record.Variant;
            Version = record.Version;
            Status = record.Status;
            Data = record.Data ?? new byte[0];
            Participants = record.Participants.Select(p => new Participant(p.Id, p.Name, p.Status)).ToList();
            Self = Participants.Find(p => p.DisplayName == self);
            SelfParticipantId = Self == null ? null : Self.ParticipantId;
            AvailableAutomatchSlots = record.OpenSlots;
            CanRematch = (Status == MatchStatus.Complete || Status == MatchStatus.Cancelled) && !record.Rematched;

            bool going = Status == MatchStatus.Active || Status == MatchStatus.AutoMatching;
            if (Self != null && Self.Status == Participant.ParticipantStatus.Invited)
                TurnStatus = MatchTurnStatus.Invited;
            else if (Status == MatchStatus.Active && Self != null && record.TurnParticipantId == SelfParticipantId)
                TurnStatus = MatchTurnStatus.MyTurn;
            else
                TurnStatus = going ? MatchTurnStatus.TheirTurn : MatchTurnStatus.Complete;
        }

        public string MatchId { get; private set; }
        public uint Variant { get; private set; }
        public uint Version { get; private set; }
        public MatchStatus Status { get; private set; }
        public MatchTurnStatus TurnStatus { get; private set; }
        public byte[] Data { get; private set; }
        public List<Participant> Participants { get; private set; }
        public string SelfParticipantId { get; private set; }
        public Participant Self { get; private set; }
        public int AvailableAutomatchSlots { get; private set; }
        public bool CanRematch { get; private set; }
    }

    // The turn-based client of the signed-in player; while signed out every call fails
    public class TurnBasedClient
    {
        private PlayGamesPlatform mPlatform;

        internal TurnBasedClient(PlayGamesPlatform platform)
        {
            mPlatform = platform;
        }

        private string Me { get { return mPlatform.authenticated ? mPlatform.userName : null; } }

        // Joins another player's match that waits for one, else opens one with an open slot
        public void CreateQuickMatch(uint minOpponents, uint maxOpponents, uint variant, Action<bool, TurnBasedMatch> callback)
        {
            string me = Me;
            MatchRecord record = me == null ? null : PlayGamesStore.LoadMatches().Find(m => m.Status == TurnBasedMatch.MatchStatus.AutoMatching &&
                m.OpenSlots > 0 && m.Variant == variant && m.Find(me) == null);
            if (record != null)
            {
                string id = "p_" + (record.Participants.Count + 1);
                record.Participants.Add(new ParticipantRecord { Id = id, Name = me, Status = Participant.ParticipantStatus.Joined });
                record.OpenSlots--;
                record.Status = TurnBasedMatch.MatchStatus.Active;
                record.TurnParticipantId = id;
                Save(record);
            }
            else if (me != null)
            {
                record = Create(variant, new List<string>());
                record.OpenSlots = 1;
                PlayGamesStore.CreateMatch(record);
            }
            Answer(callback, record);
        }

        // The "screen" invites the first other player known to the folder
        public void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, Action<bool, TurnBasedMatch> callback)
        {
            string me = Me;
            PlayerRecord other = me == null ? null : PlayGamesStore.LoadPlayers().Find(p => p.Name != me);
            MatchRecord record = other == null ? null : Create(variant, new List<string> { other.Name });
            if (me != null)
                Engine.Print(other == null ? "Play Games: invitation screen has no one to invite" : "Play Games: invitation screen invites " + other.Name);
            if (record != null)
                PlayGamesStore.CreateMatch(record);
            Answer(callback, record);
        }

        // Opens the first match waiting on the player, else accepts the first invitation
        public void AcceptFromInbox(Action<bool, TurnBasedMatch> callback)
        {
            string me = Me;
            PlayerRecord player = MePlayer();
            List<TurnBasedMatch> matches = PlayGamesStore.LoadMatches().Where(m => Visible(m, player) != null).Select(m => new TurnBasedMatch(m, me)).ToList();
            TurnBasedMatch waiting = matches.Find(m => m.TurnStatus == TurnBasedMatch.MatchTurnStatus.MyTurn ||
                (m.Status == TurnBasedMatch.MatchStatus.Complete && m.Self.Status != Participant.ParticipantStatus.Finished));
            TurnBasedMatch invited = matches.Find(m => m.Status == TurnBasedMatch.MatchStatus.Active && m.TurnStatus == TurnBasedMatch.MatchTurnStatus.Invited);
            if (waiting != null)
            {
                Engine.Print("Play Games: inbox opens " + waiting.MatchId + " (" + waiting.Status + ", " + waiting.TurnStatus + ")");
                mPlatform.Deliver(() => callback(true, waiting));
            }
            else if (invited != null)
            {
                Engine.Print("Play Games: inbox accepts the invitation to " + invited.MatchId);
                AcceptInvitation(invited.MatchId, callback);
            }
            else
            {
                if (me != null)
                    Engine.Print("Play Games: inbox has nothing waiting");
                Answer(callback, null);
            }
        }

        public void AcceptInvitation(string invitationId, Action<bool, TurnBasedMatch> callback)
        {
            MatchRecord record = Invited(invitationId);
            Apply(record, null, (r, self) => self.Status = Participant.ParticipantStatus.Joined);
            Answer(callback, record);
        }

        public void DeclineInvitation(string invitationId)
        {
            Apply(Invited(invitationId), null, (r, self) =>
            {
                self.Status = Participant.ParticipantStatus.Declined;
                r.Status = TurnBasedMatch.MatchStatus.Cancelled;
            });
        }

        // Passes the turn to pendingParticipantId (inviting them if not invited yet), or to the open slot when it is null
        public void TakeTurn(TurnBasedMatch match, byte[] data, string pendingParticipantId, Action<bool> callback)
        {
            MatchRecord record = MyTurn(match);
            ParticipantRecord pending = record == null ? null : record.Participants.Find(p => p.Id == pendingParticipantId);
            bool toSlot = record != null && pendingParticipantId == null && record.OpenSlots > 0;
            Apply(pending != null || toSlot ? record : null, callback, (r, self) =>
            {
                r.Data = data ?? new byte[0];
                r.TurnParticipantId = pendingParticipantId;
                if (toSlot)
                    r.Status = TurnBasedMatch.MatchStatus.AutoMatching;
                else if (pending.Status == Participant.ParticipantStatus.NotInvitedYet)
                    pending.Status = Participant.ParticipantStatus.Invited;
            });
        }

        public void Finish(TurnBasedMatch match, byte[] data, MatchOutcome outcome, Action<bool> callback)
        {
            Apply(MyTurn(match), callback, (r, self) =>
            {
                r.Data = data ?? new byte[0];
                r.Results = new Dictionary<string, MatchOutcome.ParticipantResult>(outcome == null ? r.Results : outcome.Results);
                r.Status = TurnBasedMatch.MatchStatus.Complete;
                r.TurnParticipantId = null;
                self.Status = Participant.ParticipantStatus.Finished;
            });
        }

        // Succeeds without a change when the player has already finished
        public void AcknowledgeFinished(TurnBasedMatch match, Action<bool> callback)
        {
            MatchRecord record = Load(match.MatchId);
            bool finished = record != null && record.Find(Me).Status == Participant.ParticipantStatus.Finished;
            Apply(finished ? null : record, null, (r, self) => self.Status = Participant.ParticipantStatus.Finished);
            mPlatform.Deliver(() => callback(record != null));
        }

        public void Leave(TurnBasedMatch match, Action<bool> callback)
        {
            LeaveMatch(Load(match.MatchId), false, null, callback);
        }

        public void LeaveDuringTurn(TurnBasedMatch match, string pendingParticipantId, Action<bool> callback)
        {
            LeaveMatch(MyTurn(match), true, pendingParticipantId, callback);
        }

        // Only from a match going on; with fewer than two players left in it, it is cancelled
        private void LeaveMatch(MatchRecord record, bool passTurn, string pendingParticipantId, Action<bool> callback)
        {
            bool going = record != null && (record.Status == TurnBasedMatch.MatchStatus.Active || record.Status == TurnBasedMatch.MatchStatus.AutoMatching);
            Apply(going ? record : null, callback, (r, self) =>
            {
                self.Status = Participant.ParticipantStatus.Left;
                if (passTurn)
                    r.TurnParticipantId = pendingParticipantId;
                if (r.Participants.Count(p => p.Status == Participant.ParticipantStatus.Joined) < 2)
                    r.Status = TurnBasedMatch.MatchStatus.Cancelled;
            });
        }

        // Hides the match from the signed-in player only; the match itself does not change
        public void DismissMatch(TurnBasedMatch match)
        {
            if (Me != null)
            {
                PlayerRecord player = PlayGamesStore.LoadPlayer(Me);
                if (!player.DismissedMatches.Contains(match.MatchId))
                    player.DismissedMatches.Add(match.MatchId);
                PlayGamesStore.SavePlayer(player);
            }
        }

        public void GetMatch(string matchId, Action<TurnBasedMatch> callback)
        {
            MatchRecord record = Load(matchId);
            TurnBasedMatch match = record == null ? null : new TurnBasedMatch(record, Me);
            mPlatform.Deliver(() => callback(match));
        }

        // A new match of the same variant against the same players, who are invited by its first turn
        public void Rematch(TurnBasedMatch match, Action<bool, TurnBasedMatch> callback)
        {
            MatchRecord old = Load(match.MatchId);
            MatchRecord record = null;
            if (old != null && new TurnBasedMatch(old, Me).CanRematch)
            {
                record = Create(old.Variant, old.Participants.Where(p => p.Name != Me).Select(p => p.Name).ToList());
                PlayGamesStore.CreateMatch(record);
                Apply(old, null, (r, self) => r.Rematched = true);
            }
            Answer(callback, record);
        }

        // A new match: the player Joined with the turn, the others not invited yet
        private MatchRecord Create(uint variant, List<string> others)
        {
            var record = new MatchRecord { Variant = variant, Status = TurnBasedMatch.MatchStatus.Active, TurnParticipantId = "p_1", ChangedBy = Me };
            foreach (string name in new[] { Me }.Concat(others))
            {
                record.Participants.Add(new ParticipantRecord { Id = "p_" + (record.Participants.Count + 1), Name = name,
                    Status = name == Me ? Participant.ParticipantStatus.Joined : Participant.ParticipantStatus.NotInvitedYet });
            }
            return record;
        }

        // The match if it is the player's and not dismissed by them, else null
        internal static MatchRecord Visible(MatchRecord record, PlayerRecord player)
        {
            if (player == null || record == null || record.Find(player.Name) == null || player.DismissedMatches.Contains(record.Id))
                return null;
            return record;
        }

        // The signed-in player's record, or null while signed out
        private PlayerRecord MePlayer()
        {
            return Me == null ? null : PlayGamesStore.LoadPlayer(Me);
        }

        private MatchRecord Load(string matchId)
        {
            return Visible(PlayGamesStore.LoadMatch(matchId), MePlayer());
        }

        // The match, read fresh, if it is the player's turn in it, else null
        private MatchRecord MyTurn(TurnBasedMatch match)
        {
            MatchRecord record = Load(match.MatchId);
            return record != null && new TurnBasedMatch(record, Me).TurnStatus == TurnBasedMatch.MatchTurnStatus.MyTurn ? record : null;
        }

        // The match if the player is invited to it and it is going on, else null
        private MatchRecord Invited(string matchId)
        {
            MatchRecord record = Load(matchId);
            return record != null && record.Status == TurnBasedMatch.MatchStatus.Active && record.Find(Me).Status == Participant.ParticipantStatus.Invited ? record : null;
        }

        // Unless the match is null: changes it (given the player's participant) as a new version by the player
        // and stores it. Answers whether it was changed.
        private void Apply(MatchRecord record, Action<bool> callback, Action<MatchRecord, ParticipantRecord> change)
        {
            if (record != null)
            {
                change(record, record.Find(Me));
                Save(record);
            }
            if (callback != null)
                mPlatform.Deliver(() => callback(record != null));
        }

        private void Save(MatchRecord record)
        {
            record.Version++;
            record.ChangedBy = Me;
            PlayGamesStore.SaveMatch(record);
        }

        private void Answer(Action<bool, TurnBasedMatch> callback, MatchRecord record)
        {
            TurnBasedMatch match = record == null ? null : new TurnBasedMatch(record, Me);
            mPlatform.Deliver(() => callback(match != null, match));
        }
    }
}
