using System;

namespace Microsoft.Practices.EnterpriseLibrary.Global.Utilities
{
    public static class Functions
    {
        // Whether value is one of the items of a comma-separated list (trimmed, case-insensitive).
        public static bool InList(string value, string list)
        {
            // A null value or list throws. A blank value matches an empty item, as in "a,,b".
            foreach (string item in list.Split(','))
            {
                if (string.Equals(item.Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
