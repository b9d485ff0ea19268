/*
 * Delegate that returns an int array of values.
 */
using UnityEngine;

namespace MeldeMex
{
public delegate int[] ValuesCallback();
}
