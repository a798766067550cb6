// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe: Hermite interpolation between keys, clamped at the ends.
using System;

namespace UnityEngine {
	public struct Keyframe {
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent) {
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve {
		Keyframe[] curveKeys;

		public AnimationCurve() : this(new Keyframe[0]) { }

		public AnimationCurve(params Keyframe[] keys) {
			curveKeys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
			Array.Sort(curveKeys, (a, b) => a.time.CompareTo(b.time));
		}

		public float Evaluate(float time) {
			if (curveKeys.Length == 0)
				return 0f;
			if (time <= curveKeys[0].time)
				return curveKeys[0].value;
			Keyframe last = curveKeys[curveKeys.Length - 1];
			if (time >= last.time)
				return last.value;
			int i = 1;
			while (curveKeys[i].time < time)
				i++;
			Keyframe a = curveKeys[i - 1];
			Keyframe b = curveKeys[i];
			float dt = b.time - a.time;
			float s = (time - a.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			// Equal times give two keys here, so Evaluate returns valueStart at or before that
			// time and valueEnd after it; Unity makes a single key, which always gives valueStart.
			float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}
	}
}
