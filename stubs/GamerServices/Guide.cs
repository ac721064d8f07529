// Stand-in for Microsoft.Xna.Framework.GamerServices.Guide, the console's system guide: the
// sign-in panes and the marketplace. Nothing is drawn; profiles come from profiles.txt and the
// game is never paid for, so it stays a trial unless a test sets SimulateTrialMode to false.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// True unless a test turns it off; no setting, key, argument or file does.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// No guide is ever drawn.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Signs the first profile of profiles.txt that is on no controller (a Live one when
        /// onlineOnly) in on the first connected controller that has none; otherwise nothing.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Profile profile = null;
            foreach (Profile candidate in Profile.All)
            {
                if (Gamer.SignedInGamers.Find(candidate) == null && (!onlineOnly || candidate.IsLive))
                {
                    profile = candidate;
                    break;
                }
            }
            if (profile == null)
                return;

            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (Gamer.SignedInGamers[index] == null && GamePad.GetState(index).IsConnected)
                {
                    Gamer.SignedInGamers.SignIn(profile, index);
                    return;
                }
            }
        }

        /// <summary>
        /// Opens nothing: the game stays a trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Signs the profile with this gamertag in on that controller, replacing whoever was there
        /// and leaving any other controller it was on; a gamertag not in profiles.txt gets a local
        /// profile.
        /// </summary>
        public static void SignIn(PlayerIndex index, string gamertag)
        {
            Gamer.SignedInGamers.SignIn(Profile.Get(gamertag), index);
        }

        /// <summary>
        /// Signs out whoever is on that controller.
        /// </summary>
        public static void SignOut(PlayerIndex index)
        {
            Gamer.SignedInGamers.SignOut(index);
        }
    }

    /// <summary>
    /// One line of profiles.txt: "gamertag; live|local; purchase|no".
    /// </summary>
    internal sealed class Profile
    {
        static List<Profile> all;

        public string Gamertag;
        public bool IsLive;
        public bool AllowPurchaseContent;
        public int Number;

        public static List<Profile> All
        {
            get
            {
                if (all == null)
                    all = Load(Path.Combine(AppContext.BaseDirectory, "profiles.txt"));
                return all;
            }
        }

        public static Profile Get(string gamertag)
        {
            Profile profile = All.Find(p => p.Gamertag == gamertag);
            if (profile == null)
            {
                profile = new Profile { Gamertag = gamertag, Number = All.Count };
                All.Add(profile);
            }
            return profile;
        }

        static List<Profile> Load(string path)
        {
            List<Profile> profiles = new List<Profile>();
            if (!File.Exists(path))
                return profiles;

            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                string[] fields = line.Split(';');
                profiles.Add(new Profile
                {
                    Gamertag = fields[0].Trim(),
                    IsLive = fields.Length > 1 && fields[1].Trim().Equals("live", StringComparison.OrdinalIgnoreCase),
                    AllowPurchaseContent = fields.Length > 2 && fields[2].Trim().Equals("purchase", StringComparison.OrdinalIgnoreCase),
                    Number = profiles.Count,
                });
            }
            return profiles;
        }
    }
}
