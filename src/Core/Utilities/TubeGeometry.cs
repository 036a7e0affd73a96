namespace _Project.Code.Core.Utilities
{
    /// <summary>
    /// The side counts a tube may have.
    /// </summary>
    public static class TubeGeometry
    {
        private static readonly int[] ValidSideCounts = { 4, 6, 8, 10, 12, 16 };

        public static bool IsValidSideCount(int sides)
        {
            return System.Array.IndexOf(ValidSideCounts, sides) >= 0;
        }

        /// <summary>
        /// The nearest valid side count; a tie goes to the smaller one.
        /// </summary>
        public static int ClampToValid(int sides)
        {
            int nearest = ValidSideCounts[0];
            foreach (int valid in ValidSideCounts)
            {
                if (System.Math.Abs(valid - sides) < System.Math.Abs(nearest - sides))
                {
                    nearest = valid;
                }
            }

            return nearest;
        }
    }
}
