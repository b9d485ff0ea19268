/*
 * Models a stretch of shoreline between two Hermite splines that holds fish and mud amounts kept
 * within 0 to 1, saved and restored through a condensed serialized state. Its geometry yields a
 * position, tangent, lake-facing normal and rough distance. It also builds a flat outline mesh at
 * water height for highlighting. That mesh is two sampled ribbons along the splines plus two
 * straight segments joining their ends, wrapped in a game object whose mesh and material are
 * registered with CleanupBehaviour.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class Bank : SelfSerializable
    {
        /// <summary>
        /// Holds the only fields that serialize and deserialize write and read; the splines,
        /// position and lake center are not part of it.
        /// </summary>
        private class SaveState
        {
            public int Index;
            public float FishAmount;
            public float MudAmount;
        }

        public HermiteSpline mSpline1;
        public HermiteSpline mSpline2;
        public Vector3 mPosition;
        /// <summary>
        /// Optional; when null, getNormal orients against the bank's midpoint instead.
        /// </summary>
        public Vector3? mLakeCenter;

        private const float SelectionLineWidth = 0.25f;
        private SaveState mSaveState = new SaveState();

        public Bank()
        {
        }

        public Bank(int index, HermiteSpline spline1, HermiteSpline spline2, Vector3? lakeCenter)
        {
            // A new bank starts full, with both amounts at 1, which isModified treats as
            // untouched.
            mSaveState.FishAmount = 1.0f;
            mSaveState.MudAmount = 1.0f;
            mSaveState.Index = index;
            mSpline1 = spline1;
            mSpline2 = spline2;
            mLakeCenter = lakeCenter;

            // Position is the average of the two splines' points at parameter 0.5.
            mPosition = 0.5f * (mSpline1.calculatePosition(0.5f) + mSpline2.calculatePosition(0.5f));
        }

        /// <summary>
        /// Copies only the fish and mud amounts, leaving this bank's index and geometry as they
        /// are.
        /// </summary>
        public void initState(Bank bank)
        {
            mSaveState.FishAmount = bank.mSaveState.FishAmount;
            mSaveState.MudAmount = bank.mSaveState.MudAmount;
        }

        public float getFishAmount()
        {
            return mSaveState.FishAmount;
        }

        public float getMudAmount()
        {
            return mSaveState.MudAmount;
        }

        public void decreaseFishAMount(float amount)
        {
            // Amounts are clamped to 0..1; for example 0.3 minus 0.5 yields 0, not -0.2.
            mSaveState.FishAmount -= amount;
            if (mSaveState.FishAmount < 0.0f)
            {
                mSaveState.FishAmount = 0.0f;
            }
        }

        public void increaseFishAmount(float amount)
        {
            mSaveState.FishAmount += amount;
            if (mSaveState.FishAmount > 1.0f)
            {
                mSaveState.FishAmount = 1.0f;
            }
        }

        public void decreaseMudAMount(float amount)
        {
            mSaveState.MudAmount -= amount;
            if (mSaveState.MudAmount < 0.0f)
            {
                mSaveState.MudAmount = 0.0f;
            }
        }

        public void increaseMudAmount(float amount)
        {
            mSaveState.MudAmount += amount;
            if (mSaveState.MudAmount > 1.0f)
            {
                mSaveState.MudAmount = 1.0f;
            }
        }

        public int getIndex()
        {
            return mSaveState.Index;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serializeCondensed(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserializeCondensed(mSaveState, deserializerState);
        }

        /// <summary>
        /// True once either amount has dropped below full; for example fish 0.99 with mud 1 counts
        /// as modified.
        /// </summary>
        public bool isModified()
        {
            return mSaveState.MudAmount < 1.0f || mSaveState.FishAmount < 1.0f;
        }

        public Mesh createSelectionMesh()
        {
            // Used only for list capacity hints; the sampling count is set separately in addData.
            var points = 50; // Spline sampling points

            var mesh = new Mesh();
            var vertices = new List<Vector3>(points * 4);
            var triangles = new List<int>(points * 4 * 3 + 6);

            // Each helper reads vertices.Count as its base index before appending, so its triangle
            // indices stay correct however many vertices earlier calls added.
            addData(mSpline1, vertices, triangles);
            addData(mSpline2, vertices, triangles);

            addSegment(mSpline1.calculatePosition(0.0f), mSpline2.calculatePosition(0.0f), vertices, triangles);
            addSegment(mSpline1.calculatePosition(1.0f), mSpline2.calculatePosition(1.0f), vertices, triangles);

            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();

            return mesh;
        }

        private void addSegment(Vector3 point1, Vector3 point2, List<Vector3> vertices, List<int> indices)
        {
            // Vertices are placed 0.1 above the current water height, so the whole outline lies on
            // one horizontal plane.
            var waterHeight = TerrainManager.CurrentInstance.getWaterHeight() + 0.1f;

            var offset = vertices.Count;

            // Builds a quad 2 × 0.25 wide across the straight line from point1 to point2, using a
            // horizontal normal perpendicular to that line.
            var forcedTangent = (point2 - point1).normalized;
            var normal = Vector3.Cross(Constants.Vector3Up, forcedTangent).normalized;
            var left1 = point1 - (normal * SelectionLineWidth);
            var right1 = point1 + (normal * SelectionLineWidth);
            var left2 = point2 - (normal * SelectionLineWidth);
            var right2 = point2 + (normal * SelectionLineWidth);

            left1.y = waterHeight;
            right1.y = waterHeight;
            left2.y = waterHeight;
            right2.y = waterHeight;

            vertices.Add(left1);
            vertices.Add(right1);
            vertices.Add(left2);
            vertices.Add(right2);

            indices.Add(offset + 1);
            indices.Add(offset);
            indices.Add(offset + 2);

            indices.Add(offset + 1);
            indices.Add(offset + 2);
            indices.Add(offset + 3);
        }

        private void addData(HermiteSpline spline, List<Vector3> vertices, List<int> indices)
        {
            var waterHeight = TerrainManager.CurrentInstance.getWaterHeight() + 0.1f;

            var samplePoints = 50;

            var offset = vertices.Count;

            var tangent = Vector3.zero;
            var normal = Vector3.zero;
            
            for (var i = 0; i < samplePoints; ++i)
            {
                // inter runs from 0 to 1 inclusive over 50 samples, in steps of 1/49.
                var inter = (float) i / (samplePoints - 1);
                var pos = spline.calculatePosition(inter);
                
                // The tangent is taken at the next sample's parameter; the last sample has no next
                // one, so it reuses the previous normal.
                if (i < samplePoints - 1)
                {
                    var nextInter = (float) (i + 1) / (samplePoints - 1);
                    tangent = spline.calculateTangent(nextInter).normalized;
                    normal = Vector3.Cross(tangent, Vector3.up);
                }

                // Offsets of ±0.25 along the horizontal normal give a 0.5-wide ribbon, with vertex
                // 2k on the left and 2k+1 on the right for sample k.
                var left = pos + (normal * SelectionLineWidth);
                var right = pos - (normal * SelectionLineWidth);

                left.y = waterHeight;
                right.y = waterHeight;

                vertices.Add(left);
                vertices.Add(right);
            }

            // index is 98, so i takes the even values 0 to 96, giving 49 quads of two triangles
            // each between consecutive sample pairs.
            for (int index = samplePoints * 2 - 2, i = 0; i < index; i += 2)
            {
                indices.Add(offset + i + 1);
                indices.Add(offset + i);
                indices.Add(offset + i + 2);

                indices.Add(offset + i + 1);
                indices.Add(offset + i + 2);
                indices.Add(offset + i + 3);
            }
        }

        public GameObject createSelectionObject()
        {
            return createSelectionObject(GuiSettings.Instance.SelectionOutlineColor);
        }
        
        /// <summary>
        /// The renderer's material accessor yields a per-object material instance, which is tinted
        /// and registered with CleanupBehaviour together with the mesh.
        /// </summary>
        public GameObject createSelectionObject(Color color, string name = "Selection Object")
        {
            var mesh = createSelectionMesh();

            var obj = new GameObject();
            obj.name = name;
            var meshFilter = obj.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;

            var meshRenderer = obj.AddComponent<MeshRenderer>();
            meshRenderer.material = GlobalResources.getMaterial(GlobalMaterial.SelectionCircle);
            meshRenderer.material.color = color;

            var cleanupBehaviour = obj.AddComponent<CleanupBehaviour>();
            cleanupBehaviour.addMaterial(meshRenderer.material);
            cleanupBehaviour.addMesh(mesh);

            return obj;
        }

        public bool validate()
        {
            
            return true;
        }

        public Vector3 getPosition()
        {
            return mPosition;
        }

        public Vector3 getNormal(Vector3 refPosition)
        {
            // Find normal using exact point
            var length = Vector3.Distance(mSpline1.getPoint2(), mSpline1.getPoint1());
            // Projects refPosition onto the straight chord between mSpline1's endpoints to pick a
            // spline parameter. For example, a chord of length 10 and a projection of 4 give inter
            // 0.4, and projections past either end clamp to 0 or 1. The tangent there is crossed
            // with up to get a horizontal normal.
            var inter = Mathf.Clamp01(Vector3.Dot((mSpline1.getPoint2() - mSpline1.getPoint1()).normalized, refPosition - mSpline1.getPoint1()) / length);
            var normal = Vector3.Cross(mSpline1.calculateTangent(inter), Constants.Vector3Up);
            
            // Fix normal
            var delta = mLakeCenter != null ? (mLakeCenter.Value - refPosition).normalized : (mPosition - refPosition).normalized;
            // Flips the normal when it points away from the lake center, or from the bank's
            // midpoint when there is none, so the result faces toward it.
            if (Vector3.Dot(delta, normal) < 0.0)
            {
                normal = -normal;
            }

            return normal;
        }

        public Vector3 getTangent()
        {
            // Averages the two splines' tangents at parameter 0.5 and normalizes the sum.
            return (mSpline1.calculateTangent(0.5f) + mSpline2.calculateTangent(0.5f)).normalized;
        }

        /// <summary>
        /// Approximates the distance as the nearest of six points, each spline's start, middle and
        /// end, rather than the true distance to the curves. Squared distances are compared and one
        /// square root is taken at the end.
        /// </summary>
        public float calculateDistance(Vector3 position)
        {
            var dist = (position - mSpline1.calculatePosition(0.0f)).sqrMagnitude;

            dist = Mathf.Min(dist, (position - mSpline1.calculatePosition(0.5f)).sqrMagnitude);
            dist = Mathf.Min(dist, (position - mSpline1.calculatePosition(1.0f)).sqrMagnitude);

            dist = Mathf.Min(dist, (position - mSpline2.calculatePosition(0.0f)).sqrMagnitude);
            dist = Mathf.Min(dist, (position - mSpline2.calculatePosition(0.5f)).sqrMagnitude);
            dist = Mathf.Min(dist, (position - mSpline2.calculatePosition(1.0f)).sqrMagnitude);
            
            return Mathf.Sqrt(dist);
        }
    }
}
