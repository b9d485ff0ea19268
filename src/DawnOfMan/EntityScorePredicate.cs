/*
 * Entity test taking a Unity position and parameter, able to change score by reference.
 */
using UnityEngine;

namespace DawnOfMan
{
	public delegate bool EntityScorePredicate<T>(T entity, Vector3 position, object parameter, ref float score);
}
