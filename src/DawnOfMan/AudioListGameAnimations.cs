/*
 * Maps animation clips to sound definitions, looked up by the clip's name.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    [System.Serializable]
    public class AudioListGameAnimations : AudioList<AudioListGameAnimations>
    {
        public SfxDefinitionAnimation[] Clips;

        /// <summary>
        /// Linear search by clip name, where the first match wins and no match returns null.
        /// </summary>
        public SfxDefinitionAnimation getDefinition(string animationName)
        {
            int count = Clips.Length;
            for (int i = 0; i < count; i++)
            {
                if (Clips[i].Animation.name == animationName)
                {
                    return Clips[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Unity calls OnValidate in the editor after inspector changes; each clip then runs its
        /// own validation.
        /// </summary>
        public void OnValidate()
        {
            foreach (SfxDefinitionAnimation clip in Clips)
            {
                clip.onValidate();
            }
        }
    }
}
