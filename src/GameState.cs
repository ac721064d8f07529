/*
 * Names the phases of play: trainer warm-up info, warm-up, start and end of each level, and end of
 * game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using ProjectMercury;
using ProjectMercury.Renderers;

namespace PaintBoll2
{
    public enum GameState
    {
        TrainerWarmUpInfo,
        WarmUp,
        StartOfLevel,
        EndOfLevel,
        EndOfGame
    };
}
