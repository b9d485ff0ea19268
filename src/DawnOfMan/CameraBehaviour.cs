/*
 * Forwards OnPostRender, which Unity sends to scripts on a camera's object after that camera
 * renders, to GameManager.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class CameraBehaviour : MonoBehaviour
    {
        public CameraBehaviour()
        {
        }

        public void OnPostRender()
        {
            GameManager.Instance.onPostRender();
        }
    }
}
