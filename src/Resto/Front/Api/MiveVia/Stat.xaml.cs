using Resto.Front.Api.Plugins.Common.Logger;
using System;
using System.Windows;

namespace Resto.Front.Api.MiveVia
{
    /// <summary>
    /// Always-on-top window of the KPI rows for today against the day before.
    /// </summary>
    public partial class Stat : Window
    {
        private static readonly PluginLogger _logger = new("Stat");

        public Stat()
        {
            InitializeComponent();
            Left = Properties.Settings.Default.X;
            Top = Properties.Settings.Default.Y;
        }

        /// <summary>
        /// Loads the rows with the settings and shows them. Errors are logged, never thrown: this runs from the
        /// plug-in's constructor and from pool threads.
        /// </summary>
        public void UpdateData()
        {
            try
            {
                var settings = Properties.Settings.Default;
                var today = DateTime.Today;
                var rows = new NewOlap(settings.Server, settings.Login, settings.PasswordHash)
                    .Load<KPIData>(settings.Department, today, today.AddDays(1), today.AddDays(-1), today);
                Dispatcher.Invoke(() => grid.ItemsSource = rows);
            }
            catch (Exception e)
            {
                _logger.Error("Error while updating data", e);
            }
        }
    }
}
