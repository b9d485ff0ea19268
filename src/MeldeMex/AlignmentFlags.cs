/*
 * Combinable alignment bits for left, right, bottom and top, valued 1 to 8.
 */
using System;
using UnityEngine;

namespace MeldeMex
{
[Flags]
public enum                 AlignmentFlags
    {
	None = 0,
	Left = 1,
	Right = 2,
	Bottom = 4,
	Top = 8
	};
}
