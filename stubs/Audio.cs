// Stand-in for XNA Framework 1.0's XACT audio: silent. No file is opened; cues keep their
// play, pause and stop state.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class AudioEngine : IDisposable
    {
        public string SettingsFile { get; private set; }
        public AudioEngine(string settingsFile) { SettingsFile = settingsFile; }
        public void Update() { }
        public void Dispose() { }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine engine, string waveBankFile) { }
        public void Dispose() { }
    }

    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine engine, string soundBankFile) { }
        public Cue GetCue(string name) { return new Cue(name); }
        public void Dispose() { }
    }

    public class AudioListener
    {
        public Vector3 Position;
    }

    public class AudioEmitter
    {
        public Vector3 Position;
    }

    public class Cue : IDisposable
    {
        public string Name { get; private set; }
        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsStopped { get; private set; }
        public AudioEmitter Emitter { get; private set; }

        internal Cue(string name) { Name = name; }

        public void Play()
        {
            if (IsPlaying || IsStopped) throw new InvalidOperationException("A cue plays once.");
            IsPlaying = true;
        }
        public void Pause() { if (IsPlaying) IsPaused = true; }
        public void Resume() { IsPaused = false; }
        /// <summary>
        /// Options are ignored: AsAuthored stops at once here, while XACT lets the cue play its
        /// authored release.
        /// </summary>
        public void Stop(AudioStopOptions options)
        {
            IsPlaying = false;
            IsPaused = false;
            IsStopped = true;
        }
        public void Apply3D(AudioListener listener, AudioEmitter emitter) { Emitter = emitter; }
        public void SetVariable(string name, float value) { }
        public void Dispose() { }
    }
}
