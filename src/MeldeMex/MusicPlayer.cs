/*
 * Plays music playlists on one lazily created AudioSource, driven by update calls each frame. play
 * and the end of a track queue the next track with an optional silence gap; update starts the
 * queued track once the source has stopped and the gap has run down, fades out on stop and fades
 * back in after unpause. mCurrentTrack, mNextTrack and their playlists hold what is playing and
 * what comes next, and the mStopping, mResuming and mPaused flags choose which branch update runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
/// <summary>
/// This class plays music. It handles muting, unmuting, fading in, fading out, etc.
/// </summary>
public class MusicPlayer : Singleton<MusicPlayer>
{
    public MusicPlayer()
    {
    }
    
    /// <summary>
    /// Define a playlist that will be played in response to a certain game event. Multiple tracks will be played.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="playlist"></param>
    public void setPlaylist(int id, Playlist playlist)
    {
        // Replaces any playlist already stored under the id.
        if (mPlaylists.ContainsKey(id))
        {
            mPlaylists[id] = playlist;
        }
        else
        {
            mPlaylists.Add(id, playlist);
        }
    }

    /// <summary>
    /// Define a playlist that will be played in response to a certain game event. Normally only one track will be
    /// played in this situation, but a playlist with a single track will work too.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="playlist"></param>
    public void setPlaylist(int id, MusicDefinition musicDefinition)
    {
        Playlist playlist = new Playlist();
        playlist.add(musicDefinition);
        setPlaylist(id, playlist);
    }

    /// <summary>
    /// Start playing a playlist in response to a game event.
    /// </summary>
    /// <param name="playlistId"></param>
    /// <param name="silenceTime"></param>
    /// <param name="initialSilenceTime"></param>
    public void play(int playlistId, float silenceTime = 0, float initialSilenceTime = 0)
    {
        // silenceTime is kept as the gap between later tracks, while initialSilenceTime delays
        // only the first; an unknown or empty playlist id changes nothing else.
        mSilenceTime = silenceTime;

        if (mAudioSource == null)
        {
            createSource();
        }

        Playlist playlist;
        if (mPlaylists.TryGetValue(playlistId, out playlist))
        {
            if (playlist.getEntryCount() > 0)
            {
                queueRandomTrack(playlist, initialSilenceTime);
            }
        }
    }

    private void queueRandomTrack(Playlist playlist, float silenceTime)
    {
        // With several tracks, tracks are drawn without replacement from mUnplayedTracks, which is
        // refilled once used up; it is a copy, so removing entries leaves the playlist intact.
        if (playlist.getTracks().Count > 1)
        {
            if ((mUnplayedTracks == null) || (mUnplayedTracks.Count == 0))
            {
                mUnplayedTracks = new List<MusicDefinition>(playlist.getTracks());
            }

            int index = RandomGenerator.Instance.range(mUnplayedTracks.Count);
            MusicDefinition trackToPlay = mUnplayedTracks[index];

            // Avoids the same track twice in a row by taking the neighbour: with unplayed [A, B,
            // C], index 2 and C current, (2 + 1) % 3 = 0 picks A.
            if (trackToPlay == mCurrentTrack)
            {
                trackToPlay = mUnplayedTracks[(index + 1) % mUnplayedTracks.Count];
            }

            mUnplayedTracks.Remove(trackToPlay);

            queueTrack(playlist, trackToPlay, silenceTime);
        }
        else
        {
            queueTrack(playlist, playlist.getTracks()[0], silenceTime);
        }
    }

    private void queueTrack(Playlist playlist, MusicDefinition nextTrack, float silenceTime)
    {
        int entryCount = playlist.getEntryCount();
        if (entryCount > 0)
        {
            mNextTrack = nextTrack;
            mNextPlaylist = playlist;
            mSilenceTimeLeft = silenceTime;
            // A looping clip never ends, so it is let run out for the queued track to start.
            mAudioSource.loop = false;
        }
    }

    public void stop()
    {
        // Stopping is flagged only when a source exists, so the fade-out branch in update never
        // sees a null source; clearing mNextTrack stops a queued track from starting afterwards.
        mStopping = (mAudioSource != null);
        mResuming = false;
        mNextTrack = null;
    }

    public void update(float timeStep)
    {
        if (!mPaused)
        {
            // Volume moves by timeStep per update, one unit per second: a track at volume 0.5
            // fades out in about half a second.
            float volumeChange = timeStep;

            if (mStopping)
            {
                if (mAudioSource.volume >= volumeChange)
                {
                    mAudioSource.volume -= volumeChange;
                }
                else
                {
                    mAudioSource.Stop();
                    mStopping = false;
                    // Clearing the current track and playlist keeps the idle branch from queuing
                    // another track.
                    mCurrentTrack = null;
                    mCurrentPlaylist = null;
                }
            }
            else if (mResuming)
            {
                if (mCurrentTrack != null)
                {
                    float newVolume = mAudioSource.volume + volumeChange;
                    // Fade-in stops at the track volume scaled by the player volume, e.g. 0.5 ×
                    // 0.8 = 0.4.
                    float targetVolume = mCurrentTrack.Volume * mVolume;
                    if (newVolume >= targetVolume)
                    {
                        newVolume = targetVolume;
                        mResuming = false;
                    }

                    mAudioSource.volume = newVolume;
                }
                else
                {
                    mResuming = false;
                }
            }
            else if ((mAudioSource != null) && !mAudioSource.isPlaying)
            {
                // A new track starts only once the source has stopped; with nothing queued but a
                // playlist current, the next random track is queued with the regular gap.
                if (mNextTrack != null)
                {
                    if (mSilenceTimeLeft <= 0)
                    {
                        mCurrentTrack = mNextTrack;
                        mCurrentPlaylist = mNextPlaylist;
                        mNextTrack = null;

                        mAudioSource.outputAudioMixerGroup = mCurrentTrack.MixerGroup;
                        mAudioSource.clip = mCurrentTrack.Clip;
                        mAudioSource.volume = mCurrentTrack.Volume * mVolume;
                        // Looping is enabled only for a single-track playlist with no gap;
                        // otherwise the clip ends and the idle branch queues the next one.
                        mAudioSource.loop = (mCurrentPlaylist.getEntryCount() == 1) && (mSilenceTime == 0);
                        mAudioSource.Play();
                    }
                    else
                    {
                        // The gap counts down only while the source is idle and the player
                        // unpaused.
                        mSilenceTimeLeft -= timeStep;
                    }
                }
                else if (mCurrentPlaylist != null)
                {
                    queueRandomTrack(mCurrentPlaylist, mSilenceTime);
                }
            }
        }
    }

    public void setVolume(float volume)
    {
        mVolume = volume;
        if ((mAudioSource != null) && mAudioSource.isPlaying)
        {
            // Applied only while playing, when update has already set mCurrentTrack.
            mAudioSource.volume = mCurrentTrack.Volume * mVolume;
        }
    }

    public void pause()
    {
        if ((mAudioSource != null) && mAudioSource.isPlaying)
        {
            mAudioSource.Pause();
        }

        // While paused, update does nothing, so fades and gap countdowns are frozen.
        mPaused = true;
    }

    public void unpause()
    {
        if (mPaused)
        {
            if ((mAudioSource != null) && (mCurrentTrack != null))
            {
                // Playback resumes from silence and update fades it back in; with no current track
                // only the paused flag is cleared.
                mAudioSource.UnPause();
                mAudioSource.volume = 0;
                mResuming = true;
            }

            mPaused = false;
        }
    }

    private void createSource()
    {
        // First we create the music source - AudioSource which actually plays the music.

        GameObject musicSource = new GameObject();
        musicSource.name = "Music";

        // We use an audio source to create the streams.

        mAudioSource = musicSource.AddComponent<AudioSource>();
        mAudioSource.playOnAwake = false;

        GameObject sfxSources = SfxPlayer.Instance.getAudioSourcesParent();

        // The music object is parented under the sound-effect player's audio source parent.
        mAudioSource.transform.parent = sfxSources.transform;
    }

    public Playlist getCurrentPlaylist()
    {
        return mCurrentPlaylist;
    }

    public bool isStopping()
    {
        return mStopping;
    }

    private Dictionary<int, Playlist> mPlaylists = new Dictionary<int, Playlist>();
    private MusicDefinition mCurrentTrack;
    private MusicDefinition mNextTrack;
    private Playlist mCurrentPlaylist;
    private Playlist mNextPlaylist;

    private float mSilenceTime;
    private float mSilenceTimeLeft;

    private bool mStopping;
    private bool mResuming;
    private bool mPaused;
    private float mVolume = 1.0f;

    private AudioSource mAudioSource;
    private List<MusicDefinition> mUnplayedTracks;
}
}
