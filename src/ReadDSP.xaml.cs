using MahApps.Metro.Controls;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace TorteDex
{
    /// <summary>
    /// Asks the device for its DSP code and shows the packages as they arrive.
    /// </summary>
    public partial class ReadDSP : MetroWindow
    {
        public DeviceInfo Info { get; set; }
        private int received = 0;

        public ReadDSP()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Info must be set by the creator before the window loads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.devinfoLb.Content = "  Device Name : " + Info.DeviceName +
                "  App ID : " + Info.AppID.ToString("x2") +
                "  Device ID : " + Info.DeviceID.ToString("x2");
            CMDSender.sendCMD_Read_DSP(NetUdpClient.netUdpClient, Info);
        }

        /// <summary>
        /// Called on the receive thread with one 0xF4 package: its index in bytes 11-12, split in
        /// decimal as the device numbers its segments, and MAX_DSP_Read_OneSeg bytes of code from
        /// DSP_Header_index_begin on. The display is updated on the UI thread.
        /// </summary>
        public void receiveData(byte[] data)
        {
            int index = data[11] * 100 + data[12];
            string line = string.Format("{0:D3}: {1}", index, BitConverter.ToString(data, LConst.DSP_Header_index_begin, LConst.MAX_DSP_Read_OneSeg));
            dspBox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                received++;
                countLb.Text = string.Format("{0} / {1}", received, LConst.MAX_DSP_Package);
                dspBox.AppendText(line + Environment.NewLine);
            });
        }
    }
}
