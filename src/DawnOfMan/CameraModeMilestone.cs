/*
 * Cutscene camera for an unlocked milestone. init pauses the game and hides the regular UI. It
 * also letterboxes the screen, shows a modal caption panel at the bottom, pauses the music and
 * plays the milestone sound. It then frames a relevant entity from a fixed angle. update counts
 * eight seconds and then asks GameCamera for the interactive mode. That switch calls end, which
 * undoes the pause, UI, audio snapshot, panel, letterbox and music changes.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class CameraModeMilestone : CameraMode
    {
        private GuiPanel mPanel;
        private Vector3 mTargetPosition;
        /// <summary>
        /// Elapsed seconds. The value -1 marks that the return to interactive mode has already been
        /// requested, so it is requested only once.
        /// </summary>
        private float mTime = 0.0f;
        private Milestone mMilestone;

        private const float Height = 5.0f;
        private const float Time = 8.0f;
        private const float Distance = 50.0f;
        /// <summary>
        /// The camera looks along +z tilted down; normalized, this is about (0, -0.287, 0.958).
        /// </summary>
        private static readonly Vector3 Direction = new Vector3(0.0f, -0.3f, 1.0f).normalized;

        public CameraModeMilestone(GameCamera camera, Milestone milestone)
            : base(camera)
        {
            mMilestone = milestone;
        }

        public override void init()
        {
            TransientSingleton<Selection>.CurrentInstance.clear(false);
            TransientSingleton<GameGuiManager>.CurrentInstance.setUiVisible(false);
            TransientSingleton<TimeManager>.CurrentInstance.realPause();
            AudioSetup.Instance.PausedSnapshot.TransitionTo(1.0f);

            GuiManager guiManager = Singleton<GuiManager>.Instance;
            guiManager.setLetterBox(0.15f);

            Transform cameraTransform = mCamera.getTransform();
            PhysicalEntityType relevantPhysicalEntity = mMilestone.getRelevantPhysicalEntity();

            // The framing target is chosen in this order: the first entity of the milestone's
            // relevant type, else any structure, else any resident. With none of these the camera
            // keeps its position and only turns.
            PhysicalEntity entity = null;
            if (relevantPhysicalEntity != null)
            {
                entity = TransientSingleton<EntityManager>.CurrentInstance.getFirstEntity(relevantPhysicalEntity);
            }
            if (entity == null) 
            {
                entity = TransientSingleton<EntityManager>.CurrentInstance.getFirstEntity<Structure>();
            }
            if (entity == null)
            {
                entity = TransientSingleton<EntityManager>.CurrentInstance.getFirstEntity<Resident>();
            }
            if (entity != null)
            {
                // The camera backs off 50 units along the view direction and rises 5 more, ending
                // about 19.4 units above and 47.9 units behind the entity on z.
                cameraTransform.position = entity.getPosition() - Direction * Distance;
                cameraTransform.position += Height * Constants.Vector3Up;
            }
            cameraTransform.forward = Direction;

            GuiGridLayout panel = new GuiGridLayout(1);
            panel.setInnerMargin(GuiConstants.getMargin());
            string milestoneId = mMilestone.getId();
            // The title text is looked up under the key milestone_ followed by the milestone id.
            GuiLabel milestoneLabel = new GuiLabel(StringList.get("milestone_" + milestoneId), GuiElementSize.Large);
            milestoneLabel.setTextColor(GuiSettings.Instance.TextColor);
            panel.add(milestoneLabel);
            GuiLabel congratsLabel = new GuiLabel(StringList.get("message_milestone_unlocked"), GuiElementSize.Medium);
            congratsLabel.setTextColor(GuiSettings.Instance.TextColorDark);
            panel.add(congratsLabel);
            panel.add(new GuiSpacing(0.0f));

            mPanel = guiManager.createPanel(panel, AlignmentFlags.Bottom, GuiPanelFlags.NoBackground | GuiPanelFlags.Modal);

            Singleton<MusicPlayer>.Instance.pause();
            Singleton<SfxPlayer>.Instance.play2D(AudioList<AudioListGameUi>.Instance.MilestoneSound, AudioFlags.None, 1.0f, 0.0f);
        }

        public override void update(float timeStep)
        {
            if (mTime != -1.0f)
            {
                mTime += timeStep;
                if (mTime >= Time)
                {
                    // setInteractive only queues the switch; this mode's end runs once
                    // GameCamera's one-second fade completes.
                    mCamera.setInteractive();
                    mTime = -1.0f;
                }
            }
        }

        public override void end()
        {
            TransientSingleton<TimeManager>.CurrentInstance.unpause();
            AudioSetup.Instance.DefaultSnapshot.TransitionTo(1.0f);
            TransientSingleton<GameGuiManager>.CurrentInstance.setUiVisible(true);
            GuiManager guiManager = Singleton<GuiManager>.Instance;
            guiManager.removePanel(mPanel);
            guiManager.setLetterBox(0.0f);
            Singleton<MusicPlayer>.Instance.unpause();
        }

        public override void fixedUpdate(float timeStep)
        {
        }
    }
}
