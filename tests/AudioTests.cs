/*
 * Builds the AudioDemo and Demo scenes from the content pack and checks music, sound effects,
 * mixer volumes and the clip cache. The tests drive them through cues and signals, read the
 * controllers' private fields by name with Peek, and check the log through LogCapture. Simulated
 * time is advanced explicitly with Engine.RunFor, RunUntil and Step, and every RunUntil is
 * asserted true, so a condition not reached within its time limit fails the test.
 */
using System;
using System.IO;
using System.Linq;
using deVoid.Utils;
using UnityEngine;
using UnityEngine.Audio;
using Valvator.Example;
using VALVATOR.Audio;
using VALVATOR.CoreTypes.Messaging;
using Xunit;

namespace Valvator.Tests
{
    public class AudioTests
    {
        /// <summary>
        /// The pool of sources the sound effect controller plays from, read from its private
        /// audioSources field.
        /// </summary>
        private static AudioSource[] Effects => (AudioSource[])Scene.Get<SoundEffectController>().Peek("audioSources");

        /// <summary>
        /// The first source playing the named clip, or null when none is; the null check on clip
        /// skips idle sources.
        /// </summary>
        private static AudioSource Playing(string clip) => Effects.FirstOrDefault(s => s.isPlaying && s.clip != null && s.clip.name == clip);

        /// <summary>
        /// Every cue here targets 1 as its last argument.
        /// </summary>
        private static void Cue(string type, object data) => VALVATOR.Scripting.Cue.CreateAndExecute(type, data, 1);

        [Fact]
        public void AudioDemoPlaysTheAlbumShuffledAndCrossFadedAndKeepsItThroughBadAlbums()
        {
            // The capture opens before the scene is built, so messages logged while it loads are
            // kept as well.
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "AudioDemo");
            var music = Scene.Get<MusicController>();
            var a = (AudioSource)music.Peek("audioSourceA");
            var b = (AudioSource)music.Peek("audioSourceB");

            Engine.RunFor(0.5f);
            Assert.Equal("Ambient", Scene.Get<MusicState>().Peek("album"));
            Assert.True(a.isPlaying);
            // At 0.5 s the first track is still fading in, so its volume lies between 0.1 and 0.3,
            // below the 0.4 it reaches later.
            Assert.InRange(a.volume, 0.1f, 0.3f);
            var first = a.clip;
            // The cross-fade starts the second source on a different track within 3 s.
            Assert.True(Engine.RunUntil(() => b.isPlaying, 3f));
            Assert.NotEqual(first.name, b.clip.name);
            Engine.RunFor(1.1f);
            Assert.False(a.isPlaying);
            // About 1.1 s later the fade has finished: A has stopped and B has full volume, 0.4,
            // compared to three decimal places.
            Assert.Equal(0.4f, b.volume, 3);

