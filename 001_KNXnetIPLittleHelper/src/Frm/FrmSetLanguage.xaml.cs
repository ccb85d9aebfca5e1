/*
 * Shows a language picker whose combo box lists every LanguageTypeEnum value by its description.
 * The view model is declared as a window resource and bound to the combo box text. The constructor
 * takes that same instance from the binding's source, so ViewModel sees the choice without any
 * DataContext. TitleStr and DescribeStr write their text straight into labels.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using KNXnetIPLittleHelper.ViewModel;
using System.Windows.Data;
using System.Windows.Controls;
using KNXnetIPLittleHelper.ComEnum;
using ManagerCenter.Data;

namespace KNXnetIPLittleHelper.Frm
{
    /// <summary>
    /// FrmSetLanguage.xaml 的交互逻辑
    /// </summary>
    public partial class FrmSetLanguage : Window
    {
        private SetLanguageViewModel viewModel;
        public SetLanguageViewModel ViewModel { get { return viewModel; } set { viewModel = value; } }


        public FrmSetLanguage()
        {

            InitializeComponent();

            // Each entry pairs the enum's integer value with its description; the markup displays
            // Value and uses Key as the selected value.
            var dic = EnumHelper<DescriptionAttribute>.GetDescriptionDictionary<LanguageTypeEnum>();
            var list = dic.Select(d => new KeyValuePair<int, string>(d.Key, d.Value)).ToList();
            cboLanguage.ItemsSource = list;

            Binding bind = BindingOperations.GetBinding(cboLanguage, ComboBox.TextProperty);
            viewModel = bind.Source as SetLanguageViewModel;
        }


        private string titleStr;
        public string TitleStr
        {
            get
            {
                return titleStr;
            }
            set
            {
                this.titleStr = value;
                lblTitle.Content = titleStr;
            }
        }
        /// <summary>
        /// 描述
        /// </summary>
        private string describeStr;
        public string DescribeStr
        {
            get
            {
                return describeStr;
            }
            set
            {
                this.describeStr = value;
                lblConnecting.Content = describeStr;
            }
        }
        /// <summary>
        /// Despite the parameter name, the brush becomes the description label's text colour, not a
        /// background.
        /// </summary>
        public void SetBackground(Brush Background)
        {
            lblConnecting.Foreground = Background;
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
