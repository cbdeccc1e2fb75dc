// Stand-in for Telerik UI for WinForms (Telerik.WinControls.Data): sort, group and filter descriptors.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Telerik.WinControls.Data
{
    public enum FilterOperator
    {
        Contains
    }

    public enum FilterLogicalOperator
    {
        Or
    }

    public class SortDescriptor
    {
        public SortDescriptor(string propertyName, ListSortDirection direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; }

        public ListSortDirection Direction { get; }
    }

    /// <summary>
    /// Groups rows by the values of the first property named; the others are not used.
    /// </summary>
    public class GroupDescriptor
    {
        public GroupDescriptor(params SortDescriptor[] groupNames)
        {
            GroupNames = new ReadOnlyCollection<SortDescriptor>(groupNames ?? new SortDescriptor[0]);
        }

        public ReadOnlyCollection<SortDescriptor> GroupNames { get; }
    }

    public class FilterDescriptor
    {
        public FilterDescriptor(string propertyName, FilterOperator filterOperator, object value)
        {
            PropertyName = propertyName;
            Operator = filterOperator;
            Value = value;
        }

        public string PropertyName { get; }

        public FilterOperator Operator { get; }

        public object Value { get; }

        /// <summary>
        /// Contains: the text of the property value holds the text of Value, ignoring case.
        /// </summary>
        internal bool Matches(object dataItem)
        {
            var text = Convert.ToString(BindingHelper.GetValue(dataItem, PropertyName)) ?? "";
            return text.IndexOf(Convert.ToString(Value) ?? "", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    public class GroupDescriptorCollection : ObservableCollection<GroupDescriptor>
    {
    }

    public class FilterDescriptorCollection : ObservableCollection<FilterDescriptor>
    {
        public FilterLogicalOperator LogicalOperator { get; set; }

        public void Add(string propertyName, FilterOperator filterOperator, object value)
        {
            Add(new FilterDescriptor(propertyName, filterOperator, value));
        }

        /// <summary>
        /// True when any descriptor lets the object pass (Or); no descriptors let everything pass.
        /// </summary>
        internal bool Matches(object dataItem)
        {
            return Count == 0 || this.Any(descriptor => descriptor.Matches(dataItem));
        }
    }

    internal static class BindingHelper
    {
        /// <summary>
        /// The value of the object's public property of that name, or null when there is none.
        /// </summary>
        internal static object GetValue(object dataItem, string propertyName)
        {
            var property = dataItem == null || propertyName == null ? null : dataItem.GetType().GetProperty(propertyName);
            return property == null || property.GetIndexParameters().Length > 0 ? null : property.GetValue(dataItem, null);
        }
    }
}
