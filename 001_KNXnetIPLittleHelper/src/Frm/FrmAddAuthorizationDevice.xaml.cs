/*
 * Code-behind for a borderless dialog that collects an authorization code and hands it to whoever
 * subscribes to AddDeviceEvent. The constructor takes the view model from the text box's binding
 * source and makes it the DataContext, so the input and both message lines share one object. On OK
 * it pushes the typed text into that object, rejects blank input with a localized message, then
 * calls the subscriber. On success it shows a success message and closes after a delay. ShowReslut
 * lets the caller report other outcomes, and the focus handlers show or hide the placeholder
 * label.
 */
using KNXnetIPLittleHelper.ViewModel;
using ResxEdit;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace KNXnetIPLittleHelper.Frm
{
    /// <summary>
    /// FrmAddAuthorizationDevice.xaml 的交互逻辑
    /// </summary>
    public partial class FrmAddAuthorizationDevice : Window
    {
        




        /// <summary>
        /// The same instance as the window-resource view model bound to txtAuCode, so setting
        /// AddResult here updates the bound message text.
        /// </summary>
        private AddAuthorizationDeviceViewModel viewModel { set; get; }
        /// <summary>
        /// Holds this window and is set to null whenever it is closed, so the delayed close after a
        /// success is skipped if the user already closed the dialog.
        /// </summary>
        private FrmAddAuthorizationDevice frmAddAuthorizationDevice { set; get; }


        public FrmAddAuthorizationDevice()
        {
            InitializeComponent();
            // The TextBox binding names the resource explicitly as its Source. Reading it back
            // here gives the AddResult bindings, which rely on DataContext, that same instance.
            var UserNameBinding = BindingOperations.GetBinding(this.txtAuCode, TextBox.TextProperty);
            var ticketOrder = UserNameBinding.Source as AddAuthorizationDeviceViewModel;
            this.DataContext = ticketOrder;
            this.viewModel = ticketOrder;
            this.frmAddAuthorizationDevice = this;
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.frmAddAuthorizationDevice = null;
        }

        /// <summary>
        /// 确定添加授权
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var eventBe = this.txtAuCode.GetBindingExpression(TextBox.TextProperty);
            // TextBox.Text updates its source on LostFocus by default, so this forces the latest
            // typed text into AuthorizationCode before it is checked.
            eventBe.UpdateSource();
            var ticketOrderBinding = BindingOperations.GetBinding(this.txtAuCode, TextBox.TextProperty);
            var ticketOrder = ticketOrderBinding.Source as AddAuthorizationDeviceViewModel;



            this.gridTipFail.Visibility = Visibility.Hidden;
            this.gridTipSuccess.Visibility = Visibility.Hidden;

            // Clears any message left over from an earlier attempt.
            this.viewModel.AddResult = string.Empty;
            //验证数据
            if (string.IsNullOrWhiteSpace(this.viewModel.AuthorizationCode))
            {
                var msg = Lang.ReadResxBystrKey("messageEnterAuthorizationCode");
                this.viewModel.AddResult = msg;
                this.gridTipFail.Visibility = Visibility.Visible;
                return;
            }

            //业务逻辑
            if (this.AddDeviceEvent != null)
            {
                // A false result shows nothing here. The handler receives this form, so it can
                // report the failure through ShowReslut.
                var result = this.AddDeviceEvent(this, ticketOrder.AuthorizationCode);
                if (result)
                {
                    var msg = Lang.ReadResxBystrKey("messageAuthorizationSuccess");
                    this.viewModel.AddResult = msg;
                    this.gridTipSuccess.Visibility = Visibility.Visible;
                    // Keeps the success message visible for 1500 ms before closing.
                    await Task.Delay(1500);
                    // After the wait the window may already be closed (field null) or inactive,
                    // and in either case it is not closed here.
                    if (this.frmAddAuthorizationDevice != null && this.frmAddAuthorizationDevice.IsActive)
                    {
                        this.frmAddAuthorizationDevice.Close();
                        this.frmAddAuthorizationDevice = null;
                    }
                }
                

                
            }
        }

        /// <summary>
        /// 展示结果信息
        /// </summary>
        /// <param name="msg"></param>
        public void ShowReslut(bool result, string msg)
        {
            // Both message grids sit in the same row and bind to the same AddResult, so only one
            // may be visible at a time.
            this.gridTipFail.Visibility = Visibility.Hidden;
            this.gridTipSuccess.Visibility = Visibility.Hidden;
            this.viewModel.AddResult = msg;
            if (result)
            {
                this.gridTipSuccess.Visibility = Visibility.Visible;
            }
            else
            {
                this.gridTipFail.Visibility = Visibility.Visible;
            }

            
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.frmAddAuthorizationDevice = null;
        }

        /// <summary>
        /// 拖动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
            e.Handled = true;
        }

        /// <summary>
        /// tb标签隐藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbUserName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.txtAuCode.Focus();
        }

        private void AuCodeGotFocus(object sender, RoutedEventArgs e)
        {
            this.tbAuCode.Visibility = Visibility.Hidden;
        }

        private void AuCodeLostFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder comes back only when the box is left empty.
            if (this.txtAuCode.Text.Length == 0)
            {
                this.tbAuCode.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Lets the user drag the borderless window from anywhere with the left mouse button.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// 事件关联
        /// </summary>
        public event Func<FrmAddAuthorizationDevice, string, bool> AddDeviceEvent;
    }
}
