/*
 * Loads the XACT audio engine, wave bank and sound bank from the Content\Audio folder, and offers
 * static calls to play named cues and one background track. LoadContent must run before any other
 * method: PlaySound uses soundBank, and PlayMusic and PauseAnyMusicThatMayBeOn use the
 * FasterDoesIt cue it creates. The two random helpers each choose between two fixed cue names.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace PaintBoll2
{
    public static class AudioManager
    {

        public static AudioEngine audioEngine;

        public static WaveBank waveBank;
        public static SoundBank soundBank;

        public static Cue StringedDisco = null;

        public static Cue FasterDoesIt = null;

        public static Cue ClimaxMusic = null;

        public static Cue EngineSound = null;
        public static Cue CopterSound = null;
        public static bool IsCopterSoundPlaying = false;
        public static bool IsAudioManagerInitialized = false;

        static int currentMusicBeingPlayed = 1;

        public static void LoadContent()
        {
            audioEngine = new AudioEngine(@"Content\Audio\PaintBall.xgs");
            waveBank = new WaveBank(audioEngine, @"Content\Audio\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, @"Content\Audio\Sound Bank.xsb");

            FasterDoesIt = soundBank.GetCue("FasterDoesIt");
            // Play followed at once by Pause leaves the cue started but held. PlayMusic can then
            // Resume it, and PauseAnyMusicThatMayBeOn can hold it again.
            FasterDoesIt.Play();
            FasterDoesIt.Pause();
        }

        public static void PlayMusic()
        {
            FasterDoesIt.Resume();
        }

        public static void PlaySound(string sound)
        {
            soundBank.PlayCue(sound);
        }

        public static void PlayAppreciateSounds()
        {
            Random rand = new Random();

            // The upper bound is exclusive, so soundNum is 1 or 2, one cue for each.
            int soundNum = rand.Next(1, 3);

            switch(soundNum)
            {
                case 1:
                    PlaySound("GoodJob");
                    break;
                case 2:
                    PlaySound("Thanks_Woman");
                    break;
            }

        }

        public static void PlayAngrySounds()
        {
            Random rand = new Random();

            // soundNum runs from 1 to 4, and two values map to each cue, giving each cue an even
            // chance.
            int soundNum = rand.Next(1, 5);

            switch (soundNum)
            {
                case 1:
                case 2:
                    PlaySound("YouIdiot");
                    break;
                case 3:
                case 4:
                    PlaySound("AbuseBleep");
                    break;
            }
        }

        public static void PauseAnyMusicThatMayBeOn()
        {
            FasterDoesIt.Pause();
        }
    }
}
