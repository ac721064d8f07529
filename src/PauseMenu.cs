#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace PaintBoll2
{
    /// <summary>
    /// Pop-up over a paused level or the hub: Start or A resumes, B quits to the main menu. It
    /// says so when a controller was disconnected.
    /// </summary>
    public class PauseMenu : GameScreen
    {
        public PauseMenu()
        {
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
        }

        public override void HandleInput(InputState input)
        {
            if (input.IsNewButtonPress(Buttons.Start) || input.IsNewButtonPress(Buttons.A))
            {
                ScreenManager.ThrownoutBecauseOfControllerDisconnect = false;
                ExitScreen();
            }
            else if (input.IsNewButtonPress(Buttons.B))
            {
                ScreenManager.ThrownoutBecauseOfControllerDisconnect = false;
                LoadingScreen.Load(ScreenManager, false, new MainMenu());
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            string message = ScreenManager.ThrownoutBecauseOfControllerDisconnect
                ? "A controller was disconnected. Reconnect it to go on."
                : "Paused";
            message += "\nStart or A: resume    B: quit to the main menu";

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textPosition = (viewportSize - font.MeasureString(message)) / 2;

            spriteBatch.Begin();
            spriteBatch.DrawString(font, message, textPosition, new Color(255, 255, 255, TransitionAlpha));
            spriteBatch.End();
        }
    }
}
