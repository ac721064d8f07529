using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PaintBoll2.Tests
{
    /// <summary>
    /// Job 20: the XACT banks the game opens, and its music.
    /// </summary>
    public class SoundTests
    {
        /// <summary>Every cue name the sources hand to PlaySound, PlayCue or GetCue.</summary>
        static string[] CuesTheCodeNames()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "Winner.cs")))
                dir = dir.Parent;
            Regex call = new Regex(@"(?:PlaySound|PlayCue|GetCue)\(\s*""([^""]+)""\s*\)");
            return Directory.GetFiles(Path.Combine(dir.FullName, "src"), "*.cs")
                .SelectMany(file => call.Matches(File.ReadAllText(file)).Select(m => m.Groups[1].Value))
                .Distinct().OrderBy(name => name).ToArray();
        }

        [Fact]
        public void TheBanksPlayEveryCueTheCodeNamesAndTheMusicToggles()
        {
            using (GameHarness game = new GameHarness())
            {
                game.MenuReady();

                string[] cues = CuesTheCodeNames();
                Assert.Superset(new[] { "AbuseBleep", "Applause", "BlobBurst", "CorrectAnswer", "Error", "FasterDoesIt",
                                        "Fireworks", "GamerHit", "GoodJob", "GunReload", "Thanks_Woman", "TurretHit", "YouIdiot" }
                                .ToHashSet(), cues.ToHashSet());
                // The game's bank holds every one of them.
                foreach (string name in cues)
                    Assert.Equal(name, AudioManager.soundBank.GetCue(name).Name);
                foreach (string name in cues.Where(name => name != "FasterDoesIt"))
                    AudioManager.PlaySound(name);

                // And each plays, from the same files opened afresh (the game's static banks are
                // heard no more once an earlier game of the run has shut the sound down).
                using (AudioEngine engine = new AudioEngine(@"Content\Audio\PaintBall.xgs"))
                using (WaveBank waves = new WaveBank(engine, @"Content\Audio\Wave Bank.xwb"))
                using (SoundBank sounds = new SoundBank(engine, @"Content\Audio\Sound Bank.xsb"))
                {
                    foreach (string name in cues)
                    {
                        Cue cue = sounds.GetCue(name);
                        cue.Play();
                        Assert.True(cue.IsPlaying, name + " does not play");
                        cue.Stop(AudioStopOptions.Immediate);
                    }
                }

                // The main menu has the music on; the two calls pause and resume the one cue.
                Cue music = AudioManager.FasterDoesIt;
                Assert.True(music.IsPlaying && !music.IsPaused);
                AudioManager.PauseAnyMusicThatMayBeOn();
                Assert.True(music.IsPaused);
                AudioManager.PlayMusic();
                Assert.True(music.IsPlaying && !music.IsPaused);
                game.Frames(2);
                Assert.True(music.IsPlaying && !music.IsPaused);

                // The pop-up's "Error" plays on the screen manager's own engine, whose update lets
                // the cue go once it has played.
                VirtualGamePads.Press(PlayerIndex.One, Buttons.Start);
                game.Until(() => game.PopUpShows("Enroll two players to start the game."), 10);
                VirtualGamePads.Release(PlayerIndex.One, Buttons.Start);
                List<Cue> managersCues = (List<Cue>)typeof(AudioEngine).GetField("ActiveCues", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(ChapterPlay.Field<AudioEngine>(game.Screens, "audioEngine"));
                Assert.Contains(managersCues, cue => cue.Name == "Error");
                game.Until(() => managersCues.Count == 0, 120);
            }
        }
    }
}
