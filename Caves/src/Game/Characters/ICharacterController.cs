/*
 * Exposes four read-only movement inputs: left, right, jump start and jump continue.
 */
namespace Caves.Game.Characters
{
    interface ICharacterController
    {
        bool MoveLeft { get; }
        bool MoveRight { get; }
        bool JumpStart { get; }
        bool JumpContinue { get; }
    }
}
