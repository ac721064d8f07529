using System;

namespace PaintBoll2
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the game.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            using (ValetParkingIncGame game = new ValetParkingIncGame())
            {
                game.Run();
            }
        }
    }
}
