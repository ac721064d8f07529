#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
#endregion

namespace PaintBoll2
{
    /// <summary>
    /// Reads the keyboard and the four controllers once a frame, keeping this frame's and the
    /// last frame's state, so a press can be told from a held button.
    /// </summary>
    public class InputState
    {
        public const int MaxInputs = 4;

        KeyboardState currentKeyboardState;
        KeyboardState lastKeyboardState;

        readonly GamePadState[] currentGamePadStates = new GamePadState[MaxInputs];
        readonly GamePadState[] lastGamePadStates = new GamePadState[MaxInputs];

        /// <summary>
        /// Start newly pressed on any controller, or Enter on the keyboard.
        /// </summary>
        public bool PauseGame
        {
            get
            {
                return IsNewButtonPress(Buttons.Start) ||
                       (currentKeyboardState.IsKeyDown(Keys.Enter) && lastKeyboardState.IsKeyUp(Keys.Enter));
            }
        }

        public void Update()
        {
            lastKeyboardState = currentKeyboardState;
            currentKeyboardState = Keyboard.GetState();

            for (int i = 0; i < MaxInputs; i++)
            {
                lastGamePadStates[i] = currentGamePadStates[i];
                currentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// A button that is down this frame and was up the last, on any controller.
        /// </summary>
        public bool IsNewButtonPress(Buttons button)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (currentGamePadStates[i].IsButtonDown(button) &&
                    lastGamePadStates[i].IsButtonUp(button))
                    return true;
            }

            return false;
        }
    }
}
