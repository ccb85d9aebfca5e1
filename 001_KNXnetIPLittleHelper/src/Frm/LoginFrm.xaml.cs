/*
 * Drives the sign-in window: the constructor takes the view model declared in the XAML resources,
 * fills the language list, and applies Header defaults and then any remembered credentials. Typing
 * in the company box runs a background name search that fills the suggestion combo, and picking a
 * suggestion writes it back to Company. Login validates the three fields on the UI thread;
 * loginThread then resolves the company id, signs in with the id-prefixed account, loads the
 * engineer record and stores session and ids in Header's static fields. Controls are touched from
 * that thread only through the Dispatcher, and success sets DialogResult.
 */
using KNXnetIPLittleHelper.ViewModel;
using ManagerCenter.Data;
using ResxEdit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace KNXnetIPLittleHelper.Frm
{
    public partial class LoginFrm : Window
    {
        /// <summary>
        /// Returns the same instance the window uses as its DataContext, so code outside the window
        /// can read the values the user entered.
        /// </summary>
        public LoginViewModel LoginViewModel { get { return loginViewModel; } }

        LoginViewModel loginViewModel;

        Storyboard UserNameGetFocusStory = null;
        Storyboard UserNameLostFocusStory = null;

        Storyboard PasswordGetFocusStory = null;
        Storyboard PasswordLostFocusStory = null;

        Storyboard ServerIpGetFocusStory = null;
        Storyboard ServerIpLostFocusStory = null;

        Storyboard ServerPortGetFocusStory = null;
        Storyboard ServerPortLostFocusStory = null;

        System.Windows.Media.Media3D.AxisAngleRotation3D Axis3D = null;

        public LoginFrm()
        {
            InitializeComponent();

            // The view model is not created here. It is the instance declared as a XAML resource,
            // reached through the source of the language combo's Text binding, so the bindings and
            // this code share one object. Without that binding, binding is null and the next line
            // fails.
            var binding = BindingOperations.GetBinding(cboLanguage, System.Windows.Controls.ComboBox.TextProperty);
            var loginViewModel = binding.Source as ViewModel.LoginViewModel;
            this.DataContext = loginViewModel;
            this.loginViewModel = loginViewModel;

            // Keys are the enum's int values and values are their descriptions. The combo displays
            // Value and selects by Key, which cboLanguage_SelectionChanged casts back to the enum.
            Dictionary<int, string> dic = ManagerCenter.Data.EnumHelper<DescriptionAttribute>.GetDescriptionDictionary<ComEnum.LanguageTypeEnum>();
            var list = dic.Select(d => new KeyValuePair<int, string>(d.Key, d.Value)).ToList();
            cboLanguage.ItemsSource = list;

            #region 动画
            UserNameGetFocusStory = this.TryFindResource("UserNameGetFocusStory") as Storyboard;
            UserNameLostFocusStory = this.TryFindResource("UserNameLostFocusStory") as Storyboard;
            PasswordGetFocusStory = this.TryFindResource("PasswordGetFocusStory") as Storyboard;
            PasswordLostFocusStory = this.TryFindResource("PasswordLostFocusStory") as Storyboard;
            ServerIpGetFocusStory = this.TryFindResource("ServerIpGetFocusStory") as Storyboard;
            ServerIpLostFocusStory = this.TryFindResource("ServerIpLostFocusStory") as Storyboard;
            ServerPortGetFocusStory = this.TryFindResource("ServerPortGetFocusStory") as Storyboard;
            ServerPortLostFocusStory = this.TryFindResource("ServerPortLostFocusStory") as Storyboard;

            Axis3D = this.FindName("aar") as System.Windows.Media.Media3D.AxisAngleRotation3D;
            #endregion

            #region 临时加代码
            List<KeyValuePair<string, string>> phoneAreaCodeList = new List<KeyValuePair<string, string>>();
            phoneAreaCodeList.Add(new KeyValuePair<string, string>("86", "中国大陆"));
            phoneAreaCodeList.Add(new KeyValuePair<string, string>("86", "中国台湾"));
            phoneAreaCodeList.Add(new KeyValuePair<string, string>("86", "中国澳门"));
            phoneAreaCodeList.Add(new KeyValuePair<string, string>("86", "中国香港"));
            phoneAreaCodeList.Add(new KeyValuePair<string, string>("86", "加拿大"));
            phoneAreaCodeList.Add(new KeyValuePair<string, string>("86", "美国"));
            phoneAreaCodeList.Add(new KeyValuePair<string, string>("86", "澳大利亚"));
            #endregion

            // The placeholders are hidden because the boxes are no longer empty. readAccountInfo
            // runs afterwards, so a remembered account in the saved file overrides these defaults.
            if (!string.IsNullOrEmpty(Header.DefaultAccout))
            {
                loginViewModel.Company = Header.DefaultCompany;
                loginViewModel.Account = Header.DefaultAccout;
                loginViewModel.Password = Header.DefaultPwd;

                tbCompanyName.Visibility = System.Windows.Visibility.Hidden;
                tbUserName.Visibility = System.Windows.Visibility.Hidden;
                tbPassword.Visibility = System.Windows.Visibility.Hidden;
            }

            // Start with no error text under any of the boxes.
            loginViewModel.CompanyNameErrorMsg = string.Empty;
            loginViewModel.UserNameErrorMsg = string.Empty;
            loginViewModel.PasswordErrorMsg = string.Empty;

            readAccountInfo(loginViewModel);
            // The PasswordBox can't be bound, so a default or remembered password is shown here.
            txtPassword.Password = loginViewModel.Password ?? string.Empty;

            this.Loaded += new RoutedEventHandler(LoginFrm_Loaded);
        }

       

        /// <summary>
        /// Searching is enabled only once the window has loaded. The Company values assigned in the
        /// constructor can change the company box text and would otherwise start a suggestion
        /// search during construction.
        /// </summary>
        private void LoginFrm_Loaded(object sender, RoutedEventArgs e)
        {
                canSearch = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The window has no system border (WindowStyle None), so dragging anywhere on it with the
        /// left button moves it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //window拖到
            DragMove();
        }
        /// <summary>
        /// The gray TextBlocks laid over each box act as placeholders. Focus hides one, and losing
        /// focus shows it again only when its box is still empty.
        /// </summary>
        private void UserNameGotFocus(object sender, RoutedEventArgs e)
        {
            tbUserName.Visibility = Visibility.Hidden;
        }
        private void UserNameLostFocus(object sender, RoutedEventArgs e)
        {
            if (txtUserName.Text.Length == 0)
            {
                tbUserName.Visibility = Visibility.Visible;
            }
        }
        private void PasswordGotFocus(object sender, RoutedEventArgs e)
        {
            tbPassword.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// PasswordBox has no Text property, so emptiness is checked on Password.
        /// </summary>
        private void PasswordLostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPassword.Password.Length == 0)
            {
                tbPassword.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hands the typed password to the view model, which userCheck and loginThread read.
        /// </summary>
        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            loginViewModel.Password = txtPassword.Password;
        }

        private void CompanyNameGotFocus(object sender, RoutedEventArgs e)
        {
            tbCompanyName.Visibility = Visibility.Hidden;
        }
        private void CompanyNameLostFocus(object sender, RoutedEventArgs e)
        {
            if (txtCompanyName.Text.Length == 0)
            {
                tbCompanyName.Visibility = Visibility.Visible;
            }
        }

        #region 列表

        /// <summary>
        /// This also runs on Enter, since the button is IsDefault. Validation happens here on the
        /// UI thread, and the network calls move to a separate thread so the window stays
        /// responsive while the indeterminate progress bar shows.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            
            ViewModel.LoginViewModel frm = this.DataContext as ViewModel.LoginViewModel;
            // AreaCode is always set to this fixed value before signing in.
            frm.AreaCode = "86";

            // Both banners are hidden first so a message from an earlier attempt does not stay on
            // screen.
            gridTipFail.Visibility = Visibility.Hidden;
            gridTipSuccess.Visibility = Visibility.Hidden;

            string error;
            if (!userCheck(frm, out error))
            {
                loginViewModel.LoginResult = error;
                gridTipFail.Visibility = Visibility.Visible;
                return;
            }

            loginViewModel.LoginResult = string.Empty;
            // loginThread reads the view model directly and changes controls only through the
            // Dispatcher.
            Thread thread = new Thread(this.loginThread);
            thread.Start();

           
        }

        /// <summary>
        /// All three fields are checked even after one fails. Each blank or whitespace-only field
        /// gets its own message under its box, and a field that is now filled has its old message
        /// cleared. The result is false if any field is blank.
        /// </summary>
        private bool userCheck(KNXnetIPLittleHelper.ViewModel.LoginViewModel model, out string error)
        {
            bool result = true;
            error = null;
            if (string.IsNullOrWhiteSpace(model.Company))
            {
                error = Lang.ReadResxBystrKey("messageEnterpriseCannotEmpty");
                result = false;
                loginViewModel.CompanyNameErrorMsg = error;
            }
            else
            {
                loginViewModel.CompanyNameErrorMsg = string.Empty;

            }

            if (string.IsNullOrWhiteSpace(model.Account))
            {
                error = Lang.ReadResxBystrKey("messageUserCannotEmpty");
                result = false;
                loginViewModel.UserNameErrorMsg = error;
            }
            else
            {
                loginViewModel.UserNameErrorMsg = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(model.Password))
            {
                error = Lang.ReadResxBystrKey("messagePasswordCannotEmpty");
                result = false;
                loginViewModel.PasswordErrorMsg = error;
            }
            else
            {
                loginViewModel.PasswordErrorMsg = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Three calls run in order, and each must succeed before the next: company id lookup,
        /// account sign-in, then engineer query. Any failure shows the red banner with the service
        /// error or a resource message and stops the attempt.
        /// </summary>
        private void loginThread()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                pbStatus.Visibility = Visibility.Visible;
            }));
            
            string account = loginViewModel.Account;

            #region 根据库存返回的companyId和用户名执行UI服务的登录接口
            string errorGetCompanyId;
            // The service reports failure through the out string; a non-empty value ends the
            // attempt before the response is parsed.
            var companyIdResp = new KNXnetIPLittleHelper.Service.EngineerService().GetCompanyIdByName(loginViewModel.Company, out errorGetCompanyId);
            if (!string.IsNullOrEmpty(errorGetCompanyId))
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    pbStatus.Visibility = Visibility.Hidden;
                    gridTipFail.Visibility = Visibility.Visible;
                    loginViewModel.LoginResult = errorGetCompanyId;
                }));

                return;
            }
            var objResp = Newtonsoft.Json.JsonConvert.DeserializeObject<KNXnetIPLittleHelper.DTO.CompanyRespModel>(companyIdResp);
            // The company id is prepended to the typed account to form the sign-in account: result
            // 1024 with account admin gives 1024admin. A null response object, a status other than
            // 200 or an id of zero is reported with the same resource message.
            if (objResp != null && objResp.statusCode == 200 && objResp.result != 0)
            {
                account = objResp.result.ToString() + loginViewModel.Account;
            }
            else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    pbStatus.Visibility = Visibility.Hidden;
                    gridTipFail.Visibility = Visibility.Visible;
                    loginViewModel.LoginResult = Lang.ReadResxBystrKey("messageResp1001002015");
                }));
                return;
            }
            #endregion

            // Web
            string serverAck = Header.Url_relative_loginByAccount;
            string error;
            // The relative sign-in address comes from Header, and the service receives the
            // prefixed account, not the typed one.
            string result = new KNXnetIPLittleHelper.Service.LoginService().LoginByAccount(serverAck, account, loginViewModel.Password, out error);

            // The progress bar is hidden as soon as the sign-in call returns, whether or not it
            // failed, so the engineer query below runs without it.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                pbStatus.Visibility = Visibility.Hidden;
            }));

            if (!string.IsNullOrEmpty(error))
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    gridTipFail.Visibility = Visibility.Visible;
                    loginViewModel.LoginResult = error;
                }));

                return;
            }

            string queryError;
            var loginResp = Newtonsoft.Json.JsonConvert.DeserializeObject<KNXnetIPLittleHelper.DTO.LoginRespModel>(result);

          
            // The session id from the sign-in response is stored in Header.cookie and also passed
            // directly to the engineer query, together with the user id.
            string userId = loginResp.result.userId.ToString();
            //取系统请求包Session值
            Header.cookie = loginResp.result.sessionId;

            // 根据用户ID查询出EngineerId
            var queryUser = new KNXnetIPLittleHelper.Service.EngineerService().QueryEngineerByUserId(userId, loginResp.result.sessionId, out queryError);
            if (!string.IsNullOrEmpty(queryError))
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    gridTipFail.Visibility = Visibility.Visible;
                    loginViewModel.LoginResult = queryError;
                }));

                return;
            }
            var respObjModel = Newtonsoft.Json.JsonConvert.DeserializeObject<KNXnetIPLittleHelper.DTO.QueryEngineerRespModel>(queryUser);

            // Header ids are set only when the record has status 200, a non-empty engineerId and a
            // companyId. userId arrives as a string and is parsed to int here.
            if (respObjModel != null && respObjModel.statusCode == 200 && respObjModel.result != null &&
                !string.IsNullOrEmpty(respObjModel.result.engineerId) && respObjModel.result.companyId.HasValue)
            {
                Header.userId = int.Parse(respObjModel.result.userId);
                Header.engineerId = respObjModel.result.engineerId;
                Header.CompanyId = respObjModel.result.companyId.Value;

                loginViewModel.LoginResult = Lang.ReadResxBystrKey("messageLoginSuccessful");

                //SaveAccountInfo
                saveAccountInfo(loginViewModel);

                //记录登录成功的账号
                Header.UserName = loginViewModel.Account;
                // Like UserName just above, CompanyName keeps the value as typed; the sign-in
                // itself used the id-prefixed account.
                Header.CompanyName = loginViewModel.Company;

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    gridTipSuccess.Visibility = Visibility.Visible;
                    // Setting DialogResult closes a window shown with ShowDialog and makes
                    // ShowDialog return true.
                    this.DialogResult = true;
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    gridTipFail.Visibility = Visibility.Visible;
                    loginViewModel.LoginResult = Lang.ReadResxBystrKey("messageFailedGetDataFromServer");
                }));
            }
        }

        /// <summary>
        /// Clicking a placeholder moves focus to the box beneath it, and that box's GotFocus
        /// handler then hides the placeholder.
        /// </summary>
        private void tbPassword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtPassword.Focus();
        }
        private void tbUserName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtUserName.Focus();
        }

        private void tbCompanyName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtCompanyName.Focus();
        }

        /// <summary>
        /// 读取账户信息
        /// </summary>
        private void readAccountInfo(KNXnetIPLittleHelper.ViewModel.LoginViewModel loginViewModel)
        {
            // The file holds a flag line followed by three encrypted lines. The split drops empty
            // entries, so a file written with Remember unchecked (False plus three blank lines)
            // yields one entry and loads nothing, leaving the values the constructor set.
            try
            {
                if (File.Exists(Header.FileSthsavePath))
                {
                    string user = File.ReadAllText(Header.FileSthsavePath);
                    string[] info = user.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (info.Length >= 4)
                    {
                        // The flag was written from a bool as True or False, hence the
                        // case-insensitive compare. Any other value leaves IsRemember unchanged,
                        // but the three fields below are still loaded.
                        if (info[0].Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            loginViewModel.IsRemember = true;
                        }
                        //使用机器码作为密钥
                        string key = KNXnetIPLittleHelper.Util.SerialNumberHelper.GetSerialNumber().First<string>().PadRight(16).Substring(0, 16);
                        // The key is the first serial number from SerialNumberHelper, padded with
                        // spaces or cut to 16 characters. For example, ABC becomes ABC plus 13
                        // spaces, and a 20-character serial keeps its first 16. saveAccountInfo
                        // builds the same key.
                        loginViewModel.Company = KNXnetIPLittleHelper.Util.AesClass.AesDecrypt(info[1], key);
                        loginViewModel.Account = KNXnetIPLittleHelper.Util.AesClass.AesDecrypt(info[2], key);
                        loginViewModel.Password = KNXnetIPLittleHelper.Util.AesClass.AesDecrypt(info[3], key);
                        tbUserName.Visibility = Visibility.Hidden;
                        tbCompanyName.Visibility = Visibility.Hidden;
                        tbPassword.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged, including an empty serial list (for which First
                // throws), so the window still opens.
                KNXNetIPDeviceManager.LogWrite.Add_log_unusual("读取本地保存的账户信息出错:" + ex.Message);
            }
        }

        /// <summary>
        /// 保存账户信息
        /// </summary>
        private void saveAccountInfo(KNXnetIPLittleHelper.ViewModel.LoginViewModel loginViewModel)
        {
            // This runs on the login thread after a successful sign-in, and the whole file is
            // always overwritten. When Remember is checked it gets the flag and three encrypted
            // lines; otherwise it gets the flag and blank lines, so readAccountInfo finds nothing
            // to load.
            try
            {
                if ( loginViewModel.IsRemember)
                {

                    //使用机器码作为密钥 写入
                    string key = KNXnetIPLittleHelper.Util.SerialNumberHelper.GetSerialNumber().First<string>().PadRight(16).Substring(0, 16);
                    // The key is derived as in readAccountInfo. Values are written in the order
                    // company, account, password, each on its own CRLF-terminated line, matching
                    // info[1] to info[3] on reading.
                    string encryptStr = string.Format("{0}\r\n", this.loginViewModel.IsRemember);

                    encryptStr = encryptStr + KNXnetIPLittleHelper.Util.AesClass.AesEncrypt(this.loginViewModel.Company, key) + "\r\n" +
                                KNXnetIPLittleHelper.Util.AesClass.AesEncrypt(this.loginViewModel.Account, key) + "\r\n" +
                                KNXnetIPLittleHelper.Util.AesClass.AesEncrypt(this.loginViewModel.Password, key) + "\r\n";

                    File.WriteAllText(Header.FileSthsavePath, encryptStr);
                }
                else
                {
                    //如果取消记住密码则保存空白;
                    string encryptStr = string.Format("{0}\r\n", this.loginViewModel.IsRemember)
                         + string.Empty+"\r\n"
                         + string.Empty + "\r\n"
                         + string.Empty + "\r\n";
                    File.WriteAllText(Header.FileSthsavePath, encryptStr);
                }
            }
            catch (Exception)
            {
                // The exception arrives on the login thread, so the message box is shown through
                // Dispatcher.Invoke, which waits until the user closes it; the sign-in then goes
                // on without the saved account.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    string lblHeaderName = Lang.ReadResxBystrKey("lblPrompt");
                    string strPromptContent = Lang.ReadResxBystrKey("messageTipSaveFileFail");
                    FrmOkMessageBox frmOkMessageBox = FrmOkMessageBox.CreateInstance(lblHeaderName, strPromptContent, "网络异常.png");
                    frmOkMessageBox.ShowDialog();
                }));
            }
        }
        #endregion

        #region 企业模糊查询
        /// <summary>
        /// Suggestions are fetched off the UI thread with Task.Factory.StartNew. The await resumes
        /// on the UI thread, so the combo can be updated directly. The query sends the bound
        /// loginViewModel.Company value rather than reading the box.
        /// </summary>
        private async void txtCompanyName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
          
                // This is skipped before Loaded and while a chosen suggestion is being written
                // back; see canSearch.
                if (!canSearch) return;

                var key = txtCompanyName.Text;

                // An emptied box clears the suggestions without querying.
                if (string.IsNullOrEmpty(txtCompanyName.Text))
                {
                    cboSearch.ItemsSource = null;
                    return;
                }

                Task<List<string>> searchCompanyTask = Task.Factory.StartNew<List<string>>(() =>
                {
                    string error;
                    string result = new KNXnetIPLittleHelper.Service.EngineerService().SearchCompanyByCompanyName(loginViewModel.Company, out error);
                    KNXNetIPDeviceManager.LogWrite.Add_log_common("检索公司名" + loginViewModel.Company + "返回的结果:" + result);
                    // A service error, a status other than 200 or a null result list all produce
                    // null, which the UI side below treats as nothing to show.
                    if (!string.IsNullOrEmpty(error))
                    {
                        return null;
                    }

                    var objResp = Newtonsoft.Json.JsonConvert.DeserializeObject<KNXnetIPLittleHelper.DTO.TRespModel<List<KNXnetIPLittleHelper.DTO.SearchCompanyRespModel>>>(result);
                    if (objResp != null && objResp.statusCode == 200 && objResp.result != null)
                    {
                        return objResp.result.Select(d => d.companyName).ToList();
                    }
                    else
                    {
                        return null;
                    }
                });
                var list = await searchCompanyTask;

                // A failed search leaves the previous suggestions in place rather than clearing
                // them.
                if (list == null)
                {
                    return;
                }

                cboSearch.ItemsSource = list;
                
                // The drop-down opens only when there is at least one match; an empty list closes
                // it.
                if (list != null && list.Count > 0)
                {
                    cboSearch.IsDropDownOpen = true;
                }
                else
                {
                    cboSearch.IsDropDownOpen = false;
                }

            }
            catch (Exception ex)
            {
                // Exceptions, including those from the background search surfaced by await, are
                // only logged here, so none escapes the async void handler.
                KNXNetIPDeviceManager.LogWrite.Add_log_unusual(ex.Message + ex.ToString());
            }
        }

        /// <summary>
        /// This is false until the window has loaded and while cboSearch_SelectionChanged writes a
        /// suggestion back, so text changes made by code do not start a new search.
        /// </summary>
        bool canSearch = false;
        private void cboSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Searching is turned off before Company is assigned, because the chosen name changes
            // the company box text and would otherwise trigger a search for it. The finally block
            // turns searching back on even if the assignment throws.
            canSearch = false;
            try
            {

                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    loginViewModel.Company = e.AddedItems[0].ToString();

                    if (!string.IsNullOrEmpty(loginViewModel.Company))
                    {
                        tbCompanyName.Visibility = Visibility.Hidden;
                    }

                    cboSearch.IsDropDownOpen = false;
                }
            }
            catch (Exception ex)
            {
                KNXNetIPDeviceManager.LogWrite.Add_log_unusual(ex.Message + ex.ToString());
            }
            finally
            {
                canSearch = true;
            }
        }

        #endregion

        /// <summary>
        /// Changing the language saves the enum's int value to the language file and applies it at
        /// once through LanguageHelper.
        /// </summary>
        private void cboLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox combox = sender as System.Windows.Controls.ComboBox;
            if (combox == null)
                return;

            // SelectedIndex is -1 when nothing is selected, and then there is no value for the int
            // cast below.
            if (combox.SelectedIndex == -1)
                return;

            var language = (ComEnum.LanguageTypeEnum)((int)combox.SelectedValue);
            KNXNetIPDeviceManager.LogWrite.Add_log_common(string.Format("保存语言参数{0}", (int)language));
            File.WriteAllText(Header.FileLanguagePath, ((int)language).ToString());
            new Util.LanguageHelper().SetLanguage(language);
        }
    }
}
