/*
 * Keeps one structure's queue of crafting jobs and moves each job from waiting, to ready with its
 * inputs locked inside the structure, to finished, when the locked inputs are destroyed and the
 * outputs generated. init must receive the owning structure before any member that reads it is
 * called. Locking, unlocking, consuming and producing only set a dirty flag, and update later
 * rebuilds the displayed resource models. updateTasks hands out at most one worker task per call,
 * trying ready jobs first, then jobs whose inputs are all available, then jobs with some
 * available. updateContinousProduction refills the queue from per-index flags that line up with
 * the structure type's recipe and produced-transport arrays.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan {
public class CraftQueue : SelfSerializable
{
    /// <summary>
    /// All persisted state lives here, because serialize and deserialize pass this object as a
    /// whole; anything kept in the outer fields is not saved.
    /// </summary>
    private class SaveState
    {
        public List<CraftRecipe> CraftRecipes = new List<CraftRecipe>();
        /// <summary>
        /// Index i flags recipe i of the structure type for automatic re-queuing; it stays null
        /// when the constructor got no recipe array.
        /// </summary>
        public bool[] ContinousRecipes;
        /// <summary>
        /// Index i flags produced transport i of the structure type for automatic production; it
        /// stays null when no transport array was given.
        /// </summary>
        public bool[] ContinuousProducedTransports;
        /// <summary>
        /// Each craft call takes the current value and then increments it, so ids in this queue
        /// start at 1 and are not reused, even across saves.
        /// </summary>
        public int NextCraftRecipeId = 1;
    }

    /// <summary>
    /// Only the continuous-production paths check this cap; craft itself appends without checking
    /// it.
    /// </summary>
    private const int maxCraftRecipe = 16;

    private Structure mStructure;
    /// <summary>
    /// Set by every step that changes the structure's contents, and cleared by update after one
    /// props rebuild, so many changes within one frame cost a single rebuild.
    /// </summary>
    private bool mUpdateCraftProps;

    private SaveState mState = new SaveState();

    /// <summary>
    /// Leaves both flag arrays null, which the continuous-production loops and
    /// isProducedTransportContinuous(int) treat as nothing flagged.
    /// </summary>
    public CraftQueue()
    {

    }

    /// <summary>
    /// Only the lengths of the given arrays are used, and all flags start false; later lookups
    /// index the structure type's own arrays, so those must have the same length and order.
    /// </summary>
    public CraftQueue(EntityTypeRef<Recipe>[] recipes, EntityTypeRef<TransportType>[] producedTransports)
    {
        if (recipes != null)
        {
            mState.ContinousRecipes = new bool[recipes.Length];
        }

        if (producedTransports != null)
        {
            mState.ContinuousProducedTransports = new bool[producedTransports.Length];
        }
    }

    /// <summary>
    /// Rebuilds the props right away so the displayed models match the current contents before the
    /// first update.
    /// </summary>
    public void init(Structure structure)
    {
        mStructure = structure;

        updateCraftProps();
    }

    public void update(float timeStep)
    {
        if (mUpdateCraftProps)
        {
            updateCraftProps();
            mUpdateCraftProps = false;
        }
    }

    /// <summary>
    /// No refill happens while a recycle or upgrade task targets the structure, or while the recipe
    /// queue already holds the cap.
    /// </summary>
    public void updateContinousProduction()
    {
        EntityManager entityManager = EntityManager.CurrentInstance;

        if (TaskManager.CurrentInstance.anyTasksTargeting<TaskRecycle>(mStructure))
        {
            return;
        }

        if (TaskManager.CurrentInstance.anyTasksTargeting<TaskUpgrade>(mStructure))
        {
            return;
        }

        // Because this returns early, a full recipe queue also blocks transport production, even
        // though transports are never added to this queue.
        if (mState.CraftRecipes.Count >= maxCraftRecipe)
        {
            return;
        }

        updateRecipeContinuousProduction();

        updateTransportContinuousProduction();
    }

    private void updateRecipeContinuousProduction()
    {
        if (mState.CraftRecipes.Count < maxCraftRecipe &&
            mState.ContinousRecipes != null)
        {
            EntityManager entityManager = EntityManager.CurrentInstance;
            // The space, production and hunger figures are computed once before the loop and are
            // not recomputed after each craft in it.
            int predictedFreeSpace = calculatePredictedFreeSpace();
            EntityAmounts predictedProduction = calculatePredictedProduction();
            int hungryPeople = calculateHungryPeople();

            for (int i = 0; i < mState.ContinousRecipes.Length; i++)
            {
                if (mState.ContinousRecipes[i])
                {
                    // Index i of the flag array is applied to the structure type's recipe array,
                    // so both must line up.
                    Recipe recipe = mStructure.getStructureType().getRecipes()[i].Value;
                    // A flagged recipe is queued only when its requirements are met, there is
                    // predicted room for it, its output is still below the limit, no waiting job
                    // for the same recipe is queued, and at least one input type is free
                    // somewhere. Because anyCraftRecipe ignores ready jobs, a recipe can be queued
                    // again while an earlier job of it is already crafting.
                    if (entityManager.areRequirementsMet(recipe) &&
                        predictedFreeSpace >= recipe.calculateRequiredSpace() &&
                        isBelowLimits(recipe, predictedProduction, hungryPeople) &&
                        !anyCraftRecipe(recipe) &&
                        isRecipeDoable(recipe))
                    {
                        craft(recipe);
                        GameGuiManager.CurrentInstance.requestRefresh(mStructure);

                        // Stops once the cap is reached, so the flags later in the array are not
                        // served in this pass.
                        if (mState.CraftRecipes.Count >= maxCraftRecipe)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    private void updateTransportContinuousProduction()
    {
        if (mState.ContinuousProducedTransports != null)
        {
            EntityManager entityManager = EntityManager.CurrentInstance;
            for (int i = 0; i < mState.ContinuousProducedTransports.Length; i++)
            {
                if (mState.ContinuousProducedTransports[i])
                {
                    TransportType transportType = mStructure.getStructureType().getProducedTransports()[i].Value;
                    // A transport is produced only when its requirements are met, no unbuilt one
                    // of that type is pending for this structure, and the limit still allows more;
                    // the recipe queue count plays no part here.
                    if (entityManager.areRequirementsMet(transportType) &&
                        !EntityManager.CurrentInstance.anyUnbuilt(transportType, mStructure) &&
                        LimitsManager.CurrentInstance.getAmountToLimit(transportType) > 0)
                    {
                        mStructure.produceTransport(transportType);
                        GameGuiManager.CurrentInstance.requestRefresh(mStructure);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the first output's resource type is checked. Example: the limit leaves room for 5,
    /// predicted production of that type is 4, so 1 remains and the recipe may be queued; with
    /// predicted 5 it is 0 and it may not, unless the type is cookable or edible and 2 people are
    /// hungry, which raises it to 2.
    /// </summary>
    private bool isBelowLimits(Recipe recipe, EntityAmounts predictedProduction, int hungryPeople)
    {
        if (recipe.hasAnyFlag(EntityFlags.IgnoreLimits))
        {
            return true;
        }

        // The recipe must have at least one output, since entry 0 is read without a check.
        ResourceType resourceType = recipe.getOutputs().getEntry(0).getResourceType();
        int amountToLimit = LimitsManager.CurrentInstance.getAmountToLimit(resourceType);
        amountToLimit -= predictedProduction.getAmount(resourceType);

        if (resourceType.hasAnyFlag(EntityFlags.Cookable | EntityFlags.Edible))
        {
            amountToLimit += hungryPeople;
        }

        return amountToLimit > 0;
    }

    /// <summary>
    /// Sums the outputs of every queued job, ready or not, in all of the player's regular
    /// structures, then subtracts the inputs of those same jobs. A resource that another queued
    /// recipe will consume therefore lowers the predicted amount. A null structure list gives empty
    /// amounts.
    /// </summary>
    public static EntityAmounts calculatePredictedProduction()
    {
        EntityAmounts predictedProduction = new EntityAmounts();

        List<Entity> structures = EntityManager.CurrentInstance.getTeamEntities(Team.Player).getRegularStructures();
        if (structures != null)
        {
            for (int structureIndex = 0; structureIndex < structures.Count; structureIndex++)
            {
                Structure structure = (Structure)structures[structureIndex];
                for (int i = 0, end = structure.getCraftRecipeCount(); i < end; i++)
                {
                    predictedProduction.add(structure.getCraftRecipe(i).getRecipe().getOutputs());                    
                }
            }

            for (int structureIndex = 0; structureIndex < structures.Count; structureIndex++)
            {
                Structure structure = (Structure)structures[structureIndex];
                for (int i = 0, end = structure.getCraftRecipeCount(); i < end; i++)
                {
                    predictedProduction.remove(structure.getCraftRecipe(i).getRecipe().getInputs());
                }
            }          
        }

        return predictedProduction;
    }

    /// <summary>
    /// Counts player humans whose nutrition is critical; isBelowLimits adds one unit of allowance
    /// per such person for cookable or edible outputs.
    /// </summary>
    public static int calculateHungryPeople()
    {
        List<Human> humans = EntityManager.CurrentInstance.getTeamEntities(Team.Player).getHumans();
        int hungryPeople = 0;
        int humansCount = humans.Count;
        for (int i = 0; i < humansCount; i++)
        {
            if (humans[i].getNutrition().isCritical())
            {
                hungryPeople++;
            }
        }
        return hungryPeople;
    }

    /// <summary>
    /// Returns true as soon as any single input type has a free resource anywhere, so a recipe with
    /// no inputs returns false. getRecipeResourceStatus, by contrast, tells some apart from all.
    /// </summary>
    private bool isRecipeDoable(Recipe recipe)
    {
        EntityAmounts entityAmounts = recipe.getInputs();
        EntityManager entityManager = EntityManager.CurrentInstance;
        for (int i = 0, end = entityAmounts.getEntryCount(); i < end; i++)
        {
            EntityAmount entityAmount = entityAmounts.getEntry(i);
            if (entityManager.anyFreeResources(entityAmount.getResourceType()))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Caches one result per queue index for a single updateTasks pass; a slot still equal to
    /// Unknown is computed and then stored.
    /// </summary>
    private ResourceStatus getRecipeResourceStatus(Recipe recipe, ResourceStatus[] resourceStatus, int craftRecipeIndex)
    {
        if (resourceStatus[craftRecipeIndex] == ResourceStatus.Unknown)
        {
            resourceStatus[craftRecipeIndex] = getRecipeResourceStatus(recipe);
        }

        return resourceStatus[craftRecipeIndex];
    }

    /// <summary>
    /// Returns All when every input type has at least one free resource, Some when at least one
    /// does, and None otherwise. Only types are tested, not amounts, so one free item counts even
    /// when the recipe needs three. A recipe with no inputs yields All.
    /// </summary>
    private ResourceStatus getRecipeResourceStatus(Recipe recipe)
    {
        EntityAmounts entityAmounts = recipe.getInputs();
        EntityManager entityManager = EntityManager.CurrentInstance;
        int count = entityAmounts.getEntryCount();

        bool anyResource = false;
        bool allResources = true;
        for (int j = 0; j < count; j++)
        {
            EntityAmount entityAmount = entityAmounts.getEntry(j);
            if (entityManager.anyFreeResources(entityAmount.getResourceType()))
            {
                anyResource = true;
            }
            else
            {
                allResources = false;
            }
        }

        if (allResources)
        {
            return ResourceStatus.All;
        }

        if (anyResource)
        {
            return ResourceStatus.Some;
        }

        return ResourceStatus.None;
    }

    /// <summary>
    /// Tries to mark each queued job ready, which locks its inputs as soon as the structure holds
    /// enough of them unlocked.
    /// </summary>
    public void updateReadyRecipes()
    {
        int count = mState.CraftRecipes.Count;
        for (int i = 0; i < count; i++)
        {
            tryReadyTask(mState.CraftRecipes[i]);
        }
    }

    /// <summary>
    /// Compares the structure's unlocked amount of each input with the required amount. Example: a
    /// recipe needs 2 of a type and the structure holds 3, 2 of them locked by another job, so the
    /// unlocked 1 is below 2 and the result is false. A recipe with no inputs gives true.
    /// </summary>
    public bool areRecipeMaterialsReady(Recipe recipe)
    {
        EntityAmounts entityAmounts = recipe.getInputs();
        for (int i = 0; i < entityAmounts.getEntryCount(); i++)
        {
            EntityAmount entityAmount = entityAmounts.getEntry(i);
            if (mStructure.getContainedAmountWithLockedState(entityAmount.getResourceType(), false) < entityAmount.getAmount())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Only jobs still waiting for materials count as a match; ready jobs of the same recipe are
    /// ignored.
    /// </summary>
    public bool anyCraftRecipe(Recipe recipe)
    {
        int count = mState.CraftRecipes.Count;
        for (int i = 0; i < count; i++)
        {
            CraftRecipe craftRecipe = mState.CraftRecipes[i];
            if (craftRecipe.getRecipe() == recipe && 
                !craftRecipe.isReady())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Starts from the empty resource slots and subtracts, for each job that is ready or whose task
    /// has a performer, the absolute difference between total outputs and total inputs. Example: 5
    /// empty slots and one such job taking 3 inputs and giving 1 output leaves 5 - |1 - 3| = 3.
    /// Jobs that are only waiting are not counted, and the result can drop below zero.
    /// </summary>
    public int calculatePredictedFreeSpace()
    {
        int freeSpace = mStructure.countEmptySlots(SlotType.Resource);
        
        int count = mState.CraftRecipes.Count;
        for (int i = 0; i < count; i++)
        {
            CraftRecipe craftRecipe = mState.CraftRecipes[i];
            Task craftTask = craftRecipe.getTask();

            if (craftRecipe.isReady() ||
                (craftTask != null && craftTask.getPerformerCount() > 0))
            {
                int netResources = Mathf.Abs(craftRecipe.getRecipe().getOutputs().calculateTotalCount() -
                    craftRecipe.getRecipe().getInputs().calculateTotalCount());

                freeSpace -= netResources;
            }
        }

        return freeSpace;
    }

    /// <summary>
    /// The jobs to cancel are gathered first because cancelCrafting removes them from the queue,
    /// which would shift indices during a direct loop.
    /// </summary>
    public void cancelPendingCrafting()
    {
        List<CraftRecipe> craftRecipesToCancel = new List<CraftRecipe>();
        int count = mState.CraftRecipes.Count;
        for (int i = 0; i < count; i++)
        {
            CraftRecipe craftRecipe = mState.CraftRecipes[i];
            if (!craftRecipe.isReady())
            {
                craftRecipesToCancel.Add(craftRecipe);
            }
        }

        int countToCancel = craftRecipesToCancel.Count;
        for (int i = 0; i < countToCancel; i++)
        {
            cancelCrafting(craftRecipesToCancel[i]);
        }
    }

    /// <summary>
    /// Always cancels index 0, since each cancelCrafting call removes that job; the loop ends once
    /// the queue is empty.
    /// </summary>
    public void cancelAllCrafting()
    {
        while (mState.CraftRecipes.Count > 0)
        {
            cancelCrafting(mState.CraftRecipes[0]);
        }
    }

    /// <summary>
    /// A ready job unlocks its inputs first so those items become free again; then its task is
    /// cancelled, and the job is removed from the queue and destroyed.
    /// </summary>
    public void cancelCrafting(CraftRecipe craftRecipe)
    {
        if (craftRecipe.isReady())
        {
            unlockRecipeResources(craftRecipe.getRecipe());
        }

        Task craftTask = craftRecipe.getTask();
        if (craftTask != null)
        {
            TaskManager.CurrentInstance.cancelTask(craftTask);
        }

        onCraftingDone(craftRecipe);
    }

    /// <summary>
    /// lockRecipeResources throws when there are too few unlocked items, and the materials check
    /// just before it ensures enough are present. A fireplace structure also starts its fire when a
    /// job becomes ready.
    /// </summary>
    private void tryReadyTask(CraftRecipe craftRecipe)
    {
        if (!craftRecipe.isReady() &&
            areRecipeMaterialsReady(craftRecipe.getRecipe()))
        {
            craftRecipe.setReady();
            lockRecipeResources(craftRecipe.getRecipe());

            if (mStructure.hasAnyFlag(EntityFlags.Fireplace))
            {
                mStructure.startFire();
            }
        }
    }

    /// <summary>
    /// The Contains check lets this run for a job that is already out of the queue; destroy only
    /// clears the job's ready flag.
    /// </summary>
    private void onCraftingDone(CraftRecipe craftRecipe)
    {
        if (mState.CraftRecipes.Contains(craftRecipe))
        {
            mState.CraftRecipes.Remove(craftRecipe);
        }

        craftRecipe.destroy();
    }

    /// <summary>
    /// Locks one unlocked item per required unit of each input type and throws when the structure
    /// runs out of them partway through.
    /// </summary>
    private void lockRecipeResources(Recipe recipe)
    {
        EntityAmounts entityAmounts = recipe.getInputs();
        for (int i = 0; i < entityAmounts.getEntryCount(); i++)
        {
            int amount = entityAmounts.getEntry(i).getAmount();
            ResourceType resourceType = entityAmounts.getEntry(i).getResourceType();
            for (int j = 0; j < amount; j++)
            {
                Resource resource = mStructure.findItemWithLockedState(resourceType, false);

                if (resource == null)
                {
                    throw new Exception("Could not find resource to lock: " + resourceType + ", for recipe: " + recipe);
                }

                resource.setLocked(true);
            }
        }

        mUpdateCraftProps = true;
    }

    /// <summary>
    /// Unlocks one locked item per required unit and throws when there are fewer locked items of a
    /// type than the recipe needs.
    /// </summary>
    private void unlockRecipeResources(Recipe recipe)
    {
        EntityAmounts entityAmounts = recipe.getInputs();
        for (int i = 0; i < entityAmounts.getEntryCount(); i++)
        {
            int amount = entityAmounts.getEntry(i).getAmount();
            ResourceType resourceType = entityAmounts.getEntry(i).getResourceType();
            for (int j = 0; j < amount; j++)
            {
                Resource resource = mStructure.findItemWithLockedState(resourceType, true);

                if (resource == null)
                {
                    throw new Exception("Could not find resource to unlock: " + resourceType + ", for recipe: " + recipe);
                }

                resource.setLocked(false);
            }
        }

        mUpdateCraftProps = true;
    }

    /// <summary>
    /// Destroys any locked items of each input type in the structure; these items are not tied to a
    /// particular job, but the totals match because every ready job locked exactly its recipe's
    /// inputs.
    /// </summary>
    private void consumeRecipeResources(Recipe recipe)
    {
        EntityAmounts entityAmounts = recipe.getInputs();
        for (int i = 0; i < entityAmounts.getEntryCount(); i++)
        {
            int amount = entityAmounts.getEntry(i).getAmount();
            ResourceType resourceType = entityAmounts.getEntry(i).getResourceType();

            for (int j = 0; j < amount; j++)
            {
                Resource resource = mStructure.findItemWithLockedState(resourceType, true);

                if (resource == null)
                {
                    throw new Exception("Could not find resource to consume: " + resourceType + " in structure: " + mStructure);
                }

                EntityManager.CurrentInstance.destroyPhysicalEntity(resource);
            }
        }

        mUpdateCraftProps = true;
    }

    /// <summary>
    /// The outputs go to the performer when there is one, otherwise into the structure itself.
    /// </summary>
    private void produceRecipeResources(Recipe recipe, Human performer)
    {
        EntityManager entityManager = EntityManager.CurrentInstance;
        EntityAmounts entityAmounts = recipe.getOutputs();

        PhysicalEntity containerEntity;

        if (performer != null)
        {
            containerEntity = performer;
        }
        else
        {
            containerEntity = mStructure;
        }

        entityManager.generateEntities(entityAmounts, containerEntity, GenerationFlags.None);

        mUpdateCraftProps = true;
    }

    public void requestUpdateCraftProps()
    {
        mUpdateCraftProps = true;
    }

    /// <summary>
    /// Advances only ready jobs that need no labor, at speed 1. It returns right after the first
    /// job finishes, because finishing removes that job from the queue and the count and indices
    /// read here would no longer match.
    /// </summary>
    public bool updateLaborlessCraftingProgress(float timeStep)
    {
        int count = mState.CraftRecipes.Count;
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                CraftRecipe craftRecipe = mState.CraftRecipes[i];
                Recipe recipe = craftRecipe.getRecipe();
                if (!recipe.isLaborRequired() && 
                    craftRecipe.isReady())
                {
                    if (increaseRecipeCraftingProgress(craftRecipe, timeStep, null))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The progress step is efficiency * timeStep / craftingTime. Example: a crafting time of 10,
    /// efficiency 0.5 and a timeStep of 1 give 0.05 per call, so 20 calls finish the job. On
    /// completion the locked inputs are consumed before the outputs are produced, and then the job
    /// leaves the queue. A job that is not ready returns false.
    /// </summary>
    public bool increaseRecipeCraftingProgress(CraftRecipe craftRecipe, float timeStep, Human performer)
    {
        Recipe recipe = craftRecipe.getRecipe();
        if (craftRecipe.isReady())
        {
            float performerSpeed = performer != null?performer.getEfficiencyRatio():1.0f;

            if (craftRecipe.increaseProgress(performerSpeed * timeStep / recipe.getCraftingTime()))
            {
                consumeRecipeResources(recipe);
                produceRecipeResources(recipe, performer);
                onCraftingDone(craftRecipe);
                GameGuiManager.CurrentInstance.requestRefresh(mStructure);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Appends a new waiting job with no cap or duplicate check; it becomes ready later through
    /// updateReadyRecipes.
    /// </summary>
    public void craft(Recipe recipe)
    {
        CraftRecipe craftRecipe = new CraftRecipe(recipe, mState.NextCraftRecipeId++);
        mState.CraftRecipes.Add(craftRecipe);
    }

    /// <summary>
    /// Cancellations run before the worker cap check, so freed tasks make room for the
    /// higher-priority job in this same call.
    /// </summary>
    public void updateTasks()
    {
        if (mState.CraftRecipes.Count == 0)
        {
            return;
        }

        // A fresh status cache each pass, indexed by queue position and sized to the current
        // queue.
        ResourceStatus[] resourceStatus = new ResourceStatus[mState.CraftRecipes.Count];

        // A ready labor job without a task makes all tasks of labor jobs still waiting for
        // materials get cancelled, freeing workers for it.
        if (anyPendingReadyRecipes())
        {
            cancelNonReadyTasks();
        }

        // Likewise, a waiting job without a task whose inputs are all available causes tasks of
        // waiting jobs with only some or none available to be cancelled.
        if (anyPendingFullyDoableRecipes(resourceStatus))
        {
            cancelPartiallyDoableTasks(resourceStatus);
        }

        // Int32.MaxValue means no worker cap; otherwise the number of jobs holding a task, counted
        // after the cancellations, must stay below it.
        int maxWorkers = mStructure.getStructureType().getMaxCrafters();
        if (maxWorkers < Int32.MaxValue && countTasks() >= maxWorkers)
        {
            return;
        }

        // The short-circuit creates at most one task per call: a ready job if possible, else a
        // fully available one, else a partly available one.
        if (!createReadyRecipeTasks() &&
            !createTasks(ResourceStatus.All, resourceStatus))
        {
            createTasks(ResourceStatus.Some, resourceStatus);
        }
    }

    private bool anyPendingReadyRecipes()
    {
        int count = mState.CraftRecipes.Count;
        for (int i = 0; i < count; i++)
        {
            CraftRecipe craftRecipe = mState.CraftRecipes[i];
            Recipe recipe = craftRecipe.getRecipe();
            if (recipe.isLaborRequired() &&
                craftRecipe.isReady() &&
                craftRecipe.getTask() == null)
            {
                return true;
            }
        }

        return false;
    }

    private void cancelNonReadyTasks()
    {
        int count = mState.CraftRecipes.Count;
        for (int i = 0; i < count; i++)
        {
            CraftRecipe craftRecipe = mState.CraftRecipes[i];
            Recipe recipe = craftRecipe.getRecipe();
            if (recipe.isLaborRequired() &&
                !craftRecipe.isReady())
            {
                Task task = craftRecipe.getTask();
                if (task != null)
                {
                    TaskManager.CurrentInstance.cancelTask(task);
                }
            }
        }
    }

    /// <summary>
    /// Only the first waiting job of each recipe is examined, since the recipe is marked visited
    /// even when that job already has a task, so later duplicates are never checked.
    /// </summary>
    private bool anyPendingFullyDoableRecipes(ResourceStatus[] resourceStatus)
    {
        List<Recipe> visitedRecipes = new List<Recipe>();
        int count = mState.CraftRecipes.Count;
        for (int i = 0; i < count; i++)
        {
            CraftRecipe craftRecipe = mState.CraftRecipes[i];

            if (!craftRecipe.isReady())
            {
                Recipe recipe = craftRecipe.getRecipe();
                if (!visitedRecipes.Contains(recipe) &&
                    craftRecipe.getTask() == null &&
                    getRecipeResourceStatus(recipe, resourceStatus, i) == ResourceStatus.All)
                {
                    return true;
                }

                visitedRecipes.Add(recipe);
            }
        }

        return false;
    }

    private void cancelPartiallyDoableTasks(ResourceStatus[] resourceStatus)
    {
        int count = mState.CraftRecipes.Count;
        for (int i = 0; i < count; i++)
        {
            CraftRecipe craftRecipe = mState.CraftRecipes[i];
            if (!craftRecipe.isReady())
            {
                Recipe recipe = craftRecipe.getRecipe();
                Task task = craftRecipe.getTask();
                if (task != null)
                {
                    ResourceStatus status = getRecipeResourceStatus(recipe, resourceStatus, i);
                    if (status == ResourceStatus.Some ||
                        status == ResourceStatus.None)
                    {
                        TaskManager.CurrentInstance.cancelTask(task);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the first ready job that needs labor and has no task yet, in queue order.
    /// </summary>
    private bool createReadyRecipeTasks()
    {
        int count = mState.CraftRecipes.Count;
        for (int i = 0; i < count; i++)
        {
            CraftRecipe craftRecipe = mState.CraftRecipes[i];
            if (craftRecipe.isReady() && 
                craftRecipe.getTask() == null &&
                craftRecipe.getRecipe().isLaborRequired())
            {
                craftRecipe.createTask(mStructure);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the same first-waiting-job-per-recipe rule as anyPendingFullyDoableRecipes, and also
    /// needs enough predicted free space; it returns after creating a single task.
    /// </summary>
    private bool createTasks(ResourceStatus requiredResourceStatus, ResourceStatus[] resourceStatus)
    {
        List<Recipe> visitedRecipes = new List<Recipe>();
        int count = mState.CraftRecipes.Count;
        int predictedFreeSpace = calculatePredictedFreeSpace();
        for (int i = 0; i < count; i++)
        {
            CraftRecipe craftRecipe = mState.CraftRecipes[i];
            if (!craftRecipe.isReady())
            {
                Recipe recipe = craftRecipe.getRecipe();
                if (!visitedRecipes.Contains(recipe))
                {
                    if (craftRecipe.getTask() == null &&
                        getRecipeResourceStatus(recipe, resourceStatus, i) == requiredResourceStatus &&
                        predictedFreeSpace >= recipe.calculateRequiredSpace())
                    {
                        craftRecipe.createTask(mStructure);
                        return true;
                    }

                    visitedRecipes.Add(recipe);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The first pass picks one model per resource item in the slots, up to the number of anchors.
    /// The second pass compares each anchor's current child with the chosen model by name, destroys
    /// a mismatch and instantiates the new one, so unchanged anchors keep their objects.
    /// </summary>
    private void updateCraftProps()
    {
        GameObject[] resourceAnchors = mStructure.getResourceAnchors();
        if (resourceAnchors != null)
        {
            int modelsCount = resourceAnchors.Length;
            GameObject[] newModels = new GameObject[modelsCount];
        
            int addedModels = 0;
            int slotCount = mStructure.getSlotCount();

            // Once every anchor has a model the outer loop stops; further items are not shown.
            for (int i = 0; i < slotCount && addedModels < modelsCount; i++)
            {
                Slot slot = mStructure.getSlot(i);
                for (int entryIndex = 0; entryIndex < slot.getAmount(); entryIndex++)
                {
                    ResourceType resourceType = slot.getEntity(entryIndex).getPhysicalEntityType() as ResourceType;
                    if (resourceType != null)
                    {
                        addCraftModel(newModels, resourceType);
                        addedModels++;
                    }
                }
            }

            for (int i = 0; i < modelsCount; i++)
            {
                GameObject anchor = resourceAnchors[i];
                if (anchor == null)
                {
                    throw new Exception("Invalid resource anchor in structure: " + mStructure);
                }

                Transform anchorTransform = anchor.transform;
                // Only the anchor's first child counts as its current model.
                GameObject oldModel = anchorTransform.childCount == 0 ? 
                    null:
                    anchorTransform.GetChild(0).gameObject;

                GameObject newModel = newModels[i];

                // A new instance is needed only when a model is chosen and the anchor has none or
                // one with another name.
                bool shouldInstantiate = newModel != null && 
                    (oldModel == null || 
                    (newModel.name != oldModel.name));

                if (oldModel != null)
                {
                    if (newModel == null || 
                        newModel.name != oldModel.name)
                    {
                        UnityEngine.Object.Destroy(oldModel);
                    }
                }

                if (shouldInstantiate)
                {
                    GameObject instant = GameObject.Instantiate(newModel);
                    instant.setLayerRecursive(GameConstants.StructurePropsLayerIndex);                    
                    // Unity's Instantiate changes the clone's name, so the prefab name is restored
                    // here; otherwise the name comparison would fail and the model would be
                    // rebuilt on every refresh.
                    instant.name = newModel.name;
                    instant.transform.SetParent(anchorTransform, false);
                }
            }
        }
    }

    /// <summary>
    /// The desired position comes from the last recipe in the structure type's list that uses the
    /// resource as an input or output, scaled to the array. Example: 6 anchors, 3 recipes, and the
    /// last match at index 2 give 6 * 2 / 3 = 4. If no recipe uses the resource, the position is 0,
    /// and when every slot is filled the model is dropped.
    /// </summary>
    private void addCraftModel(GameObject[] models, ResourceType resourceType)
    {
        EntityTypeRef<Recipe>[] recipes = mStructure.getStructureType().getRecipes();
        int position = 0;
        for (int recipeIndex = 0; recipeIndex < recipes.Length;recipeIndex++)
        {
            Recipe recipe = recipes[recipeIndex].Value;
            if (recipe.getInputs().getAmount(resourceType) > 0 ||
                recipe.getOutputs().getAmount(resourceType) > 0)
            {
                position = (models.Length * recipeIndex) / (recipes.Length);
            }
        }

        // Try to set the first empty slot starting at the desired position.
        int modelsCount = models.Length;
        for (int i = 0; i < modelsCount; i++)
        {
            // Wraps past the end, so probing from position 4 of 6 tries 4, 5, 0, 1, 2, 3.
            int index = (position + i) % (modelsCount);
            if (models[index] == null)
            {
                models[index] = resourceType.getModelCrafting();
                break;
            }
        }        
    }

    private int countTasks()
    {
        int count = mState.CraftRecipes.Count;
        int count2 = 0;
        for (int i = 0; i < count; i++)
        {
            if (mState.CraftRecipes[i].getTask() != null)
            {
                count2++;
            }
        }

        return count2;
    }

    /// <summary>
    /// Linear search by id; returns null when no queued job has it.
    /// </summary>
    public CraftRecipe findCraftRecipe(int id)
    {
        int count = mState.CraftRecipes.Count;
        for (int i = 0; i < count; i++)
        {
            if (mState.CraftRecipes[i].getId() == id)
            {
                return mState.CraftRecipes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the recipe's index in the structure type's recipe array and returns the flag at that
    /// index; a recipe that is not found gives false.
    /// </summary>
    public bool isRecipeContinous(Recipe recipe)
    {
        EntityTypeRef<Recipe>[] recipes = mStructure.getStructureType().getRecipes();
        
        for (int i = 0; i < mState.ContinousRecipes.Length; i++)
        {
            if (recipe == recipes[i].Value)
            {
                return mState.ContinousRecipes[i];
            }
        }

        return false;
    }

    /// <summary>
    /// Finds the transport's index in the structure type's array and returns the flag at that
    /// index, or false when it is not found.
    /// </summary>
    public bool isProducedTransportContinuous(TransportType transportType)
    {
        EntityTypeRef<TransportType>[] producedTransports = mStructure.getStructureType().getProducedTransports();

        for (int i = 0; i < mState.ContinuousProducedTransports.Length; i++)
        {
            if (transportType == producedTransports[i].Value)
            {
                return mState.ContinuousProducedTransports[i];
            }
        }

        return false;
    }

    public bool hasCraftRecipe(int id)
    {
        int count = mState.CraftRecipes.Count;

        for (int i = 0; i < count; i++)
        {
            if (mState.CraftRecipes[i].getId() == id)
            {
                return true;
            }
        }

        return false;
    }

    public void setRecipeContinuous(int i, bool active)
    {
        mState.ContinousRecipes[i] = active;
    }

    public void setProducedTransportContinuous(int i, bool active)
    {
        mState.ContinuousProducedTransports[i] = active;
    }

    public int getCraftRecipeCount()
    {
        return mState.CraftRecipes.Count;
    }

    public CraftRecipe getCraftRecipe(int i)
    {
        return mState.CraftRecipes[i];
    }

    /// <summary>
    /// An index past the end of the array gives false instead of throwing.
    /// </summary>
    public bool isRecipeContinous(int i)
    {
        return i < mState.ContinousRecipes.Length ? mState.ContinousRecipes[i] : false;
    }

    /// <summary>
    /// A null flag array or an index past its end gives false.
    /// </summary>
    public bool isProducedTransportContinuous(int i)
    {
        return mState.ContinuousProducedTransports != null && i < mState.ContinuousProducedTransports.Length ?
            mState.ContinuousProducedTransports[i] :
            false;
    }

    /// <summary>
    /// Only the nested state is written; the owning structure and the dirty flag are not, so init
    /// has to run again after loading.
    /// </summary>
    public void serialize(Serializer serializer, SerializerState serializerState)
    {
        serializer.serialize(mState, serializerState);
    }

    public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }

    /// <summary>
    /// Takes the first ready job, unlocks its inputs, drops it from the queue and returns an
    /// unlocked item of its first input type from the structure, or null when there is no ready
    /// job.
    /// </summary>
    public Resource extractEmergencyFood()
    {
        int count = getCraftRecipeCount();
        if (count > 0)
        {
            for (int i = 0; i < count; i++)   
            {
                CraftRecipe recipe = getCraftRecipe(i);
                if (recipe.isReady())
                {
                    unlockRecipeResources(recipe.getRecipe());
                    mState.CraftRecipes.Remove(recipe);

                    return mStructure.findItemWithLockedState(recipe.getRecipe().getInputs().getEntry(0).getResourceType(), false);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// True when at least one queued job has its inputs locked.
    /// </summary>
    public bool anyReadyRecipes()
    {
        int count = getCraftRecipeCount();
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                CraftRecipe recipe = getCraftRecipe(i);
                if (recipe.isReady())
                {
                    return true;
                }
            }
        }

        return false;
    }
}

}
