/*
 * Audio-session contract: activate or deactivate, query concurrent playback, switch between
 * ambient and playback categories.
 */
namespace Challenger
{
    public interface IAudio
    {
        void ActivateSession();
        void DeActivateSession();
        bool OtherAudioPlaying();
        bool SecondaryAudioPlaying();
        void SetAmbientCategory();
        void SetPlaybackCategory();
    }
}
