/*
 * Maps three rebindable keys to character movement queries by polling the app keyboard each time a
 * property is read.
 */
using Ixmeno.Input;

namespace Caves.Game.Characters
{
    internal class KeyboardCharacterController : ICharacterController
    {
        private App app;

        public KeyboardCharacterController(App app, Key moveLeft, Key moveRight, Key jump)
        {
            this.app = app;
            MoveLeftKey = moveLeft;
            MoveRightKey = moveRight;
            JumpKey = jump;
        }

        public Key MoveLeftKey { get; set; }
        public Key MoveRightKey { get; set; }
        public Key JumpKey { get; set; }

        public bool MoveLeft
        {
            get { return app.Keyboard.KeyIsDown(MoveLeftKey); }
        }
        public bool MoveRight
        {
            get { return app.Keyboard.KeyIsDown(MoveRightKey); }
        }
        /// <summary>
        /// JumpStart reports the press of the jump key, while JumpContinue reports whether the key
        /// is still held.
        /// </summary>
        public bool JumpStart
        {
            get { return app.Keyboard.KeyWasPressed(JumpKey); }
        }
        public bool JumpContinue
        {
            get { return app.Keyboard.KeyIsDown(JumpKey); }
        }
    }
}
