/*
 * Holds an order plus two names, one for before a change and one for after it, and hashes and
 * compares on all three so that equal order values alone don't make two instances equal.
 */
namespace Quest.MaintenancePlan.PL.Attributes
{
    public class NotifyAspectAttribute : OrderAttribute
    {
        public NotifyAspectAttribute()
            : this(int.MaxValue)
        {
        }
        public NotifyAspectAttribute(int order)
            : this(order, null, null)
        {
        }
        public NotifyAspectAttribute(string onPreChenging, string onPostChenged)
            : this(int.MaxValue, onPreChenging, onPostChenged)
        {
        }
        public NotifyAspectAttribute(int order, string onPreChenging, string onPostChenged)
            : base(order)
        {
            // A null name becomes empty and spaces are trimmed, so GetHashCode and CompareTo can
            // call methods on both strings without null checks.
            OnPostChenged = (onPostChenged ?? string.Empty).Trim();
            OnPreChenging = (onPreChenging ?? string.Empty).Trim();
        }

        public string OnPreChenging { get; private set; }
        public string OnPostChenged { get; private set; }

        public override int GetHashCode()
        {
            return Order.GetHashCode() ^ OnPostChenged.GetHashCode() ^ OnPreChenging.GetHashCode();
        }

        public override int CompareTo(object obj)
        {
            // Stays 1 for null or any object that is not a NotifyAspectAttribute, so this instance
            // then counts as greater and never equal.
            var result = 1;
            NotifyAspectAttribute other = obj as NotifyAspectAttribute;
            if (other != null)
            {
                result = Order.CompareTo(other.Order);
                if (result == 0)
                {
                    // Equal orders are broken by the post-change name first, then the pre-change
                    // name.
                    result = OnPostChenged.CompareTo(other.OnPostChenged);
                    if (result == 0)
                    {
                        result = OnPreChenging.CompareTo(other.OnPreChenging);
                    }
                }
            }
            return result;
        }
    }
}
