/*
 * Shows a small transparent window whose only content is an animated GIF inside a borderless
 * button. The animation starts on Loaded, not in the constructor. IsClosed turns true once the
 * window has closed.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using KNXnetIPLittleHelper.ViewModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace KNXnetIPLittleHelper.Frm
{
    /// <summary>
    /// FrmLoading.xaml 的交互逻辑
    /// </summary>
    public partial class FrmLoading : Window
    {
        GifImage gifImage;

        public FrmLoading()
        {
            InitializeComponent();
            this.Loaded += FrmLoading_Loaded;
            gifImage = new GifImage(@"./Images/loading.gif");
            gifImage.Width = 100;
            gifImage.Height = 100;
            btn.Content = gifImage;
        }

        private void FrmLoading_Loaded(object sender, RoutedEventArgs e)
        {
            gifImage.StartAnimate();
        }

        /// <summary>
        /// Set after the base OnClosed runs; a closed WPF window cannot be shown again, so callers
        /// can use this to decide to create a new one.
        /// </summary>
        public bool IsClosed { get; private set; }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.IsClosed = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            
        }
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
