#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
#endregion

namespace PaintBoll2
{
    /// <summary>
    /// Pop-up over a paused level or the hub: Start or A resumes, B quits to the main menu. It
    /// says so when a controller was disconnected.
    /// </summary>
    public class PauseMenu : MessageBoxScreen
    {
        public PauseMenu()
            : base("Paused")
        {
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
            message = ScreenManager.ThrownoutBecauseOfControllerDisconnect
                ? "A controller was disconnected. Reconnect it to go on."
                : "Paused";
            message += "\nStart or A: resume    B: quit to the main menu";

            base.Draw(gameTime);
        }
    }
}
