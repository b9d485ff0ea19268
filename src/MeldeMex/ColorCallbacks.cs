/*
 * Delegate that takes nothing and returns a UnityEngine Color.
 */
using UnityEngine;

namespace MeldeMex
{
public delegate Color ColorCallback();
}
