using MahApps.Metro.Controls;
using Multiple_NIC_Lib;
using System.Windows;

namespace TorteDex
{
    /// <summary>
    /// Lets the user pick the network card that the tool talks to the devices on.
    /// </summary>
    public partial class NIC_Select : MetroWindow
    {
        public NIC_Select()
        {
            InitializeComponent();
            nicList.ItemsSource = Multiple_NIC_Scaner.NIC_List;
            nicList.SelectedIndex = 0;
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            if (nicList.SelectedItem is Multiple_NIC_Scaner nic)
                MainWindow.NICIP = nic.IP.ToString();
            Close();
        }
    }
}
