/*
 * Builds a window with one ControlParamSetting row for each listed member of a Settings instance,
 * each row linked to the member named by its title. Edits stay in the rows until the Apply button
 * calls Apply on every row, which writes them into settings and prints all four members to the
 * console. Each row also prints its text whenever its ValueChanged event fires.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using mjControls;

namespace Example
{
    /// <summary>
    /// The host's own settings: each row of the form is linked to one of these members.
    /// </summary>
    public class Settings
    {
        public int Speed = 120;
        public float Gain = 1.5f;
        public bool Active { get; set; } = true;
        public string Name = "axis 1";
    }

    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Settings settings = new Settings();
            Form form = new Form();
            form.Text = "ControlParamSetting example";
            form.ClientSize = new Size(460, 230);
            // Each row: the member it is linked to, which is also its title, and its unit.
            string[,] rows = { { "Speed", "mm/s" }, { "Gain", "x" }, { "Active", "" }, { "Name", "" } };
            ControlParamSetting[] settingRows = new ControlParamSetting[rows.GetLength(0)];
            for (int i = 0; i < settingRows.Length; i++)
            {
                ControlParamSetting row = new ControlParamSetting();
                // Rows stack 44 pixels apart, so the fourth row (i = 3) sits at y = 5 + 3 * 44 =
                // 137.
                row.Location = new Point(5, 5 + i * 44);
                row.Title = rows[i, 0];
                row.Unit = rows[i, 1];
                // row is declared inside the loop body, so each handler captures its own row
                // rather than the last one.
                row.ValueChanged += (sender, e) => Console.WriteLine(row.Title + ": " + row.Value);
                row.Link(settings, rows[i, 0]);
                form.Controls.Add(row);
                settingRows[i] = row;
            }
            Button apply = new Button();
            apply.Text = "Apply";
            apply.Location = new Point(360, 190);
            apply.Click += (sender, e) =>
            {
                foreach (ControlParamSetting row in settingRows)
                    row.Apply();
                Console.WriteLine("Speed = " + settings.Speed);
                Console.WriteLine("Gain = " + settings.Gain);
                Console.WriteLine("Active = " + settings.Active);
                Console.WriteLine("Name = " + settings.Name);
            };
            form.Controls.Add(apply);
            Application.Run(form);
        }
    }
}
