/*
 * Finds sensor devices on the local network, lists them in a grid, and lets the user export chosen
 * rows to a file or push MQTT settings to them. OnLoad has to run first: it stores the machine's
 * IPv4 address in currentIP, and OnScan does nothing without it. OnScan fills the shared list, the
 * grid edits each row's Export flag, and OnExport and OnConfigMQTT write their outcome into each
 * row's Info. Buttons are disabled during each long operation and re-enabled in finally blocks.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace CEMonitorAppSensorScanner
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set only by OnLoad; stays null when no Ethernet IPv4 address was found, and scanning is
        /// then disabled.
        /// </summary>
        IPAddress? currentIP = null;
        /// <summary>
        /// Single row store bound to the grid; OnScan clears and refills it, the other handlers
        /// read rows' Export flag and write their Info.
        /// </summary>
        readonly ObservableCollection<SensorItemVM> list = new();

        public MainWindow()
        {
            InitializeComponent();

            dataGrid.ItemsSource = list;
        }

        private async void OnScan(object sender, RoutedEventArgs e)
        {
            try
            {
                // Config and Export stay disabled afterwards unless the scan finds at least one
                // device; Scan alone is re-enabled in finally, even after the early return below.
                btnScan.IsEnabled = btnConfigMqtt.IsEnabled = btnExport.IsEnabled = false;
                list.Clear();
                if (currentIP == null)
                    return;

                lblSearchInProgress.Visibility = Visibility.Visible;
                progress.IsIndeterminate = true;
                // Running row number shared by both device families, so Papauch rows continue
                // after Inveo rows, e.g. three Inveo devices make the first Papauch row number 4.
                int pos = 1;
                lblSearchInProgress.Content = "Searching Inveo devices...";
                var result = await DeviceManager.GetInveoDevices(currentIP);
                if (result.Any())
                {
                    foreach(var item in result)
                    {
                        // Num raises no change notification, so it is set before the row is added
                        // to the grid.
                        item.Num = pos++;
                        list.Add(item);
                    }
                }

                lblSearchInProgress.Content = "Searching Papauch devices...";
                var result1 = await DeviceManager.GetPapauchDevices(currentIP);
                if (result1.Any())
                {
                    foreach (var item in result1)
                    {
                        item.Num = pos++;
                        list.Add(item);
                    }
                }

                btnConfigMqtt.IsEnabled = btnExport.IsEnabled = list.Any();
            }
            catch (Exception ex)
            {
                // A failure in either search ends the scan; rows already added stay in the list.
                MessageBox.Show($"Error: {ex.Message}");
            }
            finally
            {
                progress.IsIndeterminate = false;
                lblSearchInProgress.Visibility = Visibility.Hidden;
                btnScan.IsEnabled = true;
            }
        }
        
        private void OnExport(object sender, RoutedEventArgs e)
        {
            if(!list.Any(x=> x.Export))
            {
                MessageBox.Show("Please select items to export.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Selected rows with a blank MAC are left out of the file, and the success count below
            // counts only the written items.
            var export = new SensorExport() 
            { 
                Items = list.Where(x=> x.Export && !string.IsNullOrWhiteSpace(x.MAC)).Select(x=> new Sensor() 
                { 
                    Name = x.Name, 
                    MAC = x.MAC,
                    DeviceId = x.GetDeviceId(),
                }).ToList() 
            };

            var json = JsonConvert.SerializeObject(export);
            var saveFileDlg = new SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Filter = "CEMonitorApp Sensor export (*.snsexport)|*.snsexport",
                FileName = $"Sensors{DateTime.Now:yyyy_MM_dd_hh_mm}.snsexport",
                OverwritePrompt = true
            };

            if (saveFileDlg.ShowDialog() == true)
            {
                File.WriteAllText(saveFileDlg.FileName, json);
                // Info notifies the grid, so each selected row shows whether it made it into the
                // file.
                foreach (var item in list)
                {
                    if (item.Export)
                        item.Info = !string.IsNullOrWhiteSpace(item.MAC) ? "Export OK": "MAC Address is missing!";
                }

                MessageBox.Show($"Detected sensors ({export.Items.Count()}) exported successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            var (ip, _, _) = NetworkManager.GetCurrentIP();
            // GetCurrentIP returns an empty string when it finds no address; that fails to parse
            // and leaves currentIP null.
            if (IPAddress.TryParse(ip, out currentIP))
                lblIP.Content = ip;
            else
            {
                lblIP.Content = "Cannot find current IP address.";
                btnScan.IsEnabled = false;
            }
        }

        private async void OnConfigMQTT(object sender, RoutedEventArgs e)
        {
            if (!list.Any(x => x.Export))
            {
                MessageBox.Show("Please select items to config MQTT.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if(MessageBox.Show("This action will try to change MQTT settings on selected devices. Do you want to continue?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;

            try
            {
                btnConfigMqtt.IsEnabled = btnScan.IsEnabled = btnExport.IsEnabled = false; 
                dataGrid.IsEnabled = false;
                progress.IsIndeterminate = true;
                // Inveo NANO
                var inveoList = list.Where(x => x.Export && x.GetDeviceId() == DeviceId.Inveo_NanoT);
                // inveoList is a deferred query, evaluated here and again by the foreach, against
                // the current Export flags.
                if (inveoList.Any())
                {
                    // One HTTP client is shared by all Nano devices and disposed when this block
                    // ends.
                    using var client = DeviceManager.CreateHttpClient_InveoNanoT();
                    foreach(var nano in inveoList)
                    {
                        try
                        {
                            var success = await DeviceManager.TryTurnOnMQTT_InveoNanoT(client, nano.IP);
                            //Must wait 2s for has an effect
                            await Task.Delay(2000);
                            var success1 = await DeviceManager.TrySetupMQTT_InveoNanoT(client, nano.IP);
                            // A row reports success only when both the switch-on and the setup
                            // calls return true.
                            nano.Info = success && success1 ? "MQTT configure OK" : "Fail to config MQTT...";
                        }
                        catch (Exception ex)
                        {
                            // Errors are caught per device so one unreachable unit does not stop
                            // the rest; its message goes to the Info column.
                            nano.Info = ex.Message;
                        }
                    }
                }

                //Papauch PAPAGO
                var papagoList = list.Where(x => x.Export && x.GetDeviceId() == DeviceId.Papauch_Papago);
                if (papagoList.Any())
                {
                    foreach (var papago in papagoList)
                    {
                        try
                        {
                            // Unlike the Inveo path, no shared client is created here; the call
                            // gets the device's IP and MAC.
                            var success = await DeviceManager.TrySetupMQTT_Papago(papago.IP, papago.MAC);
                            papago.Info = success ? "MQTT configure OK" : "Fail to config MQTT...";
                        }
                        catch (Exception ex)
                        {
                            papago.Info = ex.Message;
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error: {ex.Message} ");
            }
            finally
            {
                // All three buttons come back enabled whatever happened, and the closing message
                // appears even after an outer error.
                btnConfigMqtt.IsEnabled = btnScan.IsEnabled = btnExport.IsEnabled = true;
                dataGrid.IsEnabled = true;
                progress.IsIndeterminate = false;
                MessageBox.Show("Finished. Results can be found in 'Info' column.");
            }
        }

        private void OnDataGridDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Identify the row that is double-clicked. 
            if (sender is DataGridRow row)
            {
                var data = row.DataContext as SensorItemVM;

                if (data is not null)
                {
                    // Open the device's web page.
                    ProcessStartInfo sInfo = new ProcessStartInfo("http://" + data.IP)
                    {
                        UseShellExecute = true,
                    };
                    // Starting the URL with shell execution opens it in the default browser, using
                    // the row's IP over plain HTTP.
                    Process.Start(sInfo);
                }
            }
        }
    }
}
