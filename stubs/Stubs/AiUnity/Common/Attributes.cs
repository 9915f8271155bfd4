// Replacement for AiUnity.Common.Attributes (headless): the inspector display hints, kept as plain data.
using System;

namespace AiUnity.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public partial class DisplayAttribute : Attribute
    {
        public DisplayAttribute(string displayName, string tooltip, bool advanced, int order)
        {
            DisplayName = displayName;
            Tooltip = tooltip;
            Advanced = advanced;
            Order = order;
        }

        public string DisplayName { get; }
        public string Tooltip { get; }
        public bool Advanced { get; }
        public int Order { get; }
    }
}
