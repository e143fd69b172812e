/*
 * Records one Vector3 position per Capture call and keeps the raw positions and the per-capture
 * deltas for the newest logMax entries. Sample, SampleX and SampleY add up the most recent deltas,
 * which gives the displacement over the last few captures.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Causality.IO
{
	public class InputBuffer
	{
		private int _logMax;
		private List<Vector3> _log;
		private List<Vector3> _actual;

		public InputBuffer(int logMax = 8)
		{
			_logMax = logMax;
			_log = new List<Vector3>();
			_actual = new List<Vector3>();
		}

		public Vector3 current { get; private set; }

		public Vector3 last { get; private set; }

		public Vector3 first
		{
			get { return _actual.Count > 0 ? _actual[0] : GameDefs.vectorZero; }
		}

		public void Clear()
		{
			_log.Clear();
			_actual.Clear();
		}

		public void Capture(Vector3 pos)
		{
			// The first capture after construction or Clear sets last to pos, so its logged delta
			// is zero.
			last = (_log.Count == 0) ? pos : current;
			current = pos;
			_log.Add(pos - last);
			_actual.Add(pos);

			if (_log.Count > _logMax)
			{
				_log.RemoveAt(0);
				_actual.RemoveAt(0);
			}
		}

		public Vector3 Sample(int frames)
		{ 
			if (_log.Count == 0)
			{
				return GameDefs.vectorZero;
			}

			// Example: x positions 0, 1, 3 give deltas 0, 1, 2, and Sample(2) returns 3, the
			// movement since two captures ago. A frames value of zero or less returns zero because
			// the loop never runs.
			frames = Mathf.Min(frames, _logMax, _log.Count);

			Vector3 sum = GameDefs.vectorZero;
			for (int i = _log.Count - 1; i >= _log.Count - frames; i--)
			{
				sum += _log[i];
			}
			return sum;
		}

		public float SampleX(int frames)
		{ 
			if (_log.Count == 0)
			{
				return 0;
			}

			frames = Mathf.Min(frames, _logMax, _log.Count);

			float sum = 0;
			for (int i = _log.Count - 1; i >= _log.Count - frames; i--)
			{
				sum += _log[i].x;
			}
			return sum;
		}

		public float SampleY(int frames)
		{ 
			if (_log.Count == 0)
			{
				return 0;
			}

			frames = Mathf.Min(frames, _logMax, _log.Count);

			float sum = 0;
			for (int i = _log.Count - 1; i >= _log.Count - frames; i--)
			{
				sum += _log[i].y;
			}
			return sum;
		}
	}
}
