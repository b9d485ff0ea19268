/*
 * Defines the placement preview contract. updatePosition moves the preview,
 * updateSecondaryPosition supplies a second point for double-position types, modify rotates it,
 * isValid and place commit it, and destroy tears it down. The defaults describe a single-point,
 * unmodifiable preview with no hint, the standard placed sound and no variants.
 */
using UnityEngine;

namespace DawnOfMan
{
    public abstract class PlacedEntity
    {
        protected PlacedEntity()
        {
        }

        public abstract void updatePosition(Vector3 position);

        public virtual bool isDoublePosition()
	{
	    return false;
	}

        public virtual bool isModifiable()
	{
	    return false;
	}

        public virtual void modify(float direction)
	{
	}

        /// <summary>
        /// In PlacedBuildable, a false result comes with errorMessage set to the reason.
        /// </summary>
        public abstract bool place(ref string errorMessage);

        public virtual void updateSecondaryPosition(Vector3 position)
	{
	}

        public abstract void destroy();

        public virtual string getHint()
        {
            return string.Empty;
        }

        public abstract bool isValid();

        public virtual MeldeMex.SfxDefinition2D getPlaceSound()
        {
            return AudioList<AudioListGameUi>.Instance.StructurePlaced;
        }

        public virtual void resetVariant()
        {
        }
    }
}
