/*
 * Defines a game-state contract and a sound wrapper built on XACT audio. Constructing XNASound
 * loads an audio engine, a wave bank and a sound bank from the given paths, and registers the
 * instance as the static Global. Play and PlayAt fetch a cue by name and start it, and PlayAt
 * first places the cue in 3D relative to the AudioListener property. Update pumps the audio engine
 * and is meant to be called regularly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNAEngine
{
    public interface IXNAGameState
    {
        void Enter();
        void Update(GameTime gametime);
        void Pause();
        void Resume();
        void Exit();
    }

    public delegate void UpdateMethod();

    public class XNASound
    {
        string m_sAudioEngine;
        string m_sWaveBank;
        string m_sSoundBank;
        AudioEngine m_audioengine;
        WaveBank m_wavebank;
        SoundBank m_soundbank;
        AudioListener m_audiolistener;

        public static XNASound Global = null;
        public static bool Enable = true;

        public AudioListener AudioListener
        {
            get
            {
                return m_audiolistener;
            }
            set
            {
                m_audiolistener = value;
            }
        }

        public XNASound(string sAudioEngine, string sWaveBank, string sSoundBank)
        {
            m_sAudioEngine = sAudioEngine;
            m_sWaveBank = sWaveBank;
            m_sSoundBank = sSoundBank;
            // Each new instance replaces any earlier one in Global.
            XNASound.Global = this;

            m_audioengine = new AudioEngine(m_sAudioEngine);
            // Both banks are tied to the engine, so the engine must be created first.
            m_wavebank = new WaveBank(m_audioengine, m_sWaveBank);
            m_soundbank = new SoundBank(m_audioengine, m_sSoundBank);
        }

        public void Initialize()
        {
        }

        public void Update()
        {
            m_audioengine.Update();
        }

        public Cue Play(string sName)
        {
            // When sound is disabled, callers get null instead of a cue, so they must check the
            // result before using it.
            if (!Enable) return null;
            Cue cue = m_soundbank.GetCue(sName);
            cue.Play();
            return cue;
        }

        public Cue PlayAt(string sName, Vector3 vPos)
        {
            if (!Enable) return null;

            // A new emitter is built for each call and fixed at vPos. The overload that takes an
            // AudioEmitter lets the caller supply and keep its own emitter.
            AudioEmitter emitter = new AudioEmitter();
            emitter.Position = vPos;

            Cue cue = m_soundbank.GetCue(sName);
            // The position is taken relative to whatever listener was assigned through
            // AudioListener, and the constructor assigns none.
            cue.Apply3D(m_audiolistener, emitter);
            cue.Play();

            return cue;
        }

        public Cue PlayAt(string sName, AudioEmitter audioemitter)
        {
            if (!Enable) return null;

            Cue cue = m_soundbank.GetCue(sName);
            cue.Apply3D(m_audiolistener, audioemitter);
            cue.Play();

            return cue;
        }

        public void Stop(Cue cue)
        {
            // AsAuthored lets the cue end with any release authored in the sound bank, instead of
            // cutting it off at once.
            cue.Stop(AudioStopOptions.AsAuthored);
        }

        public void Shutdown()
        {
            // The banks are disposed before the engine they were created from.
            m_soundbank.Dispose();
            m_wavebank.Dispose();
            m_audioengine.Dispose();
        }
    }
}
