// Stand-in for Microsoft.Xna.Framework.GamerServices' avatars: AvatarDescription, AvatarRenderer
// and the preset AvatarAnimation. Nothing renders an avatar here; an animation is a clock of
// fixed length whose bone transforms stay identity matrices.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class AvatarDescription
    {
        AvatarDescription()
        {
        }

        public bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Calls the callback at once with a result that EndGetFromGamer turns into a description.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(SignedInGamer gamer, AsyncCallback callback, object asyncState)
        {
            TaskCompletionSource<AvatarDescription> source = new TaskCompletionSource<AvatarDescription>(asyncState);
            source.SetResult(new AvatarDescription());
            if (callback != null)
                callback(source.Task);
            return source.Task;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return ((Task<AvatarDescription>)result).Result;
        }

        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription();
        }
    }

    public sealed class AvatarRenderer : IDisposable
    {
        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect)
        {
            Description = avatarDescription;
        }

        public AvatarDescription Description { get; private set; }

        public void Dispose()
        {
        }
    }

    public enum AvatarAnimationPreset
    {
        Stand0,
        Stand1,
        Stand2,
        Stand3,
        Celebrate,
        Clap,
        Wave,
    }

    /// <summary>
    /// An avatar animation of a fixed three seconds, which the hub's 200-frame end-of-chapter hold
    /// covers: Update moves CurrentPosition on, stopping at Length or wrapping round when looping.
    /// Shared with CustomAvatarAnimation.CustomAvatarAnimationPlayer.
    /// </summary>
    public abstract class AvatarAnimationBase
    {
        // The number of bones in an avatar skeleton.
        const int BoneCount = 71;

        static readonly ReadOnlyCollection<Matrix> identityBones =
            Array.AsReadOnly(Enumerable.Repeat(Matrix.Identity, BoneCount).ToArray());

        static readonly TimeSpan length = TimeSpan.FromSeconds(3);

        TimeSpan currentPosition;

        public TimeSpan Length
        {
            get { return length; }
        }

        /// <summary>
        /// Kept between zero and Length.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = value < TimeSpan.Zero ? TimeSpan.Zero : value > Length ? Length : value; }
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return identityBones; }
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedAnimationTime;
            if (loop)
                position = TimeSpan.FromTicks(position.Ticks % Length.Ticks);
            CurrentPosition = position;
        }
    }

    public sealed class AvatarAnimation : AvatarAnimationBase
    {
        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
        }
    }
}
