/*
 * Records what selecting a physical entity changed so it can be undone: the selection object, the
 * shaders its renderers had and the meshes its filters had. Originals are registered through
 * addShaders and addMesh, and destroy puts them back, removes the selection object and disposes of
 * a temporary entity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class SelectionEntry
    {
        private PhysicalEntity                                              mEntity;
        private GameObject                                                  mSelectionObject        = null;
        private List<KeyValuePair<Renderer, Shader[]>>                      mOriginalShaders        = null;
        private List<KeyValuePair<MeshFilter, Mesh>>                        mOriginalMeshes         = null;

        public SelectionEntry(PhysicalEntity entity)
        {
            mEntity = entity;
            mOriginalShaders    = new List<KeyValuePair<Renderer, Shader[]>>();
            mOriginalMeshes     = new List<KeyValuePair<MeshFilter, Mesh>>();
        }
        public void setSelectionObject(GameObject selectionObject)
        {
            mSelectionObject = selectionObject;
        }
        public PhysicalEntity getEntity()
        {
            return mEntity;
        }
        public void addShaders(Renderer renderer, Shader[] shaders)
        {
            mOriginalShaders.Add(new KeyValuePair<Renderer, Shader[]>(renderer, shaders));
        }
        public void addMesh(MeshFilter filter, Mesh mesh)
        {
            mOriginalMeshes.Add(new KeyValuePair<MeshFilter, Mesh>(filter, mesh));
        }
        public void destroy(bool keepTemporaryEntity = false)
        {
            // A temporary entity is destroyed together with the entry unless keepTemporaryEntity
            // is set.
            if(mEntity.isTemporary() && ! keepTemporaryEntity)
            {
                mEntity.destroy();
            }

            Object.Destroy(mSelectionObject);
            mSelectionObject = null;

            foreach (KeyValuePair<Renderer, Shader[]> pair in mOriginalShaders)
            {
                // Unity's null check is also true for destroyed renderers, so those are skipped.
                // Shaders are restored by position, so shaders[i] goes back onto material i.
                if (pair.Key != null)
                {
                    Renderer    renderer    = pair.Key;
                    Shader[]    shaders     = pair.Value;
                    Material[]  materials   = renderer.materials;
                    for (int i = 0; i < materials.Length; i++)
                    {
                        materials[i].shader = shaders[i];
                    }
                }
            }
            mOriginalShaders.Clear();

            foreach (KeyValuePair<MeshFilter, Mesh> pair in mOriginalMeshes)
            {
                if (pair.Key != null)
                {
                    // The mesh now on the filter is destroyed before the original is put back, so
                    // the replacement does not linger.
                    Object.Destroy(pair.Key.mesh);
                    pair.Key.mesh = pair.Value;
                }
            }
            // With both lists cleared, a repeated destroy has nothing left to restore.
            mOriginalMeshes.Clear();
        }
    }
}
