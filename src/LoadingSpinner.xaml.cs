/*
 * Hosts a spinner image inside a user control, exposing its path as an ImageSource dependency
 * property so the XAML can bind to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Threading;
using LOLRecord2.WPF;


namespace LOLRecord2
{
    public partial class LoadingSpinner : UserControl
    {
        public static DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(String), typeof(LoadingSpinner));

        public LoadingSpinner()
        {
            // Set before InitializeComponent, so the pack URI for spinner.png is already in place
            // when the XAML bindings first read ImageSource.
            this.ImageSource = "pack://application:,,,/LOLRecorder;component/Resources/spinner.png";
            InitializeComponent();
        }

        public string ImageSource
        {
            get { return (String)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
    }
}
