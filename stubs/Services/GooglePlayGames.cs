// Stands in for the Google Play Games plugin: the player is never signed in, the UIs answer "not authorised"
// and every saved-game call answers with a failure status.
namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork }
    public enum UIStatus { NotAuthorized }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    using System;

    public enum ConflictResolutionStrategy { UseLongestPlaytime }
    public enum SavedGameRequestStatus { Success, AuthenticationError }
    public enum SelectUIStatus { SavedGameSelected, AuthenticationError }

    public interface ISavedGameMetadata { }

    public struct SavedGameMetadataUpdate
    {
        public struct Builder
        {
            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime) { return this; }
            public Builder WithUpdatedDescription(string description) { return this; }
            public Builder WithUpdatedPngCoverImage(byte[] newPngCoverImage) { return this; }
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, GooglePlayGames.BasicApi.DataSource source,
            ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
            Action<SelectUIStatus, ISavedGameMetadata> callback);
    }
}

namespace GooglePlayGames
{
    using System;
    using GooglePlayGames.BasicApi;
    using GooglePlayGames.BasicApi.SavedGame;

    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public ISavedGameClient SavedGame { get; } = new SignedOutSavedGameClient();

        public void Authenticate(Action<bool> callback) { callback(false); }
        public void SignOut() { }
        public void ReportProgress(string achievementId, double progress, Action<bool> callback) { callback(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { callback(false); }
        public void ShowAchievementsUI(Action<UIStatus> callback) { callback(UIStatus.NotAuthorized); }
        public void ShowLeaderboardUI(string leaderboardId, Action<UIStatus> callback) { callback(UIStatus.NotAuthorized); }

        private class SignedOutSavedGameClient : ISavedGameClient
        {
            public void OpenWithAutomaticConflictResolution(string filename, DataSource source,
                ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                callback(SavedGameRequestStatus.AuthenticationError, null);
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                completedCallback(SavedGameRequestStatus.AuthenticationError, null);
            }

            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
                Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                callback(SavedGameRequestStatus.AuthenticationError, metadata);
            }

            public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
                Action<SelectUIStatus, ISavedGameMetadata> callback)
            {
                callback(SelectUIStatus.AuthenticationError, null);
            }
        }
    }
}
