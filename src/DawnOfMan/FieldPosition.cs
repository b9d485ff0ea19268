/*
 * Pairs a world position with a flag saying whether it is usable. Both values are set only in the
 * constructor and are only read afterwards.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class FieldPosition
    {
        private Vector3 mPosition;
        private bool mValid;

        public FieldPosition(Vector3 position, bool valid)
        {
            mPosition = position;
            mValid = valid;
        }

        public Vector3 getPosition()
        {
            return mPosition;
        }

        public bool isValid()
        {
            return mValid;
        }
    }
}
