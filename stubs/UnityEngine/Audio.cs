// Stand-in for UnityEngine's audio: AudioClip (length from a WAV header or AudioClip.Create), AudioSource whose
// playback follows engine time (a non-looping clip stops after clip.length / |pitch| seconds), and
// UnityEngine.Audio.AudioMixer keeping its exposed float parameters in memory. No sound is produced.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        WAV = 20
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }

        /// <summary>A clip from RIFF/WAVE data: channels and rate from the "fmt " chunk, samples from the "data" chunk
        /// size; null when the data is not a readable WAV file.</summary>
        internal static AudioClip FromWav(byte[] data, string name)
        {
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
            {
                return null;
            }
            int channels = 0, rate = 0, blockAlign = 0;
            long dataBytes = -1;
            for (int at = 12; at + 8 <= data.Length;)
            {
                string id = Encoding.ASCII.GetString(data, at, 4);
                long size = BitConverter.ToUInt32(data, at + 4);
                int body = at + 8;
                if (id == "fmt " && body + 16 <= data.Length)
                {
                    channels = BitConverter.ToUInt16(data, body + 2);
                    rate = BitConverter.ToInt32(data, body + 4);
                    blockAlign = BitConverter.ToUInt16(data, body + 12);
                }
                else if (id == "data")
                {
                    // A streamed file may carry a placeholder size; count the bytes present instead.
                    dataBytes = Math.Min(size, data.Length - body);
                    break;
                }
                at = (int)Math.Min(int.MaxValue, body + size + (size & 1));
            }
            if (dataBytes < 0 || channels <= 0 || rate <= 0 || blockAlign <= 0)
            {
                return null;
            }
            return Create(name, (int)(dataBytes / blockAlign), channels, rate, false);
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;

        private bool _playing;
        private float _startTime;
        private float _startPosition;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public float pitch
        {
            get => m_Pitch;
            set
            {
                Rebase();
                m_Pitch = value;
            }
        }

        public bool loop
        {
            get => m_Loop;
            set
            {
                Rebase();
                m_Loop = value;
            }
        }

        /// <summary>Playing and (unless looping) not yet past the clip's end in engine time.</summary>
        public bool isPlaying
        {
            get
            {
                if (_playing && !m_Loop && (m_Clip == null || RawPosition() >= m_Clip.length))
                {
                    _playing = false;
                    _startPosition = 0f;
                }
                return _playing;
            }
        }

        /// <summary>Plays the clip from the current position (the start, unless time was set).</summary>
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (m_Clip == null)
            {
                return;
            }
            if (_playing)
            {
                _startPosition = 0f;
            }
            _playing = true;
            _startTime = Time.time;
        }

        public void Stop()
        {
            _playing = false;
            _startPosition = 0f;
        }

        internal override void RaiseDisable()
        {
            base.RaiseDisable();
            Stop();
        }

        private float RawPosition() => _startPosition + (Time.time - _startTime) * Mathf.Abs(m_Pitch);

        // Folds the time played so far into the start position, so a pitch change applies from now on.
        private void Rebase()
        {
            if (_playing)
            {
                _startPosition = RawPosition();
                _startTime = Time.time;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset. Its exposed parameters are the ones the host exposes (ExposeParameter, not Unity's API,
    /// standing in for the asset's list); GetFloat/SetFloat answer false for any other name, as Unity does.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _exposed = new Dictionary<string, float>();

        public void ExposeParameter(string name, float value) => _exposed[name] = value;

        public bool SetFloat(string name, float value)
        {
            if (name == null || !_exposed.ContainsKey(name))
            {
                return false;
            }
            _exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            return name != null && _exposed.TryGetValue(name, out value);
        }
    }
}
