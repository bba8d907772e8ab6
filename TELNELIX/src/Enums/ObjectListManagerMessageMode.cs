namespace TELNELIX.Enums
{
    /// <summary>
    /// The values of GlobalConfig.ObjectListManagerMessageMode (AKTUALAUS_ELEMENTO_ISVEDIMAS), an
    /// int: how the list commands report the current object.
    /// </summary>
    public static class ObjectListManagerMessageMode
    {
        /// <summary>
        /// A message when the first or the last object of the list is reached.
        /// </summary>
        public const int Arrows = 0;

        /// <summary>
        /// The position and the length of the list, as "3/5".
        /// </summary>
        public const int CounterProgress = 1;
    }
}
