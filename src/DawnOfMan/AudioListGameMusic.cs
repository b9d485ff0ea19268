/*
 * Holds music definitions for normal play and two tension levels, the silence durations, and
 * playlist ids. OnValidate checks only the non-null entries of GameMusic; the two tension
 * definitions are not validated here.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    [System.Serializable]
    public class AudioListGameMusic : AudioList<AudioListGameMusic>
    {
        public MusicDefinition[] GameMusic;
        public MusicDefinition TensionMusic;
        public MusicDefinition ExtremeTensionMusic;
        public float InitialSilenceTime = 30.0f;
        public float SilenceTime = 60.0f;
        /// <summary>
        /// These ids continue from TitlePlaylist 0 in AudioListGlobal.
        /// </summary>
        public const int GamePlaylist = 1;
        public const int TensionPlaylist = 2;
        public const int ExtremeTensionPlaylist = 3;

        public void OnValidate()
        {
            foreach (MusicDefinition md in GameMusic)
            {
                if (md != null)
                {
                    md.onValidate();
                }
            }
        }
    }
}
