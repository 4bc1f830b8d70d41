using System;

namespace Challenger.Droid.BridgeClass
{
    /// <summary>
    /// Android has no audio session to activate; speech plays over whatever else is playing.
    /// </summary>
    public class Audio : IAudio
    {
        public void ActivateSession()
        {
        }

        public void DeActivateSession()
        {
        }

        public bool OtherAudioPlaying()
        {
            return false;
        }

        public bool SecondaryAudioPlaying()
        {
            throw new NotImplementedException();
        }

        public void SetAmbientCategory()
        {
            throw new NotImplementedException();
        }

        public void SetPlaybackCategory()
        {
            throw new NotImplementedException();
        }
    }
}
