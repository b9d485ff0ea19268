/*
 * Defines serializable audio settings edited in the Unity inspector: a base with clip, mixer group
 * and volume, a sound-effect branch with alternative clips and virtual getters for playback
 * settings, and music. The base getters return fixed defaults (priority 200, no delay, custom
 * rolloff, unit pitch and volume); SfxDefinition3D replaces them with inspector fields and its
 * subclasses add delays and name syncing. check validates import settings of clips, and onValidate
 * lets subclasses derive Name from their assets.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using DawnOfMan;

namespace MeldeMex
{
/// <summary>
/// This class stores sound sources
/// </summary>
[Serializable] public class AudioDefinition
{
    /// <summary>
    /// Hidden in the inspector; several subclasses overwrite it in onValidate from the animation,
    /// entity id or clip.
    /// </summary>
    [HideInInspector] public string Name;
    public AudioClip Clip;
    public AudioMixerGroup MixerGroup;
    /// <summary>
    /// Range limits inspector entry to 0-1; MusicPlayer multiplies this by its own volume.
    /// </summary>
    [Range(0, 1)] public float Volume = 0.5f;

    /// <summary>
    /// Check to see if this clip is set correctly. Show warnings if not.
    /// </summary>
    /// <param name="clip"></param>
    protected static void checkClip(AudioClip clip)
    {
        if (clip != null)
        {
            if (clip.preloadAudioData == false)
                ErrorManager.visualWarning("Clip " + clip.name + " is not set to preload audio data");

            if (clip.loadInBackground)
                ErrorManager.visualWarning("Clip " + clip.name + " is set to load in background");

            // Any sample rate other than 44100 Hz produces a warning.
            if (clip.frequency != 44100)
                ErrorManager.visualWarning("Clip " + clip.name + " is " + clip.frequency + "hz, should be 44100");

            // Clip length decides the expected load type: over 20 seconds expects
            // CompressedInMemory, under 5 expects DecompressOnLoad, and clips from 5 to 20 seconds
            // get no load-type check; a 3-second clip set to Streaming warns.
            if (clip.length > 20)
            {
                if (clip.loadType != AudioClipLoadType.CompressedInMemory)
                    ErrorManager.visualWarning("Clip " + clip.name + " should be set to compressed in memory");
            }
            else if (clip.length < 5)
            {
                if (clip.loadType != AudioClipLoadType.DecompressOnLoad)
                    ErrorManager.visualWarning("Clip " + clip.name + " should be set to decompress on load");
            }
        }
    }
    
    public virtual void check()
    {
        checkClip(Clip);
    }
    
    /// <summary>
    /// Called when the containing object sfxDefinition values are changed in the inspector -
    /// so we don't have to load all the parent objects before the real event happens
    /// </summary>
    public virtual void onValidate()
    {
        
    }
}

/// <summary>
/// Base class of SfxDefinition2D and SfxDefinition3D
/// </summary>
[Serializable] public abstract class SfxDefinition : AudioDefinition
{
    public AudioClip[] AlternativeClips;
    /// <summary>
    /// Range limits inspector entry to 1-32 concurrent instances.
    /// </summary>
    [Range(1, 32)] public int MaxInstances = 10;

    public virtual int getPriority()
    {
        return 200;
    }

    public virtual float getDelay()
    {
        return 0;
    }

    public virtual AudioRolloffMode getRolloffMode()
    {
        return AudioRolloffMode.Custom;
    }

    public virtual FloatRange getRolloffRange()
    {
        return new FloatRange(0, 0);
    }

    public virtual FloatRange getPitchRange()
    {
        return new FloatRange(1, 1);
    }

    public virtual FloatRange getVolumeRange()
    {
        return new FloatRange(1, 1);
    }
    
    public override void check()
    {
        base.check();

        for (int i = 0; i < AlternativeClips.Length; i++)
        {
            checkClip(AlternativeClips[i]);
        }
    }
    
    public override String ToString()
    {
        if (Clip != null)
        {
            return Clip.name;
        }

        // Falls back to the first alternative clip's name when the main clip is unset.
        if (AlternativeClips.Length > 0)
        {
            return AlternativeClips[0].name;
        }

        return "No Clip";
    }
}

[Serializable] public class SfxDefinition2D : SfxDefinition
{
}

[Serializable] public class SfxDefinition3D : SfxDefinition
{
    /// <summary>
    /// Inspector priority 0-100 replaces the base value of 200 returned by getPriority.
    /// </summary>
    [Range(0, 100), Tooltip("Higher numbers indicate higher priority")] public int Priority = 50;
    public FloatRange PitchRange = new FloatRange(1, 1);
    public FloatRange VolumeRange = new FloatRange(1, 1);
    public AudioRolloffMode Rolloff = AudioRolloffMode.Linear;
    public FloatRange RolloffRange = new FloatRange(50, 200);

    public override AudioRolloffMode getRolloffMode()
    {
        return Rolloff;
    }

    public override FloatRange getRolloffRange()
    {
        return RolloffRange;
    }

    public override int getPriority()
    {
        return Priority;
    }

    public override FloatRange getPitchRange()
    {
        return PitchRange;
    }

    public override FloatRange getVolumeRange()
    {
        return VolumeRange;
    }
}

[Serializable] public class SfxDefinitionAmbient : SfxDefinition
{
    [Range(0, 5)] public float MaxHeightVolumeFactor = 1;
}

[Serializable] public class SfxDefinitionAnimation : SfxDefinition3D
{
    [Range(0, 10), Tooltip("Delay in seconds")] public float Delay = 0;
    public AnimationClip Animation;
	
    public override float getDelay()
    {
        return Delay;
    }

    public override void onValidate()
    {
        if(Animation != null)
        {
            // Name becomes the camel-case form of the animation's name, keeping it in step with
            // the assigned asset.
            Name = Util.lowerCaseToCamelCase(Animation.name);
        }
    }
}

[Serializable] public class SfxDefinitionEntity : SfxDefinition3D
{
    [Range(0, 10), Tooltip("Delay in seconds")] public float Delay = 0;
    public string EntityId;
	
    public override float getDelay()
    {
        return Delay;
    }

    public override void onValidate()
    {
        // Name follows the entity id on every inspector change, even when the id is empty.
        Name = EntityId;
    }
}

[Serializable] public class SfxDefinitionEntityIdle : SfxDefinitionEntity
{
    [Range(0, 1)] public float PlayChance = 0.05f;
}

[Serializable] public class SfxDefinitionDelayed : SfxDefinition3D
{
    [Range(0, 10), Tooltip("Delay in seconds")] public float Delay;

    public override float getDelay()
    {
        return Delay;
    }
}

[Serializable] public class MusicDefinition : AudioDefinition
{
    public override void onValidate()
    {
        if(Clip != null)
        {
            // Name follows the clip name in camel case; with no clip Name is left as it was.
            Name = Util.lowerCaseToCamelCase(Clip.name);
        }
    }
}

}