            // With only Track1 and Track2 in the album, the next switch back to A brings the very
            // same first clip again.
            Assert.True(Engine.RunUntil(() => a.isPlaying, 3f));
            Assert.Same(first, a.clip);
            // Both bad albums set in the demo were logged and refused, yet the music played on
            // from the Ambient album throughout.
            Assert.True(log.Has("[Music] Directory does not exist"));
            Assert.True(log.Has("[Music] Album path is outside the music folder: ../SoundEffects"));
            Assert.Equal(new[] { "Track1.wav", "Track2.wav" }, ((System.Collections.Generic.List<string>)music.Peek("songsInAlbum")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void AudioDemoPlaysAndStopsSoundEffectsFromTheContentPack()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "AudioDemo");
            // Waits up to 8 s for the demo to reach its Foghorn cue, then two more frames, so that
            // the effects started with it are playing.
            Assert.True(Engine.RunUntil(() => log.Has("[SoundEffectController] Playing sound effect 'Foghorn'"), 8f));
            Engine.Step(2);

            Assert.True(log.Has("[SoundEffectLoader] Loaded 5 sound effects."));
            Assert.True(log.Has("[SoundEffectLoader] Unknown sound effect: Foghorn"));
            Assert.True(log.Has("[SoundEffectController] Sound effect 'Alarm' is on cooldown."));
            var engine = Playing("Engine");
            Assert.True(engine.loop);
            Assert.Equal(1f, engine.pitch);
            Assert.False(Playing("Alarm").loop);
            Assert.InRange(Playing("Alarm").pitch, 0.9f, 1.1f);
            // Alarm was asked for twice but plays once; the second request hit its cooldown, as
            // logged above.
            Assert.Single(Effects, s => s.isPlaying && s.clip.name == "Alarm");
            Assert.Contains(Effects, s => s.isPlaying && (s.clip.name == "Click" || s.clip.name == "Impact"));

            // Later the demo plays Engine and stops everything, so within 8 s no source in the
            // pool is playing.
            Assert.True(Engine.RunUntil(() => log.Has("[SoundEffectController] Playing sound effect 'Engine'") && !Effects.Any(s => s.isPlaying), 8f));
            Assert.True(log.Has("[SoundEffectController] Stopped sound effect 'Explosion'."));

            AudioClip clip = null;
            bool loop = false;
            string id = "?", outside = "?";
            // Each request answers through a callback; the tuple assignment copies both the clip
            // and its loop flag out of the lambda.
            Signals.Get<FdRequestSoundEffectAudioClipSignal>().Dispatch("Engine", (c, l) => (clip, loop) = (c, l));
            Signals.Get<RequestSoundEffectIdFromPathSignal>().Dispatch("Alarm.wav", i => id = i);
            // A path that climbs out of the sound effects folder gives a null id, unlike
            // "Alarm.wav", which gives "Alarm".
            Signals.Get<FdRequestSoundEffectIdFromPathSignal>().Dispatch("../Music/Ambient/Track1.wav", i => outside = i);
            // The clip is awaited for up to 1 s, since the callback is not asserted to run at
            // once; it is 2 s long and loops.
            Assert.True(Engine.RunUntil(() => clip != null, 1f));
            Assert.Equal(2f, clip.length, 3);
            Assert.True(loop);
            Assert.Equal("Alarm", id);
            Assert.Null(outside);
        }

        [Fact]
        public void AudioDemoTweensTheMixerVolumeInDecibelsAndKeepsThePlayerPref()
        {
            Scene.Build(Paths.ContentPack, "AudioDemo");
            var mixer = (AudioMixer)Scene.Get<MixerController>().Peek("audioMixer");
            Assert.True(Engine.RunUntil(() => PlayerPrefs.HasKey("Music Volume"), 15f));
            // The stored preference is on a 0 to 100 scale, so 50 means half volume.
            Assert.Equal(50f, PlayerPrefs.GetFloat("Music Volume"));

            Engine.RunFor(0.5f);
            mixer.GetFloat("MusicVolume", out var halfway);
            Engine.RunFor(0.6f);
            mixer.GetFloat("MusicVolume", out var end);
            // Half volume on the mixer is 20 × log10(0.5) ≈ −6.02 dB, reached after 1.1 s of the
            // tween; the value read at 0.5 s must lie between −5.52 and −0.5 dB, that is, still on
            // its way down from 0.
            Assert.Equal(20f * MathF.Log10(0.5f), end, 2);
            Assert.InRange(halfway, end + 0.5f, -0.5f);

            Cue("Audio.SetVolume", new { mixerParameter = "SoundEffectsVolume", volume = 0f });
            Engine.RunFor(1.1f);
            mixer.GetFloat("SoundEffectsVolume", out var silent);
            // A volume of 0 has no finite decibel value (log10 of 0), and the mixer is set to −80
            // dB instead; MasterVolume, never cued, stays at 0 dB.
            Assert.Equal(-80f, silent);
            mixer.GetFloat("MasterVolume", out var master);
            Assert.Equal(0f, master);
        }

        [Fact]
        public void ASoundEffectWaitsOutItsOwnCooldownOnly()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "Demo");
            Engine.RunFor(0.5f);
            Cue("Audio.PlaySoundEffect", new { id = "Alarm" });
            // The second Alarm in the same frame is refused; the log gives 1.0 s of cooldown left,
            // while Click, a different effect, plays at once.
            Cue("Audio.PlaySoundEffect", new { id = "Alarm" });
            Cue("Audio.PlaySoundEffect", new { id = "Click" });
            Engine.Step(3);
            Assert.Single(Effects, s => s.isPlaying && s.clip.name == "Alarm");
            Assert.NotNull(Playing("Click"));
            Assert.True(log.Has("Sound effect 'Alarm' is on cooldown. Time remaining: 1.0 sec."));

