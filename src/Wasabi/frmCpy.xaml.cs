/*
 * Shows the passed string in textBox1 and handles the window's minimize, maximize/restore and
 * close buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Wasabi
{
    /// <summary>
    /// frmCpy.xaml の相互作用ロジック
    /// </summary>
    public partial class frmCpy : Window
    {
        public frmCpy(String s)
        {
            InitializeComponent();
            // The text is set after InitializeComponent because textBox1 exists only once the XAML
            // has been loaded.
            textBox1.Text = s;
        }

        private void btn_minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btn_maxiimize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the state: a maximized window returns to normal, and any other state
            // maximizes.
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
