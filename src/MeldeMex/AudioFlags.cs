/*
 * Audio playback bits for loop and fade, combinable with bitwise OR.
 */
using System;
using UnityEngine;

namespace MeldeMex
{
[Flags]
public enum AudioFlags
{
	None = 0,
    Loop = 1 << 0,
    Fade = 1 << 1
};
}
