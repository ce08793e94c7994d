/*
 * Names the playback states a sonar player can be in.
 */
namespace GalveTia.Sonar.Wpf
{
    public enum SonarPlayState
    {
        /// <summary>
        /// Unknown is zero, so an unset value reads as Unknown.
        /// </summary>
        Unknown,
        NoController,
        FastReverse,
        FastForward,
        Pause,
        Playing,
        PlayingFrameByFrame,
        RequestWaitforTimer
    }
}
