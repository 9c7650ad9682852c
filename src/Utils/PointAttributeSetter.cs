using System;
using System.Drawing;
using System.Text.RegularExpressions;
using Quest.MaintenancePlan.PL.DynamicCode;

namespace Quest.MaintenancePlan.PL.Utils
{
    /// <summary>
    /// Reads a Point from the two whole numbers of its text, as ToString writes it ("{X=1,Y=2}")
    /// or plain ("1, 2"); Size text is read the same way by SizeAttributeSetter. Written through
    /// ToString.
    /// </summary>
    class PointAttributeSetter : ConvertableAttributeSetter
    {
        public override void From(object sender, DynamicInfo core, String value)
        {
            int x, y;
            // When the parse reports failure the property keeps its current value.
            if (Math(out x, out y, value))
                core.Set(sender, new Point(x, y));
        }

        /// <summary>
        /// True when the text holds exactly two whole numbers.
        /// </summary>
        protected static bool Math(out int first, out int second, String value)
        {
            first = second = 0;
            var numbers = Regex.Matches(value ?? String.Empty, @"-?\d+");
            return numbers.Count == 2 &&
                   int.TryParse(numbers[0].Value, out first) &&
                   int.TryParse(numbers[1].Value, out second);
        }
    }
}
