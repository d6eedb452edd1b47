/*
 * Gives a BindingList the sorting and searching hooks that a bound grid calls. ApplySortCore
 * orders the items in place and records the column and direction, which the IsSorted, SortProperty
 * and SortDirection overrides then report. FindCore scans for the first match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ReminderCore.utils
{
    /// <summary>A BindingList that a grid can sort by a column's property and search by value.</summary>
    public class SortableSearchableList<T> : BindingList<T>
    {
        bool isSorted;
        PropertyDescriptor sortProperty;
        ListSortDirection sortDirection;

        protected override bool SupportsSortingCore { get { return true; } }
        protected override bool SupportsSearchingCore { get { return true; } }
        protected override bool IsSortedCore { get { return isSorted; } }
        protected override PropertyDescriptor SortPropertyCore { get { return sortProperty; } }
        protected override ListSortDirection SortDirectionCore { get { return sortDirection; } }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // No constructor is declared, so the list is always built by the default constructor
            // and Items is a List<T>.
            List<T> items = (List<T>)Items;
            items.Sort((a, b) =>
            {
                // Comparer<object>.Default puts null values first and needs the values to be
                // IComparable; other values throw while sorting.
                int result = Comparer<object>.Default.Compare(prop.GetValue(a), prop.GetValue(b));
                return direction == ListSortDirection.Ascending ? result : -result;
            });
            sortProperty = prop;
            sortDirection = direction;
            isSorted = true;
            // The items were reordered without per-item events, so a Reset tells a bound grid to
            // redraw every row.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            // Only the flag is cleared; the items keep their sorted order.
            isSorted = false;
        }

        protected override int FindCore(PropertyDescriptor prop, object key)
        {
            // A linear scan with object.Equals, so boxed values compare by value. It returns the
            // first matching index, or -1 on no match or an empty list.
            for (int i = 0; i < Count; i++)
                if (Equals(prop.GetValue(this[i]), key))
                    return i;
            return -1;
        }
    }
}
