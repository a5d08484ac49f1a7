// Stand-in for UnityEngine.AnimationCurve (cubic Hermite between keys, clamped outside them) and UnityEngine.Gradient
// (linear blend between colour keys and between alpha keys). Both are [Serializable] classes with serialized keys.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public AnimationCurve() : this(Array.Empty<Keyframe>()) { }

        /// <summary>The keys, kept sorted by time.</summary>
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set => m_Keys = (value ?? Array.Empty<Keyframe>()).OrderBy(k => k.time).ToArray();
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        /// <summary>The value at the given time: cubic Hermite between the two keys around it (an infinite tangent holds
        /// the earlier key's value), the first or last key's value outside the keys, 0 with no keys.</summary>
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0)
            {
                return 0f;
            }
            // This stub always holds the first key's value before the keys and the last key's
            // value after them, whereas Unity does this only under its default clamping wrap modes
            // and can also loop or ping-pong.
            if (time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            var last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time)
            {
                return last.value;
            }
            int i = 0;
            while (m_Keys[i + 1].time < time)
            {
                i++;
            }
            var a = m_Keys[i];
            var b = m_Keys[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return a.value;
            }
            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            // Only the tangents shape the segment in this stub, which has no keyframe weights,
            // whereas Unity also supports weighted tangents.
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        // A new gradient is opaque white from 0 to 1.
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = (colorKeys ?? Array.Empty<GradientColorKey>()).OrderBy(k => k.time).ToArray();
            m_AlphaKeys = (alphaKeys ?? Array.Empty<GradientAlphaKey>()).OrderBy(k => k.time).ToArray();
        }

        /// <summary>
        /// This stub always blends linearly between keys, whereas a Unity Gradient in Fixed mode
        /// holds each key's colour until the next key.
        /// </summary>
        public Color Evaluate(float time)
        {
            var c = Blend(m_ColorKeys, k => k.time, k => k.color, Color.Lerp, Color.white, time);
            c.a = Blend(m_AlphaKeys, k => k.time, k => k.alpha, Mathf.Lerp, 1f, time);
            return c;
        }

        private static TV Blend<TK, TV>(TK[] keys, Func<TK, float> timeOf, Func<TK, TV> valueOf, Func<TV, TV, float, TV> lerp, TV empty, float time)
        {
            if (keys.Length == 0)
            {
                return empty;
            }
            if (time <= timeOf(keys[0]))
            {
                return valueOf(keys[0]);
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= timeOf(keys[i]))
                {
                    float span = timeOf(keys[i]) - timeOf(keys[i - 1]);
                    float t = span <= 0f ? 1f : (time - timeOf(keys[i - 1])) / span;
                    return lerp(valueOf(keys[i - 1]), valueOf(keys[i]), t);
                }
            }
            return valueOf(keys[keys.Length - 1]);
        }
    }
}
