/*
 * Pairs a model with an integer amount that getRatio reads as a percentage, so an amount of 40
 * gives a ratio of 0.4.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class PartialModel
    {
        int mAmount;
        GameObject mModel;

        public PartialModel(GameObject model, int amount)
        {
            mModel = model;
            mAmount = amount;
        }

        public float getRatio()
        {
            return mAmount * 0.01f;
        }

        public int getAmount()
        {
            return mAmount;
        }

        public GameObject getModel()
        {
            return mModel;
        }
    }
}
