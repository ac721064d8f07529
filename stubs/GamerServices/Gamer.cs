// Stand-in for Microsoft.Xna.Framework.GamerServices' profiles: Gamer, SignedInGamer and the
// collection of those signed in per controller, their profile picture, presence and privileges.
// The profiles are the lines of profiles.txt, signed in by the Guide stand-in.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; private set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal readonly Profile profile;

        internal SignedInGamer(Profile profile, PlayerIndex playerIndex)
            : base(profile.Gamertag)
        {
            this.profile = profile;
            PlayerIndex = playerIndex;
            Presence = new GamerPresence();
            Privileges = new GamerPrivileges(profile.AllowPurchaseContent);
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get { return profile.IsLive; } }
        public GamerPresence Presence { get; private set; }
        public GamerPrivileges Privileges { get; private set; }

        public GamerProfile GetProfile()
        {
            return new GamerProfile(profile.Number);
        }
    }

    /// <summary>
    /// The profiles signed in, one per controller at most; the indexer gives null for a
    /// controller without one.
    /// </summary>
    public sealed class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        readonly SignedInGamer[] gamers = new SignedInGamer[4];

        internal SignedInGamerCollection()
        {
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
        }

        public int Count
        {
            get
            {
                int count = 0;
                foreach (SignedInGamer gamer in this)
                    count++;
                return count;
            }
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            foreach (SignedInGamer gamer in gamers)
            {
                if (gamer != null)
                    yield return gamer;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal SignedInGamer Find(Profile profile)
        {
            foreach (SignedInGamer gamer in this)
            {
                if (gamer.profile == profile)
                    return gamer;
            }
            return null;
        }

        internal void SignIn(Profile profile, PlayerIndex index)
        {
            SignedInGamer elsewhere = Find(profile);
            if (elsewhere != null)
                SignOut(elsewhere.PlayerIndex);
            gamers[(int)index] = new SignedInGamer(profile, index);
        }

        internal void SignOut(PlayerIndex index)
        {
            gamers[(int)index] = null;
        }
    }

    public sealed class GamerPrivileges
    {
        internal GamerPrivileges(bool allowPurchaseContent)
        {
            AllowPurchaseContent = allowPurchaseContent;
        }

        public bool AllowPurchaseContent { get; private set; }
    }

    public enum GamerPresenceMode
    {
        None,
        PlayingMinigame,
        Paused,
        PlayingWithFriends,
        ExclaimingWoohoo,
    }

    public sealed class GamerPresence
    {
        internal GamerPresence()
        {
        }

        /// <summary>
        /// Only the mode and value are stored, and nothing sees them; in XNA, setting presence
        /// publishes it to the gamer's friends on Live.
        /// </summary>
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public sealed class GamerProfile
    {
        const int PictureSize = 64;

        // One flat colour per profile line, so the hub's winner slots show whose chapter it was.
        static readonly Color[] pictureColors =
        {
            new Color(220, 40, 40), new Color(40, 110, 230), new Color(40, 180, 70), new Color(240, 190, 30),
            new Color(160, 60, 200), new Color(250, 120, 20), new Color(30, 190, 190), new Color(230, 90, 160),
        };

        readonly Color pictureColor;

        internal GamerProfile(int profileNumber)
        {
            pictureColor = pictureColors[profileNumber % pictureColors.Length];
        }

        /// <summary>
        /// A 64x64 24-bit BMP of the profile's colour, which Texture2D.FromStream reads.
        /// </summary>
        public Stream GetGamerPicture()
        {
            int pixelBytes = PictureSize * PictureSize * 3;   // rows of 192 bytes need no padding
            // XNA returns the picture on the gamer's own profile, while this stub builds an image
            // of one flat colour chosen by the profile's line in profiles.txt.
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes("BM"));
                writer.Write(54 + pixelBytes);              // file size
                writer.Write(0);                            // reserved
                writer.Write(54);                           // offset of the pixels
                writer.Write(40);                           // size of the info header
                writer.Write(PictureSize);
                writer.Write(PictureSize);
                writer.Write((short)1);                     // planes
                writer.Write((short)24);                    // bits per pixel
                writer.Write(0);                            // no compression
                writer.Write(pixelBytes);
                writer.Write(2835);                         // 72 dpi
                writer.Write(2835);
                writer.Write(0);                            // no palette
                writer.Write(0);
                for (int i = 0; i < PictureSize * PictureSize; i++)
                {
                    writer.Write(pictureColor.B);
                    writer.Write(pictureColor.G);
                    writer.Write(pictureColor.R);
                }
            }
            stream.Position = 0;
            return stream;
        }
    }
}
