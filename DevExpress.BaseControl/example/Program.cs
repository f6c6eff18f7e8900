using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.BaseControl;
using DevExpress.XtraEditors.Controls;

// A CustomCheckEdit with a few colours: its drop-down button opens the list with a search box.
internal static class Program
{
    [STAThread]
    private static void Main()
    {
        var edit = new CustomCheckEdit { Location = new Point(12, 12), Width = 260 };
        foreach (var color in new[] { "Red", "Green", "Blue", "Orange", "Purple" })
            edit.Properties.Items.Add(new CheckedListBoxItem(color, color == "Blue"));

        var form = new Form { Text = "CustomCheckEdit", ClientSize = new Size(284, 260) };
        form.Controls.Add(edit);
        Application.Run(form);
    }
}
