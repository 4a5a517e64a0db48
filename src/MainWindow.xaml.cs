/*
 * Hosts the configuration window and two value converters. MainWindow binds to one
 * XMetersConfiguration and lists the meter groups sorted by their stored positions. It rewrites
 * those positions when a group is moved, and keeps a daily scheduled task in step with the
 * periodic-update setting. It also hooks its window procedure so that a WM_SHOWME broadcast from a
 * later launch brings it forward. Both converters map booleans to Visibility with the sense
 * reversed.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;

namespace XMC
{
    /// <summary>
    /// The configuration window over the settings file; each change is saved by XMetersConfiguration.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly XMetersConfiguration config = new XMetersConfiguration();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = config;
            config.PropertyChanged += Config_PropertyChanged;
            // The list always gets a freshly built List, and after each move it is replaced rather
            // than edited.
            meterOrderList.ItemsSource = MeterGroupsInOrder();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists only from OnSourceInitialized on, so the hook is added here
            // and not in the constructor.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        /// <summary>
        /// A later launch broadcasts WM_SHOWME; this window then comes forward.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_SHOWME)
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }

                Activate();
                // Turning Topmost on and then off raises the window above the others without
                // leaving it always on top.
                Topmost = true;
                Topmost = false;
            }

            // handled is left false, so WPF still processes every message, including this one, as
            // usual.
            return IntPtr.Zero;
        }

        private List<string> MeterGroupsInOrder()
        {
            // MeterOrder maps a group name to its position, so sorting by position gives the
            // display order.
            return config.MeterOrder.OrderBy(group => group.Value).Select(group => group.Key).ToList();
        }

        /// <summary>
        /// Moves the selected group by the button's Tag (-1 up, 1 down); a new MeterOrder is saved.
        /// </summary>
        private void MoveMeterGroup(object sender, RoutedEventArgs e)
        {
            var order = MeterGroupsInOrder();
            var name = meterOrderList.SelectedItem as string;
            // Tag holds "-1" or "1" as text. Example: with order cpu, memory, network and memory
            // selected, Tag -1 gives target 0.
            int target = order.IndexOf(name) + int.Parse((string)((Button)sender).Tag);
            // A move with nothing selected, or one past either end, is ignored.
            if (name == null || target < 0 || target >= order.Count)
            {
                return;
            }

            order.Remove(name);
            order.Insert(target, name);
            // Positions are renumbered from 0 following the new list, so the example gives memory
            // 0, cpu 1, network 2.
            config.MeterOrder = order.ToDictionary(group => group, group => order.IndexOf(group));
            meterOrderList.ItemsSource = order;
            // Reselecting the moved name lets repeated clicks keep moving the same group.
            meterOrderList.SelectedItem = name;
        }

        /// <summary>
        /// Periodic checks are a daily scheduled run of this program with "/u".
        /// </summary>
        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(XMetersConfiguration.CheckForUpdatesPeriodically))
            {
                return;
            }

            using (TaskService ts = new TaskService())
            {
                if (config.CheckForUpdatesPeriodically)
                {
                    // The task runs this program with "/u", the update-check path in Main, under
                    // the same name that "/r" deletes.
                    ts.AddTask(App.UpdateTaskName, new DailyTrigger(), new ExecAction(Assembly.GetEntryAssembly().Location, "/u"));
                }
                else
                {
                    ts.RootFolder.DeleteTask(App.UpdateTaskName, false);
                }
            }
        }
    }

    public class InverseBooleanVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
                throw new InvalidOperationException("The target must be a boolean");

            // false gives Visible. true gives Hidden when the parameter is "Hide" and Collapsed
            // otherwise, so a null parameter collapses.
            if (!(bool)value)
            {
                return Visibility.Visible;
            }

            if ((string)parameter == "Hide")
            {
                return Visibility.Hidden;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }

    public class InverseBooleanVisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
                throw new InvalidOperationException("The target must be a boolean");

            // Any true value collapses the element. All false values, or none at all, leave it
            // visible.
            foreach(var value in values)
            {
                if ((bool)value)
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
