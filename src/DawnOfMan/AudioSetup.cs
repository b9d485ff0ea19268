/*
 * A lazily created singleton that loads the "Audio/PrefabAudioSetup" prefab and exposes its four
 * audio mixer snapshots. Unlike AudioList it is not reparented under a shared root object.
 */
using UnityEngine;
using UnityEngine.Audio;
using MeldeMex;

namespace DawnOfMan
{
    public class AudioSetup : MonoBehaviour
    {
        static AudioSetup mAudioSetup;

        public static AudioSetup Instance
        {
            get
            {
                // mAudioSetup is a Unity object, so this uses Unity's overloaded null test, and a
                // destroyed instance also counts as null.
                if (mAudioSetup == null)
                {
                    string path = "Audio/PrefabAudioSetup";
                    GameObject instance = ResourceUtil.instantiate<GameObject>(path);
                    instance.name = "AudioSetup";
                    mAudioSetup = instance.GetComponent<AudioSetup>();
                }
                return mAudioSetup;
            }
        }

        public AudioMixerSnapshot DefaultSnapshot;
        public AudioMixerSnapshot PrimalVisionSnapshot;
        public AudioMixerSnapshot PausedSnapshot;
        public AudioMixerSnapshot MilestoneSnapshot;
    }
}
