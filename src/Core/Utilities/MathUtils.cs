namespace _Project.Code.Core.Utilities
{
    public static class MathUtils
    {
        /// <summary>
        /// Turns a lane bitmask around the tube: bit n moves to bit (n + offset) mod sides, the
        /// same turn ContentSpawner gives a grid side. Bits at or above sides are dropped.
        /// </summary>
        public static int RotateBitmask(int mask, int offset, int sides)
        {
            int rotated = 0;
            for (int n = 0; n < sides; n++)
            {
                if ((mask & (1 << n)) != 0)
                {
                    int target = ((n + offset) % sides + sides) % sides;
                    rotated |= 1 << target;
                }
            }

            return rotated;
        }
    }
}
