/*
 * Holds menu-wide audio: the title music and basic button sounds.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    [System.Serializable]
    public class AudioListGlobal : AudioList<AudioListGlobal>
    {
        /// <summary>
        /// The title playlist is 0, while the game playlists in AudioListGameMusic use 1 to 3.
        /// </summary>
        public const int TitlePlaylist = 0;

        [Header("Music")]
        public MusicDefinition TitleMusic;

        [Header("Sound")]
        public SfxDefinition2D Click;
        public SfxDefinition2D Cancel;
        public SfxDefinition2D Toggle;
        public SfxDefinition2D ButtonEnter;
        public SfxDefinition2D GameStart;
    }
}
