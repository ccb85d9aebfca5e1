/*
 * Backs the login dialog and holds the entered company, account and password, the remember flag,
 * the area code, the login result text and the selected language. It raises PropertyChanged for
 * all of these except AreaCode. The three error-message properties start with Chinese prompts that
 * ask for the company name, user name and password, and they can be replaced. CloseWindowCommand
 * closes the window passed as its parameter, and App sets LanguageType from the saved language
 * before the dialog is shown.
 */
using KNXnetIPLittleHelper.Common;
using KNXnetIPLittleHelper.ComEnum;
using KNXnetIPLittleHelper.Frm;
using KNXnetIPLittleHelper.Model;
using KNXnetIPLittleHelper.Util;
using ResxEdit;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace KNXnetIPLittleHelper.ViewModel
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }
        /// <summary>
        /// These are the default prompts, which the setters below can replace; each replacement
        /// notifies the view.
        /// </summary>
        string companyNameErrorMsg = "请输入企业名称";
        string userNameErrorMsg = "请输入用户名";
        string passwordErrorMsg = "请输入密码";

        public string CompanyNameErrorMsg
        {
            get { return companyNameErrorMsg; }
            set
            {
                companyNameErrorMsg = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CompanyNameErrorMsg"));
            }
        }

        public string UserNameErrorMsg
        {
            get { return userNameErrorMsg; }
            set
            {
                userNameErrorMsg = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UserNameErrorMsg"));
            }
        }

        public string PasswordErrorMsg
        {
            get { return passwordErrorMsg; }
            set
            {
                passwordErrorMsg = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PasswordErrorMsg"));
            }
        }
        private string company;

        public string Company
        {
            get { return company; }
            set
            {
               
                company = value; OnPropertyChanged(new PropertyChangedEventArgs("Company"));

            }
        }
        /// <summary>
        /// Account and LoginResult start as null explicitly; Password, Company and the other
        /// strings are null by default as well.
        /// </summary>
        private string account = null;
        private string password;
        private string loginResult = null;

        public string Account
        {
            get { return account; }
            set
            {
                account = value; OnPropertyChanged(new PropertyChangedEventArgs("Account"));
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
               
                password = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Password"));
            }
        }

        public string LoginResult
        {
            get { return loginResult; }
            set
            {
                loginResult = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LoginResult"));
            }
        }

        bool isRemember;

        public bool IsRemember
        {
            get { return isRemember; }
            set
            {
                isRemember = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsRemember"));
            }
        }

        /// <summary>
        /// AreaCode raises no change notification, so the view does not see assignments made from
        /// code.
        /// </summary>
        public string AreaCode { get; set; }
        /// <summary>
        /// 添加的命令
        /// </summary>
        public CommandBase CloseWindowCommand { get; set; }
        public CommandBase LoginWindowCommand { get; set; }

        /// <summary>
        /// Null until it is assigned; App fills it from Header.LanguageType before calling
        /// ShowDialog.
        /// </summary>
        private LanguageTypeEnum? languageType;

        public LanguageTypeEnum? LanguageType
        {
            get { return languageType; }
            set { languageType = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LanguageType"));
            }
        }


        public LoginViewModel()
        { 
            // Closing without setting DialogResult makes ShowDialog return false in App, so the
            // device window never opens and the application shuts down. The parameter must be a
            // Window, because it is cast with as and used directly.
            this.CloseWindowCommand = new CommandBase {
                DoExecute = (o) => {
                    Window loginFrm = o as Window;
                    loginFrm.Close();
                },
                DoCanExecute = (o) => {
                    return true;
                }
            };
            this.LoginWindowCommand = new CommandBase
            {
                DoExecute = (o) => {
                   
                },
                DoCanExecute = (o) => {
                    return true;
                }
            };

        }


 


    }
}
