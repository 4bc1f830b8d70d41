/*
 * Contract to complete an activity by training id and map capture path.
 */
namespace Challenger
{
    public interface IBackground
    {
        /// <summary>
        /// Callers omitting noSocialShare get false.
        /// </summary>
        void CompleteActivity(long trainingId, string mapCapturePath, bool noSocialShare = false);
    }
}
