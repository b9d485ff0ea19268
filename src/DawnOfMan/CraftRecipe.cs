/*
 * Represents one queued crafting job: its recipe, an id from the queue, whether its inputs are
 * locked (ready), its progress from 0 to 1, and a reference to its worker task. These are kept in
 * a single save state that is serialized as a unit, and progress may only advance once the job is
 * ready.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
public class CraftRecipe : SelfSerializable
{
    /// <summary>
    /// The most extra input units a task may gather beyond what the recipe needs, used only for
    /// continuous laborless recipes with a single input.
    /// </summary>
    private const int OptionalResources = 2;

    private class SaveState
    {
        public int Id;
        public bool Ready;
        public EntityTypeRef<Recipe> Recipe;
        public float Progress;
        public TaskRef Task;
    }
    private SaveState mSaveState = new SaveState();

    public CraftRecipe()
    {

    }

    public CraftRecipe(Recipe recipe, int id)
    {
        mSaveState.Recipe = new EntityTypeRef<Recipe>(recipe);
        mSaveState.Progress = 0.0f;
        mSaveState.Id = id;
    }

    public void destroy()
    {
        mSaveState.Ready = false;
    }

    /// <summary>
    /// Throws unless the job is ready; otherwise it adds the step, clamps progress at 1, and
    /// returns true once progress reaches 1.
    /// </summary>
    public bool increaseProgress(float step)
    {
        if (!mSaveState.Ready)
        {
            throw new Exception("Trying to increase progress of a non ready task");
        }

        mSaveState.Progress += step;
        if (mSaveState.Progress >= 1.0f)
        {
            mSaveState.Progress = 1.0f;
            return true;
        }

        return false;
    }

    public Recipe getRecipe() { return mSaveState.Recipe.Value; }
    public float getProgress() { return mSaveState.Progress; }
    public Task getTask() { return mSaveState.Task.Value; }

    public bool isReady()
    {
        return mSaveState.Ready;
    }

    public bool isDone()
    {
        return mSaveState.Progress >= 1.0f;
    }

    public void setReady()
    {
        mSaveState.Ready = true;
    }

    public void createTask(Structure structure)
    {
        EntityAmounts optionalResources = null;
        Recipe recipe = mSaveState.Recipe.Value;

        // Add optional resources to fill for continous production in 
        // simple recipes
        if (recipe.countInputs() == 1 &&
            structure.isProductionContinuous(recipe) &&
            !recipe.isLaborRequired())
        {
            // One empty slot is held back. Example: 4 empty slots give min(3, 2) = 2 extra units,
            // while 1 empty slot gives 0, so nothing extra is requested.
            int count = Mathf.Min(structure.countEmptySlots(SlotType.Resource) - 1, OptionalResources);
            if (count > 0)                
            {
                optionalResources = new EntityAmounts();
                optionalResources.add(recipe.getInputs().getEntry(0).getResourceType(), count);
            }
        }

        Task task = TaskManager.CurrentInstance.createTaskCraft(structure, this, optionalResources);
        mSaveState.Task = new TaskRef(task);

        // The task takes the structure's current priority when it is created.
        task.setHighPriority(structure.isHighPriority());
    }

    public void serialize(Serializer serializer, SerializerState serializerState)
    {        
        serializer.serialize(mSaveState, serializerState);
    }

    public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {        
        deserializer.deserialize(mSaveState, deserializerState);
    }

    public int getId()
    {
        return mSaveState.Id;
    }

    public override string ToString()
    {
        return mSaveState.Recipe.getId();
    }
}

}
