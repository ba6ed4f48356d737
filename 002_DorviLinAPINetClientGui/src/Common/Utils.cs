/*
 * Offers a null-to-empty string helper and WPF GridView column auto-sizing, where AutoSizeColumns
 * runs the single-column resize on each column of a non-null GridView.
 */
using System.Windows.Controls;

namespace DorviLin.API.NetClient.Gui.Common
{
    public static class Utils
    {
        public static string NullToEmpty(string value)
        {
            return value == null ? string.Empty : value;
        }

        public static void AutoSizeColumn(GridViewColumn gridViewColumn)
        {
            if (gridViewColumn != null)
            {
                // Setting an already NaN (auto) Width to NaN again changes nothing, so the column
                // is first pinned to its rendered ActualWidth and then set to NaN so it refits its
                // current content.
                if (double.IsNaN(gridViewColumn.Width))
                {
                    gridViewColumn.Width = gridViewColumn.ActualWidth;
                }

                gridViewColumn.Width = double.NaN;
            }
        }

        public static void AutoSizeColumns(GridView gridView)
        {
            if (gridView != null)
            {
                foreach (var item in gridView.Columns)
                {
                    AutoSizeColumn(item);
                }
            }
        }
    }
}
