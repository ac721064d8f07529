/*
 * Four screen states; ScreenManager skips drawing Hidden screens and only lets TransitionOn or
 * Active ones take input.
 */
#region Using directives.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace PaintBoll2
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

}
