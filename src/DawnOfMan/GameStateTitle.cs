/*
 * Runs the title screen. init loads a title camera and a scene prefab, starts the main title
 * sub-state, applies fog settings, spawns the configured starting animals, starts music and
 * registers for workshop changes; destroy undoes these. Each fixed step counts down a spawn timer
 * that releases groups of walking animals, advances every animal and keeps the animal list capped,
 * and pressing P pauses all of this. The per-frame update and GUI calls go to whichever TitleState
 * is current, which setTitleState swaps. The camera background fades in from black.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace DawnOfMan
{
    public class GameStateTitle : GameState
    {
        /// <summary>
        /// Base seconds between animal groups, shifted by a random amount of up to
        /// SpawnTimeVariance either way, so gaps fall roughly between 3 and 11 seconds.
        /// </summary>
        private const float SpawnTime = 7f;
        private const float SpawnTimeVariance = 4f;
        private GameObject mTitleScene;
        /// <summary>
        /// Starts at zero, so the first fixed step already drives it negative and spawns a group
        /// straight away.
        /// </summary>
        private float mSpawnTimeLeft;
        /// <summary>
        /// Accumulated in update and used only for the background fade.
        /// </summary>
        private float mTime;
        private TitleState mTitleState;
        private Camera mCamera;
        /// <summary>
        /// Walking animals in spawn order, oldest first; spawnAnimalGroup trims the list from the
        /// front.
        /// </summary>
        private List<Character> mCharacters = new List<Character>();
        private RandomGenerator mRandom;
        private bool mPaused;

        public static GameObject createTitleCamera()
        {
            var gameObject = ResourceUtil.instantiate<GameObject>("Main/Camera/PrefabTitleCamera");

            return gameObject;
        }

        public override void init()
        {
            var titleCameraObject = createTitleCamera();

            Antialiasing antialiasing = titleCameraObject.GetComponent<Antialiasing>();
            // Antialiasing on the title camera follows the user's setting.
            antialiasing.enabled = Singleton<Settings>.Instance.getAntiAliasing();

            mCamera = titleCameraObject.GetComponent<Camera>();
            mCamera.transform.rotation = Quaternion.Euler(0f, 0f, 0f);

            mTitleScene = (GameObject) UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Main/Title/PrefabTitleScene"));
            mTitleScene.name = "Title Scene";

            setTitleState(new TitleStateMain());

            mRandom = new RandomGenerator();

            updateLightingSettings();

            // The initial positions are shifted inside spawnAnimal(GameObject, Vector3) by the
            // scene's height and 25 on z, so they are not used as world positions directly.
            InitialModel[] models = TitleSceneSettings.Instance.InitialModels;
            foreach (InitialModel initialModel in models)
            {
                spawnAnimal(initialModel.Prefab, initialModel.Position);
            }

            Singleton<MusicPlayer>.Instance.play(0);

            // The callback is cleared again in destroy, so workshop changes stop reaching this
            // state after teardown.
            GameApi.Instance.setWorkshopItemsChangedCallback(onWorkshopItemsChanged);
        }

        public override bool isLoaded()
        {
            return true;
        }

        public override void destroy()
        {
            Singleton<GuiManager>.Instance.clear();

            UnityEngine.Object.Destroy(mCamera.gameObject);

            UnityEngine.Object.Destroy(mTitleScene);

            GameApi.Instance.setWorkshopItemsChangedCallback(null);
        }

        public override void fixedUpdate(float timeStep, int frameIndex)
        {
            // While paused, spawning, animal movement and the achievement tick all stop, but rich
            // presence is still updated every step.
            if (!mPaused)
            {
                mSpawnTimeLeft -= timeStep;
                if (mSpawnTimeLeft < 0)
                {
                    // The timer reloads to 7 plus a random draw between -4 and 4. For example, a
                    // draw of -2.5 leaves 4.5 seconds until the next group.
                    mSpawnTimeLeft = SpawnTime + mRandom.range(-SpawnTimeVariance, SpawnTimeVariance);
                    spawnAnimalGroup();
                }

                for (int i = 0; i < mCharacters.Count; i++)
                {
                    mCharacters[i].advance(timeStep);
                }

                Singleton<AchievementManager>.Instance.tick();
            }
            Singleton<RichPresenceManager>.Instance.update();
        }

        private void spawnAnimalGroup()
        {
            Model model = TitleSceneSettings.Instance.getRandomModel();

            // Every animal in one group uses the same random model. x is drawn with bounds -48 and
            // -50, z between 17.5 and 32.5, and y is the scene's height.
            var groupSize = mRandom.range(1, 4);
            for (int i = 0; i < groupSize; i++)
            {
                spawnAnimal(model, new Vector3(mRandom.range(-48f, -50f), mTitleScene.transform.position.y, mRandom.range(17.5f, 32.5f)));
            }

            // Keeps at most 40 animals by destroying and removing the oldest from the front. For
            // example, 42 animals after a spawn lose the first two.
            while (mCharacters.Count > 40)
            {
                mCharacters[0].destroy();
                mCharacters.RemoveAt(0);
            }
        }

        /// <summary>
        /// Finds the Model whose prefab is this exact object, then spawns it with the scene's
        /// height added to y and 25 added to z. A prefab with no matching Model throws.
        /// </summary>
        private void spawnAnimal(GameObject prefab, Vector3 position)
        {
            Model[] models = TitleSceneSettings.Instance.Models;
            for (int i = 0; i < models.Length; i++)
            {
                if (models[i].Prefab == prefab)
                {
                    spawnAnimal(models[i], position + new Vector3(0, mTitleScene.transform.position.y, 25f));
                    return;
                }
            }
            throw new Exception("Can not find animal to spawn: " + prefab.name);
        }

        private void spawnAnimal(Model model, Vector3 pos)
        {
            // The animal is parented to the title scene, so destroying the scene in destroy
            // removes it as well.
            var obj = createPrefab(model);
            obj.transform.parent = mTitleScene.transform;
            obj.transform.position = pos;
            obj.transform.forward = Vector3.right;
            playAnimation(obj, "moving");

            // Speed varies by up to 5% either way from the model's base speed; for example, a base
            // of 2 gives about 1.9 to 2.1. This draw uses the RandomGenerator singleton, not
            // mRandom.
            float speed = model.Speed + Singleton<RandomGenerator>.Instance.range(-0.05f * model.Speed, 0.05f * model.Speed);

            mCharacters.Add(new Character(obj, speed));
        }

        private void updateLightingSettings()
        {
            // Fog colour, mode and density are copied from TitleSceneSettings, but fog itself is
            // switched off and ambient light is set to black.
            var settings = TitleSceneSettings.Instance;
            RenderSettings.ambientLight = Constants.ColorBlack;
            RenderSettings.fog = false;
            RenderSettings.fogColor = settings.FogColor;
            RenderSettings.fogMode = settings.FogMode;
            RenderSettings.fogDensity = settings.FogDensity;
        }

        /// <summary>
        /// Only the first animation state is set up: it loops, starts at a random time in 0..1 and
        /// plays at a random speed in 0.9..1.1, so animals don't move in lockstep.
        /// </summary>
        private void playAnimation(GameObject gameObject, String animationName)
        {
            var animation = gameObject.GetComponentInChildren<Animation>();
            if (animation == null)
            {
                // If no Animation exists anywhere under the object, one is added to the root.
                animation = gameObject.AddComponent<Animation>();
            }
            if (animation != null)
            {
                foreach (AnimationState state in animation)
                {
                    state.wrapMode = WrapMode.Loop;
                    state.time = mRandom.range(0f, 1f);
                    state.speed = mRandom.range(0.9f, 1.1f);
                    animation.Play(state.name);
                    break;
                }
            }
        }

        private GameObject createPrefab(Model model)
        {
            var obj = (GameObject) UnityEngine.Object.Instantiate(model.Prefab);
            // A missing clip only raises a visual warning; the animal still spawns.
            var animation = obj.AddComponent<Animation>();
            if (model.Clip != null)
            {
                animation.AddClip(model.Clip, model.Clip.name);
            }
            else
            {
                ErrorManager.visualWarning("Model " + model.Prefab.name + ", is missing animation in title screen");
            }

            // Assigning through sharedMaterial gives every skinned and plain mesh renderer the
            // same title material without making per-renderer copies.
            var material = GlobalResources.getMaterial(GlobalMaterial.TitleCharacters);

            var skinnedMeshRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
            for (int i = 0; i < skinnedMeshRenderers.Length; i++)
            {
                skinnedMeshRenderers[i].sharedMaterial = material;
            }
            var meshRenderers = obj.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                meshRenderers[i].sharedMaterial = material;
            }
			
            return obj;
        }

        public override void update(float timeStep)
        {
            mTitleState.update(timeStep);

            mTime += timeStep;
            // Background brightness ramps from 0 to 0.1 over the first second and then holds. For
            // example, mTime 0.5 gives a grey of 0.05.
            float t = Mathf.Clamp01(mTime) * 0.1f;
            mCamera.backgroundColor = new Color(t, t, t);
        }

        public override void onGui()
        {
            mTitleState.onGui();

            var e = Event.current;
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.P)
            {
                // The pause toggles on a P key-down event seen in onGui, and setPaused passes the
                // flag on to every animal.
                setPaused(!mPaused);
            }
        }

        private void setPaused(bool paused)
        {
            mPaused = paused;
            var characterCount = mCharacters.Count;
            for (int i = 0; i < characterCount; i++)
            {
                mCharacters[i].setPaused(paused);
            }
        }

        public void setTitleState(TitleState titleState)
        {
            // The old sub-state is destroyed before the new one is stored. The new one gets its
            // back reference before init, so its init can already call into this state.
            if (mTitleState != null)
            {
                mTitleState.destroy();
            }
            mTitleState = titleState;
            mTitleState.setGameStateTitle(this);
            mTitleState.init();
        }

        public void onWorkshopItemsChanged()
        {
            // The language is reloaded first, so whatever the sub-state rebuilds uses the reloaded
            // strings.
            Singleton<Settings>.Instance.loadLanguage();
			mTitleState.onWorkshopItemsChanged();
        }
    }
}
