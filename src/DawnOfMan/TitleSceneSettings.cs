/*
 * Holds title-scene data: model entries with a prefab, clip and speed, initial models with a
 * position, and fog settings. All of it is read through a single instance that is loaded lazily
 * from a resources prefab.
 */
using UnityEngine;

namespace DawnOfMan
{
    [System.Serializable]
    public class Model
    {
        [HideInInspector]
        public string Name;

        public GameObject Prefab;
        public AnimationClip Clip;
        public float Speed = 1.0f;

        public void onValidate()
        {
            // Copies a cleaned prefab name into the hidden Name field; with no prefab the old name
            // stays.
            if ( Prefab != null )
            {
                Name = MeldeMex.EditorUtil.getCleanName( Prefab );
            }
        }
    }

    [System.Serializable]
    public class InitialModel
    {
        [HideInInspector]
        public string Name;

        public GameObject Prefab;
        public Vector3 Position;

        public void onValidate()
        {
            if ( Prefab != null )
            {
                Name = MeldeMex.EditorUtil.getCleanName( Prefab );
            }
        }
    }

    public class TitleSceneSettings : MonoBehaviour
    {
        private static TitleSceneSettings mTitleSceneSettings = null;
        public static TitleSceneSettings Instance
        {
            get
            {
                // Loads the prefab on first access and caches its component, so later calls return
                // the same instance.
                if ( mTitleSceneSettings == null )
                {
                    GameObject obj = MeldeMex.ResourceUtil.load<GameObject>( "Main/Title/PrefabTitleSceneSettings" );
                    mTitleSceneSettings = obj.GetComponent<TitleSceneSettings>();
                }
                return mTitleSceneSettings;
            }
        }

        public InitialModel[] InitialModels;
        public Model[] Models;
        public Color FogColor = Color.red;
        public FogMode FogMode = FogMode.Exponential;
        public float  FogDensity = 0.002f;
                
        public Model[] getModels()
        {
            return Models;
        }

        public Model getRandomModel()
        {
            // Returns the entry at an index drawn by the shared random generator over the length
            // of Models.
            return Models[ MeldeMex.Singleton<MeldeMex.RandomGenerator>.Instance.range( 0, Models.Length ) ];
        }
    }
}
