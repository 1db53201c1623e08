/*
 * Immutable one-based line and column in source text. Advance moves to column 1 of the next line
 * after a line feed, and one column right for any other character.
 */
using System;

namespace Ixmeno.Parsing
{
    public struct Position
    {
        public static readonly Position Initial = new Position(1, 1);
        public readonly int Line;
        public readonly int Char;
        public Position(int line, int cha)
        {
            Line = line;
            Char = cha;
        }
        public override string ToString()
        {
            return "{Line=" + Line + ",Char=" + Char + "}";
        }
        public Position Advance(char input)
        {
            return input == '\x0A' ? new Position(Line+1,1) : new Position(Line, Char+1);
        }
    }
}
