/*
 * A serializable pair of integer x and y components with only a constructor.
 */
using System;

namespace Evrerel.MathLib
{
    [Serializable]
    public struct Vector2I
    {
        public int x;
        public int y;

        public Vector2I(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
