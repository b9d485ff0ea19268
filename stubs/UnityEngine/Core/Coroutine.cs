// Stand-in for the Unity engine (UnityEngine): YieldInstruction, WaitForEndOfFrame and Coroutine; a script's routine that Engine resumes each frame, or at the frame's end.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoutine;
		// the frame it last ran in, and whether it waits for the end of a frame
		internal int mFrame;
		internal bool mEndOfFrame;
	}
}
