/*
 * About window that shows the running assembly's version over a blurred background image; its
 * button closes the window.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Effects;

namespace Wasabi
{
    public partial class frmAbout : Window
    {
        public string AssemblyVersion
        {
            // Version of the assembly holding this code, not of the one that started the process.
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbl_version.Content = string.Format("Version {0}", AssemblyVersion);

            // Gaussian blur with radius 10 is applied to the background image each time the window
            // loads.
            BlurEffect blurEffect = new BlurEffect();
            blurEffect.Radius = 10;
            blurEffect.KernelType = KernelType.Gaussian;

            BkImage.Effect = blurEffect;
        }
        public frmAbout()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
