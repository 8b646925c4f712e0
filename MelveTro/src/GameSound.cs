/*
 * Drives the XNA audio engine for the game: it loads the engine, the wave bank and the sound bank
 * once, then plays named cues placed in 3D relative to one shared listener and emitter. Each
 * frame, UpdatePlayerSound moves the listener to the camera and the emitter to a character, then
 * fires landing, swing, crouch and swim cues from that character's state. UpdateAudio advances any
 * music fade and calls the engine's Update, so it belongs in the game loop. Volumes are kept as
 * linear factors and converted to decibels before they are written to a cue's Volume variable.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Vulpine;
using Vulpine.Character;
using Vulpine.Animation;
using Vulpine.Entity;

namespace MelveTro
{
    public static class GameSound
    {
        static AudioEngine audioEngine;
        static WaveBank waveBank;
        static SoundBank soundBank;
        static SoundBank Sound { get { return soundBank; } }

        /// <summary>
        /// Every positional call reuses these two objects, so the emitter's Position is overwritten
        /// by each PlaySound that takes a Vector3 and by UpdatePlayerSound.
        /// </summary>
        static AudioListener listener = new AudioListener();
        static AudioEmitter emitter = new AudioEmitter();

        static Cue Music;
        static Cue AmbientNoise;
        static bool isFading = false;
        static int fadeTimeStamp;
        static int fadeDuration;
        static float maxVolume = 0.35f;
        /// <summary>
        /// Music starts at maxVolume, or at 0 when debug is on with debug music off; fades scale
        /// down from this value.
        /// </summary>
        static float musicVolume = Debug.IsDebugEnabled == true && Debug.IsDebugMusicEnabled == false ? 0 : maxVolume;

        /// <summary>
        /// True only between a fading StopMusic and the moment FadeOutMusic reaches zero volume.
        /// </summary>
        public static bool IsMusicStopping { get { return isFading; } }

        public static bool IsMusicStopped
        {
            // Also reports stopped when no track has ever been started.
            get { return Music == null || Music.IsStopped == true; }
        }

        /// <summary>
        /// Must run before any other method, since every play path uses soundBank and UpdateAudio
        /// uses audioEngine.
        /// </summary>
        public static void Initialize()
        {
            audioEngine = new AudioEngine(Program.Game.Content.RootDirectory + @"\Content\Audio\SynolinSound.xgs");
            waveBank = new WaveBank(audioEngine, Program.Game.Content.RootDirectory + @"\Content\Audio\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, Program.Game.Content.RootDirectory + @"\Content\Audio\Sound Bank.xsb");

            AudioCategory category = audioEngine.GetCategory("Default");
            category.SetVolume(6);

            AudioCategory musicCategory = audioEngine.GetCategory("Music");
            musicCategory.SetVolume(6);
        }

        /// <summary>
        /// Any value other than the three listed maps to null, which the ObjectSound overload of
        /// PlaySound treats as silence.
        /// </summary>
        public static string GetSound(ObjectSound sound)
        {
            switch (sound)
            {
                case ObjectSound.Twig:
                    return "Twig";
                case ObjectSound.Whip:
                    return "Whip";
                case ObjectSound.Boulder:
                    return "Boulder";
            }
            return null;
        }

        public static void PlaySound(string sound, Vector3 pos)
        {
            PlaySound(sound, pos, 1);
        }

        public static void PlaySound(string sound, Vector3 pos, float volume)
        {
            emitter.Position = pos;
            PlaySound(sound, emitter, volume);
        }
        public static void PlaySound(string sound, AudioEmitter emitter)
        {
            PlaySound(sound, emitter, 1);
        }
        public static void PlaySound(string sound)
        {
            Sound.PlayCue(sound);
        }
        public static void PlaySound(string sound, AudioEmitter emitter, float volume)
        {
            float distance = 20000;
            // Volume falls linearly over 20000 units of listener distance and is clamped to the
            // range 0.2 to 1, so distant sounds stay faintly audible. At 5000 units the factor is
            // 1 - 0.25 = 0.75; at 30000 units it is -0.5, which is raised to 0.2.
            float adjVol = MathHelper.Clamp(1.0f - (emitter.Position - listener.Position).Length() / distance, 0.2f, 1.0f);

            volume = adjVol * volume;

            if (volume == float.NaN)
                return;

            // A new cue is fetched on each call, and its 3D position and volume are applied before
            // Play so it starts at the right place and level.
            Cue cue = Sound.GetCue(sound);
            cue.Apply3D(listener, emitter);
            SetVolume(cue, volume);
            cue.Play();
        }

        public static void PlayWeaponSound(Weapon wep)
        {
            PlaySound(wep.Sound, wep.Position);
        }

        public static void PlaySound(ObjectSound sound, Vector3 pos)
        {
            string f = GetSound(sound);

            if (f == null)
                return;

            PlaySound(f, pos);
        }

        public static void PlayDamagedSound(Character ent)
        {
            // The && binds tighter than ||, so a fainted character, or one acting out a Sleep
            // event instruction, gets Kick; every other character gets Punch.
            if (ent.IsFainted == true || ent.EventManager.IsActingInEvent == true && ent.EventManager.EventInstructionAct.Type == EventInstructionActType.Sleep)
            {
                PlaySound("Kick", ent.Position);
            }
            else
            {
                PlaySound("Punch", ent.Position);
            }
        }

        public static void UpdatePlayerSound(Character ent)
        {
            // Nothing is updated, not even the listener, until the character's collision pack is
            // placed.
            if (ent.CollidePack.IsPlaced == false)
                return;

            listener.Position = GameCamera.Camera.Position;
            listener.Forward = GameCamera.Camera.Dir;
            emitter.Position = ent.Position;
            emitter.Velocity = ent.Velocity;

            // Landing plays once the character touches ground with ElapsedAirTime over 25 while
            // not held; a fainted character also gets Fallen.
            if (ent.CollidePack.HitGround == true && ent.ElapsedAirTime > 25 && ent.Holder == null)
            {
                PlaySound("Land", ent.Position);

                if (ent.IsFainted == true)
                {
                    PlaySound("Fallen", emitter);
                }
            }

            // The checks below are independent, so one update can play several cues, for example a
            // swing plus Leaf while crouched.
            if (ent.AnimationManager.SoundActivated == true)
            {
                // Before the attack's thrusting frame, Land plays without 3D placement; from that
                // frame on, long and special attacks get HardSwipe and all others Swipe.
                if (ent.Mode == CharacterMode.Attacking && ent.AnimationManager.FrameIndex < ent.AttackManager.Attack.ThrustingFrame)
                {
                    PlaySound("Land");
                }
                else if (ent.Mode == CharacterMode.Attacking)
                {
                    if (ent.AttackManager.AttackType == AttackType.Long ||
                        ent.AttackManager.AttackType == AttackType.Special)
                    {
                        PlaySound("HardSwipe", emitter);
                    }
                    else
                    {
                        PlaySound("Swipe", emitter);
                    }
                }
                if (ent.State == CharacterState.Crouch)
                {
                    PlaySound("Leaf", emitter);
                }
                if (ent.AnimationID == CharacterAnimation.Jump || ent.AnimationID == CharacterAnimation.Prone || ent.AnimationID == CharacterAnimation.Wakeup)
                {
                    PlaySound("Land", emitter);
                }
                if (ent.Animation == Main.Animations["Swim"])
                {
                    // Swim plays when the character is not floating, and Slush when it is.
                    if (ent.CollidePack.IsFloating == false)
                    {
                        PlaySound("Swim", emitter);
                    }
                    else
                    {
                        PlaySound("Slush", emitter);
                    }
                }
            }
        }

        public static void UpdateAudio()
        {
            if (isFading)
            {
                // The fade runs before the engine update so the new volume takes effect in the
                // same frame.
                FadeOutMusic();
            }
            audioEngine.Update();
        }

        public static void PlayMusic(string cue)
        {
            // Any current track is stopped at once, its fade is cancelled and the cue is disposed
            // before the next track is fetched.
            if (Music != null)
            {
                Music.Stop(AudioStopOptions.Immediate);
                isFading = false;
                Music.Dispose(); 
            }

            Music = Sound.GetCue(cue);
            SetVolume(Music, musicVolume);
            Music.Play();

            AmbientNoise = Sound.GetCue("Wind");
        }
        public static void StopAmbience()
        {
            if (AmbientNoise != null)
            {
                AmbientNoise.Stop(AudioStopOptions.Immediate);
            }
        }
        public static void StopMusic(bool fadeOut)
        {
            StopMusic(fadeOut, 4000);
        }
        /// <summary>
        /// A fading stop only records the start time and duration; FadeOutMusic, called from
        /// UpdateAudio, lowers the volume over time. The one-argument overload uses 4000.
        /// </summary>
        public static void StopMusic(bool fadeOut, int duration)
        {
            if (Music == null)
            {
                return;
            }

            if (fadeOut)
            {
                isFading = true;
                fadeTimeStamp = Data.GetRealTime();
                fadeDuration = duration;
            }
            else
            {
                Music.Stop(AudioStopOptions.Immediate);
            }
        }

        private static void FadeOutMusic()
        {
            // The volume drops from musicVolume by the fraction that PercentageClamp returns for
            // the current real time between fade start and end. With 0.35 and a fraction of 0.5,
            // the volume is 0.175.
            float vol = musicVolume - Data.PercentageClamp(fadeTimeStamp, fadeTimeStamp + fadeDuration, Data.GetRealTime()) * musicVolume;

            if (Music != null)
                SetVolume(Music, vol);

            // When the volume reaches zero the fade ends and the cue is stopped outright.
            if (vol <= 0)
            {
                isFading = false;

                if (Music != null)
                    Music.Stop(AudioStopOptions.Immediate);
            }
        }

        private static void SetVolume(Cue cue, float volume)
        {
            cue.SetVariable("Volume", ToDecibels(volume));
        }

        public static float GetMVolume()
        {
            if (Music != null)
            {
                // This is the decibel value written by SetVolume, not a linear factor.
                return Music.GetVariable("Volume");
            }
            else
            {
                return 0;
            }
        }
        private static float ToDecibels(float volume)
        {
            // This is 20·log10(volume): 1 gives 0 dB, 0.5 about -6 dB, 0.1 gives -20 dB, and 0
            // gives negative infinity.
            return (float)(Math.Log(volume) * 20 / Math.Log(10));
        }
        private static float ToLinear(float dB)
        {
            return (float)Math.Exp(dB * Math.Log(10) / 20);
        }
    }
}
