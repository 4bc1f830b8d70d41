using System.Collections.Generic;

namespace Challenger
{
    /// <summary>
    /// Remote-service contract covering login, training search and retrieval, saving trainings with
    /// their points and stats, account checks and registration, logs, purchases, challenge push
    /// notifications, Champions Tour flags and lookup by file name. Trainings move as Training,
    /// TrainingStat and TrainingPoint objects, and searches return ITrainingChoise lists. Every
    /// member sits inside the Logging region, whose #endregion closes after the Wear region.
    /// </summary>
    public interface IService 
	{

        #region Logging
        IUserInfo Login(string username, string password, bool socialLogin);
		List<ITrainingChoise> GetTrainings(int loggedUserID, string text, bool myTraining);
        /// <summary>
        /// Filters arrive as separate values: the activity, opponent and altitude filters as
        /// strings, and distance, pace and duration as doubles.
        /// </summary>
        List<ITrainingChoise> GetTrainingsV2(int loggedUserID, string activityType, string opponentType, string diffAlt, string opponent, double distance, double pace, double duration);
        ITrainingChoise GetLastTraining(int loggedUserID);

        Training GetTrainingRun(string runId);
		/// <summary>
		/// Points and stats are looked up by both a server run id and a local training id.
		/// </summary>
		List<TrainingPoint> GetTrainingPoints(string runId, int trainingLocalId);
        TrainingStat GetTrainingStat(string runId, int trainingLocalId);

        int SaveTraining(Training training);
		/// <summary>
		/// One overload takes the training oid explicitly; the other takes only the point list.
		/// </summary>
		void SaveTrainingPoints(int trainingOid, List<TrainingPoint> trainingPoint);
        void SaveTrainingPoints(List<TrainingPoint> trainingPoint);

        bool MailExists(string email);
        bool NickExists(string nickname);
        int SaveUser(User user);
        string PasswordRecovery(string email);
		List<string> GetUsers(int userIdFromServer);
        void SaveCompletedTrainingsCounter(User user);

        void SaveLogs(List<Log> logs);
        void SaveLoginLogs(List<LoginLog> logs);

        #region Payments

        bool UploadPurchases(User user);

        #endregion

        #region Notification

        /// <summary>
        /// Omitting winner passes 0.
        /// </summary>
        void SendChallengePush(int userID, int trID, int winner = 0);

        #endregion

        #region ChampionsTour

        bool ChampionsTour19Flag(long userID);

        bool DontShowChampionsTour19BannerFlag();

        int CountAllChampionsTourRegisteredUsers();

        bool IsFacebookUser(string email);

        #endregion ChampionsTour

        /// <summary>
        /// A caller that omits weight gets 85; SaveTrainingForOfflineMode shares this default and
        /// returns an int instead of a bool.
        /// </summary>
        bool SaveTrainingStats(Training training, List<TrainingPoint> trainingPoint, int weight = 85);
        int SaveTrainingForOfflineMode(Training training, List<TrainingPoint> trainingPoint, int weight = 85);

        /// <summary>
        /// Success is reported through the out parameter saved instead of a return value.
        /// </summary>
        void SaveTrainingWS(Training training, TrainingStat trainingStat, List<TrainingPoint> trainingPoint, out bool saved);

        #region Sign-In

        bool UserNameExists(string username);

        #endregion

        #region Wear
        Training GetTrainingRunByFileName(string fileName);
        #endregion

        #endregion
    }
}
