/*
 * Base class for disasters. Subclasses override the empty lifecycle hooks init, update, tick and
 * destroy. The getters supply timing, ambient sound, allowed season, icon and morale decrease, and
 * their defaults apply when a subclass does not override them.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public abstract class Disaster
    {
        protected Disaster()
        {
        }

        public virtual void init()
        {
        }

        public virtual void update(float intensity)
        {
        }

        public virtual void tick(float intensity)
        {
        }

        public virtual void destroy()
        {
        }

        /// <summary>
        /// Default total length, paired with a default variance and fade time of 20 each in the
        /// methods below.
        /// </summary>
        public virtual float getTotalTime()
        {
            return 180;
        }

        public virtual float getTotalTimeVariance()
        {
            return 20;
        }

        public virtual float getFadeTime()
        {
            return 20;
        }

        public virtual SfxDefinitionAmbient getAmbientSound()
        {
            return null;
        }

        public virtual string getAllowedSeason()
        {
            return null;
        }

        public virtual Texture2D getIcon()
        {
            return null;
        }

        public virtual float getMoraleDecrease()
        {
            return 0;
        }
    }
}
