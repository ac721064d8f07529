/*
 * Shows one message centred over the dimmed screens beneath it until a new A or B press exits it.
 * It fades in over 0.2 seconds, and since no off time is set, ExitScreen removes it at once.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace PaintBoll2
{
    /// <summary>
    /// Pop-up that shows one message over the dimmed screens beneath it, until A or B is pressed.
    /// </summary>
    public class MessageBoxScreen : GameScreen
    {
        public string message;

        public MessageBoxScreen(string message)
        {
            this.message = message;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
        }

        public override void HandleInput(InputState input)
        {
            if (input.IsNewButtonPress(Buttons.A) || input.IsNewButtonPress(Buttons.B))
            {
                ExitScreen();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Dims by two thirds of TransitionAlpha: fully on, 255 * 2 / 3 gives 170, so the
            // screens beneath stay faintly visible.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            // Half the free space on each axis centres the text; a 200-wide message in a 1280-wide
            // viewport starts at x 540.
            Vector2 textPosition = (viewportSize - font.MeasureString(message)) / 2;

            spriteBatch.Begin();
            spriteBatch.DrawString(font, message, textPosition, new Color(255, 255, 255, TransitionAlpha));
            spriteBatch.End();
        }
    }
}
