/*
 * Gives each audio list type one lazily created, shared instance. On first access it instantiates
 * the prefab at "Audio/Prefab" plus T's name and caches that object's T component. It then parents
 * the object under a root "AudioLists" object, creating the root if it does not exist. Each closed
 * generic type keeps its own static mList.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class AudioList<T> : MonoBehaviour
    {
        static T mList;

        public static T Instance
        {
            get
            {
                // T is unconstrained, so this is a plain reference test rather than Unity's
                // overloaded null check.
                if (AudioList<T>.mList == null)
                {
                    // For AudioListGame the path becomes "Audio/PrefabAudioListGame".
                    string path = "Audio/Prefab" + typeof(T).Name;
                    GameObject instance = ResourceUtil.instantiate<GameObject>(path);
                    instance.name = typeof(T).Name;
                    AudioList<T>.mList = instance.GetComponent<T>();

                    GameObject parent = GameObject.Find("/AudioLists");
                    if (parent == null)
                    {
                        parent = new GameObject();
                        parent.name = "AudioLists";
                    }
                    instance.transform.parent = parent.transform;
                }
                return AudioList<T>.mList;
            }
        }
    }
}
