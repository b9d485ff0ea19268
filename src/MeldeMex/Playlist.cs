/*
 * Holds an ordered list of music definitions, duplicates allowed, from which MusicPlayer picks
 * tracks.
 */
using System.Collections.Generic;
using DawnOfMan;

namespace MeldeMex
{
public class Playlist
{
    public Playlist()
    {
        mEntries = new List<MusicDefinition>();
    }
    
    public void add(MusicDefinition music)
    {
        mEntries.Add(music);
    }

    public int getEntryCount()
    {
        return mEntries.Count;
    }

    public MusicDefinition getEntry(int i)
    {
        return mEntries[i];
    }

    /// <summary>
    /// Return a random track from this playlist.
    /// </summary>
    /// <returns></returns>
    public MusicDefinition getRandomTrack()
    {
        int index = RandomGenerator.Instance.range(0, mEntries.Count);
        return mEntries[index];
    }

    public List<MusicDefinition> getTracks()
    {
        // Returns the backing list itself, so a caller changing it changes the playlist.
        return mEntries;
    }

    private List<MusicDefinition> mEntries;
}
}
