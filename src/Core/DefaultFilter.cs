namespace Quest.MaintenancePlan.PL.Core
{
	// Default filter: accepts an item whose text contains the text of the filter
    internal static class DefaultFilter
    {
        /// <summary>
        /// Null item or filter rejects. Matching is case-sensitive, and an empty filter accepts any
        /// item.
        /// </summary>
        public static bool Filter(object item, object filter)
        {
			bool accept = false;
			if (item != null && filter != null)
			{
				accept = item.ToString().Contains(filter.ToString());
			}
			return accept;
        }
    }
}
