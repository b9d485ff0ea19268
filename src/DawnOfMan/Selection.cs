/*
 * Keeps the player's current selection of entities, draws an outline, circle, arrow or separate
 * outline object for each one, and turns command clicks into orders for the selected residents or
 * controllable animals. Clicks, drags and double-clicks find what is under the cursor through
 * calculateSelectedEntity's chain of raycasts and change mEntries at once. Calls from other
 * systems to select or deselect are queued and only applied in the next update. Most changes ask
 * the game GUI manager for a refresh. Command targets and move destinations get a short-lived
 * highlight that update removes after HighlightTime.
 */
using MeldeMex;

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Singleton holding the selection. Each SelectionEntry keeps what was changed for its entity:
    /// the renderers' original shaders, the original shared meshes, and any separate selection
    /// object created for it.
    /// </summary>
    public class Selection : TransientSingleton<Selection>
    {
        //--fields--
        private List<SelectionEntry> mEntries = new List<SelectionEntry>();
        /// <summary>
        /// Entities queued by select(). In update this list becomes the whole selection: entries in
        /// it are kept, all other entries are destroyed.
        /// </summary>
        private List<PhysicalEntity> mPendingSelection = new List<PhysicalEntity>();
        /// <summary>
        /// Entities queued by the deselect overloads for physical entities and work areas. They are
        /// removed by reference in update.
        /// </summary>
        private List<PhysicalEntity> mPendingDeselection = new List<PhysicalEntity>();
        /// <summary>
        /// Terrain references queued by deselect(TerrainRef). In update they are matched through
        /// isEquivalent, not by reference.
        /// </summary>
        private List<TerrainRef> mPendingDeselectionRefs = new List<TerrainRef>();
        /// <summary>
        /// Snapshot taken by clearAndStore and used up by restore, which sets it back to null.
        /// restore therefore needs clearAndStore to have been called first.
        /// </summary>
        private List<PhysicalEntity> mStoredEntities;
        /// <summary>
        /// Entity to highlight on the next update. Only the last request made before that update is
        /// built.
        /// </summary>
        private PhysicalEntity mPendingHighlight;
        private Color mPendingHighlightColor;
        /// <summary>
        /// The current short-lived highlight entry. It is kept outside mEntries, so it never counts
        /// as selected or toward MaxEntities.
        /// </summary>
        private SelectionEntry mHighlightedEntity;
        /// <summary>
        /// Ground marker placed at a move destination. It counts down the same mHighlightTimer as
        /// mHighlightedEntity.
        /// </summary>
        private GameObject mGoHighlight;
        /// <summary>
        /// Counted down in update. onSelectionDrag only recasts once it has reached zero, so a drag
        /// rebuilds at most about once per SelectionDragCooldown seconds.
        /// </summary>
        private float mSelectionDragTimer;
        private float mHighlightTimer;

        //--const--
        private const float SelectionDragCooldown = 0.1f;
        /// <summary>
        /// World radii for the double-click search of similar nearby objects: 25 for work areas and
        /// generic entities, 75 for banks, 20 for trees and 5 for details.
        /// </summary>
        private const float DoubleClickRadius = 25f;
        private const float DoubleClickBankRadius = 75f;
        private const float DoubleClickTreeRadius = 20f;
        private const float DoubleClickDetailRadius = 5f;
        /// <summary>
        /// Maximum ray distance used for both the rectangle cast and the point cast of entities and
        /// plants.
        /// </summary>
        private const float MaxSelectionDistance = 250f;
        /// <summary>
        /// add enforces this cap and drops anything past it without notice. A large drag keeps only
        /// the first 20 valid entities in the order selectionCast returns them.
        /// </summary>
        public const int MaxEntities = 20;
        public const float HighlightTime = 0.25f;
        /// <summary>
        /// Largest x/z spread kept between commanded units and the centre of the group.
        /// calculateCenter uses it to scale formations, 4 for residents and 7 for animals.
        /// </summary>
        public const float ResidentCommandMaxOffset = 4f;
        public const float AnimalCommandMaxOffset = 7f;

        //--methods--
        public Selection(
            EntityManager entityManager,
            BankManager bankManager,
            GameGuiManager gameGuiManager)
        {}

        /// <summary>
        /// After the base teardown, clear destroys the visuals of every entry. Pending lists and
        /// highlights are not touched here.
        /// </summary>
        public override void destroy()
        {
            base.destroy();
            clear();
        }

        /// <summary>
        /// Applies queued changes in a fixed order: the pending selection replaces the current one,
        /// then terrain-reference deselects run, then entity deselects, then the timers. An entity
        /// that is both selected and deselected in the same frame therefore ends up deselected.
        /// </summary>
        public void update(float timeStep)
        {
            if (mPendingSelection.Count > 0)
            {
                //look for entries that shouldn't be removed and remove those not in the current selection list
                for (int i = 0; i < mEntries.Count; i++)
                {
                    // Example: entries [A,B] with pending [B,C]. A is destroyed, B is kept and
                    // taken out of pending, which leaves [C] to be added below. RemoveAt moves the
                    // next entry into slot i, so i-- checks that slot again.
                    PhysicalEntity entity = mEntries[i].getEntity();
                    if (mPendingSelection.Contains(entity))
                    {
                        mPendingSelection.Remove(entity);
                    }
                    else
                    {
                        mEntries[i].destroy();
                        mEntries.RemoveAt(i);
                        i--;
                    }
                }

                //then deal with any new entries
                for (int i = 0; i < mPendingSelection.Count; i++)
                {
                    // add may still skip an entity if the cap is reached or the entity is not
                    // selectable.
                    add(mPendingSelection[i]);
                }

                mPendingSelection.Clear();

                GameGuiManager.CurrentInstance.requestRefresh();
            }

            if (mPendingDeselectionRefs.Count > 0)
            {
                for (int i = 0; i < mPendingDeselectionRefs.Count; i++)
                {
                    // remove(TerrainRef) asks for a refresh on its own for each match, as well as
                    // the single refresh after the loop.
                    remove(mPendingDeselectionRefs[i]);
                }
                GameGuiManager.CurrentInstance.requestRefresh();
                mPendingDeselectionRefs.Clear();
            }

            if (mPendingDeselection.Count > 0)
            {
                for (int i = 0; i < mPendingDeselection.Count; i++)
                {
                    remove(mPendingDeselection[i]);
                }
                GameGuiManager.CurrentInstance.requestRefresh();
                mPendingDeselection.Clear();
            }

            if (mSelectionDragTimer > 0f)
            {
                mSelectionDragTimer -= timeStep;
            }

            // Destroys any earlier highlight entry before building the new one in the requested
            // colour. This restarts the shared timer at HighlightTime.
            if (mPendingHighlight != null)
            {
                if (mHighlightedEntity != null)
                {
                    mHighlightedEntity.destroy();
                }
                mHighlightedEntity = createSelectionEntry(mPendingHighlight, mPendingHighlightColor);
                mPendingHighlight = null;
                mHighlightTimer = Selection.HighlightTime;
            }

            if (mHighlightedEntity != null)
            {
                mHighlightTimer -= timeStep;
                if (mHighlightTimer <= 0f)
                {
                    mHighlightedEntity.destroy();
                    mHighlightedEntity = null;
                }
            }

            // The go-marker expires on the same timer, which highlight(Vector3) resets when it
            // places the marker.
            if (mGoHighlight != null)
            {
                mHighlightTimer -= timeStep;
                if (mHighlightTimer <= 0f)
                {
                    GameObject.Destroy(mGoHighlight);
                }
            }
        }

        /// <summary>
        /// Only queued. Any queued select makes update replace the whole selection with the queued
        /// set, so one call selects that entity alone.
        /// </summary>
        public void select(PhysicalEntity entity)
        {
            mPendingSelection.Add(entity);
        }

        /// <summary>
        /// Green-style direct colour when at least one unit accepted the command, invalid colour
        /// otherwise. update builds the entry.
        /// </summary>
        public void highlight(PhysicalEntity entity, bool anyValid)
        {
            mPendingHighlight = entity;
            mPendingHighlightColor = anyValid ? GuiSettings.Instance.DirectTaskColor : GuiSettings.Instance.InvalidTaskColor;
        }

        /// <summary>
        /// Applied at once, not queued. Any earlier marker is destroyed, so only one go-marker
        /// exists at a time.
        /// </summary>
        public void highlight(Vector3 position)
        {
            GameObject.Destroy(mGoHighlight);
            mGoHighlight = GameObject.Instantiate(GlobalResources.getModel(GlobalModel.GoMarker));
            mGoHighlight.transform.position = position;
            mHighlightTimer = HighlightTime;
        }

        /// <summary>
        /// Queued only if an equivalent temporary terrain entry is currently selected.
        /// </summary>
        public void deselect(TerrainRef terrainRef)
        {
            if (contains(terrainRef))
            {
                mPendingDeselectionRefs.Add(terrainRef);
            }
        }

        /// <summary>
        /// Queues the WorkAreaEntity wrapper that is already selected, not a new one.
        /// remove(Entity) matches by reference, so a new wrapper would never match.
        /// </summary>
        public void deselect(WorkArea workArea)
        {
            if (contains(workArea))
            {
                for (int i = 0; i < mEntries.Count; i++)
                {
                    WorkAreaEntity workAreaEntity = mEntries[i].getEntity() as WorkAreaEntity;
                    if (workAreaEntity != null && workAreaEntity.getWorkArea() == workArea)
                    {
                        mPendingDeselection.Add(workAreaEntity);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Queued only if contains finds the entity. Terrain wrappers and work-area wrappers are
        /// found through their wrapped object.
        /// </summary>
        public void deselect(PhysicalEntity physicalEntity)
        {
            if (contains(physicalEntity))
            {
                mPendingDeselection.Add(physicalEntity);
            }
        }

        /// <summary>
        /// Without shift the selection is cleared first. The entity under the cursor is then
        /// toggled. remove(Entity) compares by reference, so temporary entities are removed through
        /// their wrapped terrain reference, which remove(TerrainRef) compares by equivalence.
        /// </summary>
        public void onSelectionClick(bool shiftDown)
        {
            //if shift-down add to the selection else clear current selection
            if (!shiftDown && mEntries.Count > 0)
            {
                clear();
                GameGuiManager.CurrentInstance.requestRefresh();
            }

            PhysicalEntity entity = calculateSelectedEntity();
            if (entity != null && entity.isSelectable())
            {
                if (contains(entity))
                {
                    if (entity.isTemporary())
                    {
                        remove(entity.getWrappedTerrainEntity());
                    }
                    else
                    {
                        remove(entity);
                    }
                }
                else
                {
                    add(entity);
                }
                GameGuiManager.CurrentInstance.requestRefresh();
            }

            // A click that leaves something selected plays the click sound. Otherwise the GUI is
            // told there is no selection.
            if (mEntries.Count > 0)
            {
                SfxPlayer.Instance.play2D(AudioList<AudioListGameUi>.Instance.SelectionClick);
            }
            else
            {
                GameGuiManager.CurrentInstance.onNoSelection();
            }
        }

        public void onSelectionDrag(Vector3 downPos, Vector3 upPos)
        {
            if (mSelectionDragTimer <= 0f)
            {
                // Builds a screen-space rectangle whatever the drag direction. Example: down
                // (300,100), up (100,250) gives Rect(100,100,200,150).
                Rect rect = new Rect(
                    Mathf.Min(downPos.x, upPos.x),
                    Mathf.Min(downPos.y, upPos.y),
                    Mathf.Abs(downPos.x - upPos.x),
                    Mathf.Abs(downPos.y - upPos.y));

                List<PhysicalEntity> entities = EntityManager.CurrentInstance.selectionCast(rect, Selection.MaxSelectionDistance);
                List<PhysicalEntity> validEntities = new List<PhysicalEntity>(entities.Count);

                // Decides the filter mode. If any resident is in the box, only residents are kept.
                // Otherwise, if any being is in it, only beings are kept. Otherwise everything is
                // kept.
                bool anyResidents = anyOfType<Resident>(entities);
                bool anyBeings = anyOfType<Being>(entities);

                for (int i = 0; i < entities.Count; i++)
                {
                    PhysicalEntity entity = entities[i];
                    if (canSelect(entity, anyResidents, anyBeings))
                    {
                        validEntities.Add(entity);
                    }
                }

                // Rebuilds only when the result differs, so outlines are not recreated on every
                // cooldown tick while the drag is held still.
                if (hasSelectionChanged(validEntities))
                {
                    clear();

                    for (int i = 0; i < validEntities.Count; i++)
                    {
                        add(validEntities[i]);
                    }
                    GameGuiManager.CurrentInstance.requestRefresh();
                }

                // The cooldown restarts even when the selection did not change.
                mSelectionDragTimer = SelectionDragCooldown;
            }
        }

        /// <summary>
        /// Compares position by position. The same entities in a different order count as a change.
        /// Example: [A,B] against entries [B,A] returns true.
        /// </summary>
        private bool hasSelectionChanged(List<PhysicalEntity> entities)
        {
            if (entities.Count == mEntries.Count)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    if (entities[i] != mEntries[i].getEntity())
                    {
                        return true;
                    }
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the type filter from onSelectionDrag. While the hunter or fighter modifier is
        /// held, it also needs a resident carrying that tool. If both are held, both tools are
        /// needed.
        /// </summary>
        private bool canSelect(PhysicalEntity entity, bool anyResidents, bool anyBeings)
        {
            if (anyResidents && !(entity is Resident))
            {
                return false;
            }
            if (anyBeings && !(entity is Being))
            {
                return false;
            }
            if (GameUtil.isGameActionDown(GameAction.HunterSelection))
            {
                Resident resident = entity as Resident;
                if (resident == null || !resident.hasTool(ResourceAttribute.Hunting))
                {
                    return false;
                }
            }
            if (GameUtil.isGameActionDown(GameAction.FighterSelection))
            {
                Resident resident = entity as Resident;
                if (resident == null || !resident.hasTool(ResourceAttribute.Fighting))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True as soon as one element is a T. An empty list gives false.
        /// </summary>
        private bool anyOfType<T>(List<PhysicalEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i] is T)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the clicked entity, then similar objects nearby. The type chain is checked in
        /// order: work area, tree, detail, bank, and finally any non-minable entity. A minable
        /// entity adds only itself. Each new wrapper is initialised before add, and add still
        /// applies the cap and the isSelectable check.
        /// </summary>
        public void onSelectionDoubleClick(bool shiftDown)
        {
            if (!shiftDown)
            {
                clear();
            }

            PhysicalEntity entity = calculateSelectedEntity();
            if (entity != null)
            {
                WorkAreaEntity workAreaEntity = entity as WorkAreaEntity;
                TreeEntity treeEntity = entity as TreeEntity;
                DetailEntity detailEntity = entity as DetailEntity;
                BankEntity bankEntity = entity as BankEntity;

                EntityManager entityManager = EntityManager.CurrentInstance;
                // With shift held the clicked entity may already be selected, so it is not added
                // twice.
                if (!contains(entity))
                {
                    add(entity);
                }

                if (workAreaEntity != null)
                {
                    var workAreas = TaskManager.CurrentInstance.findSameNearbyWorkAreas(workAreaEntity, Selection.DoubleClickRadius);
                    for (int i = 0; i < workAreas.Count; i++)
                    {
                        if (!contains(workAreas[i]))
                        {
                            WorkAreaEntity newEntity = new WorkAreaEntity(workAreas[i]);
                            newEntity.init();
                            add(newEntity);
                        }
                    }
                }
                else if (treeEntity != null)
                {
                    var trees = TerrainManager.CurrentInstance.findSameNearbyTrees(treeEntity.getTreeRef(), Selection.DoubleClickTreeRadius);
                    for (int i = 0; i < trees.Count; i++)
                    {
                        if (!contains(trees[i]))
                        {
                            TreeEntity newEntity = new TreeEntity(trees[i]);
                            newEntity.init();
                            add(newEntity);
                        }
                    }
                }
                else if (detailEntity != null)
                {
                    var details = TerrainManager.CurrentInstance.findSameNearbyDetails(detailEntity.getDetailRef(), Selection.DoubleClickDetailRadius);
                    for (int i = 0; i < details.Count; i++)
                    {
                        if (!contains(details[i]))
                        {
                            DetailEntity newEntity = new DetailEntity(details[i]);
                            newEntity.init();
                            add(newEntity);
                        }
                    }
                }
                else if (bankEntity != null)
                {
                    var banks = BankManager.CurrentInstance.findSameNearbyBanks(bankEntity.getBankRef(), Selection.DoubleClickBankRadius);
                    for (int i = 0; i < banks.Count; i++)
                    {
                        if (!contains(banks[i]))
                        {
                            BankEntity newEntity = new BankEntity(banks[i]);
                            newEntity.init();
                            add(newEntity);
                        }
                    }
                }
                else if (!(entity is MinableEntity))
                {
                    List<PhysicalEntity> entities = entityManager.findSameNearbyEntitities(entity, Selection.DoubleClickRadius);
                    for (int i = 0; i < entities.Count; i++)
                    {
                        if (!contains(entities[i]))
                        {
                            add(entities[i]);
                        }
                    }
                }
            }
            GameGuiManager.CurrentInstance.requestRefresh();
        }

        //--commands--
        public void onCommand(bool doubleClick)
        {
            // With no controllable animal type set, only residents are commanded. With one set,
            // only animals are, and selected residents are ignored. Nothing happens unless at
            // least one entry of the matching kind is selected.
            AnimalType controllableAnimal = SettlementManager.CurrentInstance.getControllableAnimal();
            if (controllableAnimal == null)
            {
                if (CurrentInstance.contains<Resident>())
                {
                    doResidentCommands(doubleClick);
                }
            }
            else if (CurrentInstance.contains<Animal>())
            {
                doAnimalCommands(controllableAnimal, doubleClick);
            }
        }

        /// <summary>
        /// The attack target counts only when the entity under the cursor is an Animal. The mouse
        /// point and the group centre are computed once, at the first eligible animal. Adults
        /// attack a target of another animal type with a 30-second limit. Young animals, or targets
        /// of their own type, get no order. Without a target, each animal sprints to its offset
        /// point.
        /// </summary>
        private void doAnimalCommands(AnimalType controllableAnimal, bool doubleClick)
        {
            int count = getCount();
            Vector3? mousePosition = null;
            Vector3 center = Constants.Vector3Zero;
            float offsetScale = 0f;
            Animal animalTarget = calculateSelectedEntity() as Animal;

            bool validCommand = false;
            for (int i = 0; i < count; i++)
            {
                Animal animal = mEntries[i].getEntity() as Animal;

                if (animal != null && animal.isAlive() && animal.getAnimalType() == controllableAnimal)
                {
                    if (!mousePosition.HasValue)
                    {
                        mousePosition = calculateMousePosition();
                        center = calculateCenter(out offsetScale, Selection.AnimalCommandMaxOffset);
                    }

                    if (mousePosition.HasValue || animalTarget != null)
                    {
                        animal.resetWanderTime();

                        MoveFlags moveFlags = MoveFlags.Sprint;
                        if (animalTarget == null)
                        {
                            // Keeps the group's shape around the clicked point. Example: centre
                            // (10,0,10), animal at (14,0,10), scale 1, mouse (50,0,50) gives
                            // target (54,0,50). The centre is averaged over every entry, not only
                            // the animals.
                            Vector3 point = mousePosition.Value + (animal.getPosition() - center) * offsetScale;
                            animal.actionTo(point, 0.5f, float.MaxValue, null, moveFlags);
                            validCommand = true;
                        }
                        else if (animal.getAge() >= Age.Adult &&
                            animal.getAnimalType() != animalTarget.getAnimalType())
                        {
                            animal.actionTo(animalTarget, animal.getMeleeAttackRange(animalTarget), 30f,
                                animal.findAiRule<CommandAnimalAttack>(), moveFlags);
                            validCommand = true;
                        }
                    }
                }
            }

            // An unselected target flashes in a colour showing whether any animal accepted the
            // order. Otherwise a successful move shows the go-marker.
            if (animalTarget != null && !isSelected(animalTarget))
            {
                highlight(animalTarget, validCommand);
            }
            else if (mousePosition.HasValue && validCommand)
            {
                highlight(mousePosition.Value);
            }
        }

        /// <summary>
        /// Clicking an entity that is already selected counts as clicking the ground. Context
        /// actions are read once and shared by all residents. task is passed by reference, so every
        /// resident that takes a context action joins the same task.
        /// </summary>
        private void doResidentCommands(bool doubleClick)
        {
            Vector3? mousePosition = null;
            Vector3 center = Constants.Vector3Zero;
            float offsetScale = 0f;

            PhysicalEntity entity = calculateSelectedEntity();
            if (entity != null && CurrentInstance.isSelected(entity))
            {
                entity = null;
            }

            List<ContextAction> contextActions = null;
            if (entity != null)
            {
                contextActions = entity.getContextActions();
            }
            int count = getCount();
            bool validCommand = false;
            Task task = null;
            // Gathers failure reasons from all residents. They are shown only if no resident got a
            // valid command.
            string overallMessage = string.Empty;

            for (int i = 0; i < count; i++)
            {
                Resident resident = mEntries[i].getEntity() as Resident;
                if (resident != null && resident.isActive() && resident.isAlive())
                {
                    if (entity != null && resident != entity)
                    {
                        // Temporary entities skip the reachability check. Otherwise an unreachable
                        // target adds an error for that resident and gives no order.
                        if (entity.isTemporary() || resident.reachable(entity))
                        {
                            if (doResidentEntityCommand(resident, entity, doubleClick, contextActions, ref task, ref overallMessage))
                            {
                                validCommand = true;
                            }
                        }
                        else
                        {
                            appendErrorMessage(ref overallMessage, StringList.get("error_location_not_reachable"));
                        }
                    }
                    else
                    {
                        if (!mousePosition.HasValue)
                        {
                            mousePosition = calculateMousePosition();
                            center = calculateCenter(out offsetScale, Selection.ResidentCommandMaxOffset);
                        }

                        if (mousePosition.HasValue)
                        {
                            // The resident walks to its offset point, but reachability is tested
                            // at the clicked point itself.
                            Vector3 point = mousePosition.Value + (resident.getPosition() - center) * offsetScale;
                            if (resident.reachable(mousePosition.Value))
                            {
                                giveGoCommand(resident, point, doubleClick);
                                validCommand = true;
                            }
                            else
                            {
                                appendErrorMessage(ref overallMessage, StringList.get("error_location_not_reachable"));
                            }
                        }
                    }
                }
            }

            if (!validCommand && overallMessage.Length > 0)
            {
                // Shown for 5 seconds, trimmed of the trailing newline.
                GuiManager.Instance.showToast(overallMessage.Trim(), 5f);
            }

            // A clicked entity is always flashed, in the valid or invalid colour. A successful
            // move also places the go-marker.
            if (entity != null)
            {
                highlight(entity, validCommand);
            }

            if (mousePosition.HasValue && validCommand)
            {
                highlight(mousePosition.Value);
            }
        }

        private void appendErrorMessage(ref string overallMessage, string thisErrorMessage)
        {
            // Empty input is skipped. Splitting on newlines gives one more element than there are
            // messages, so at most four messages are kept. Only the last message is checked for a
            // repeat, so A, B, A still adds A twice.
            if (thisErrorMessage != null && thisErrorMessage.Length > 0 &&
                overallMessage.Split('\n').Length < 5 && //limit the amount of error messages appended
                !overallMessage.Trim().EndsWith(thisErrorMessage)) //if there more than one resident throwing the same error, only show once
            {
                overallMessage += thisErrorMessage + "\n";
            }
        }

        /// <summary>
        /// Tries the orders in a fixed priority: attack, pick up resource, take transport, build,
        /// enter structure, join an existing task, then context actions. Attack and build fall
        /// through to the later checks when their give step fails. Every successful path drops any
        /// very heavy transport first.
        /// </summary>
        private bool doResidentEntityCommand(Resident resident, PhysicalEntity targetEntity,
            bool doubleClick, List<ContextAction> contextActions, ref Task task, ref string overallMessage)
        {
            if (shouldAttackEntity(resident, targetEntity))
            {
                resident.detachVeryHeavyTransport();
                if (giveAttackCommand(resident, targetEntity, doubleClick))
                {
                    return true;
                }
            }

            if (shouldPickUpResource(resident, targetEntity))
            {
                MoveFlags moveFlags = doubleClick ? MoveFlags.Sprint : MoveFlags.None;
                resident.detachVeryHeavyTransport();
                resident.actionTo(targetEntity, targetEntity.getTargetDistance(), float.MaxValue, resident.findAiRule<CommandPickUpResource>(), moveFlags);
                return true;
            }
            if (shouldGetTransport(resident, targetEntity))
            {
                MoveFlags moveFlags = doubleClick ? MoveFlags.Sprint : MoveFlags.None;
                resident.detachVeryHeavyTransport();
                resident.actionTo(targetEntity, targetEntity.getTargetDistance(), float.MaxValue, resident.findAiRule<CommandGetTransport>(), moveFlags);
                resident.resetWanderTime();
                return true;
            }
            if (shouldBuildEntity(resident, targetEntity))
            {
                resident.detachVeryHeavyTransport();
                if (giveBuildCommand(resident, (Buildable)targetEntity))
                {
                    return true;
                }
            }
            if (shouldEnterEntity(resident, targetEntity))
            {
                MoveFlags moveFlags = doubleClick ? MoveFlags.Sprint : MoveFlags.None;
                resident.detachVeryHeavyTransport();
                resident.actionTo(targetEntity, targetEntity.getTargetDistance(), float.MaxValue, resident.findAiRule<CommandEnterStructure>(), moveFlags);
                return true;
            }
            if (shouldJoinTask(resident, targetEntity, out Task targetTask))
            {
                resident.clearTask();
                targetTask.setDirect(true);
                resident.setTask(targetTask);
                resident.detachVeryHeavyTransport();
                resident.setIdle(AnimationType.Count, 0f);
                return true;
            }

            // Gets onCommand's failure text separately so it passes through appendErrorMessage's
            // limit and repeat check. Joining null strings gives an empty string, which
            // appendErrorMessage skips.
            string tempMessage = null;
            if (onCommand(resident, targetEntity, contextActions, ref task, ref tempMessage))
            {
                return true;
            }
            appendErrorMessage(ref overallMessage, tempMessage);
            return false;
        }

        /// <summary>
        /// Averages the positions of all entries. It then finds the largest x or z distance from
        /// that centre and scales all offsets so none exceeds maxCommandOffset. Example: entries at
        /// x=0 and x=20 give centre 10 and max 10. For residents the scale is 4/10 = 0.4, so units
        /// land at ±4. Callers only reach it while iterating over at least one entry.
        /// </summary>
        private Vector3 calculateCenter(out float offsetScale, float maxCommandOffset)
        {
            float maxValue = 0f;
            Vector3 center = Constants.Vector3Zero;

            for (int i = 0; i < mEntries.Count; i++)
            {
                center += mEntries[i].getEntity().getPosition();
            }
            center /= mEntries.Count;

            //scale the offsets so that they don't go too far beyond the maximum offset
            for (int i = 0; i < mEntries.Count; i++)
            {
                Vector3 offset = center - mEntries[i].getEntity().getPosition();
                float absScalar = Mathf.Max(Mathf.Abs(offset.x), Mathf.Abs(offset.z));
                if (absScalar > maxValue)
                {
                    maxValue = absScalar;
                }
            }

            // A spread below the limit, including zero for a single unit, keeps a scale of 1.
            offsetScale = maxValue < maxCommandOffset ? 1f : maxCommandOffset / maxValue;

            return center;
        }

        private Vector3? calculateMousePosition()
        {
            RaycastHit hit;
            // Casts from the cursor up to 200 units against the terrain layer only. It returns
            // null when the cursor is not over terrain.
            Ray ray = GameCamera.CurrentInstance.getCameraComponent().ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, 200f, TerrainConstants.TerrainLayerMask))
            {
                return hit.point;
            }

            return null;
        }

        /// <summary>
        /// Never targets the player's team, and only adults or elders with a hunting or fighting
        /// tool attack. Raiders are always attacked. Animals are attacked when they are assaulting
        /// the settlement, or when they are predators and the resident has no hunting tool, which
        /// means it carries a fighting tool. All other cases fall through to the later checks.
        /// </summary>
        private bool shouldAttackEntity(Resident resident, PhysicalEntity target)
        {
            if (target.getTeam() == Team.Player)
            {
                return false;
            }

            if (resident.getAge() == Age.Young)
            {
                return false;
            }

            if (!resident.hasTool(ResourceAttribute.Hunting) && !resident.hasTool(ResourceAttribute.Fighting))
            {
                return false;
            }

            Being being = target as Being;
            if (being != null && being.isDead())
            {
                return false;
            }

            if (target is Raider)
            {
                return true;
            }

            Animal animal = target as Animal;
            if (animal != null)
            {
                if (!resident.hasTool(ResourceAttribute.Hunting) &&
                    animal.getAnimalType().isPredator())
                {
                    return true;
                }
                if (animal.hasAnyStatusFlag(StatusFlags.AttackingSettlement))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Young residents may not take heavy resources. No one already carrying something heavy
        /// picks up more. Only active resources qualify.
        /// </summary>
        private bool shouldPickUpResource(Resident resident, PhysicalEntity target)
        {
            Resource resource = target as Resource;
            if (resource == null)
            {
                return false;
            }

            if (resident.getAge() == Age.Young && resource.hasAnyFlag(EntityFlags.Heavy))
            {
                return false;
            }

            if (resident.containsAny(EntityFlags.Heavy))
            {
                return false;
            }

            if (resource != null && resource.isActive())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs an adult or elder with nothing attached and a transport that can still take a
        /// human.
        /// </summary>
        private bool shouldGetTransport(Resident resident, PhysicalEntity target)
        {
            if (resident.getAge() == Age.Young)
            {
                return false;
            }

            if (resident.getAttachmentCount() > 0)
            {
                return false;
            }

            Transport transport = target as Transport;
            if (transport != null && transport.canAttachHuman())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only unbuilt targets that no task already targets. Buildables that already have a task
        /// go through shouldJoinTask instead.
        /// </summary>
        private bool shouldBuildEntity(Resident resident, PhysicalEntity target)
        {
            Buildable buildable = target as Buildable;
            if (buildable != null && !buildable.isBuilt() &&
                !TaskManager.CurrentInstance.anyTasksTargeting(buildable))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mines are excluded even when they could store the resident's type.
        /// </summary>
        private bool shouldEnterEntity(Resident resident, PhysicalEntity target)
        {
            Structure structure = target as Structure;
            if (structure != null && !structure.hasAnyFlag(EntityFlags.Mine) &&
                structure.canStoreEntity(resident.getPhysicalEntityType()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only for non-temporary targets that already have a task the resident is not yet
        /// performing. An attribute of Count skips the tool check. The task must be joinable or
        /// have no performers, and canAssign must accept the resident. The nine-slot availability
        /// array is scratch space for canAssign.
        /// </summary>
        private bool shouldJoinTask(Resident resident, PhysicalEntity target, out Task task)
        {
            task = null;
            if (!target.isTemporary())
            {
                task = TaskManager.CurrentInstance.getTaskTargetting(new TaskTarget(target));
                if (task != null && !task.isPerformer(resident))
                {
                    if (task.getAttribute() != ResourceAttribute.Count &&
                        !resident.hasTool(task.getAttribute()))
                    {
                        return false;
                    }

                    TaskAvailability[] availabilities = new TaskAvailability[9];
                    TaskAvailability availability = TaskAvailability.Unknown;
                    return (task.isJoinable() || task.getPerformerCount() == 0) &&
                        task.canAssign(resident, task.getRequiredMaterials(), availabilities, ref availability, true);
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the first context action that is doable for this resident. The task is created only
        /// once and shared across residents through the ref parameter. Its priority is copied from
        /// the target. Assignment happens only while the performer count is below
        /// getMaxDirectPerformers. The clear, idle and detach steps run before that check.
        /// </summary>
        private bool onCommand(Resident resident, PhysicalEntity targetEntity, List<ContextAction> contextActions,
            ref Task task, ref string overallMessage)
        {
            bool commandGiven = false;
            string message = null;
            string secondary = null;
            if (contextActions != null && contextActions.Count > 0)
            {
                for (int i = 0; i < contextActions.Count; i++)
                {
                    ContextAction contextAction = contextActions[i];
                    if (contextAction.doable(targetEntity, resident, ref message))
                    {
                        if (task == null)
                        {
                            task = TaskManager.CurrentInstance.createTask(targetEntity, contextAction.getContextActionType());
                            task.setHighPriority(targetEntity.isHighPriority());
                        }

                        resident.clearTask();
                        resident.setIdle(AnimationType.Count, 0f);
                        resident.detachVeryHeavyTransport();
                        if (task.getPerformerCount() < task.getMaxDirectPerformers())
                        {
                            resident.setTask(task);
                            task.setDirect(true);
                            commandGiven = true;
                            break;
                        }
                    }
                    else
                    {
                        if (secondary == null)
                        {
                            secondary = message;
                        }
                    }
                }
            }

            // Only the first failure message from the actions is reported.
            if (!commandGiven)
            {
                overallMessage += secondary;
            }

            return commandGiven;
        }

        /// <summary>
        /// Needs a weapon suited to the target. It detaches everything, always sprints, and limits
        /// the attack to 30 seconds on a single click or no limit on a double click. It calls
        /// onDirectCommand last.
        /// </summary>
        private bool giveAttackCommand(Human human, PhysicalEntity target, bool doubleClick)
        {
            if (human.isActive())
            {
                Resource weapon = human.findBestWeapon(target);
                if (weapon != null)
                {
                    human.detachAll();
                    human.clearTask();
                    float timeLimit = doubleClick ? float.MaxValue : 30f;
                    human.actionTo(target, human.getArmedAttackDistance(target, weapon.getResourceType()), timeLimit,
                        human.findAiRule<CommandAttack>(), MoveFlags.Sprint);
                    human.onDirectCommand();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Assigns a direct TaskBuild for the buildable to the human, replacing its current task.
        /// It returns false if the buildable is already built.
        /// </summary>
        private bool giveBuildCommand(Human human, Buildable buildable)
        {
            if (!buildable.isBuilt())
            {
                TaskBuild taskBuild = TaskManager.CurrentInstance.createEntityTask<TaskBuild>(buildable);
                taskBuild.setDirect(true);
                human.clearTask();
                human.setTask(taskBuild);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A double click drops everything and sprints. A single click walks with goTo. Both stop
        /// within 0.5 units of the point.
        /// </summary>
        private void giveGoCommand(Resident resident, Vector3 point, bool sprint)
        {
            resident.clearTask();
            resident.onDirectCommand();
            resident.detachVeryHeavyTransport();
            if (sprint)
            {
                resident.detachAll();
                resident.actionTo(point, 0.5f, float.MaxValue, null, MoveFlags.Sprint);
            }
            else
            {
                resident.goTo(point, 0.5f);
            }
            resident.resetWanderTime();
        }

        /// <summary>
        /// Picks what the cursor is over, in priority order: entities, work areas, plants, trees,
        /// minables, details, then banks. Terrain objects and work areas are wrapped in a new
        /// entity on each call and initialised before being returned.
        /// </summary>
        private PhysicalEntity calculateSelectedEntity()
        {
            TerrainManager terrainManager = TerrainManager.CurrentInstance;
            EntityManager entityManager = EntityManager.CurrentInstance;
            Ray ray = GameCamera.CurrentInstance.getCameraComponent().ScreenPointToRay(Input.mousePosition);

            PhysicalEntity physicalEntity = entityManager.selectionCast(ray, Selection.MaxSelectionDistance);
            if (physicalEntity != null)
            {
                return physicalEntity;
            }

            WorkArea workArea = TaskManager.CurrentInstance.workAreaCast(ray);
            if (workArea != null)
            {
                WorkAreaEntity workAreaEntity = new WorkAreaEntity(workArea);
                workAreaEntity.init();
                return workAreaEntity;
            }

            PhysicalEntity plant = entityManager.plantCast(ray, Selection.MaxSelectionDistance);
            if (plant != null)
            {
                return plant;
            }

            TreeRef treeRef = terrainManager.treeCast(ray);
            if (treeRef != null)
            {
                TreeEntity treeEntity = new TreeEntity(treeRef);
                treeEntity.init();
                return treeEntity;
            }

            MinableRef minableRef = terrainManager.minableCast(ray);
            if (minableRef != null)
            {
                MinableEntity minableEntity = new MinableEntity(minableRef);
                minableEntity.init();
                return minableEntity;
            }

            DetailRef detailRef = terrainManager.detailCast(ray);
            if (detailRef != null)
            {
                DetailEntity detailEntity = new DetailEntity(detailRef);
                detailEntity.init();
                return detailEntity;
            }

            BankRef bankRef = BankManager.CurrentInstance.bankCast(ray);
            if (bankRef != null)
            {
                BankEntity bankEntity = new BankEntity(bankRef);
                bankEntity.init();
                return bankEntity;
            }

            return null;
        }

        /// <summary>
        /// Enforces MaxEntities and the isSelectable check, then builds the normal outline and
        /// tells the entity it is selected.
        /// </summary>
        private void add(PhysicalEntity physicalEntity)
        {
            if (mEntries.Count >= Selection.MaxEntities)
            {
                return;
            }

            if (physicalEntity.isSelectable())
            {
                mEntries.Add(createSelectionEntry(physicalEntity, GuiSettings.Instance.SelectionOutlineColor));
                physicalEntity.onSelected();
            }
        }

        /// <summary>
        /// Builds the visuals according to the entity type's selection mode. Simple and Tinted
        /// change the entity's own materials in place. SeparateOutline clones the selection object
        /// and gives it one outline material. Arrow places a marker. Any other mode draws a ground
        /// ring, or a bank-specific object for banks. It throws if a mode that needs a selection
        /// object gets none.
        /// </summary>
        private SelectionEntry createSelectionEntry(PhysicalEntity physicalEntity, Color color)
        {
            SelectionEntry entry = new SelectionEntry(physicalEntity);
            SelectionMode selectionMode = physicalEntity.getPhysicalEntityType().getSelectionMode();
            GameObject selectionObject = null;
            if (selectionMode == SelectionMode.Simple || selectionMode == SelectionMode.Tinted)
            {
                selectionObject = physicalEntity.getSelectionObject();
                if (selectionObject == null)
                {
                    throw new System.Exception("Could not get game object for entity: " + physicalEntity.getName());
                }

                Renderer[] renderers = selectionObject.GetComponentsInChildren<Renderer>();
                Material warningSignMaterial = GlobalResources.getMaterial(GlobalMaterial.WarningSign);
                for (int i = 0; i < renderers.Length; i++)
                {
                    if (renderers[i].gameObject.layer != GameConstants.BillboardMarkersLayerIndex)
                    {
                        Renderer renderer = renderers[i];
                        Material sourceMaterial = getSelectionMaterial(renderer.gameObject, selectionMode);
                        // Reading renderer.materials gives this renderer its own material
                        // instances. These are handed to CleanupBehaviour, and their original
                        // shaders are kept in the entry.
                        Material[] materials = renderer.materials;
                        Shader[] shaders = new Shader[materials.Length];

                        CleanupBehaviour cleanupBehaviour = renderer.gameObject.GetComponent<CleanupBehaviour>();
                        if (cleanupBehaviour == null)
                        {
                            cleanupBehaviour = renderer.gameObject.AddComponent<CleanupBehaviour>();
                        }

                        cleanupBehaviour.addMaterials(materials);
                        for (int j = 0; j < materials.Length; j++)
                        {
                            Material material = materials[j];
                            shaders[j] = material.shader; //cache the shader for the selection entry
                            if (material.shader != warningSignMaterial.shader) //don't switch the shader for the warnings above the buildings
                            {
                                material.shader = sourceMaterial.shader;
                                // The in-place path sets the colour converted to linear space,
                                // while the separate outline below sets the raw colour.
                                material.SetColor(ShaderId.SelectionOutlineColor, color.linear);
                                material.SetFloat(ShaderId.SelectionOutlineWidth, GuiSettings.Instance.SelectionOutlineWidth);
                            }
                        }
                        entry.addShaders(renderer, shaders);
                    }
                }
            }
            else if (selectionMode == SelectionMode.SeparateOutline)
            {
                GameObject sourceObject = physicalEntity.getSelectionObject();
                if (sourceObject == null)
                {
                    throw new System.Exception("Entity has no selection object: " + physicalEntity + ", active: " + physicalEntity.isActive() +
                        ", destroyed: " + physicalEntity.isDestroyed());
                }
                selectionObject = GameObject.Instantiate(sourceObject);
                selectionObject.name = "Selection object: " + physicalEntity.getName();
                entry.setSelectionObject(selectionObject);

                Renderer[] renderers = selectionObject.GetComponentsInChildren<Renderer>();
                if (renderers != null)
                {
                    Material material = GameObject.Instantiate(GlobalResources.getMaterial(GlobalMaterial.SelectionOutline));
                    material.SetColor(ShaderId.SelectionOutlineColor, color);
                    material.SetFloat(ShaderId.SelectionOutlineWidth, GuiSettings.Instance.SelectionOutlineWidth);
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        Renderer renderer = renderers[i];
                        if (renderer.gameObject.layer != GameConstants.StructurePropsLayerIndex &&
                            renderer.gameObject.layer != GameConstants.BillboardMarkersLayerIndex)
                        {
                            renderer.material = material;
                        }
                        else
                        {
                            // Prop and billboard-marker children are deleted from the clone so
                            // only the main mesh is outlined.
                            GameObject.Destroy(renderer.gameObject);
                        }
                    }
                    CleanupBehaviour cleanupBehaviour = selectionObject.AddComponent<CleanupBehaviour>();
                    cleanupBehaviour.addMaterial(material);
                }
            }
            else if (selectionMode == SelectionMode.Arrow)
            {
                entry.setSelectionObject(createSelectionArrowMarker(physicalEntity.getPosition(), color));
            }
            else
            {
                BankRef bankRef = physicalEntity.getWrappedTerrainEntity() as BankRef;
                if (bankRef != null)
                {
                    entry.setSelectionObject(bankRef.getBank().createSelectionObject(color, "Selection Object"));
                }
                else
                {
                    entry.setSelectionObject(createSelectionObject(physicalEntity.getPosition(), physicalEntity.getSelectionRadius(), color));
                }
            }

            // Runs only for Simple, Tinted and SeparateOutline, the modes that set the local
            // selectionObject.
            if (selectionObject != null)
            {
                MeshFilter[] meshes = selectionObject.GetComponentsInChildren<MeshFilter>();
                for (int i = 0; i < meshes.Length; i++)
                {
                    MeshFilter meshFilter = meshes[i];
                    entry.addMesh(meshFilter, meshFilter.sharedMesh);
                    // The original shared mesh is recorded first. Reading .mesh gives the filter
                    // its own copy, which receives the extrusion normals the outline uses.
                    Mesh mesh = meshFilter.mesh;
                    Util.createExtrusionNormals(meshFilter.sharedMesh, mesh);
                }
            }

            return entry;
        }

        /// <summary>
        /// Chooses the outline shader from the first renderer's shared material. Tinted mode always
        /// gets the tinted one. Otherwise it checks a specular property, then a background texture,
        /// then the shader name, and defaults to metallic.
        /// </summary>
        private Material getSelectionMaterial(GameObject model, SelectionMode selectionMode)
        {
            if (selectionMode == SelectionMode.Tinted)
            {
                return GlobalResources.getMaterial(GlobalMaterial.SelectionSpecularTinted);
            }

            Material material = model.GetComponentInChildren<Renderer>().sharedMaterial;
            if (material != null && material.HasProperty(ShaderId.Specular))
            {
                return GlobalResources.getMaterial(GlobalMaterial.SelectionSpecular);
            }

            if (material != null && material.HasProperty(ShaderId.BackgroundTex))
            {
                return GlobalResources.getMaterial(GlobalMaterial.SelectionPlacard);
            }

            if (material.shader.name.Contains("PrimalVisionEntities"))
            {
                return GlobalResources.getMaterial(GlobalMaterial.SelectionPrimalVision);
            }

            return GlobalResources.getMaterial(GlobalMaterial.SelectionMetallic);
        }

        /// <summary>
        /// Saves the selected entities, then clears with keepTemporaryEntities set.
        /// </summary>
        public void clearAndStore()
        {
            mStoredEntities = new List<PhysicalEntity>();
            for (int i = 0; i < mEntries.Count; i++)
            {
                mStoredEntities.Add(mEntries[i].getEntity());
            }
            clear(true);
        }

        /// <summary>
        /// Re-adds only stored entities that are still active. The cap applies, and no GUI refresh
        /// is requested.
        /// </summary>
        public void restore()
        {
            for (int i = 0; i < mStoredEntities.Count; i++)
            {
                if (mStoredEntities[i].isActive())
                {
                    add(mStoredEntities[i]);
                }
            }
            mStoredEntities = null;
        }

        /// <summary>
        /// Destroys every entry's visuals, forwarding keepTemporaryEntities, then empties the list.
        /// </summary>
        public void clear(bool keepTemporaryEntities=false)
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                mEntries[i].destroy(keepTemporaryEntities);
            }
            mEntries.Clear();
        }

        /// <summary>
        /// Removes the first entry holding this exact object. Unlike the TerrainRef overload, it
        /// requests no refresh.
        /// </summary>
        public void remove(Entity entity)
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                if (mEntries[i].getEntity() == entity)
                {
                    mEntries[i].destroy();
                    mEntries.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes the first entry whose wrapped terrain reference is equivalent, whether or not
        /// that entry is temporary.
        /// </summary>
        public void remove(TerrainRef terrainRef)
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                TerrainRef entityRef = mEntries[i].getEntity().getWrappedTerrainEntity();
                if (entityRef != null && entityRef.isEquivalent(terrainRef))
                {
                    mEntries[i].destroy();
                    mEntries.RemoveAt(i);
                    GameGuiManager.CurrentInstance.requestRefresh();
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds the visuals of a selected entity in its existing slot, for example after its
        /// model changed. It does nothing if the entity is not selected.
        /// </summary>
        public void refresh(PhysicalEntity entity)
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                if (mEntries[i].getEntity() == entity)
                {
                    mEntries[i].destroy();
                    mEntries[i] = createSelectionEntry(entity, GuiSettings.Instance.SelectionOutlineColor);
                    break;
                }
            }
        }

        public int getCount()
        {
            return mEntries.Count;
        }

        public PhysicalEntity getEntity(int i)
        {
            return mEntries[i].getEntity();
        }

        public bool isSelected(PhysicalEntity entity)
        {
            return contains(entity);
        }

        public bool isSelected(TerrainRef terrainRef)
        {
            return contains(terrainRef);
        }

        public bool isSelected(WorkArea workArea)
        {
            return contains(workArea);
        }

        /// <summary>
        /// Entities that wrap terrain, except plants, are matched by terrain reference. Work-area
        /// wrappers are matched by work area. All others are matched by reference.
        /// </summary>
        private bool contains(PhysicalEntity entity)
        {
            if (entity.getWrappedTerrainEntity() != null && entity as Plant == null)
            {
                return contains(entity.getWrappedTerrainEntity());
            }

            WorkAreaEntity workAreaEntity = entity as WorkAreaEntity;
            if (workAreaEntity != null)
            {
                return contains(workAreaEntity.getWorkArea());
            }

            for (int i = 0, count = mEntries.Count; i < count; i++)
            {
                if (mEntries[i].getEntity() == entity)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only temporary entries are considered, and they are compared by equivalence.
        /// </summary>
        private bool contains(TerrainRef terrainRef)
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                PhysicalEntity entity = mEntries[i].getEntity();
                if (entity.isTemporary())
                {
                    TerrainRef entityRef = entity.getWrappedTerrainEntity();
                    if (entityRef != null && entityRef.isEquivalent(terrainRef))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool contains(WorkArea workArea)
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                WorkAreaEntity workAreaEntity = mEntries[i].getEntity() as WorkAreaEntity;
                if (workAreaEntity != null && workAreaEntity != null && workAreaEntity.getWorkArea() == workArea)
                {
                    return true;
                }
            }

            return false;
        }

        private bool contains<T>() where T : PhysicalEntity
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                if (mEntries[i].getEntity() is T)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a flat ring of 64 vertex pairs at radius ± half the circle width. Each pair
        /// follows the terrain height found by a downward ray from 1000 above, lifted by 0.1. If
        /// the ray misses, it falls back to position.y. Example: i=16 gives angle π/2, direction
        /// (0,0,1).
        /// </summary>
        public static Mesh createSelectionMesh(Vector3 position, float radius)
        {
            const int VertexPairCount = 64;
            float selectionWidth = GuiSettings.Instance.SelectionCircleWidth * 0.5f;

            Mesh mesh = new Mesh();
            Vector3[] vertices = new Vector3[128];
            float innerRadius = radius - selectionWidth;
            float outerRadius = radius + selectionWidth;

            for (int i = 0; i < VertexPairCount; i++)
            {
                float rad = i * 2f * Mathf.PI / VertexPairCount;
                Vector3 pos = new Vector3(Mathf.Cos(rad), 0, Mathf.Sin(rad));
                RaycastHit hit;

                float y = position.y;
                if (Physics.Raycast(new Ray(position + pos * radius + Constants.Vector3Up * 1000, Constants.Vector3Down), out hit,
                    Mathf.Infinity, TerrainConstants.TerrainLayerMask))
                {
                    y = hit.point.y;
                }
                Vector3 inner = position + pos * innerRadius;
                inner.y = y + 0.1f;
                Vector3 outer = position + pos * outerRadius;
                outer.y = y + 0.1f;

                vertices[i * 2] = inner;
                vertices[i * 2 + 1] = outer;
            }

            int[] triangles = new int[(VertexPairCount * 2 + 1) * 6];
            int k = 0;
            // Each step makes one quad of two triangles. Indices wrap modulo 128, so i=126 gives
            // (127,126,0) and (127,0,1), closing the ring.
            for (int i = 0; i < VertexPairCount * 2; i += 2)
            {
                triangles[k++] = (i + 1) % (VertexPairCount * 2);
                triangles[k++] = i % (VertexPairCount * 2);
                triangles[k++] = (i + 2) % (VertexPairCount * 2);
                triangles[k++] = (i + 1) % (VertexPairCount * 2);
                triangles[k++] = (i + 2) % (VertexPairCount * 2);
                triangles[k++] = (i + 3) % (VertexPairCount * 2);
            }

            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.name = "SelectionCircle";
            return mesh;
        }

        /// <summary>
        /// Reading meshRenderer.material makes an instance. That instance and the mesh are
        /// registered with CleanupBehaviour.
        /// </summary>
        public static GameObject createSelectionObject(Vector3 position, float radius, Color color)
        {
            Mesh mesh = createSelectionMesh(position, radius);

            GameObject selectionObject = new GameObject();
            selectionObject.name = "Selection Object";
            MeshFilter meshFilter = selectionObject.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;
            MeshRenderer meshRenderer = selectionObject.AddComponent<MeshRenderer>();
            meshRenderer.material = GlobalResources.getMaterial(GlobalMaterial.SelectionCircle);
            meshRenderer.material.color = color;

            CleanupBehaviour cleanupBehaviour = selectionObject.AddComponent<CleanupBehaviour>();
            cleanupBehaviour.addMaterial(meshRenderer.material);
            cleanupBehaviour.addMesh(mesh);

            return selectionObject;
        }

        public static GameObject createSelectionArrowMarker(Vector3 position, Color color)
        {
            GameObject selectionObject = GameObject.Instantiate(GlobalResources.getModel(GlobalModel.SelectionArrowMarker));
            selectionObject.name = "Selection Arrow Marker";
            selectionObject.transform.position = position;

            Renderer meshRenderer = selectionObject.GetComponentInChildren<Renderer>();
            // Clones the shared material so tinting this marker leaves other markers from the same
            // model unchanged.
            Material material = UnityEngine.Object.Instantiate(meshRenderer.sharedMaterial);
            material.color = color;
            meshRenderer.material = material;
            material.name = "New material";

            CleanupBehaviour cleanupBehaviour = selectionObject.AddComponent<CleanupBehaviour>();
            cleanupBehaviour.addMaterial(material);

            return selectionObject;
        }

        /// <summary>
        /// Compares each neighbouring pair of entity types. An empty selection or a single entry
        /// counts as uniform.
        /// </summary>
        public bool isUniform()
        {
            for (int i = 1, count = getCount(); i < count; i++)
            {
                if (getEntity(i - 1).getPhysicalEntityType() != getEntity(i).getPhysicalEntityType())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
