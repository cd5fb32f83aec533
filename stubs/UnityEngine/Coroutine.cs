// Stand-in for the Unity engine: the things a coroutine can yield (YieldInstruction, Coroutine,
// WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, AsyncOperation).
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal bool m_bDone;
		internal object m_wait;          // what the routine waits on (null: the next frame)
		internal int m_nFrame;           // frame in which it last yielded
		internal double m_dResumeTime;   // for WaitForSeconds
		internal Coroutine m_parent;     // a coroutine waiting for this one to finish
		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_fSeconds;
		public WaitForSeconds(float seconds) { m_fSeconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_bDone;
		public bool isDone { get { return m_bDone; } }
		public int priority { get; set; }
		internal AsyncOperation(bool bDone) { m_bDone = bDone; }
	}
}
