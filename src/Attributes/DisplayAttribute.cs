/*
 * Holds a label, an optional description and a sort position for an enum member or property, which
 * the enums in this library attach to their members.
 */
using System;

namespace onyx_dotnet_api.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DisplayAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public double Order { get; set; }

        /// <summary>
        /// Order defaults to 0 and Description to an empty string, so members given only a label,
        /// such as both SPI_Phase members, all share order 0.
        /// </summary>
        public DisplayAttribute(string displayName, double order = 0, string description = "")
        {
            DisplayName = displayName;
            Order = order;
            Description = description;
        }
    }
}
