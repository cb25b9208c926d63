/*
 * WPF window that shows a message and, through one constructor, a title; the text can be given to
 * a constructor or set through msg.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wasabi
{
    public partial class dbg_window : Window
    {
        public string msg { set; get; }

        public dbg_window()
        {
            InitializeComponent();
        }
        public dbg_window(string str)
        {
            InitializeComponent();
            msg = str;
        }
        public dbg_window(string _msg, string ti)
        {
            InitializeComponent();
            this.msg = _msg;
            this.Title = ti;
        }

        /// <summary>
        /// msg is copied once on load, so setting it after the window is shown does not change the
        /// text.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txt_dbg.Text = msg;
        }
    }
}
