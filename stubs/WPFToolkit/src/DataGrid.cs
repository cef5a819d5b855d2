// Stand-in for the WPF Toolkit (2008) assembly WPFToolkit, which no package registry serves: its DataGrid and columns,
// as 018, 025 and 041 use them (XAML xmlns http://schemas.microsoft.com/wpf/2008/toolkit, C# Microsoft.Windows.Controls).
// The toolkit's DataGrid became WPF's own, so each type hands on to System.Windows.Controls; the grid makes its rows
// of this assembly's DataGridRow, so that code and styles looking for that type find the rows.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRow();
        }
    }

    public class DataGridRow : System.Windows.Controls.DataGridRow
    {
    }

    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
    {
    }

    public class DataGridTemplateColumn : System.Windows.Controls.DataGridTemplateColumn
    {
    }
}
