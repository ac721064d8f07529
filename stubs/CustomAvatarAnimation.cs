// Stand-in for CustomAvatarAnimation.CustomAvatarAnimationPlayer, the player of a custom
// (keyframed) avatar animation. No keyframes here: a three-second animation whose bone
// transforms stay identity matrices, played like the preset AvatarAnimation stand-in.
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    public sealed class CustomAvatarAnimationPlayer : AvatarAnimationBase
    {
    }
}
