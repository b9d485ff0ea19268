/*
 * Runs the in-game HUD. It builds the bottom menus (main, build categories, build items, plants,
 * work areas, management, speed), the selection panel, the dialogs and the quick panels, and it
 * turns mouse and key input into selection, placement, context actions and speed changes. update
 * reads input every frame. fixedUpdate performs the single deferred refresh that many actions
 * request through mRefreshPending, moves a single-point placement preview under the cursor, opens
 * a pending trade panel and advances the message log. Most show methods first call hideAllPanels
 * and then build a fresh panel instead of reusing one. The UI restrictions that go into saves live
 * together in mSaveState. init must run before update or fixedUpdate, because it creates the
 * message log and the management sub-panel list that those methods use.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;
using UnityEngine.Audio;

namespace DawnOfMan
{
    /// <summary>
    /// Reached by other code through TransientSingleton&lt;GameGuiManager&gt;.CurrentInstance. The
    /// SelfSerializable methods write and read only mSaveState, so every other field here is
    /// rebuilt at runtime and is not part of a save.
    /// </summary>
    public class GameGuiManager : TransientSingleton<GameGuiManager>, SelfSerializable
    {
        /// <summary>
        /// Holds the UI state that is written to a save. serialize and deserialize pass this whole
        /// object, so a field added here joins the save format, while any field kept on the outer
        /// class does not.
        /// </summary>
        private class SaveState
        {
            /// <summary>
            /// Six quick panels laid out in two columns of three, created by the constructor. A
            /// following panel is anchored to the one before it, which is why tick and refresh walk
            /// the list in index order.
            /// </summary>
            public List<GuiQuickPanel> QuickPanels;
            /// <summary>
            /// A bitmask tested by hasAnyLockFlags. A set bit greys out or blocks the matching menu
            /// area, unless a UI marker for that area overrides it.
            /// </summary>
            public LockFlags LockFlags;
            /// <summary>
            /// Entity types that are left out of the build menu. A null array means nothing is
            /// hidden, and entries are compared against their Value by reference.
            /// </summary>
            public EntityTypeRef<EntityType>[] HiddenEntities;
            public BuildableCategory[] HiddenBuildableCategories;
            public bool HideDisabledUi;
            /// <summary>
            /// When true, buttons for locked or unavailable things are left out entirely. When
            /// false, they are shown disabled with an explanatory tooltip.
            /// </summary>
            public bool HideQuickPanels;
            /// <summary>
            /// A set bit records that an interaction has already happened. isGameInterationPending
            /// returns true only while the asked bits are still clear.
            /// </summary>
            public GameInteractionFlags InteractionFlags;
        }

        public static readonly Color PositiveColor = new Color(0.5f, 1f, 0.5f);
        public static readonly Color NegativeColor = new Color(0.75f, 0.25f, 0);

        /// <summary>
        /// Created at the field initializer so that the constructor can fill in the quick panels
        /// before any other member runs.
        /// </summary>
        private SaveState mSaveState = new SaveState();

        /// <summary>
        /// Merges refresh requests: any number of requestRefresh calls between fixed steps produce
        /// exactly one refresh on the next fixedUpdate.
        /// </summary>
        private bool mRefreshPending;
        /// <summary>
        /// Set by requestShowTradePanel and consumed on the next fixedUpdate, which opens the trade
        /// panel and then clears it. showTradePanel reads it, so it must still be set when that
        /// call is made.
        /// </summary>
        private Trader mPendingTrader;
        private GuiConfirmDialog mConfirmDialog;
        private GuiConfirmDialog mConfirmResearchDialog;
        private GuiMessageDialog mMessageDialog;
        private GuiSelectionPanel mSelectionPanel;
        private GuiLoadSavePanel mLoadSavePanel;
        private GuiKnowledgeProgressPanel mKnowledgeProgressPanel;
        private GuiHelpPanel mHelpPanel;
        private GuiMiniLimitsPanel mMiniLimitsPanel;
        private GuiPanel mGameMenu;
        /// <summary>
        /// Wraps the OK button of the two-point placement panel. The mouse handlers enable it only
        /// while the placed entity reports isValid.
        /// </summary>
        private GuiModifier mPlacementConfirmModifier;
        private GuiPanel mPlacementConfirmPanel;
        private GuiPanel mMainPanel;
        private GuiPanel mBuildClassificationsPanel;
        private GuiPanel mBuildPanel;
        private GuiPanel mPlantPanel;
        private GuiPanel mWorkAreaPanel;
        private GuiPanel mSpeedPanel;
        private GuiPanel mManagementPanel;
        /// <summary>
        /// The menu that reappears when a placement is cancelled. placeEntity clears it after a
        /// successful placement, so the next cancel falls back to the main panel.
        /// </summary>
        private GuiPanel mPlaceReturnPanel;
        private GuiTradePanel mTradePanel;
        private GuiGoalsPanel mGoalsPanel;
        /// <summary>
        /// A non-null value means the GUI is in placing mode, and isPlacing tests exactly this. The
        /// preview object is owned here and destroyed when it is replaced or cancelled.
        /// </summary>
        private PlacedEntity mPlacedEntity;
        /// <summary>
        /// Created once in init and never rebuilt afterwards. hideAllPanels only hides these
        /// panels, so their order stays stable for both the management buttons and the shortcut
        /// scan.
        /// </summary>
        private List<GuiInfoPanel> mManagementSubPanels;
        private MessageLog mMessageLog;
        /// <summary>
        /// Remembers the last category whose build panel was built, so that refresh can rebuild the
        /// same build panel.
        /// </summary>
        private BuildableCategory mBuildableCategory;
        /// <summary>
        /// The context actions computed when the selection panel was built. hideAllPanels sets it
        /// to null, and updateGameActionInputs scans it for hotkeys only while the selection panel
        /// is visible.
        /// </summary>
        private List<ContextAction> mContextActions;
        /// <summary>
        /// Accumulates the timeStep passed to update and is reset on every mouse release outside a
        /// modal panel. updateSelection compares it with DoubleClickTime.
        /// </summary>
        private float mTimeSinceLastClick;
        /// <summary>
        /// The screen position of the last left press. It is the anchor for the drag distance, the
        /// selection rectangle and the click-versus-drag test in onMouseUp.
        /// </summary>
        private Vector3 mMouseDownPos;
        /// <summary>
        /// The pointer position seen on the previous update while the button is held. It lets
        /// updateSelection report a drag only when the pointer has actually moved or the button was
        /// released.
        /// </summary>
        private Vector3 mMouseMovePos;
        private bool mMouseIsDown;
        /// <summary>
        /// Captured on press, so that a click which placed an entity, and so ended placing mode, is
        /// not also treated as a selection click on release.
        /// </summary>
        private bool mWasPlacing;
        private bool mShiftDown;
        private bool mQuitGameRequested;
        /// <summary>
        /// Records whether the management menu was open when a sub-panel was opened.
        /// onInfoPanelClosed uses it to go back to that menu instead of the main panel.
        /// </summary>
        private bool mWasManagementPanelOpen;

        /// <summary>
        /// The double-click window, in the same units as the timeStep given to update. A second
        /// release that arrives less than 0.25 after the previous one counts as a double click.
        /// </summary>
        private const float DoubleClickTime = 0.25f;
        /// <summary>
        /// A fraction of the screen height. On a 1080-pixel-high screen, the pointer must move more
        /// than 10.8 pixels from the press point before the input counts as a drag instead of a
        /// click.
        /// </summary>
        private const float DragThreshold = 0.01f;

        private const int SelectionPanelColumns = 5;
        private const int SelectionPanelRows = 5;

        /// <summary>
        /// Builds the default quick panel chain. Index 0 (General layout) and index 3 (Resources
        /// layout) have no parent and anchor to the top-right and top-left corners. Indices 1, 2
        /// and 4, 5 use the Count layout and each attach to the panel just before it. The order of
        /// the Add calls matters because later constructors read earlier list entries.
        /// </summary>
        public GameGuiManager()
        {
            mSaveState.QuickPanels = new List<GuiQuickPanel>();
            mSaveState.QuickPanels.Add(new GuiQuickPanel(AlignmentFlags.Right | AlignmentFlags.Top, null, QuickPanelLayout.General));
            mSaveState.QuickPanels.Add(new GuiQuickPanel(AlignmentFlags.Right, mSaveState.QuickPanels[0], QuickPanelLayout.Count));
            mSaveState.QuickPanels.Add(new GuiQuickPanel(AlignmentFlags.Right, mSaveState.QuickPanels[1], QuickPanelLayout.Count));
            mSaveState.QuickPanels.Add(new GuiQuickPanel(AlignmentFlags.Left | AlignmentFlags.Top, null, QuickPanelLayout.Resources));
            mSaveState.QuickPanels.Add(new GuiQuickPanel(AlignmentFlags.Left, mSaveState.QuickPanels[3], QuickPanelLayout.Count));
            mSaveState.QuickPanels.Add(new GuiQuickPanel(AlignmentFlags.Left, mSaveState.QuickPanels[4], QuickPanelLayout.Count));
        }

        /// <summary>
        /// Builds the management sub-panels in the order their buttons will appear, adding the tech
        /// and knowledge-progress panels only when knowledge is enabled and the milestones panel
        /// only when the scenario has milestones. The list must exist before showMainPanel runs,
        /// because showMainPanel calls hideAllPanels, which iterates this list.
        /// </summary>
        public void init()
        {
            mManagementSubPanels = new List<GuiInfoPanel>();
            mMessageLog = new MessageLog();
            mManagementSubPanels.Add(new GuiStatsPanel());
            mManagementSubPanels.Add(new GuiResourcesPanel());
            mManagementSubPanels.Add(new GuiLimitsPanel());
            mManagementSubPanels.Add(new GuiChartsPanel());
            mManagementSubPanels.Add(new GuiDefensePanel());

            // The knowledge check is made twice so that the tech panel sits before the
            // domestic-animals panel while the knowledge-progress panel goes last.
            if (TransientSingleton<KnowledgeManager>.CurrentInstance.isKnowledgeEnabled())
            {
                mManagementSubPanels.Add(new GuiTechPanel());
            }

            mManagementSubPanels.Add(new GuiDomesticAnimalsPanel());

            if (TransientSingleton<Scenario>.CurrentInstance.getMilestoneCount() > 0)
            {
                mManagementSubPanels.Add(new GuiMilestonesPanel());
            }

            mManagementSubPanels.Add(new GuiActivityPanel());
            mManagementSubPanels.Add(new GuiTasksPanel());

            if (TransientSingleton<KnowledgeManager>.CurrentInstance.isKnowledgeEnabled())
            {
                mManagementSubPanels.Add(new GuiKnowledgeProgressPanel());
            }

            // Shows the bottom bar first and then the quick panels. showQuickPanels does nothing
            // when the saved state hides them.
            showMainPanel();

            showQuickPanels();
        }

        /// <summary>
        /// Runs the base teardown first, then destroys and forgets the message log and destroys any
        /// placement preview that is still active.
        /// </summary>
        public override void destroy()
        {
            base.destroy();

            if (mMessageLog != null)
            {
                mMessageLog.destroy();
            }

            mMessageLog = null;

            if (mPlacedEntity != null)
            {
                mPlacedEntity.destroy();
            }
        }

        /// <summary>
        /// Shows or hides the bottom bar and the quick panels together. Showing rebuilds the main
        /// panel only if it is not already visible, and the quick panels stay hidden when
        /// HideQuickPanels is set.
        /// </summary>
        public void setUiVisible(bool visible)
        {
            if (visible)
            {
                showMainPanel();
                showQuickPanels();
            }
            else
            {
                hideAllPanels();
                hideQuickPanels();
            }
        }

        /// <summary>
        /// Calls init on every quick panel unless the saved state hides them. The panels are kept
        /// in the list in both cases, so this can be called again after hideQuickPanels.
        /// </summary>
        public void showQuickPanels()
        {
            if (!mSaveState.HideQuickPanels)
            {
                int count = mSaveState.QuickPanels.Count;
                for (int i = 0; i < count; i++)
                {
                    mSaveState.QuickPanels[i].init();
                }
            }
        }

        /// <summary>
        /// Destroys every quick panel without checking HideQuickPanels. hideUI relies on this to
        /// take them down right after setting the flag.
        /// </summary>
        public void hideQuickPanels()
        {
            int count = mSaveState.QuickPanels.Count;
            for (int i = 0; i < count; i++)
            {
                mSaveState.QuickPanels[i].destroy();
            }
        }

        /// <summary>
        /// The fixed-step part of the GUI. The pending refresh runs first, so that panels match the
        /// game state before the rest of the step. A single-point placement preview follows the
        /// terrain point under the cursor on every step, while a two-point preview moves only on
        /// mouse events.
        /// </summary>
        public void fixedUpdate(float timeStep)
        {
            if (mRefreshPending)
            {
                mRefreshPending = false;
                refresh();
            }

            Vector3 terrainPos;
            // The position is updated only when the cursor ray hits terrain. When it misses, the
            // preview keeps its last position instead of jumping to the origin.
            if (mPlacedEntity != null && !mPlacedEntity.isDoublePosition() && mousePosToTerrainPos(out terrainPos))
            {
                mPlacedEntity.updatePosition(terrainPos);
            }

            if (mPendingTrader != null)
            {
                // showTradePanel reads mPendingTrader, so the field is cleared only after the
                // panel has been initialised with it.
                showTradePanel();
                mPendingTrader = null;
            }

            mMessageLog.update(timeStep);
        }

        /// <summary>
        /// The per-frame part of the GUI. Mouse and hotkey handling runs only while the camera is
        /// interactive, and speed hotkeys only while the camera allows speed controls. The click
        /// timer keeps growing even when input is ignored.
        /// </summary>
        public void update(float timeStep)
        {
            mTimeSinceLastClick += timeStep;

            if (TransientSingleton<GameCamera>.CurrentInstance.isInteractive())
            {
                updateInput(timeStep);
            }

            if (TransientSingleton<GameCamera>.CurrentInstance.areSpeedControlsAvailable())
            {
                updateSpeedInputs();
            }

            if (mLoadSavePanel != null)
            {
                mLoadSavePanel.update(timeStep);
            }

            // Shift is sampled after updateInput has run. Click and placement handlers that run
            // during this call therefore see the value sampled on the previous call.
            mShiftDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }

        public void onGui()
        {
        }

        /// <summary>
        /// The order of input handling each frame. Selection runs first. Info-panel shortcuts and
        /// the help key are checked only when TimeManager is not real-paused, the state that
        /// showGameMenu enters. The F9 quick save and the game action keys are ignored while any
        /// modal panel is open. Escape always reaches back(), even with a modal panel open.
        /// </summary>
        private void updateInput(float timeStep)
        {
            updateSelection();

            if(!TransientSingleton<TimeManager>.CurrentInstance.isRealPaused())
            {
                updateInfoPanelActions();

                if(GameUtil.isGameActionActive(GameAction.OpenPanelHelp))
                {
                    showHelpPanel();
                }
            }

            if (!Singleton<GuiManager>.Instance.anyModalPanels())
            {
                if (Input.GetKeyDown(KeyCode.F9))
                {
                    Singleton<SavegameManager>.Instance.requestQuickSave();
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                back();
            }

            if (Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // Keypad Enter moves the camera to a random physical entity and does nothing when
                // the entity manager returns none.
                PhysicalEntity entity = TransientSingleton<EntityManager>.CurrentInstance.getRandomPhysicalEntity();
                if (entity != null)
                {
                    TransientSingleton<GameCamera>.CurrentInstance.focus(entity);
                }
            }

            if (!Singleton<GuiManager>.Instance.anyModalPanels())
            {
                updateGameActionInputs();
            }
        }

        /// <summary>
        /// Each management sub-panel may be bound to a GameAction, and GameAction.Count means it
        /// has none. An active binding toggles its panel: a visible panel is hidden directly, and a
        /// hidden panel opens only if canOpenPanel allows that action under the current locks and
        /// dialogs.
        /// </summary>
        private void updateInfoPanelActions()
        {
            int count = mManagementSubPanels.Count;
            Settings settings = Settings.Instance;
            for (int i = 0; i < count; i++)
            {
                GameAction gameAction = mManagementSubPanels[i].getGameAction();
                if (gameAction != GameAction.Count && GameUtil.isGameActionActive(gameAction))
                {
                    if (mManagementSubPanels[i].isVisible())
                    {
                        mManagementSubPanels[i].setVisible(false);
                    }
                    else if (canOpenPanel(gameAction))
                    {
                        showManagementSubPanel(mManagementSubPanels[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Mouse handling outside modal panels. While the left button is held, a drag is reported
        /// when the pointer moves or the button is released, and only if the pointer has gone more
        /// than the drag threshold from the press point. Presses over a panel are ignored. A
        /// release over a panel only ends the held state, and a release over the world dispatches a
        /// left or right click.
        /// </summary>
        private void updateSelection()
        {
            if (!Singleton<GuiManager>.Instance.anyModalPanels())
            {
				if(mMouseIsDown)
				{
	                if(Input.GetMouseButtonUp(0) || mMouseMovePos != Input.mousePosition)
	                {
						if((mMouseDownPos-Input.mousePosition).magnitude > Screen.height*DragThreshold)
						{
							onMouseDrag();
						}
					}

					mMouseMovePos = Input.mousePosition;
				}

                // Input.mousePosition counts y upward from the bottom of the screen, while the
                // panel hit test uses GUI coordinates that count y downward from the top, so y is
                // flipped here. On a 1080-pixel-high screen, a pointer at y = 100 is tested at y =
                // 980.
                bool overPanel = Singleton<GuiManager>.Instance.isInsideAnyPanels(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));

                bool mouseUp = Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1);

				if (overPanel)
				{
					if(mouseUp)
					{
						mMouseIsDown = false;
					}
				}
                else
				{
					if(Input.GetMouseButtonDown(0))
                	{
                	    onMouseDown();
                	}

                	if(mouseUp)
                	{
                	    // Example: releases at times 0.00 and 0.20 leave mTimeSinceLastClick at
                	    // 0.20, which is below 0.25, so the second release is a double click. A
                	    // release 0.30 after the previous one is a single click.
                	    bool doubleClick = false;
                	    if(mTimeSinceLastClick < DoubleClickTime)
                	    {
                	        doubleClick = true;
                	    }

                	    // Both buttons released in the same frame count as a left click only,
                	    // because the right-button branch is an else.
                	    if(Input.GetMouseButtonUp(0))
                	    {
                	        onMouseUp(doubleClick);
                	    }
                	    else if(Input.GetMouseButtonUp(1))
                	    {
                	        onRightClick(doubleClick);
                	    }
                	}
				}

                // The timer resets on any release, including one over a panel, so a click on a
                // panel followed quickly by a click on the world counts as a double click.
                if(mouseUp)
                {
                    mTimeSinceLastClick = 0;
                }
            }
            else
            {
                // A modal panel cancels any drag in progress, so no selection rectangle is drawn
                // and no drag is reported after the modal closes.
                mMouseIsDown = false;
            }
        }

        /// <summary>
        /// Hotkeys that act on the game. Context-action hotkeys apply only while the selection
        /// panel is visible and context actions are not locked. The first active one runs and the
        /// method returns, so no other hotkey below it is processed in that frame.
        /// </summary>
        private void updateGameActionInputs()
        {
            if (mSelectionPanel != null && mSelectionPanel.isVisible() && mContextActions != null && !TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.ContextActions))
            {
                int count = mContextActions.Count;
                for (int i = 0; i < count; i++)
                {
                    GameAction gameAction = mContextActions[i].getGameAction();
                    if (gameAction != GameAction.Count && GameUtil.isGameActionActive(gameAction))
                    {
                        onContextAction(mContextActions[i]);
                        return;
                    }
                }
            }

            // The placement modifier keys step the preview by minus or plus one, and only when the
            // preview reports that it can be modified. Pressing both in the same frame applies
            // both steps.
            if (mPlacedEntity != null && mPlacedEntity.isModifiable())
            {
                if (GameUtil.isGameActionActive(GameAction.PlacementModifierMinus))
                {
                    mPlacedEntity.modify(-1);
                }

                if (GameUtil.isGameActionActive(GameAction.PlacementModifierPlus))
                {
                    mPlacedEntity.modify(1);
                }
            }

            if (GameUtil.isGameActionActive(GameAction.CameraCenterTown))
            {
                centerCameraInTown();
            }

            if (GameUtil.isGameActionActive(GameAction.PrimalVision))
            {
                togglePrimalVision();
            }

            if (GameUtil.isGameActionActive(GameAction.PreviousWorkArea))
            {
                // Work-area cycling passes a direction to TaskManager: -1 for the previous work
                // area and 1 for the next.
                TransientSingleton<TaskManager>.CurrentInstance.selectWorkArea(-1);
            }

            if (GameUtil.isGameActionActive(GameAction.NextWorkArea))
            {
                TransientSingleton<TaskManager>.CurrentInstance.selectWorkArea(1);
            }
        }

        /// <summary>
        /// Speed hotkeys. Pause is honoured only when the current game mode allows pausing. The
        /// timescale checks are independent, so if several are active in one frame they all run in
        /// order: Timescale2 and Timescale8 together end at 8 after showing two toasts.
        /// </summary>
        private void updateSpeedInputs()
        {
            if (TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().isPauseAllowed()
                && GameUtil.isGameActionActive(GameAction.Pause))
            {
                togglePause();
            }
            if (GameUtil.isGameActionActive(GameAction.Timescale1))
            {
                setTimeScale(1);
            }
            if (GameUtil.isGameActionActive(GameAction.Timescale2))
            {
                setTimeScale(2);
            }
            if (GameUtil.isGameActionActive(GameAction.Timescale4))
            {
                setTimeScale(4);
            }
            if (GameUtil.isGameActionActive(GameAction.Timescale8))
            {
                setTimeScale(8);
            }
        }

        /// <summary>
        /// Draws the drag rectangle in screen pixels with immediate-mode GL. LoadPixelMatrix uses
        /// the same bottom-left origin as Input.mousePosition, so no y flip is needed here. The
        /// eight vertices form four line segments. For a press at (100,200) and a pointer at
        /// (300,50), the edges run (100,200)-(300,200), (300,200)-(300,50), (300,50)-(100,50) and
        /// (100,50)-(100,200). PushMatrix and PopMatrix restore the matrices for later rendering.
        /// </summary>
        public void drawSelectionSquare (Vector3 mouseDown, Vector3 mouseUp)
        {
            Material material = GlobalResources.getMaterial(GlobalMaterial.SelectionLine);
            GL.PushMatrix();
            material.SetPass(0);
            GL.LoadPixelMatrix();
            GL.Begin(GL.LINES);
            GL.Color(Constants.ColorGreen);

            GL.Vertex3(mouseDown.x, mouseDown.y, 0);
            GL.Vertex3(mouseUp.x, mouseDown.y, 0);
            GL.Vertex3(mouseUp.x, mouseDown.y, 0);
            GL.Vertex3(mouseUp.x, mouseUp.y, 0);
            GL.Vertex3(mouseUp.x, mouseUp.y, 0);
            GL.Vertex3(mouseDown.x, mouseUp.y, 0);
            GL.Vertex3(mouseDown.x, mouseUp.y, 0);
            GL.Vertex3(mouseDown.x, mouseDown.y, 0);

            GL.End();
            GL.PopMatrix();
        }

        /// <summary>
        /// Updates the quick panels while the camera is interactive. Each panel normally only
        /// ticks, but after any panel changes height, every later panel in the list gets a full
        /// refresh, because later panels are positioned from earlier ones. If panel 0 grows, panels
        /// 1 through 5 are all refreshed, including the second column that starts at index 3.
        /// </summary>
        public void tick()
        {
            if (TransientSingleton<GameCamera>.CurrentInstance.isInteractive())
            {
                // Evaluate quick panels
                if (!mSaveState.HideQuickPanels)
                {
                    bool refreshAll = false;
                    int size = mSaveState.QuickPanels.Count;
                    for (int i = 0; i < size; i++)
                    {
                        GuiQuickPanel quickPanel = mSaveState.QuickPanels[i];
                        if (quickPanel != null)
                        {
                            float preHeight = quickPanel.getHeight();

                            if (refreshAll)
                            {
                                quickPanel.refresh();
                            }
                            else
                            {
                                quickPanel.tick();
                            }

                            if (preHeight != quickPanel.getHeight())
                            {
                                refreshAll = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a context-action button or hotkey. The parameter arrives as object from button
        /// callbacks. The action runs only if its type is still among the selection's common
        /// actions and it reports itself doable. Types not listed in the chain are treated as tasks
        /// to create on each selected entity. Every executed action ends with a refresh request so
        /// that the selection panel is rebuilt.
        /// </summary>
        public void onContextAction(object parameter)
        {
            ContextAction contextAction = (ContextAction)parameter;
            string message = string.Empty;

            if (contextActionAvailable(contextAction) && contextAction.doable(ref message))
            {
                ContextActionType contextActionType = contextAction.getContextActionType();
                Selection selection = TransientSingleton<Selection>.CurrentInstance;
                TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

                if (contextActionType == ContextActionType.OpenClose)
                {
                    openCloseSelection();
                }
                else if (contextActionType == ContextActionType.CancelTask)
                {
                    taskManager.cancelTasks(selection);
                }
                else if (contextActionType == ContextActionType.PriorityUp)
                {
                    taskManager.setPriority(selection, true);
                }
                else if (contextActionType == ContextActionType.PriorityDown)
                {
                    taskManager.setPriority(selection, false);
                }
                else if (contextActionType == ContextActionType.CancelConstruction)
                {
                    cancelSelectedConstructions();
                }
                else if (contextActionType == ContextActionType.RemovePlant)
                {
                    removeSelectedPlants();
                }
                else if (contextActionType == ContextActionType.RemoveWorkArea)
                {
                    removeSelectedWorkAreas();
                }
                else if (contextActionType == ContextActionType.EditWorkArea)
                {
                    editWorkArea();
                }
                else if (contextActionType == ContextActionType.PreviousWorkArea)
                {
                    TransientSingleton<TaskManager>.CurrentInstance.selectWorkArea(-1);
                }
                else if (contextActionType == ContextActionType.NextWorkArea)
                {
                    TransientSingleton<TaskManager>.CurrentInstance.selectWorkArea(1);
                }
                else if (contextActionType == ContextActionType.PrepareForTransport)
                {
                    prepareSelectedTransports();
                }
                else if (contextActionType == ContextActionType.Repair)
                {
                    repairSelected();
                }
                else if (contextActionType == ContextActionType.Upgrade)
                {
                    upgradeSelected();
                }
                else if (contextActionType == ContextActionType.Recycle)
                {
                    recycleSelected(contextAction);
                }
                else if (contextActionType == ContextActionType.Empty)
                {
                    emptySelected();
                }
                else if (contextActionType == ContextActionType.Limits)
                {
                    // The limits action reads only the first selected entity and opens its mini
                    // limits panel only when that entity is a Structure.
                    if (TransientSingleton<Selection>.CurrentInstance.getCount() > 0)
                    {
                        Structure structure = TransientSingleton<Selection>.CurrentInstance.getEntity(0) as Structure;
                        if (structure != null)
                        {
                            showMiniLimitsPanel(structure.getStructureType());
                        }
                    }
                }
                else
                {
                    // this is a task
                    for (int i = 0; i < selection.getCount(); i++)
                    {
                        PhysicalEntity entity = selection.getEntity(i);
                        if(!taskManager.anyTasksTargeting(entity) && contextAction.doable(entity))
                        {
                            taskManager.createTask(entity, contextActionType);
                        }
                    }
                }

                requestRefresh();
            }
        }

        /// <summary>
        /// Recomputes the common context actions for the current selection on each call and matches
        /// by action type alone, ignoring the required tech. An empty selection yields a null list
        /// and so false.
        /// </summary>
        private bool contextActionAvailable(ContextAction contextAction)
        {
            List<ContextAction> list = calculateCommonContextActions();
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].getContextActionType() == contextAction.getContextActionType())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Switches automatic repeating of one action type on the selected entities. The tag must
        /// be a boxed ContextActionType. Enabling only touches entities that offer that action.
        /// Disabling touches every selected entity and also cancels all tasks targeting it, not
        /// only tasks of that type.
        /// </summary>
        public void onContextActionToggleRepeater(object tag, bool active)
        {
            ContextActionType action = (ContextActionType)tag;

            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
            for (int i = 0; i < selection.getCount(); i++)
            {
                PhysicalEntity entity = selection.getEntity(i);
                if(active)
                {
                    if(hasContextAction(entity, action))
                    {
                        entity.setRepeatContextAction(action, true);
                    }
                }
                else
                {
                    entity.setRepeatContextAction(action, false);
                    taskManager.cancelTasks(new TaskTarget(entity));
                }
            }

            requestRefresh();
        }

        /// <summary>
        /// A linear search of the entity's own action list by type, ignoring the required tech.
        /// </summary>
        private bool hasContextAction(PhysicalEntity entity, ContextActionType type)
        {
            List<ContextAction> actions = entity.getContextActions();
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].getContextActionType() == type)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Toggles open or closed only the selected structures flagged as gates.
        /// </summary>
        private void openCloseSelection()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            for (int i = 0; i < selection.getCount(); i++)
            {
                PhysicalEntity entity = selection.getEntity(i);
                Structure structure = entity as Structure;
                if (structure.hasAnyFlag(EntityFlags.Gate))
                {
                    structure.toggleOpen();
                }
            }
        }

        /// <summary>
        /// Turns each selected very heavy resource that has no parent into a Transport buildable at
        /// the same position and rotation. The buildable type is the resource type's upgrade, with
        /// that type's costs. The resource is stored inside the new buildable, and the selection is
        /// switched from the resource to the buildable.
        /// </summary>
        private void prepareSelectedTransports()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            for (int i = 0; i < selection.getCount(); i++)
            {
                PhysicalEntity entity = selection.getEntity(i);
                Resource resource = entity as Resource;
                if (resource.hasAnyFlag(EntityFlags.VeryHeavy) && resource.getParent() == null)
                {
                    BuildableType buildableType = resource.getResourceType().getUpgrade();
                    Buildable buildable = TransientSingleton<EntityManager>.CurrentInstance.createBuildable(typeof(Transport), buildableType, resource.getPosition(), resource.getRotation(), 0, 0, buildableType.getCosts());
                    buildable.storeItem(resource, SlotType.Count);
                    TransientSingleton<Selection>.CurrentInstance.deselect(resource);
                    TransientSingleton<Selection>.CurrentInstance.select(buildable);
                }
            }
        }

        /// <summary>
        /// Queues a repair task on each selected structure that needs repair and has no repair task
        /// targeting it yet. Other selected entities are skipped.
        /// </summary>
        private void repairSelected()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
            for (int i = 0; i < selection.getCount(); i++)
            {
                PhysicalEntity entity = selection.getEntity(i);
                Structure structure = entity as Structure;
                if (structure != null && structure.needsRepair() && !taskManager.anyTasksTargeting<TaskRepair>(new TaskTarget(structure)))
                {
                    taskManager.createEntityTask<TaskRepair>(structure);
                }
            }
        }

        /// <summary>
        /// For each selected structure that has an upgrade type, clears its repeated actions and
        /// cancels every task on it before queuing the upgrade. The upgrade task is then the only
        /// task left targeting that structure.
        /// </summary>
        private void upgradeSelected()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
            
            for (int i = 0; i < selection.getCount(); i++)
            {
                PhysicalEntity entity = selection.getEntity(i);
                Structure structure = entity as Structure;
                if (structure != null && structure.getStructureType().getUpgrade() != null)
                {
                    structure.clearRepeatContextActions();
                    taskManager.cancelTasks(new TaskTarget(structure));
                    taskManager.createEntityTask<TaskUpgrade>(structure);
                }
            }

            requestRefresh();
        }

        /// <summary>
        /// Starts recycling on each selected entity for which this action is doable. selectionCount
        /// is read once before the loop, and the list is sized to it, so the first pass sees the
        /// selection exactly as it was when the action started.
        /// </summary>
        private void recycleSelected(ContextAction contextAction)
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
            int selectionCount = selection.getCount();
            List<PhysicalEntity> entitiesToRecycle = new List<PhysicalEntity>(selectionCount);

            // avoid iterating over and modifying the selection simultaneously
            for (int i = 0; i < selectionCount; i++)
            {
                PhysicalEntity entity = selection.getEntity(i);
                if (contextAction.doable(entity))
                {
                    entitiesToRecycle.Add(entity);
                }
            }

            for (int i = 0; i < entitiesToRecycle.Count; i++)
            {
                PhysicalEntity entity = entitiesToRecycle[i];
                entity.startRecycling();
            }

            requestRefresh();
        }

        /// <summary>
        /// Calls emptySlots on every selected Structure and ignores other entity kinds.
        /// </summary>
        private void emptySelected()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

            for (int i = 0; i < selection.getCount(); i++)
            {
                PhysicalEntity entity = selection.getEntity(i);
                Structure structure = entity as Structure;
                if(structure != null)
                {
                    structure.emptySlots();
                }
            }

            requestRefresh();
        }

        /// <summary>
        /// Cancels construction for each selected Buildable. Only buildables are removed from the
        /// selection; other selected entities stay selected.
        /// </summary>
        private void cancelSelectedConstructions()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;

            List<Buildable> listBuildable = new List<Buildable>();
            for (int i = 0; i < selection.getCount(); i++)
            {
                PhysicalEntity entity = selection.getEntity(i);
                Buildable buildable = entity as Buildable;
                if (buildable != null)
                {
                    listBuildable.Add(buildable);
                }
            }

            // Deselect buildables since with cancelling the construction tasks the construction himself is destroyed too
            for (int i = 0; i < listBuildable.Count; i++)
            {
                Buildable buildable = listBuildable[i];
                selection.remove(buildable);

                TransientSingleton<TaskManager>.CurrentInstance.cancelConstruction(buildable);
            }

            requestRefresh();
        }

        /// <summary>
        /// Removes every selected plant in three passes: tag all of them, then remove and destroy
        /// each one. The whole selection is cleared afterwards, including any entities that were
        /// not plants.
        /// </summary>
        private void removeSelectedPlants()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;

            List<Plant> listPlant = new List<Plant>();
            for (int i = 0; i < selection.getCount(); i++)
            {
                PhysicalEntity entity = selection.getEntity(i);
                Plant plant = entity as Plant;
                if (plant != null)
                {
                    listPlant.Add(plant);
                }
            }

            // First mark them in EntityManager for removal and afterwards in the ChunkManager so ChunkManager destroylist includes all to remove
            for (int i = 0; i < listPlant.Count; i++)
            {
                listPlant[i].tagForRemoval();
            }

            for (int i = 0; i < listPlant.Count; i++)
            {
                listPlant[i].remove();
                entityManager.destroyPhysicalEntity(listPlant[i]);
            }

            selection.clear();
            requestRefresh();
        }

        /// <summary>
        /// Destroys the work area behind each selected work-area entity through TaskManager, then
        /// clears the whole selection.
        /// </summary>
        private void removeSelectedWorkAreas()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

            List<WorkAreaEntity> listWorkAreas = new List<WorkAreaEntity>();
            for (int i = 0; i < selection.getCount(); i++)
            {
                PhysicalEntity entity = selection.getEntity(i);
                WorkAreaEntity workAreaEntity = entity as WorkAreaEntity;
                if (workAreaEntity != null)
                {
                    listWorkAreas.Add(workAreaEntity);
                }
            }

            for (int i = 0; i < listWorkAreas.Count; i++)
            {
                taskManager.destroyWorkArea(listWorkAreas[i].getWorkArea());
            }

            selection.clear();
            requestRefresh();
        }

        /// <summary>
        /// Editing a work area means placing it again. A new placement preview is started with the
        /// same type index, radius and maximum task count as the first selected work area, and then
        /// the old work area is destroyed and the selection cleared. When the selection is not
        /// empty, a refresh is requested even if the first entity is not a work area.
        /// </summary>
        private void editWorkArea()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

            if (selection.getCount() > 0)
            {
                WorkAreaEntity workAreaEntity = selection.getEntity(0) as WorkAreaEntity;
                if (workAreaEntity != null)
                {
                    WorkArea workArea = workAreaEntity.getWorkArea();
                    startPlacingWorkArea(workArea.getWorkAreaTypeIndex(), workArea.getRadius(), workArea.getMaxTasks());
                    taskManager.destroyWorkArea(workAreaEntity.getWorkArea());
                    selection.clear();
                }

                requestRefresh();
            }
        }

        /// <summary>
        /// Idempotent. If the main panel is already visible, nothing happens, so any other panel
        /// that is open at the same time stays open.
        /// </summary>
        private void showMainPanel()
        {
            if (!isVisible(mMainPanel))
            {
                hideAllPanels();
                mMainPanel = createMainPanel();
                mMainPanel.setVisible(true);
            }
        }

        /// <summary>
        /// Takes object because it is also a button callback whose tag is the boxed
        /// BuildableCategory.
        /// </summary>
        private void showBuildPanel(object category)
        {
            hideAllPanels();
            mBuildPanel = createBuildPanel((BuildableCategory)category);
            mBuildPanel.setVisible(true);
        }

        private void showBuildClassificationsPanel()
        {
            hideAllPanels();
            mBuildClassificationsPanel = createBuildableCategoriesPanel();
            mBuildClassificationsPanel.setVisible(true);
        }

        private void showPlantPanel()
        {
            hideAllPanels();
            mPlantPanel = createPlantPanel();
            mPlantPanel.setVisible(true);
        }

        private void showWorkAreaPanel()
        {
            hideAllPanels();
            mWorkAreaPanel = createWorkAreaPanel();
            mWorkAreaPanel.setVisible(true);
        }

        /// <summary>
        /// Replaces the bottom bar with the OK and Cancel panel used by two-point placements. The
        /// OK button stays disabled until a mouse handler confirms a valid second point.
        /// </summary>
        private void showPlacementConfirmPlanel()
        {
            hideAllPanels();
            mPlacementConfirmPanel = createPlacementConfirmationPanel();
            mPlacementConfirmPanel.setVisible(true);
            mPlacementConfirmModifier.setEnabled(false);
        }

        private void showManagementPanel()
        {
            hideAllPanels();
            mManagementPanel = createManagementPanel();
            mManagementPanel.setVisible(true);
        }

        /// <summary>
        /// Opens a trade panel for mPendingTrader with the settlement's currently tradeable
        /// products. Unlike the bottom menus, it does not hide other panels first, and
        /// hideAllPanels later closes it.
        /// </summary>
        public void showTradePanel()
        {
            mTradePanel = new GuiTradePanel();
            mTradePanel.init(mPendingTrader, TransientSingleton<SettlementManager>.CurrentInstance.calculateTradeableProducts());
        }

        private void togglePrimalVision()
        {
            TransientSingleton<PrimalVisionManager>.CurrentInstance.toggle();
        }

        private void showSpeedPanel()
        {
            hideAllPanels();
            mSpeedPanel = createSpeedPanel();
            mSpeedPanel.setVisible(true);
        }

        /// <summary>
        /// The Escape fallback. Nothing happens while the camera is in a transition. An open quit
        /// confirmation is closed and the game resumed. Otherwise the game menu opens if it is
        /// closed and the game resumes if it is open.
        /// </summary>
        private void toggleGameMenu()
        {
            if (! TransientSingleton<GameCamera>.CurrentInstance.isTransitioning())
            {
                if (mConfirmDialog == null)
                {
                    if (mGameMenu == null)
                    {
                        showGameMenu();
                    }
                    else
                    {
                        resumeGame();
                    }
                }
                else
                {
                    mConfirmDialog.close();
                    resumeGame();
                }
            }
        }

        /// <summary>
        /// Opens the modal game menu, real-pauses time and moves audio to the paused mixer snapshot
        /// over one second.
        /// </summary>
        private void showGameMenu()
        {
            hideAllPanels();
            if (mConfirmDialog == null)
            {
                mGameMenu = createGameMenu();
                mConfirmDialog = null;
                TransientSingleton<TimeManager>.CurrentInstance.realPause();
                AudioSetup.Instance.PausedSnapshot.TransitionTo(1.0f);
                
            }
        }

        /// <summary>
        /// Builds the modal game menu with Resume, Save and Quit buttons stacked in one column.
        /// Because the panel is modal, selection and game hotkeys stay blocked while it is open.
        /// </summary>
        private GuiPanel createGameMenu()
        {
            GuiGridLayout buttonsGrid = new GuiGridLayout(1, GuiFlags.Background);
            buttonsGrid.add(GuiUtil.createLargeMenuButton(StringList.get("menu_resume"), resumeGame));
            buttonsGrid.add(GuiUtil.createLargeMenuButton(StringList.get("menu_save"), saveGame));
            buttonsGrid.add(GuiUtil.createLargeMenuButton(StringList.get("menu_quit"), requestQuitConfirmation));

            GuiGridLayout outerGrid = new GuiGridLayout(-1);
            outerGrid.add(buttonsGrid);

            GuiPanel guiPanel = Singleton<GuiManager>.Instance.createPanel(outerGrid, StringList.get("menu"), AlignmentFlags.None, GuiPanelFlags.Modal);
            guiPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);
            guiPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);

            return guiPanel;
        }

        /// <summary>
        /// Removes the menu before saving. Modes with a single save slot save straight away under
        /// the mode's fixed name. Other modes open a load/save panel whose select and cancel
        /// callbacks both end in resumeGame.
        /// </summary>
        private void saveGame()
        {
            Singleton<GuiManager>.Instance.removePanel(mGameMenu);
            mGameMenu = null;

            if (TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().isSingleSave())
            {
                onSaveSelected(TransientSingleton<GameModeManager>.CurrentInstance.getSingleSaveName());
            }
            else
            {
                mLoadSavePanel = new GuiLoadSavePanel(LoadSaveMode.Save, onSaveSelected, onSaveCancelled);
                mLoadSavePanel.init();
            }
        }

        private void showMiniLimitsPanel(StructureType structureType)
        {
            mMiniLimitsPanel = new GuiMiniLimitsPanel(structureType);
            mMiniLimitsPanel.setVisible(true);
        }

        public void showKnowledgeProgressPanel()
        {
            mKnowledgeProgressPanel = new GuiKnowledgeProgressPanel();
            mKnowledgeProgressPanel.setVisible(true);
        }

        /// <summary>
        /// A null tag means no save name was chosen, so nothing is saved, but the game resumes in
        /// both cases.
        /// </summary>
        private void onSaveSelected(object tag)
        {
            if (tag != null)
            {
                Singleton<SavegameManager>.Instance.requestSave(SaveType.Save, (string)tag);
            }

            resumeGame();
        }

        private void onSaveCancelled()
        {
            resumeGame();
        }

        /// <summary>
        /// Leaves the menu state: it drops the menu, dialog and load/save references, unpauses, and
        /// restores the audio snapshot that matches whether primal vision is on. The main panel
        /// comes back only when nothing is selected. With a selection, the refresh request rebuilds
        /// the selection panel instead.
        /// </summary>
        private void resumeGame()
        {
            if (mGameMenu != null)
            {
                Singleton<GuiManager>.Instance.removePanel(mGameMenu);
            }

            mGameMenu = null;
            mConfirmDialog = null;
            mLoadSavePanel = null;
            TransientSingleton<TimeManager>.CurrentInstance.unpause();
            getUnpausedAutioSnapshot().TransitionTo(1.0f);

            // Show Primal Vision even if game is not paused
            if(TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled() 
                && TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().isPauseAllowed())
            {
                TransientSingleton<TimeManager>.CurrentInstance.fakePause();
            }

            if (TransientSingleton<Selection>.CurrentInstance.getCount() == 0)
            {
                showMainPanel();
            }
            requestRefresh();
        }

        /// <summary>
        /// Picks the mixer snapshot to return to after a pause: the primal vision snapshot while
        /// primal vision is enabled, otherwise the default snapshot.
        /// </summary>
        private AudioMixerSnapshot getUnpausedAutioSnapshot()
        {
            if (TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled())
            {
                return AudioSetup.Instance.PrimalVisionSnapshot;
            }
            else
            {
                return AudioSetup.Instance.DefaultSnapshot;
            }
        }

        /// <summary>
        /// Replaces the game menu with a quit confirmation while time stays real-paused. Confirming
        /// only sets mQuitGameRequested. Ending the session is left to the code that polls
        /// isQuitGameRequested.
        /// </summary>
        private void requestQuitConfirmation()
        {
            Singleton<GuiManager>.Instance.removePanel(mGameMenu);
            mGameMenu = null;
            mConfirmDialog = new GuiConfirmDialog(StringList.get("confirm_text"), requestQuitGame, onQuitCancelled,AudioList<AudioListGlobal>.Instance.ButtonEnter);
        }

        public void requestQuitGame()
        {
            mQuitGameRequested = true;
        }

        /// <summary>
        /// Unpauses and restores audio directly instead of going through resumeGame, so the primal
        /// vision fake pause in resumeGame is not applied on this path.
        /// </summary>
        private void onQuitCancelled()
        {
            mConfirmDialog = null;
            TransientSingleton<TimeManager>.CurrentInstance.unpause();
            getUnpausedAutioSnapshot().TransitionTo(1.0f);
            showMainPanel();
        }

        /// <summary>
        /// The Escape handler, which also serves the menu button on the main panel. It undoes
        /// exactly one layer per call, checked in a fixed priority order: a placement preview
        /// first, then submenus back to their parent, then dialogs and side panels. Last, it closes
        /// every visible info panel, and only if none was open does it toggle the game menu. For
        /// example, with the build panel open, three presses go to the categories, then to the main
        /// bar, then open the game menu.
        /// </summary>
        public void back()
        {
            if (mPlacedEntity != null)
            {
                destroyPlacedEntity();
            }
            else if (isVisible(mPlantPanel))
            {
                showMainPanel();
            }
            else if (isVisible(mWorkAreaPanel))
            {
                showMainPanel();
            }
            else if (isVisible(mBuildPanel))
            {
                // The build panel returns to the category list rather than the main bar, matching
                // its back button.
                showBuildClassificationsPanel();
            }
            else if (isVisible(mBuildClassificationsPanel))
            {
                showMainPanel();
            }
            else if(isVisible(mManagementPanel))
            {
                showMainPanel();
            }
            else if (mTradePanel != null && mTradePanel.isVisible())
            {
                showMainPanel();
            }
            else if (isVisible(mConfirmResearchDialog))
            {
                mConfirmResearchDialog.close();
                mConfirmResearchDialog = null;
            }
            else if (mMiniLimitsPanel != null && mMiniLimitsPanel.isVisible())
            {
                mMiniLimitsPanel.close();
                mMiniLimitsPanel = null;
            }
            else if (isVisible(mHelpPanel))
            {
                mHelpPanel.close();
                mHelpPanel = null;
            }
            else if (isVisible(mKnowledgeProgressPanel))
            {
                mKnowledgeProgressPanel.close();
                mKnowledgeProgressPanel = null;
            }
            else if(mLoadSavePanel != null)
            {
                mLoadSavePanel.close();
            }
            else if (isVisible(mMessageDialog))
            {
                mMessageDialog.close();
                mMessageDialog = null;
            }
            else
            {
                // Every visible management sub-panel is closed in one press, not just one of them.
                bool infoPanelClosed = false;
                int count = mManagementSubPanels.Count;
                for (int i = 0; i < count; i++)
                {
                    if(mManagementSubPanels[i].isVisible())
                    {
                        mManagementSubPanels[i].close();
                        infoPanelClosed = true;
                    }
                }

                if (!infoPanelClosed)
                {
                    toggleGameMenu();
                }
            }
        }

        private string getPopulationString()
        {
            return TransientSingleton<EntityManager>.CurrentInstance.getResidentCount().ToString();
        }

        /// <summary>
        /// Builds the bottom bar. Goals are evaluated before any button is created. Each
        /// addMainMenuButton call pairs a marker type with a lock flag, where UiMarkerType.Count
        /// means no marker. The plant button depends on the cereal domestication tech instead of a
        /// lock flag. The game menu button calls back(), so it behaves exactly like pressing
        /// Escape.
        /// </summary>
        private GuiPanel createMainPanel()
        {
            TransientSingleton<GoalManager>.CurrentInstance.evaluate();

            GuiGridLayout horizontalLayout = new GuiGridLayout(-1);
            horizontalLayout.setOuterMargin(getPanelMargin());
            horizontalLayout.add(new GuiSpacing(GuiElementSize.Small));

            addMainMenuButton(horizontalLayout, Icon.Build, 
                              StringList.get("build"), UiMarkerType.Build, LockFlags.BuildMenu, null, showBuildClassificationsPanel);
            addMainMenuButton(horizontalLayout, Icon.Plant, 
                              StringList.get("plant"), UiMarkerType.Count, LockFlags.None, TransientSingleton<EntityTypeConstants>.CurrentInstance.getCerealDomesticationType(), showPlantPanel);
            addMainMenuButton(horizontalLayout, Icon.WorkArea, 
                              StringList.get("place_work_area"), UiMarkerType.WorkArea, LockFlags.WorkAreas, null, showWorkAreaPanel);
            addMainMenuButton(horizontalLayout, Icon.Manage, 
                              StringList.get("manage"), UiMarkerType.Count, LockFlags.Management, null, showManagementPanel);
            addMainMenuButton(horizontalLayout, Icon.PrimalVision, 
                              StringList.get("primal_vision") + " " + GameUtil.createShortcutText(GameAction.PrimalVision), UiMarkerType.PrimalVision, LockFlags.ContextActions, null, togglePrimalVision);
            addMainMenuButton(horizontalLayout, Icon.Speed, 
                              StringList.get("speed"), UiMarkerType.SpeedUp, LockFlags.None, null, showSpeedPanel);
            addMainMenuButton(horizontalLayout, Icon.Help, 
                              StringList.get("help") + " " + GameUtil.createShortcutText(GameAction.OpenPanelHelp), UiMarkerType.Count, LockFlags.None, null, showHelpPanel);

            horizontalLayout.add(new GuiButton(GlobalResources.getIcon(Icon.Menu), StringList.get("game_menu") + " " + Util.createShortcutText(KeyCode.Escape), GuiElementSize.Medium, back));
            horizontalLayout.add(new GuiSpacing(GuiElementSize.Small));

            GuiModifier modifier = new GuiModifier(horizontalLayout, GuiSettings.Instance.ButtonIconColor, ColorModifierType.Color);
            modifier.setColorModifierType(ColorModifierType.ContentColor);

            GuiPanel panel = Singleton<GuiManager>.Instance.createPanel(modifier, AlignmentFlags.Bottom, GuiPanelFlags.None);
            panel.setBackground(GlobalResources.getUiImage(UiImage.BoxPanelMain));
            panel.setMosaicRatio(0.45f);
            panel.setBackgroundType(BackgroundType.HorizontalMosaic);
            return panel;
        }

        /// <summary>
        /// Wraps a menu button according to a set of rules. An active marker of the given type
        /// highlights it, and a highlighted button is not disabled by its lock flag. If it is not
        /// lock-disabled, a missing required tech disables it and sets an
        /// "Action:&lt;tooltip&gt;:&lt;techId&gt;" tooltip, which getTokenLayout later parses. A
        /// disabled button is left out entirely when HideDisabledUi is set.
        /// </summary>
        private void addMainMenuButton(GuiGridLayout layout, Icon icon, string tooltip, UiMarkerType marker, LockFlags lockFlags, TechType requiredTech, VoidCallback callback)
        {
            GuiButton button = new GuiButton(GlobalResources.getIcon(icon), tooltip, GuiElementSize.Medium, callback);
            GuiElement buttonModifier = button;
            bool visible = true;

            bool showMarker = false;
            if (marker != UiMarkerType.Count)
            {
                showMarker = TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(marker);
                if(showMarker)
                {
                    buttonModifier = new GuiMarker(buttonModifier, GuiElementSize.Medium);
                }
            }

            // The !showMarker condition means a marker overrides a lock but not a missing tech: a
            // highlighted but locked-by-tech button still reaches the tech check below.
            if (lockFlags != LockFlags.None && !showMarker && hasAnyLockFlags(lockFlags))
            {
                buttonModifier = new GuiModifier(buttonModifier, false);
                visible = false;
            }
            else if (requiredTech != null && !TransientSingleton<EntityManager>.CurrentInstance.isTechUnlocked(requiredTech))
            {
                button.setTooltip("Action:" + tooltip + ":" + requiredTech.getId());
                buttonModifier = new GuiModifier(buttonModifier, false);
                visible = false;
            }

            if (visible || !mSaveState.HideDisabledUi)
            {
                layout.add(buttonModifier);
            }
        }

        /// <summary>
        /// Builds one button for each category value from 0 to 6, skipping hidden categories. A
        /// category with no buildable type whose requirements are met is shown disabled with a "no
        /// structures" tooltip, or left out when HideDisabledUi is set. A category with an active
        /// marker is highlighted and escapes BuildMenu lock disabling. The back button returns to
        /// the main bar.
        /// </summary>
        private GuiPanel createBuildableCategoriesPanel()
        {
            GuiGridLayout verticalGrid = new GuiGridLayout(-1);
            verticalGrid.setOuterMargin(getPanelMargin());
            for (int i = 0; i < 7; i++)
            {
                BuildableCategory category = (BuildableCategory)i;

                if (isVisible(category))
                {
                    if(anyUnlocked(category) || !mSaveState.HideDisabledUi)
                    {
                        string tooltip = StringList.get("buildable_category_" + Util.camelCaseToLowerCase(category.ToString()));
                        GuiButton guiButton = new GuiButton(GlobalResources.getBuildableCategoryIcon(category), tooltip, GuiElementSize.Medium, showBuildPanel, category);
                        GuiModifier modifier = new GuiModifier(guiButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);

                        if (!anyUnlocked(category))
                        {
                            modifier.setEnabled(false);
                            guiButton.setTooltip(tooltip + StringList.get("colon") + StringList.get("tooltip_no_structures"));
                        }

                        if (TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(category))
                        {
                            verticalGrid.add(new GuiMarker(modifier, GuiElementSize.Medium));
                        }
                        else
                        {
                            if (hasAnyLockFlags(LockFlags.BuildMenu))
                            {
                                modifier.setEnabled(false);
                            }

                            verticalGrid.add(modifier);
                        }
                    }
                }
            }

            verticalGrid.add(createBackButton(showMainPanel));
            return Singleton<GuiManager>.Instance.createPanel(verticalGrid, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// Scans every buildable type on each call and returns true at the first one in the
        /// category whose requirements are met. It runs up to twice per category while the panel is
        /// built.
        /// </summary>
        private bool anyUnlocked(BuildableCategory category)
        {
            List<BuildableType> types = TransientSingleton<EntityTypeManager>.CurrentInstance.findAllOfType<BuildableType>();

            for (int i = 0; i < types.Count; i++)
            {
                BuildableType type = types[i];
                if (type.getCategory() == category && TransientSingleton<EntityManager>.CurrentInstance.areRequirementsMet(types[i]))
                {
                    return true;
                }
            }

            return false;
        } 

        /// <summary>
        /// Builds a five-column grid of placeable types for one category and stores the category so
        /// that refresh can rebuild this panel. Types are skipped if hidden, if flagged
        /// Unbuildable, if in another category, or, with HideDisabledUi set, if their requirements
        /// are unmet. Unmet types stay visible but disabled with an
        /// "EntityTypeRequirements:&lt;id&gt;" tooltip. The button tag is the BuildableType that
        /// startPlacingBuildable receives.
        /// </summary>
        private GuiPanel createBuildPanel(BuildableCategory category)
        {
            mBuildableCategory = category;

            List<BuildableType> list = TransientSingleton<EntityTypeManager>.CurrentInstance.findAllOfType<BuildableType>();

            GuiGridLayout grid = new GuiGridLayout(5);
            grid.setOuterMargin(getPanelMargin());

            for (int i = 0; i < list.Count; i++)
            {
                BuildableType type = list[i];
                if(isVisible(type))
                {
                    bool requirementsMet = TransientSingleton<EntityManager>.CurrentInstance.areRequirementsMet(type);
                    if (requirementsMet || !mSaveState.HideDisabledUi)
                    {
                        if (type.getCategory() == category
                            && !type.hasAnyFlag(EntityFlags.Unbuildable))
                        {
                            GuiButton guiButton = new GuiButton(list[i].getIcon(), "EntityType:" + list[i].getId(), GuiElementSize.Medium, startPlacingBuildable, list[i]);
                            GuiModifier modifier = new GuiModifier(guiButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);

                            if (!requirementsMet)
                            {
                                modifier.setEnabled(false);
                                guiButton.setTooltip("EntityTypeRequirements:" + list[i].getId());
                            }

                            if(TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(UiMarkerType.Build, type))
                            {
                                grid.add(new GuiMarker(modifier, GuiElementSize.Medium));
                            }
                            else
                            {
                                if (hasAnyLockFlags(LockFlags.BuildMenu))
                                {
                                    modifier.setEnabled(false);
                                }

                                grid.add(modifier);
                            }
                        }
                    }
                }
            }

            grid.add(createBackButton(showBuildClassificationsPanel));
            return Singleton<GuiManager>.Instance.createPanel(grid, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// Builds the planting grid from a sorted copy of the terrain's tree prototypes, so the
        /// buttons follow TreePrototypeParameters.compare order and the terrain's own array is left
        /// unsorted. Only cultivable prototypes get a button. An empty CultivationTech string means
        /// no tech is required, so isTechUnlocked(null) treats the button as enabled.
        /// </summary>
        private GuiPanel createPlantPanel()
        {
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
            int count = terrainManager.getTreePrototypeCount();
            GuiGridLayout grid = new GuiGridLayout(5);
            grid.setOuterMargin(getPanelMargin());

            List<TreePrototypeParameters> treePrototypes = new List<TreePrototypeParameters>(terrainManager.getTreePrototypes());
            treePrototypes.Sort(TreePrototypeParameters.compare);

            for (int i = 0; i < count; i++)
            {
                TreePrototypeParameters parameters = treePrototypes[i];

                if (parameters.CultivationParameters.CanBeCultivated)
                {
                    TechType requiredTech = null;
                    string techId = parameters.CultivationParameters.CultivationTech;
                    if (techId.Length > 0)
                    {
                        requiredTech = TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>(techId);
                    }

                    bool techEnabled =  isTechUnlocked(requiredTech);
                    if (techEnabled || !mSaveState.HideDisabledUi)
                    {
                        string name = parameters.getLocalizedName();
                        GuiButton guiButton = new GuiButton(parameters.getIcon(), name, GuiElementSize.Medium, startPlacingField, parameters);
                        GuiModifier modifier = new GuiModifier(guiButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);

                        if (!techEnabled)
                        {
                            modifier.setEnabled(false);
                            guiButton.setTooltip("Action:" + name + ":" + requiredTech.getId());
                        }

                        grid.add(modifier);
                    }
                }
            }

            grid.add(createBackButton(showMainPanel));
            return Singleton<GuiManager>.Instance.createPanel(grid, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// Builds one button per work-area type in six columns, with the type's index as the boxed
        /// int tag that startPlacingWorkArea casts back. Visibility checks isTechUnlocked, while
        /// disabling checks whether the entity count for the required tech is zero. An active
        /// work-area marker highlights a button and exempts it from WorkAreas lock disabling.
        /// </summary>
        private GuiPanel createWorkAreaPanel()
        {
            GuiGridLayout grid = new GuiGridLayout(6);
            grid.setOuterMargin(getPanelMargin());
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
            int count = taskManager.getWorkAreaTypeCount();
            for (int i = 0; i < count; i++)
            {
                WorkAreaType workAreaType = taskManager.getWorkAreaType(i);
                TechType techType = workAreaType.getRequiredTech();
                if (isTechUnlocked(techType) || !mSaveState.HideDisabledUi)
                {
                    GuiButton workAreaButton = new GuiButton(workAreaType.getIcon(), workAreaType.getName(), GuiElementSize.Medium, startPlacingWorkArea, i);
                    GuiModifier modifier = new GuiModifier(workAreaButton, true, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);

                    if (techType != null && TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(techType) == 0)
                    {
                        modifier.setEnabled(false);
                        workAreaButton.setTooltip("Action:" + workAreaType.getName() + ":" + techType.getId());
                    }

                    if(TransientSingleton<MarkerManager>.CurrentInstance.anyWorkAreaMarkers(UiMarkerType.WorkArea, workAreaType))
                    {
                        grid.add(new GuiMarker(modifier, GuiElementSize.Medium));
                    }
                    else
                    {
                        if (hasAnyLockFlags(LockFlags.WorkAreas))
                        {
                            modifier.setEnabled(false);
                        }

                        grid.add(modifier);
                    }
                }
            }

            grid.add(createBackButton(showMainPanel));
            return Singleton<GuiManager>.Instance.createPanel(grid, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// A null tech means no requirement and always counts as unlocked.
        /// </summary>
        private bool isTechUnlocked(TechType techType)
        {
            return techType == null ||TransientSingleton<EntityManager>.CurrentInstance.isTechUnlocked(techType);
        }

        /// <summary>
        /// Builds the OK and Cancel pair for two-point placement and keeps the OK modifier in a
        /// field, so that onMouseUp and onMouseDrag can enable it once the placement becomes valid.
        /// OK calls placeEntity and Cancel calls destroyPlacedEntity.
        /// </summary>
        private GuiPanel createPlacementConfirmationPanel()
        {
            GuiGridLayout grid = new GuiGridLayout(-1);
            grid.setOuterMargin(getPanelMargin());

            mPlacementConfirmModifier = new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Ok), StringList.get("place_confirm"), GuiElementSize.Medium, placeEntity), GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
            mPlacementConfirmModifier.setEnabled(false);
            grid.add(mPlacementConfirmModifier);
            grid.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Cancel), StringList.get("place_cancel"), GuiElementSize.Medium, destroyPlacedEntity), GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));

            return Singleton<GuiManager>.Instance.createPanel(grid, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// One button per management sub-panel, in list order. Each title gets the shortcut text of
        /// the panel's bound action, and each button passes the panel object as the tag to
        /// showManagementSubPanel.
        /// </summary>
        private GuiPanel createManagementPanel()
        {
            GuiGridLayout grid = new GuiGridLayout(6);
            grid.setOuterMargin(getPanelMargin());

            for (int i = 0; i < mManagementSubPanels.Count; i++)
            {
                string title = mManagementSubPanels[i].getTitle() + " " + Util.createShortcutText(Settings.Instance.getBinding(mManagementSubPanels[i].getGameAction()));
                grid.add(new GuiModifier(new GuiButton(mManagementSubPanels[i].getIcon(), title, GuiElementSize.Medium, showManagementSubPanel, mManagementSubPanels[i]), GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));
            }

            grid.add(createBackButton(showMainPanel));
            return Singleton<GuiManager>.Instance.createPanel(grid, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// Builds the speed buttons. Pause appears only when the game mode allows it. The tags are
        /// boxed float literals because onTimeScale unboxes with (float). Unboxing needs the exact
        /// type, so an int or double tag would throw InvalidCastException. The fastest button is
        /// highlighted when a SpeedUp marker is active.
        /// </summary>
        private GuiPanel createSpeedPanel()
        {
            GuiGridLayout grid = new GuiGridLayout(-1);
            grid.setOuterMargin(getPanelMargin());

            Color color = GuiSettings.Instance.ButtonIconColor;
            if (TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().isPauseAllowed())
            {
                grid.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Timescale0), StringList.get("pause") + " " + GameUtil.createShortcutText(GameAction.Pause), GuiElementSize.Medium, togglePause), color, ColorModifierType.ContentColor));
            }

            grid.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Timescale1), StringList.get("timescale1") + " " + GameUtil.createShortcutText(GameAction.Timescale1), GuiElementSize.Medium, onTimeScale, 1.0f), color, ColorModifierType.ContentColor));
            grid.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Timescale2), StringList.get("timescale2") + " " + GameUtil.createShortcutText(GameAction.Timescale2), GuiElementSize.Medium, onTimeScale, 2.0f), color, ColorModifierType.ContentColor));
            grid.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Timescale4), StringList.get("timescale4") + " " + GameUtil.createShortcutText(GameAction.Timescale4), GuiElementSize.Medium, onTimeScale, 4.0f), color, ColorModifierType.ContentColor));

            GuiElement divineButton = new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Timescale8), StringList.get("timescale8") + " " + GameUtil.createShortcutText(GameAction.Timescale8), GuiElementSize.Medium, onTimeScale, 8.0f), color, ColorModifierType.ContentColor);
            if (TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(UiMarkerType.SpeedUp))
            {
                divineButton = new GuiMarker(divineButton, GuiElementSize.Medium);
            }

            grid.add(divineButton);

            grid.add(createBackButton(showMainPanel));
            return Singleton<GuiManager>.Instance.createPanel(grid, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// Back buttons play the cancel sound and show the Escape shortcut in their tooltip,
        /// because back() leads to the same destinations.
        /// </summary>
        private GuiElement createBackButton(VoidCallback callback)
        {
            GuiButton button = new GuiButton(GlobalResources.getIcon(Icon.Back), StringList.get("back") + " " + Util.createShortcutText(KeyCode.Escape), GuiElementSize.Medium, callback, 0.0f, GuiFlags.CancelSound);
            GuiModifier modifier = new GuiModifier(button);
            modifier.setColor(GuiSettings.Instance.TextColorTitles);
            modifier.setColorModifierType(ColorModifierType.ContentColor);
            return modifier;
        }

        /// <summary>
        /// Records whether the management menu was visible before hideAllPanels removes it, then
        /// shows the chosen sub-panel. onInfoPanelClosed reads that record to decide where to
        /// return.
        /// </summary>
        private void showManagementSubPanel(object panelObject)
        {
            mWasManagementPanelOpen = isVisible(mManagementPanel);

            hideAllPanels();
            GuiInfoPanel panel = (GuiInfoPanel)panelObject;
            panel.setVisible(true);
        }

        /// <summary>
        /// Takes the field by ref so that removing the panel also nulls the caller's field.
        /// isVisible then reports the panel as gone, and later show calls build a fresh one.
        /// </summary>
        private void hidePanel(ref GuiPanel panel)
        {
            if (panel != null)
            {
                Singleton<GuiManager>.Instance.removePanel(panel);
                panel = null;
            }
        }

        /// <summary>
        /// The isVisible overloads all treat a null reference as not visible, so callers can test
        /// fields that may never have been created.
        /// </summary>
        private bool isVisible(GuiPanel panel)
        {
            return panel != null && panel.isVisible();
        }

        private bool isVisible(GuiInfoPanel panel)
        {
            return panel != null && panel.isVisible();
        }

        private bool isVisible(GuiGameDialog dialog)
        {
            return dialog != null && dialog.isVisible();
        }

        /// <summary>
        /// Clears every bottom menu and side panel owned here, and drops the selection panel
        /// together with its context actions. Management sub-panels are only hidden because they
        /// live for the whole session. The game menu, message and confirm dialogs, goals panel,
        /// load/save panel and quick panels are left alone.
        /// </summary>
        private void hideAllPanels()
        {
            hidePanel(ref mBuildClassificationsPanel);
            hidePanel(ref mBuildPanel);
            hidePanel(ref mPlantPanel);
            hidePanel(ref mWorkAreaPanel);
            hidePanel(ref mPlacementConfirmPanel);
            hidePanel(ref mMainPanel);
            hidePanel(ref mManagementPanel);
            hidePanel(ref mSpeedPanel);

            if (mTradePanel != null)
            {
                mTradePanel.setVisible(false);
                mTradePanel = null;
            }

            if (mMiniLimitsPanel != null)
            {
                mMiniLimitsPanel.setVisible(false);
                mMiniLimitsPanel = null;
            }

            if (mHelpPanel != null)
            {
                mHelpPanel.setVisible(false);
                mHelpPanel = null;
            }
            
            if (mKnowledgeProgressPanel != null)
            {
                mKnowledgeProgressPanel.setVisible(false);
                mKnowledgeProgressPanel = null;
            }

            if (mSelectionPanel != null)
            {
                mContextActions = null;
                mSelectionPanel.setVisible(false, null);
                mSelectionPanel = null;
            }

            int managementSubPanelCount = mManagementSubPanels.Count;
            for (int i = 0; i < managementSubPanelCount; i++)
            {
                mManagementSubPanels[i].setVisible(false);
            }
        }

        public MessageLog getMessageLog()
        {
            return mMessageLog;
        }

        /// <summary>
        /// Tooltips that start with one of the listed prefixes are built here. Any other tooltip
        /// goes to the general GuiManager. The bare "EntityType" prefix also covers the
        /// EntityTypeRequirements, EntityTypeUnlock and EntityTypeUnlocked forms. A comma-separated
        /// tooltip such as "EntityType:a,Upgrade:a" builds the layout of the first token and
        /// appends the elements of each later token to it.
        /// </summary>
        public GuiLayout tooltipStringToLayout(string tooltip)
        {
            if
                (
                    tooltip.StartsWith("Production:") ||
                    tooltip.StartsWith("Upgrade:") ||
                    tooltip.StartsWith("EntityType") ||
                    tooltip.StartsWith("Entity:") ||
                    tooltip.StartsWith("Action:") ||
                    tooltip.StartsWith("SubCategoryAmounts:")
                )
            {
                string[] tokens = tooltip.Split(',');
                if (tokens.Length == 1)
                {
                    return getTokenLayout(tokens[0]);
                }
                else
                {
                    GuiLayout layout = getTokenLayout(tokens[0]);

                    for (int i = 1; i < tokens.Length; i++)
                    {
                        layout.addElements(getTokenLayout(tokens[i]));   
                    }

                    return layout;
                }
            }
            else
            {
                return Singleton<GuiManager>.Instance.tooltipStringToLayout(tooltip);
            }
        }

        /// <summary>
        /// Parses a single tooltip token. Accepted forms are "Action:&lt;text&gt;:&lt;techId&gt;",
        /// "SubCategoryAmounts:&lt;enum name&gt;", "Entity:&lt;int id&gt;",
        /// "Production:&lt;structure id&gt;:&lt;resource type id&gt;", and a prefix followed by a
        /// type id. The text of an Action token must contain neither ':' nor ',', because both are
        /// used as separators. Replace removes every occurrence of the prefix, not only the leading
        /// one.
        /// </summary>
        private GuiLayout getTokenLayout(string token)
        {
            if (token.StartsWith("Action:"))
            {
                string[] tokens = token.Replace("Action:", string.Empty).Split(new char[]{':'});
                string actionTooltip = tokens[0];
                string techTypeId = tokens[1];
                return getActionLayout(actionTooltip, techTypeId);
            }
            else if (token.StartsWith("SubCategoryAmounts:"))
            {
                string subCategoryName = token.Replace("SubCategoryAmounts:", string.Empty);
                // The name after the prefix must exactly match a SubCategory member, otherwise
                // Enum.Parse throws.
                return getSubCategoryAmounts((SubCategory)Enum.Parse(typeof(SubCategory), subCategoryName));
            }
            else if (token.StartsWith("Entity:"))
            {
                int entityId = int.Parse(token.Replace("Entity:", string.Empty));
                Entity entity = TransientSingleton<EntityManager>.CurrentInstance.findById(entityId);
                GuiLayout layout = entity.getTooltipLayout();
                return layout;
            }
            else if (token.StartsWith("Production:"))
            {
                string[] tokens = token.Replace("Production:", string.Empty).Split(new char[] { ':' });
                int structureId = int.Parse(tokens[0]);
                string resourceTypeId = tokens[1];
                Structure structure = (Structure)TransientSingleton<EntityManager>.CurrentInstance.findById(structureId);
                return structure.getProductionLayout(TransientSingleton<EntityTypeManager>.CurrentInstance.findById(resourceTypeId));
            }
            else
            {
                // Takes the field after the first colon, so "EntityTypeRequirements:x" yields "x".
                // A token with no colon is used whole as the id, but since it then matches none of
                // the prefixes below, it reaches the final exception after a successful lookup.
                string typeId = token.Contains(":") ? token.Split(new char[] { ':' })[1] : token;

                EntityType entityType = TransientSingleton<EntityTypeManager>.CurrentInstance.findById(typeId);

                if (entityType == null)
                {
                    throw new Exception("Could not find entity type ID in tooltip: " + typeId);
                }

                if (token.StartsWith("EntityTypeRequirements:"))
                {
                    return entityType.getTooltipRequirementsLayout();
                }
                else if (token.StartsWith("EntityTypeUnlock:"))
                {
                    return entityType.getUnlockLayout();
                }
                else if (token.StartsWith("EntityTypeUnlocked:"))
                {
                    return entityType.getUnlockedLayout();
                }
                else if (token.StartsWith("EntityType:"))
                {
                    return entityType.getTooltipLayout();
                }
                else if (token.StartsWith("Upgrade:"))
                {
                    return entityType.getUpgradeLayout();
                }
                else
                {
                    throw new Exception("Broken toke in tooltip: " + token);
                }
            }
        }

        /// <summary>
        /// Tooltip for an action blocked by a missing tech. It shows the action text, then a
        /// "requires:" label, then a row with the tech's icon and name. The tech id must resolve to
        /// a TechType, because its icon and name are read without a null check.
        /// </summary>
        private GuiLayout getActionLayout(string actionTooltip, string techTypeId)
        {
            TechType techType = TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>(techTypeId);
            GuiGridLayout verticalLayout = new GuiGridLayout(1);
            verticalLayout.setOuterMargin(GuiConstants.getMargin());
            Color textColor = GuiSettings.Instance.TextColor;

            GuiLabel actionLabel = new GuiLabel(actionTooltip, GuiElementSize.Small, GuiFlags.AutoSize, float.MaxValue);
            actionLabel.setTextColor(textColor);

            GuiLabel requiresLabel = new GuiLabel(StringList.get("requires") + StringList.get("colon"), GuiElementSize.Small, GuiFlags.AutoSize, float.MaxValue);
            requiresLabel.setTextColor(textColor);

            GuiImage techImage = new GuiImage(techType.getIcon(), GuiElementSize.VerySmall);
            GuiLabel techLabel = new GuiLabel(techType.getName(), GuiElementSize.Small, GuiFlags.AutoSize, float.MaxValue);
            techLabel.setTextColor(GuiSettings.Instance.TextColorDark);

            GuiGridLayout horizontalLayout = new GuiGridLayout(-1);
            horizontalLayout.setMargin(0);
            horizontalLayout.add(new GuiModifier(techImage, GuiSettings.Instance.IconColor, ColorModifierType.Color));
            horizontalLayout.add(techLabel);

            verticalLayout.add(actionLabel);
            verticalLayout.add(requiresLabel);
            verticalLayout.add(horizontalLayout);
            return verticalLayout;
        }

        /// <summary>
        /// Lists every resource type in the subcategory under a header, each as "&lt;name&gt;
        /// x&lt;count&gt;" using the current entity count. Types with a count of zero stay in the
        /// list but are wrapped in a disabled modifier, so "&lt;name&gt; x0" is shown greyed rather
        /// than left out.
        /// </summary>
        private GuiLayout getSubCategoryAmounts(SubCategory subCategory)
        {
            GuiGridLayout layout = new GuiGridLayout(1);

            GuiModifier header = new GuiModifier(new GuiLabel(GlobalResources.getCategoryIcon(subCategory), ResourceType.getSubCategoryName(subCategory), GuiElementSize.Medium, GuiFlags.AutoSize), GuiSettings.Instance.IconColor, ColorModifierType.Color);
            layout.add(header);

            layout.setOuterMargin(GuiConstants.getMargin());
            List<ResourceType> list = TransientSingleton<EntityTypeManager>.CurrentInstance.findSubCategoryResources(subCategory);
            for (int i = 0; i < list.Count; i++)
            {
                ResourceType type = list[i];
                int count = TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(type);
                GuiLabel entry = new GuiLabel(type.getIcon(), type.getName() + " x" + count, GuiElementSize.Small, GuiFlags.AutoSize);
                entry.setTextColor(GuiSettings.Instance.TextColorDark);
                if (count > 0)
                {
                    layout.add(entry);
                }
                else
                {
                    layout.add(new GuiModifier(entry, false));
                }
            }

            return layout;
        }

        /// <summary>
        /// Called when the selection becomes empty. From the build item panel it steps back to the
        /// categories. From any other submenu it returns to the main bar. With no submenu open it
        /// does nothing.
        /// </summary>
        public void onNoSelection()
        {
            if (isVisible(mBuildPanel))
            {
                hideAllPanels();
                showBuildClassificationsPanel();
            }
            else if (isVisible(mBuildClassificationsPanel)
                || isVisible(mPlantPanel)
                || isVisible(mWorkAreaPanel)
                || isVisible(mManagementPanel)
                || isVisible(mSpeedPanel))
            {
                hideAllPanels();
                showMainPanel();
            }
        }

        /// <summary>
        /// Only sets the flag. The work happens in the next fixedUpdate, so several requests in one
        /// step cost a single refresh.
        /// </summary>
        public void requestRefresh()
        {
            mRefreshPending = true;
        }

        /// <summary>
        /// Requests a refresh only when the given entity is currently selected, so changes to
        /// unselected entities do not rebuild the selection panel.
        /// </summary>
        public void requestRefresh(PhysicalEntity entity)
        {
            if (entity != null && TransientSingleton<Selection>.CurrentInstance.isSelected(entity))
            {
                mRefreshPending = true;
            }
        }

        /// <summary>
        /// The terrain counterpart: it asks for a refresh only if the given terrain reference is
        /// part of the current selection.
        /// </summary>
        public void requestRefresh(TerrainRef terrainRef)
        {
            if(terrainRef != null && TransientSingleton<Selection>.CurrentInstance.isSelected(terrainRef))
            {
                mRefreshPending = true;
            }
        }

        /// <summary>
        /// Rebuilds whatever is on screen. Quick panels always refresh unless hidden. While a modal
        /// panel is open, only the visible info panels refresh and the bottom bar is left alone.
        /// Otherwise a non-empty selection replaces the bottom bar with a new selection panel
        /// holding the common context actions, and with no selection the first visible menu in the
        /// listed order is rebuilt from scratch.
        /// </summary>
        private void refresh()
        {
            if (!mSaveState.HideQuickPanels)
            {
                int size = mSaveState.QuickPanels.Count;
                for (int i = 0; i < size; i++)
                {
                    mSaveState.QuickPanels[i].refresh();
                }
            }

            if (Singleton<GuiManager>.Instance.anyModalPanels())
            {
                int count = mManagementSubPanels.Count;
                for (int i = 0; i < count; i++)
                {
                    if (mManagementSubPanels[i].isVisible())
                    {
                        mManagementSubPanels[i].refresh();
                    }
                }
            }
            else
            {
                Selection selection = TransientSingleton<Selection>.CurrentInstance;
                int selectionCount = selection.getCount();
                if (selectionCount > 0)
                {
                    hideAllPanels();
                    mContextActions = calculateCommonContextActions();
                    mSelectionPanel = new GuiSelectionPanel();
                    mSelectionPanel.setVisible(true, mContextActions);
                }
                else if (isVisible(mBuildClassificationsPanel))
                {
                    hideAllPanels();
                    showBuildClassificationsPanel();
                }
                else if (isVisible(mBuildPanel))
                {
                    hideAllPanels();
                    showBuildPanel(mBuildableCategory);
                }
                else if (isVisible(mPlantPanel))
                {
                    hideAllPanels();
                    showPlantPanel();
                }
                else if (isVisible(mWorkAreaPanel))
                {
                    hideAllPanels();
                    showWorkAreaPanel();
                }
                else if (isVisible(mMainPanel))
                {
                    hideAllPanels();
                    showMainPanel();
                }
                else if (isVisible(mSpeedPanel))
                {
                    hideAllPanels();
                    showSpeedPanel();
                }
                else if (mSelectionPanel != null && mSelectionPanel.isVisible() && selectionCount == 0)
                {
                    hideAllPanels();
                    showMainPanel();
                }
            }
        }

        /// <summary>
        /// Chooses the preview class by flag: walls and bridges get their own placement types,
        /// which need the type to be a StructureType, and everything else uses the generic
        /// buildable preview. Cancelling returns to the build panel.
        /// </summary>
        public void startPlacingBuildable(object parameter)
        {
            BuildableType type = (BuildableType)parameter;
            if (type.hasAnyFlag(EntityFlags.Wall))
            {
                startPlacingEntity(new PlacedWall((StructureType)type), mBuildPanel);
            }
            else if (type.hasAnyFlag(EntityFlags.Bridge))
            {
                startPlacingEntity(new PlacedBridge((StructureType)type), mBuildPanel);
            }
            else
            {
                startPlacingEntity(new PlacedBuildable(type), mBuildPanel);
            }
        }

        public void startPlacingField(object parameter)
        {
            startPlacingEntity(new PlacedField((TreePrototypeParameters)parameter), mPlantPanel);
        }

        /// <summary>
        /// The work-area type arrives as a boxed int index. This overload also carries the radius
        /// and maximum task count, as used by editWorkArea, while the overload below uses the
        /// preview's defaults.
        /// </summary>
        public void startPlacingWorkArea(object parameter, float radius, int maxTasks)
        {
            startPlacingEntity(new PlacedWorkArea((int)parameter, radius, maxTasks), mWorkAreaPanel);
        }

        public void startPlacingWorkArea(object parameter)
        {
            startPlacingEntity(new PlacedWorkArea((int)parameter), mWorkAreaPanel);
        }

        /// <summary>
        /// Enters placing mode. The return panel is stored before hideAllPanels runs, and the
        /// stored reference still holds the panel object even though the field passed in is then
        /// nulled. Any earlier preview is destroyed first. Two-point previews get the OK and Cancel
        /// panel, and the preview's hint becomes the info text.
        /// </summary>
        public void startPlacingEntity(PlacedEntity placedEntity, GuiPanel previousPanel)
        {
            mPlaceReturnPanel = previousPanel;

            hideAllPanels();

            if (mPlacedEntity != null)
            {
                mPlacedEntity.destroy();
            }

            if (placedEntity.isDoublePosition())
            {
                showPlacementConfirmPlanel();
            }

            mPlacedEntity = placedEntity;
            Singleton<GuiManager>.Instance.setInfoText(placedEntity.getHint());
        }

        /// <summary>
        /// Leaves placing mode and needs mPlacedEntity to be non-null, which is the case for every
        /// caller in this class. It reopens the stored return panel when there is one, otherwise
        /// shows the main bar, clears the info text and destroys the preview.
        /// </summary>
        public void destroyPlacedEntity()
        {
            if(mPlaceReturnPanel != null)
            {
                hideAllPanels();
                mPlaceReturnPanel.setVisible(true);
                mPlaceReturnPanel = null;
            }
            else
            {
                showMainPanel();
            }

            Singleton<GuiManager>.Instance.setInfoText(null);

            mPlacedEntity.destroy();
            mPlacedEntity = null;

            showMainPanel();
        }

        /// <summary>
        /// Commits the preview and needs mPlacedEntity to be non-null. Success plays the preview's
        /// sound and forgets the return panel. Failure plays the fail sound and shows the message
        /// set by place, or a default invalid-location message. With Shift held, a single-point
        /// preview stays active with its variant reset, ready for the next click, while two-point
        /// previews always end here.
        /// </summary>
        public void placeEntity()
        {
            string message = null;
            if (mPlacedEntity.isValid() && mPlacedEntity.place(ref message))
            {
                Singleton<SfxPlayer>.Instance.play2D(mPlacedEntity.getPlaceSound(), AudioFlags.None);
                mPlaceReturnPanel = null;
            }
            else
            {
                Singleton<SfxPlayer>.Instance.play2D(AudioList<AudioListGameUi>.Instance.StructurePlacedFail);

                if (message == null)
                {
                    message = StringList.get("toast_invalid_entity_location");
                }

                Singleton<GuiManager>.Instance.showToast(message);
            }

            if (mShiftDown)
            {
                mPlacedEntity.resetVariant();
            }

            if (!mShiftDown || mPlacedEntity.isDoublePosition())
            {
                destroyPlacedEntity();
            }
        }

        /// <summary>
        /// Records the press for drag and click detection and remembers whether placing mode was
        /// active. A single-point preview is placed on the press itself. A two-point preview takes
        /// its first point from the terrain under the cursor.
        /// </summary>
        public void onMouseDown()
        {
            mMouseDownPos = Input.mousePosition;
			mMouseMovePos = mMouseDownPos;
            mMouseIsDown = true;
            mWasPlacing = isPlacing();
            if (mPlacedEntity != null)
            {
                if (mPlacedEntity.isDoublePosition())
                {
                    Vector3 terrainPosition;
                    if (mousePosToTerrainPos(out terrainPosition))
                    {
                        mPlacedEntity.updatePosition(terrainPosition);
                    }
                }
                else
                {
                    placeEntity();
                }
            }
        }

        /// <summary>
        /// Ends the held state. A selection click happens only when placing was not active at press
        /// or release, the pointer moved less than the drag threshold, and the release was not over
        /// a panel. For a two-point preview, the release sets the second point and enables OK only
        /// if the result is valid.
        /// </summary>
        public void onMouseUp(bool doubleLick)
        {
            mMouseIsDown = false;
            
            if (!isPlacing () && !mWasPlacing)
            {
                if((mMouseDownPos-Input.mousePosition).magnitude < Screen.height*DragThreshold)
                {
                    if(! Singleton<GuiManager>.Instance.isInsideAnyPanels(new Vector2(Input.mousePosition.x, Screen.height-Input.mousePosition.y)))
                    {
                        if (doubleLick)
                        {
                            TransientSingleton<Selection>.CurrentInstance.onSelectionDoubleClick(mShiftDown);
                        }
                        else
                        {
                            TransientSingleton<Selection>.CurrentInstance.onSelectionClick(mShiftDown);
                        }
                    }
                }
            }

            if (mPlacedEntity != null && mPlacedEntity.isDoublePosition())
            {
                Vector3 terrainPosition;
                if (mousePosToTerrainPos(out terrainPosition))
                {
                    mPlacedEntity.updateSecondaryPosition(terrainPosition);
                }
                mPlacementConfirmModifier.setEnabled(mPlacedEntity.isValid());
            }
        }

        /// <summary>
        /// Outside placing mode, it passes the rectangle from the press point to the current
        /// pointer to the selection. A two-point preview instead stretches its second point to the
        /// terrain under the pointer and updates the OK button's enabled state.
        /// </summary>
        public void onMouseDrag()
        {
            if (!isPlacing())
            {
                TransientSingleton<Selection>.CurrentInstance.onSelectionDrag(mMouseDownPos, Input.mousePosition);
            }
            if (mPlacedEntity != null && mPlacedEntity.isDoublePosition())
            {
                Vector3 terrainPosition;
                if (mousePosToTerrainPos(out terrainPosition))
                {
                    mPlacedEntity.updateSecondaryPosition(terrainPosition);
                }
                mPlacementConfirmModifier.setEnabled(mPlacedEntity.isValid());
            }
        }

        /// <summary>
        /// A right click sends a command to the selection when not placing, and cancels an active
        /// placement. The extra showMainPanel is harmless because that call does nothing when the
        /// main bar is already visible.
        /// </summary>
        public void onRightClick(bool doubleClick)
        {
            if (TransientSingleton<Selection>.CurrentInstance.getCount() > 0 && !isPlacing())
            {
                TransientSingleton<Selection>.CurrentInstance.onCommand(doubleClick);
            }

            if (mPlacedEntity != null)
            {
                destroyPlacedEntity();
                showMainPanel ();
            }
        }

        /// <summary>
        /// Draws the selection rectangle from the press point to the pointer for as long as the
        /// left button is held outside placing mode, starting with a zero-size rectangle at the
        /// press.
        /// </summary>
        public void onPostRender()
        {
            if (!isPlacing() && mMouseIsDown)
            {
                drawSelectionSquare(mMouseDownPos, Input.mousePosition);
            }
        }

        /// <summary>
        /// Casts a ray from the game camera through the cursor against the terrain layer only, up
        /// to 200 units. On a miss, it writes Vector3.zero and returns false, and every caller here
        /// checks the result before using the position.
        /// </summary>
        private bool mousePosToTerrainPos(out Vector3 outPos)
        {
            Ray ray = TransientSingleton<GameCamera>.CurrentInstance.getCameraComponent().ScreenPointToRay(Input.mousePosition);
            RaycastHit raycastHit;
            if (Physics.Raycast(ray, out raycastHit, 200f, TerrainConstants.TerrainLayerMask))
            {
                outPos = raycastHit.point;
                return true;
            }
            else
            {
                outPos = Vector3.zero;
                return false;
            }
        }

        public bool isPlacing()
        {
            return mPlacedEntity != null;
        }

        /// <summary>
        /// The tag must be a boxed float, as created in createSpeedPanel.
        /// </summary>
        public void onTimeScale(object speed)
        {
            setTimeScale((float)speed);
        }

        /// <summary>
        /// Does nothing while primal vision is transitioning and turns primal vision off first if
        /// it is on. A time scale of exactly 0 counts as paused and is resumed, with a toast
        /// showing the scale TimeManager then reports. Any other scale is fake-paused, not
        /// real-paused, so the input gated on isRealPaused keeps working.
        /// </summary>
        public void togglePause()
        {
            PrimalVisionManager primalVisionManager = TransientSingleton<PrimalVisionManager>.CurrentInstance;
            if (!primalVisionManager.isTransitioning())
            {
                if (primalVisionManager.isEnabled())
                {
                    primalVisionManager.toggle();
                }

                TimeManager currentInstance = TransientSingleton<TimeManager>.CurrentInstance;
                if (currentInstance.getTimeScale() == 0.0f)
                {
                    currentInstance.unpause();
                    Singleton<GuiManager>.Instance.showToast(StringList.get("speed") + " x" + TransientSingleton<TimeManager>.CurrentInstance.getTimeScale());
                }
                else
                {
                    currentInstance.fakePause();
                    Singleton<GuiManager>.Instance.showToast(StringList.get("pause"));
                }
            }
        }

        /// <summary>
        /// Like togglePause, it is blocked during a primal vision transition and turns primal
        /// vision off first. The toast reads the scale back from TimeManager, so it shows the value
        /// actually applied. The refresh request rebuilds the visible menu.
        /// </summary>
        public void setTimeScale(float timeScale)
        {
            PrimalVisionManager primalVisionManager = TransientSingleton<PrimalVisionManager>.CurrentInstance;
            if (!primalVisionManager.isTransitioning())
            {
                if (primalVisionManager.isEnabled())
                {
                    primalVisionManager.toggle();
                }

                TransientSingleton<TimeManager>.CurrentInstance.setTimeScale(timeScale);
                Singleton<GuiManager>.Instance.showToast(StringList.get("speed") + " x" + TransientSingleton<TimeManager>.CurrentInstance.getTimeScale());
                requestRefresh();
            }
        }

        /// <summary>
        /// Focuses the camera on the Restplace-flagged structure nearest the camera. If there is
        /// none, it falls back to the nearest active animal of the settlement's controllable type,
        /// and does nothing if that is also absent.
        /// </summary>
        public void centerCameraInTown()
        {
            // Try to find town center
            Structure townCenter = TransientSingleton<EntityManager>.CurrentInstance.findNearestStructure(TransientSingleton<GameCamera>.CurrentInstance.getPosition(), EntityFlags.Restplace);
            if (townCenter != null)
            {
                TransientSingleton<GameCamera>.CurrentInstance.focus(townCenter);
            }
            else
            {
                // If that fails, try to find the active human (only relevant for certain settlement types)
                AnimalType controllableAnimal = TransientSingleton<SettlementManager>.CurrentInstance.getControllableAnimal();
                if (controllableAnimal != null)
                {
                    Animal animal = TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<Animal>(TransientSingleton<GameCamera>.CurrentInstance.getPosition(), controllableAnimal);
                    if (animal != null)
                    {
                        TransientSingleton<GameCamera>.CurrentInstance.focus(animal);
                    }
                }
            }
        }
        
        /// <summary>
        /// Only mSaveState is written, so panels, dialogs and the placement preview are not saved.
        /// </summary>
        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        /// <summary>
        /// Reads back into the existing mSaveState object. Panels built before this call are not
        /// rebuilt here.
        /// </summary>
        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        /// <summary>
        /// Opens a management sub-panel by its bound action and returns it. It returns null when
        /// canOpenPanel blocks the action or when no sub-panel has that binding, for example the
        /// tech panel when knowledge is disabled.
        /// </summary>
        public GuiInfoPanel openPanel(GameAction gameAction)
        {
            if (canOpenPanel(gameAction))
            {
                mWasManagementPanelOpen = isVisible(mManagementPanel);

                for (int i = 0; i < mManagementSubPanels.Count; i++)
                {
                    if(mManagementSubPanels[i].getGameAction() == gameAction)
                    {
                        showManagementSubPanel(mManagementSubPanels[i]);
                        return mManagementSubPanels[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// An open research confirmation blocks every panel. Under the Management lock, only the
        /// tech panel (and only while a research marker is active) and the help panel may open.
        /// Without that lock, everything may open.
        /// </summary>
        private bool canOpenPanel(GameAction gameAction)
        {
            if (isVisible(mConfirmResearchDialog))
            {
                return false;
            }

            if (hasAnyLockFlags(LockFlags.Management))
            {
                if (gameAction == GameAction.OpenPanelTechs)
                {
                    return TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(UiMarkerType.Research);
                }
                else if (gameAction == GameAction.OpenPanelHelp)
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        public void showHelpPanel()
        {
            showHelpPanel(null);
        }

        /// <summary>
        /// Toggles the help panel. A second call closes it and ignores topicId, while opening first
        /// hides every other panel and then selects the topic if one is given.
        /// </summary>
        public void showHelpPanel(string topicId)
        {
            if (isVisible(mHelpPanel))
            {
                mHelpPanel.setVisible(false);
                mHelpPanel = null;
            }
            else
            {
                hideAllPanels();
                mHelpPanel = new GuiHelpPanel();
                mHelpPanel.setVisible(true);

                if (topicId != null)
                {
                    mHelpPanel.setTopic(topicId);
                }
            }
        }

        /// <summary>
        /// Three quarters of the standard margin, so a margin of 8 gives 6 around the bottom menus.
        /// </summary>
        public float getPanelMargin()
        {
            return GuiConstants.getMargin() * 0.75f;
        }

        /// <summary>
        /// Defers opening to the next fixedUpdate. A second request before then replaces the first
        /// trader.
        /// </summary>
        public void requestShowTradePanel(Trader trader)
        {
            mPendingTrader = trader;
        }

        /// <summary>
        /// Computes the actions offered for the selection. An empty selection gives null. A single
        /// entity gives its own list, or null if it is destroyed. When isUniform reports true, the
        /// lists of all live entities are merged by union; otherwise only actions common to all of
        /// them are kept. The returned list can be an entity's own list object, so callers must not
        /// modify it.
        /// </summary>
        private List<ContextAction> calculateCommonContextActions()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            if (selection.getCount() == 0)
            {
                return null;
            }

            if (selection.getCount() == 1)
            {
                Entity entity = selection.getEntity(0);

                if (entity.isDestroyed())
                {
                    return null;
                }

                return entity.getContextActions();
            }

            List<ContextAction> list = null;
            if (selection.isUniform())
            {
                for (int i = 0; i < selection.getCount(); i++)
                {
                    Entity entity = selection.getEntity(i);

                    if (!entity.isDestroyed())
                    {
                        if (list == null)
                        {
                            list = entity.getContextActions();
                        }
                        else
                        {
                            list = listUnion(list, entity.getContextActions());
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < selection.getCount(); i++)
                {
                    Entity entity = selection.getEntity(i);

                    if (!entity.isDestroyed())
                    {
                        if (list == null)
                        {
                            list = entity.getContextActions();
                        }
                        else
                        {
                            list = listIntersection(list, entity.getContextActions());
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Merges two lists into a new one, keyed on action type plus required tech, with A's
        /// entries first and then B's new ones. On a duplicate key, a doable action replaces a
        /// non-doable one in place. For example, A's non-doable Repair and B's doable Repair yield
        /// a single doable Repair at A's position.
        /// </summary>
        private List<ContextAction> listUnion(List<ContextAction> listA, List<ContextAction> listB)
        {
            List<ContextAction> unionList = new List<ContextAction>();
            if (listA != null)
            {
                for (int i = 0; i < listA.Count; i++)
                {
                    ContextAction actionA = listA[i];
                    int index = actionIndex(unionList, actionA.getContextActionType(), actionA.getRequiredTech());
                    if (index == -1)
                    {
                        unionList.Add(actionA);
                    }
                    else if (actionA.doable() && !unionList[index].doable())
                    {
                        // Take the doable action
                        unionList[index] = actionA;
                    }
                }
            }

            if (listB != null)
            {
                for (int i = 0; i < listB.Count; i++)
                {
                    ContextAction actionB = listB[i];
                    int index = actionIndex(unionList, actionB.getContextActionType(), actionB.getRequiredTech());
                    if (index == -1)
                    {
                        unionList.Add(actionB);
                    }
                    else if (actionB.doable() && !unionList[index].doable())
                    {
                        // Take the doable action
                        unionList[index] = actionB;
                    }
                }
            }

            return unionList;
        }

        /// <summary>
        /// Keeps, in A's order, each action of A whose type and tech key also appears in B. A's
        /// action is used if doable, otherwise B's, even if B's is not doable either. A null input
        /// gives null, and since every later intersection with null is also null, the whole result
        /// becomes null.
        /// </summary>
        private List<ContextAction> listIntersection(List<ContextAction> listA, List<ContextAction> listB)
        {
            if (listA != null && listB != null)
            {
                List<ContextAction> intersectionList = new List<ContextAction>(listA.Count);
                for (int i = 0; i < listA.Count; i++)
                {
                    ContextAction actionA = listA[i];
                    int index = actionIndex(listB, actionA.getContextActionType(), actionA.getRequiredTech());
                    if (index != -1)
                    {
                        // Take the doable action or listA one because they have the same action type
                        if (actionA.doable())
                        {
                            intersectionList.Add(actionA);
                        }
                        else
                        {
                            intersectionList.Add(listB[index]);
                        }
                    }
                }

                return intersectionList;
            }

            return null;
        }

        /// <summary>
        /// The tech is compared by reference, so two actions match only if they point to the same
        /// TechType object. It returns -1 when the key is absent or the list is null.
        /// </summary>
        private int actionIndex(List<ContextAction> actions, ContextActionType type, TechType techType)
        {
            if (actions != null)
            {
                for (int i = 0; i < actions.Count; i++)
                {
                    if (actions[i].getContextActionType() == type && actions[i].getRequiredTech() == techType)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Chooses where the GUI goes after an info panel closes: the selection panel through a
        /// refresh if anything is selected, the management menu if it was open before, and
        /// otherwise the main bar.
        /// </summary>
        public void onInfoPanelClosed()
        {
            if (TransientSingleton<Selection>.CurrentInstance.getCount() > 0)
            {
                requestRefresh();
            }
            else if (mWasManagementPanelOpen)
            {
                showManagementPanel();
            }
            else
            {
                showMainPanel();
            }
        }

        /// <summary>
        /// Closes any visible message dialog before creating the new one, so at most one stays
        /// open.
        /// </summary>
        public void showMessageDialog(string title, string text)
        {
            if (mMessageDialog != null && mMessageDialog.isVisible())
            {
                mMessageDialog.close();
            }

            mMessageDialog = new GuiMessageDialog(title, text, AudioList<AudioListGlobal>.Instance.ButtonEnter);
        }

        public void showGameOverDialog()
        {
            GuiGameOverDialog gameOverDialog = new GuiGameOverDialog(AudioList<AudioListGlobal>.Instance.ButtonEnter);
        }

        /// <summary>
        /// Any existing goals panel is destroyed before the new one is created.
        /// </summary>
        public void showGoalsPanel(List<GoalData> goals, string hintId)
        {
            hideGoalsPanel();
            mGoalsPanel = new GuiGoalsPanel(goals, hintId);
        }
        
        public void hideGoalsPanel()
        {
            if (mGoalsPanel != null)
            {
                mGoalsPanel.destroy();
                mGoalsPanel = null;
            }
        }

        /// <summary>
        /// Polled by the code that ends the session. This class only ever sets the flag to true.
        /// </summary>
        public bool isQuitGameRequested()
        {
            return mQuitGameRequested;
        }

        /// <summary>
        /// Replaces the whole mask instead of merging it. Buttons already built keep their state
        /// until their panel is rebuilt.
        /// </summary>
        public void setUiLockFlags(LockFlags lockFlags)
        {
            mSaveState.LockFlags = lockFlags;
        }

        /// <summary>
        /// True if any asked bit is set. With BuildMenu and WorkAreas stored, asking for WorkAreas
        /// gives true, and asking for LockFlags.None always gives false.
        /// </summary>
        public bool hasAnyLockFlags(LockFlags lockFlags)
        {
            return (mSaveState.LockFlags & lockFlags) != LockFlags.None;
        }

        /// <summary>
        /// Replaces the hidden lists and flags, where null arrays hide nothing. Quick panels are
        /// torn down immediately when hidden, but passing false does not show them again; that
        /// needs showQuickPanels. Menus pick up the new settings the next time they are built.
        /// </summary>
        public void hideUI(EntityTypeRef<EntityType>[] entityTypes, BuildableCategory[] buildableCategories, bool hideDisabledUi, bool hideQuickPanels)
        {
            mSaveState.HiddenEntities = entityTypes;
            mSaveState.HiddenBuildableCategories = buildableCategories;
            mSaveState.HideDisabledUi = hideDisabledUi;
            mSaveState.HideQuickPanels = hideQuickPanels;

            if (hideQuickPanels)
            {
                this.hideQuickPanels();
            }
        }

        /// <summary>
        /// Hidden entries are matched by reference against their Value. A null list means every
        /// type is visible.
        /// </summary>
        public bool isVisible(EntityType entityType)
        {
            if (mSaveState.HiddenEntities != null)
            {
                for (int i = 0; i < mSaveState.HiddenEntities.Length; i++)
                {
                    if (mSaveState.HiddenEntities[i].Value == entityType)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool isVisible(BuildableCategory category)
        {
            if (mSaveState.HiddenBuildableCategories != null)
            {
                for (int i = 0; i < mSaveState.HiddenBuildableCategories.Length; i++)
                {
                    if (mSaveState.HiddenBuildableCategories[i] == category)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool shouldHideDisabledUi()
        {
            return mSaveState.HideDisabledUi;
        }

        /// <summary>
        /// Context actions are hidden only when they are locked and disabled UI is hidden as well.
        /// Locked actions otherwise still appear.
        /// </summary>
        public bool shouldShowContextActions()
        {
            return !hasAnyLockFlags(LockFlags.ContextActions) || !mSaveState.HideDisabledUi;
        }

        /// <summary>
        /// Flags are only ever ORed in, so a recorded interaction stays recorded for the rest of
        /// the save.
        /// </summary>
        public void setGameInteractionFlag(GameInteractionFlags flag)
        {
            mSaveState.InteractionFlags |= flag;
        }

        /// <summary>
        /// True only while none of the given bits is set. If the flag holds two bits and one is
        /// already set, the AND is non-zero and the method returns false.
        /// </summary>
        public bool isGameInterationPending(GameInteractionFlags flag)
        {
            return (mSaveState.InteractionFlags & flag) == 0;
        }

        /// <summary>
        /// Replaces any visible research confirmation. The dialog has no cancel callback. While it
        /// is visible, canOpenPanel refuses every panel and back() closes it.
        /// </summary>
        public void showConfirmResearchDialog(string text, VoidCallback callback)
        {
            if (mConfirmResearchDialog != null && mConfirmResearchDialog.isVisible())
            {
                mConfirmResearchDialog.close();
            }

            mConfirmResearchDialog = new GuiConfirmDialog(text, callback, null);
        }
    }
}
