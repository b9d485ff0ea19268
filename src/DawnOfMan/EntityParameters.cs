/*
 * Carries the settings used to create an entity: a position and rotation plus optional age or
 * years, gender, name, team, build progress, pending materials, variant, wall model, length and
 * producing structure. Each constructor fills only one group of these and leaves the rest at the
 * field defaults. A reader of the getters therefore sees a Count enum value, a variant of -1, a
 * null reference or a length of 0 wherever that group was not supplied. snapToFloor can later move
 * the position, and for floor-aligned types the rotation, onto the floor for a given entity type.
 */
using UnityEngine;


namespace DawnOfMan {
    public class EntityParameters {
        /// <summary>
        /// Starts at 1 for every constructor except the length constructor, which sets 0, and the
        /// two variant constructors, which take it as an argument.
        /// </summary>
        private float                   mBuildProgress = 1;
        private float                   mLength;
        private EntityAmounts           mPendingMaterials;
        private Vector3                 mPosition;
        private Quaternion              mRotation;
        private int                     mVariant = -1;
        private int                     mYearsOld = 0;
        /// <summary>
        /// Age and years old come from different constructors: the age constructor fixes years at
        /// 0, while the years constructor leaves age at Count.
        /// </summary>
        private Age                     mAge = Age.Count;
        private Gender                  mGender = Gender.Count;
        private string                  mName = null;
        private Structure               mProducerStructure = null;
        private WallModel               mWallModel = WallModel.Count;
        private Team                    mTeam = Team.Count;
        /// <summary>
        /// The default rotation is new Quaternion(), whose four components are all zero; it is not
        /// Quaternion.identity.
        /// </summary>
        public EntityParameters(Vector3 position, Quaternion rotation = new Quaternion(), Age age = Age.Count, Gender gender = Gender.Count, string name = null) {
            mPosition = position;
            mRotation = rotation;
            mAge = age;
            mYearsOld = 0;
            mGender = gender;
            mName = name;
        }
        public EntityParameters(Vector3 position, Quaternion rotation, int yearsOld, Gender gender, string name = null) {
            mPosition = position;
            mRotation = rotation;
            mYearsOld = yearsOld;
            mAge = Age.Count;
            mGender = gender;
            mName = name;
        }
        /// <summary>
        /// Only team, position and rotation are set; every other field keeps its declared default,
        /// including a build progress of 1.
        /// </summary>
        public EntityParameters(Vector3 position, Quaternion rotation, Team team) {
            mPosition = position;
            mRotation = rotation;
            mTeam = team;
        }
        /// <summary>
        /// Only constructor that sets mLength, and it marks the build as not started by setting
        /// progress to 0.
        /// </summary>
        public EntityParameters(Vector3 position, Quaternion rotation, EntityAmounts pendingMaterials, float length) {
            mPosition = position;
            mRotation = rotation;
            mPendingMaterials = pendingMaterials;
            mLength = length;
            mBuildProgress = 0;
        }
        public EntityParameters(Vector3 position, Quaternion rotation, int variant, float buildProgress, EntityAmounts pendingMaterials, WallModel wallModel = WallModel.Count) {
            mPosition = position;
            mRotation = rotation;
            mVariant = variant;
            mWallModel = wallModel;
            mBuildProgress = buildProgress;
            mPendingMaterials = pendingMaterials;
        }
        public EntityParameters(Vector3 position, Quaternion rotation, int variant, float buildProgress, EntityAmounts pendingMaterials, Structure producerStructure) {
            mPosition = position;
            mRotation = rotation;
            mVariant = variant;
            mProducerStructure = producerStructure;
            mBuildProgress = buildProgress;
            mPendingMaterials = pendingMaterials;
        }
        public Vector3 getPosition() {
            return mPosition;
        }
        public Quaternion getRotation() {
            return mRotation;
        }
        public Age getAge() {
            return mAge;
        }
        public int getYearsOld() {
            return mYearsOld;
        }
        public Gender getGender() {
            return mGender;
        }
        public string getName() {
            return mName;
        }
        /// <summary>
        /// Position, name, gender and age are the only fields with setters; the rest change after
        /// construction only through snapToFloor.
        /// </summary>
        public void setPosition(Vector3 position) {
            mPosition = position;
        }
        public void setName(string name) {
            mName = name;
        }
        public int getVariant() {
            return mVariant;
        }
        public void setGender(Gender gender) {
            mGender = gender;
        }
        public void setAge(Age age) {
            mAge = age;
        }
        public WallModel getWallModel() {
            return mWallModel;
        }
        public float getBuildProgress() {
            return mBuildProgress;
        }
        public EntityAmounts getPendingMaterials() {
            return mPendingMaterials;
        }
        public float getLength() {
            return mLength;
        }
        public Team getTeam() {
            return mTeam;
        }
        public Structure getProducerStructure() {
            return mProducerStructure;
        }
        /// <summary>
        /// Every entity type has its position replaced by GameUtil.floorPosition; only
        /// floor-aligned types also get a new rotation.
        /// </summary>
        public void snapToFloor(EntityType entityType) {
            if (entityType.isAlignedToFloor()) {
                Vector3 normal;
                // The old rotation applied to MeldeMex.Constants.Vector3Right gives the direction
                // kept for the new facing.
                Vector3 forward = mRotation * MeldeMex.Constants.Vector3Right;
                mPosition = GameUtil.floorPosition(mPosition, out normal);
                // The new facing is the cross product of that direction and the returned normal,
                // so it is perpendicular to both. LookRotation is given no up vector, so it uses
                // Vector3.up rather than the normal.
                mRotation = Quaternion.LookRotation(Vector3.Cross(forward, normal));
            } else {
                mPosition = GameUtil.floorPosition(mPosition);
            }
        }
    }
}
