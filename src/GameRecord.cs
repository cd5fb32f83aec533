/*
 * A recorded run on a premade track, kept so a later run can race against it: AsyncRaceMode
 * records the player as a list of frames, sampled at k_fFrameRate, each holding typed events
 * (position, heading, TV rating), and plays the same record back as a ghost. A record with no
 * frames is a fresh one to record into, limited to TimeLimit seconds; once a recording reaches the
 * finish, Duration is the time it took.
 */
using System.Collections.Generic;

public class GameRecord
{
	/// <summary>
	/// Frames are stamped by count at this rate, the rate AsyncRaceMode samples at.
	/// </summary>
	const float k_fFrameRate = 30f;

	public struct Vec2
	{
		public float x;
		public float y;

		public Vec2(float fX, float fY)
		{
			x = fX;
			y = fY;
		}
	}

	public struct Frame
	{
		public float m_timeStart;	// seconds from the start of the run
		public int m_nFirstEvent;	// index into Events of the frame's first event
		public int m_nNumEvents;
	}

	public struct Event
	{
		public int m_nType;			// caller's event type, e.g. position, rotation or rating
		public object m_data;
	}

	private PremadeTrack m_track;
	private float m_fTimeLimit;
	private float m_fDuration;
	private List<Frame> m_frames = new List<Frame>();
	private List<Event> m_events = new List<Event>();

	public GameRecord(PremadeTrack track, float fTimeLimit)
	{
		m_track = track;
		m_fTimeLimit = fTimeLimit;
		m_fDuration = fTimeLimit;
	}

	public PremadeTrack Track { get { return m_track; } }
	public float TimeLimit { get { return m_fTimeLimit; } }
	public float Duration { get { return m_fDuration; } }
	public List<Frame> Frames { get { return m_frames; } }
	public int NumFrames { get { return m_frames.Count; } }
	public List<Event> Events { get { return m_events; } }

	/// <summary>
	/// Opens a new frame; the events added until EndFrame belong to it.
	/// </summary>
	public void StartFrame()
	{
		Frame frame = new Frame();
		frame.m_timeStart = m_frames.Count / k_fFrameRate;
		frame.m_nFirstEvent = m_events.Count;
		frame.m_nNumEvents = 0;
		m_frames.Add(frame);
	}

	public void AddEvent(int nType, object data)
	{
		Event e = new Event();
		e.m_nType = nType;
		e.m_data = data;
		m_events.Add(e);
	}

	/// <summary>
	/// Closes the open frame. bFinished says the run reached its finish on this frame, which
	/// fixes the record's Duration at this frame's time.
	/// </summary>
	public void EndFrame(bool bFinished)
	{
		int nFrame = m_frames.Count - 1;
		Frame frame = m_frames[nFrame];
		frame.m_nNumEvents = m_events.Count - frame.m_nFirstEvent;
		m_frames[nFrame] = frame;

		if (bFinished)
		{
			m_fDuration = frame.m_timeStart;
		}
	}

	/// <summary>
	/// Returns the index in Events of the first event of the given type in the given frame, or -1
	/// if the frame has none (or does not exist).
	/// </summary>
	public int FindFrameEvent(int nFrame, int nType)
	{
		if (nFrame < 0 || nFrame >= m_frames.Count)
			return -1;

		Frame frame = m_frames[nFrame];
		for (int i = frame.m_nFirstEvent; i < frame.m_nFirstEvent + frame.m_nNumEvents; i++)
		{
			if (m_events[i].m_nType == nType)
				return i;
		}

		return -1;
	}
}
