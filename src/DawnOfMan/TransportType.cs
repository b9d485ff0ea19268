/*
 * Buildable transport type: load replaces the model list with a single prefab located beside the
 * data file and named from the file name, then reads the animation. It is always a Transport
 * category, uses simple selection and sits on the humans layer.
 */
using MeldeMex;
using System.IO;
using UnityEngine;

namespace DawnOfMan
{
    public class TransportType : BuildableType
    {
        private class State
        {
            public AnimationType Animation = AnimationType.Pulling;
        }
        private State mState = new State();
        private Transform mAmchor;

        public override void load(string path)
        {
            // The id comes from the file name, not from getId.
            string id = Path.GetFileNameWithoutExtension(path);
            var directory = Path.GetDirectoryName(path);

            base.load(path);
            // Any models base.load set are discarded in favour of exactly one.
            mModels = new GameObject[1];
            var modelPath = directory + "/Prefab" + Util.lowerCaseToCamelCase(id);
            mModels[0] = ResourceUtil.load<GameObject>(modelPath);
            Deserializer.deserializePath(path, mState);
        }

        public AnimationType getAnimation()
        {
            return mState.Animation;
        }

        public override BuildableCategory getCategory()
        {
            return BuildableCategory.Transport;
        }

        public override SelectionMode getSelectionMode()
        {
            return SelectionMode.Simple;
        }

        public override int getLayer()
        {
            return GameConstants.HumansLayerIndex;
        }
    }
}
