using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PwdMgrSettings.Utilities
{
    public static class ListViewHelper
    {
        /// <summary>
        /// The first control of type T in the cell (row, column) of a GridView list, or null when
        /// the row is not generated yet.
        /// </summary>
        public static T GetListViewItemControl<T>(ListView listView, int row, int column) where T : DependencyObject
        {
            var item = listView.ItemContainerGenerator.ContainerFromIndex(row) as ListViewItem;
            if (item == null)
            {
                return null;
            }
            var presenter = FindChild<GridViewRowPresenter>(item);
            DependencyObject cell = (presenter != null && column < VisualTreeHelper.GetChildrenCount(presenter))
                ? VisualTreeHelper.GetChild(presenter, column)
                : item;
            return FindChild<T>(cell);
        }

        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? FindChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