            // Some 0.9 s later, still inside Alarm's cooldown, so a new request adds no second
            // source.
            Engine.RunFor(0.9f);
            Cue("Audio.PlaySoundEffect", new { id = "Alarm" });
            Engine.Step();
            Assert.Single(Effects, s => s.isPlaying && s.clip.name == "Alarm");
            // After 0.2 s more the cooldown has run out and a second Alarm starts while the first
            // is still playing.
            Engine.RunFor(0.2f);
            Cue("Audio.PlaySoundEffect", new { id = "Alarm" });
            Engine.Step();
            Assert.Equal(2, Effects.Count(s => s.isPlaying && s.clip.name == "Alarm"));
        }

        [Fact]
        public void ALoopingEffectPlaysOnUntilStopLoopingWhichLeavesTheOthers()
        {
            Scene.Build(Paths.ContentPack, "Demo");
            Engine.RunFor(0.5f);
            Cue("Audio.PlaySoundEffect", new { id = "Engine" });
            Engine.RunFor(2.5f);
            Assert.NotNull(Playing("Engine"));

            Cue("Audio.PlaySoundEffect", new { id = "Explosion" });
            Cue("Audio.StopAllLoopingSoundEffects", new { });
            // Stopping the loops fades Engine out: at 0.3 s its volume lies between 0.05 and 0.6,
            // and by 0.6 s it has stopped.
            Engine.RunFor(0.3f);
            Assert.InRange(Playing("Engine").volume, 0.05f, 0.6f);
            Engine.RunFor(0.3f);
            Assert.Null(Playing("Engine"));
            // The one-shot Explosion cued in the same frame keeps full volume.
            Assert.Equal(1f, Playing("Explosion").volume);
        }

        [Fact]
        public void AnEffectFindsNoFreeSourceWhenAllFourPlay()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "Demo");
            Engine.RunFor(0.5f);
            // Two frames after each cue the effect is playing; the fifth, Click, finds every
            // source in the pool busy and is dropped with a log line.
            foreach (var id in new[] { "Engine", "Alarm", "Explosion", "Impact", "Click" })
            {
                Cue("Audio.PlaySoundEffect", new { id });
                Engine.Step(2);
            }
            Assert.All(Effects, s => Assert.True(s.isPlaying));
            Assert.Null(Playing("Click"));
            Assert.True(log.Has("[SoundEffectController] No available audio source to play sound effect."));
        }

        [Fact]
        public void TheClipCacheEvictsAndDestroysTheLeastRecentlyUsedClip()
        {
            // Capacity 2: reading "a" makes it the most recently used, so adding "c" evicts "b".
            var cache = new AudioClipCache(2);
            var clips = new[] { "a", "b", "c" }.Select(n => AudioClip.Create(n, 10, 1, 10, false)).ToArray();
            cache.Add("a", clips[0]);
            cache.Add("b", clips[1]);
            Assert.True(cache.TryGet("a", out _));
            cache.Add("c", clips[2]);

            Assert.False(cache.TryGet("b", out _));
            // The evicted clip is destroyed, and Unity's equality makes a destroyed object compare
            // equal to null.
            Assert.True(clips[1] == null);
            Assert.True(cache.TryGet("a", out var a) && a == clips[0]);
            Assert.True(cache.TryGet("c", out _));
        }

        [Theory]
        [InlineData("../SoundEffects", "[Music] Album path is outside the music folder: ../SoundEffects")]
        [InlineData("Jazz", "[Music] Could not find album: Jazz")]
        [InlineData("Covers", "[Music] No music found in album: Covers")]
        public void AnAlbumOutsideMissingOrEmptyEndsInItsErrorAndTheMusicPlaysOn(string album, string error)
        {
            // A private copy of the pack, so that the empty Covers album, which holds only a text
            // file, leaves the shared content pack untouched.
            var pack = Paths.CopyContentPack("AudioTestsPack");
            Directory.CreateDirectory(Path.Combine(pack, "Audio", "Music", "Covers"));
            File.WriteAllText(Path.Combine(pack, "Audio", "Music", "Covers", "cover.txt"), "");
            using var log = new LogCapture();
            Scene.Build(pack, "Demo");
            var music = Scene.Get<MusicController>();
            Engine.RunFor(0.5f);
            Cue("Audio.SetMusicAlbum", new { Album = album });
            Engine.Step(2);
            Assert.True(log.Has(error));
            Assert.True(((AudioSource)music.Peek("audioSourceA")).isPlaying);
            // After the error the current track still plays on A, and the next cross-fade still
            // starts B within 5 s.
            Assert.True(Engine.RunUntil(() => ((AudioSource)music.Peek("audioSourceB")).isPlaying, 5f));
        }
    }
}
