/*
 * Displays a sequence of string rows in the inner DataGrid and rebuilds its text columns whenever
 * ArrayData or IsReadOnly changes. The number of columns comes from the first row, and each column
 * binds by index into every row's list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Interaction logic for TextArrayDataGrid.xaml
    /// </summary>
    public partial class TextArrayDataGrid : UserControl
    {
        public TextArrayDataGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both properties share OnChangedProperty, so toggling IsReadOnly also clears and rebuilds
        /// every column.
        /// </summary>
        public static readonly DependencyProperty ArrayDataProperty = DependencyProperty.Register("ArrayData", typeof(IEnumerable<IList<string>>), typeof(TextArrayDataGrid), new UIPropertyMetadata(null, OnChangedProperty));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextArrayDataGrid), new UIPropertyMetadata(false, OnChangedProperty));

        public IEnumerable<IList<string>> ArrayData
        {
            get
            {
                return (IEnumerable<IList<string>>)GetValue(TextArrayDataGrid.ArrayDataProperty);
            }
            set
            {
                SetValue(TextArrayDataGrid.ArrayDataProperty, value);
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(TextArrayDataGrid.IsReadOnlyProperty);
            }
            set
            {
                SetValue(TextArrayDataGrid.IsReadOnlyProperty, value);
            }
        }

        public static void OnChangedProperty(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TextArrayDataGrid t = o as TextArrayDataGrid;
            // Nothing happens until the inner grid and its column collection exist.
            if (t == null || t.DataGrid == null || t.DataGrid.Columns == null) { return; }

            if (e.Property != IsReadOnlyProperty && e.Property != ArrayDataProperty) { return; }

            t.DataGrid.Columns.Clear();

            IEnumerable<IList<string>> d = t.ArrayData;
            // When the data is null, empty, or starts with a null row, the grid is left with no
            // columns and its ItemsSource is not changed.
            if (d == null || d.FirstOrDefault() == null) { return; }

            // Example: if the first row holds 3 strings, this builds "Column 0" to "Column 2",
            // bound to "[0]", "[1]" and "[2]"; cells past index 2 in longer rows are not shown.
            int Columns = d.First().Count();
            for (int c = 0; c < Columns; c++)
            {
                DataGridTextColumn x = new DataGridTextColumn();
                x.Header = "Column " + c;
                x.Binding = new System.Windows.Data.Binding("[" + c + "]");

                x.Width = DataGridLength.Auto;
                x.IsReadOnly = t.IsReadOnly;

                t.DataGrid.Columns.Add(x);
            }

            t.DataGrid.ItemsSource = d;
        }
    }
}
