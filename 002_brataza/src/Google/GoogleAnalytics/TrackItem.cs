/*
 * Carries the fields of one analytics hit from GoogleAnalyticsHelper to the tracker. Everything
 * except ProductType is set only through the constructor, and IsValid reports whether the three
 * fields an event cannot do without are present.
 */
using brataza.Helper;

namespace brataza.Google.GoogleAnalytics
{
    public class TrackItem
    {
        public TrackItemType Type { get; private set; } = TrackItemType.Event;
        public string Category { get; private set; }
        public string Action { get; private set; }
        public string Label { get; private set; } = string.Empty;
        public int Value { get; private set; }

        public int ErrCode { get; private set; }

        public string ProductType { get; set; }

        public TrackItem(string productType, string category, string action, TrackItemType type = TrackItemType.Event, string label = null, int value = 0, int errCode = 0)
        {
            ProductType = productType;
            Category = category;
            Action = action;
            Type = type;
            ErrCode = errCode;
            // A null label replaces the string.Empty initialiser, so Label can end up null.
            Label = label;
            Value = value;
        }

        public bool IsValid()
        {
            // Label, Value and ErrCode are not checked, so an item with only product type,
            // category and action counts as valid.
            return !Commons.IsNullOrWhiteSpace(Category) && !Commons.IsNullOrWhiteSpace(Action)
                && !Commons.IsNullOrWhiteSpace(ProductType);
        }
    }
}
