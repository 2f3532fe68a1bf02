namespace ValriRen.Utilities.Math
{
    public static class Percentage
    {
        /// <summary>
        /// part as a whole percentage of total (truncated); 0 when total is 0 or less.
        /// </summary>
        public static int CalculatePercentage(int total, int part)
        {
            return total <= 0 ? 0 : (int)((long)part * 100 / total);
        }
    }
}
