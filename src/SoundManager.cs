using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace TentacleUprising {

    /// <summary>
    /// Handles loading and playing of sounds.
    /// </summary>
    public class SoundManager {

        /// <summary>
        /// The sound bank containing all loaded sounds.
        /// </summary>
        protected SoundBank m_soundBank;
        /// <summary>
        /// The wave bank containing all loaded sounds.
        /// </summary>
        protected WaveBank m_waveBank;
        /// <summary>
        /// The engine driving loading and playing of sounds.
        /// </summary>
        protected AudioEngine m_audioEngine;
        /// <summary>
        /// The in-game audio listener.
        /// </summary>
        protected AudioListener m_listener;
        /// <summary>
        /// The forward-facing audio emitter.
        /// </summary>
        protected AudioEmitter m_emitter;

        /// <summary>
        /// A basis matrix defining the position and orientation of the audio listener.
        /// </summary>
        public Matrix ListenerBasis {
            // Only the getter is a plain read; setting pushes the new basis into the listener, so
            // position and orientation stay in sync with this matrix.
            get { return m_listenerBasis; }
            set {
                // The constructor always creates a listener, so this check only fails if a
                // subclass clears it.
                if (m_listener == null)
                    throw new ArgumentException("Cannot set listener basis matrix when listener is null");

                m_listenerBasis = value;
                m_listener.Position = m_listenerBasis.Translation;
                m_listener.Forward = m_listenerBasis.Forward;
                m_listener.Up = m_listenerBasis.Up;
                // Velocity is zeroed on every set, so no Doppler shift is ever applied to the
                // listener.
                m_listener.Velocity = Vector3.Zero;
                
            }
        }

        /// <summary>
        /// The internal listener matrix.
        /// </summary>
        protected Matrix m_listenerBasis = Matrix.Identity;

        /// <summary>
        /// Constructs a new SoundManager.
        /// </summary>
        public SoundManager() {
            // The engine must exist before either bank, since both banks are built against it; the
            // wave bank is loaded before the sound bank that plays its waves.
            m_audioEngine = new AudioEngine(Defaults.Instance.AudioEngine);
            m_waveBank = new WaveBank(m_audioEngine, Defaults.Instance.WaveBank);
            m_soundBank = new SoundBank(m_audioEngine, Defaults.Instance.SoundBank);
            m_listener = new AudioListener();
            m_listenerBasis = Matrix.Identity;
            m_emitter = new AudioEmitter();
        }

        /// <summary>
        /// Plays a sound from the center.
        /// </summary>
        /// <param name="sound">The name of the sound to play.</param>
        /// <exception cref="ArgumentException">Thrown when sound is not found in soundBank.</exception>
        public void PlaySound(string sound) {
            // GetCue is called only to test that the name exists; the cue it returns is not
            // played but disposed, and PlayCue below fetches its own.
            using (Cue check = sound == null ? null : m_soundBank.GetCue(sound))
                if (check == null)
                    throw new ArgumentException("Sound does not exist: " + sound);

            m_soundBank.PlayCue(sound);
        }

        /// <summary>
        /// Plays a sound at a given in-world location.
        /// </summary>
        /// <param name="sound">The name of the sound to play.</param>
        /// <param name="emitterBasis">The position/orientation of the sound to play.</param>
        /// <exception cref="ArgumentException">Thrown when sound is not found in soundBank.</exception>
        public void PlaySound(string sound, Matrix emitterBasis) {
            using (Cue check = sound == null ? null : m_soundBank.GetCue(sound))
                if (check == null)
                    throw new ArgumentException("Sound does not exist: " + sound);

            // One shared emitter is reused for every positioned sound, so each call overwrites the
            // previous call's position before PlayCue applies 3D settings.
            m_emitter.Position = emitterBasis.Translation;
            m_emitter.Forward = emitterBasis.Forward;
            m_emitter.Up = emitterBasis.Up;
            // Velocity is zeroed so positioned sounds never get a Doppler shift.
            m_emitter.Velocity = Vector3.Zero;
            m_soundBank.PlayCue(sound, m_listener, m_emitter);
        }

        /// <summary>
        /// Plays a sound in the center in a loop.
        /// </summary>
        /// <param name="sound">The name of the sound to play.</param>
        /// <returns>The cue for the sound.</returns>
        /// <exception cref="ArgumentException">Thrown when sound is not found in soundBank.</exception>
        public Cue PlayLoop(string sound) {
            // The cue fetched here is the one returned, so the caller keeps the handle it needs to
            // stop the loop through StopLoop.
            var playLoop = m_soundBank.GetCue(sound);
            if (sound == null || playLoop == null)
                throw new ArgumentException("Sound does not exist: " + sound);
            
            playLoop.Play();
            return playLoop;
        }

        /// <summary>
        /// Stops playing a looping sound.
        /// </summary>
        /// <param name="cue">The cue for the playing sound.</param>
        public void StopLoop(Cue cue) {
            // A null cue is ignored, so StopLoop can be called for a loop that was never started.
            if (cue != null)
                cue.Stop(AudioStopOptions.Immediate);
        }
    }
}
