/*
 * Entity type built from a tree reference, copying only its name and id.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class TreeEntityType : PhysicalEntityType
    {
        public TreeEntityType(TreeRef treeRef)
        {
            mName = treeRef.getName();
            mId = treeRef.getId();
        }
    }}
