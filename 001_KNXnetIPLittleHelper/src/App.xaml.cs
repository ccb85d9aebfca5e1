/*
 * Runs the whole application lifetime from the Startup event. It makes sure the base and SSL data
 * folders exist, sets up the resource strings and applies the saved or default language, then
 * shows the login dialog modally. Only a true dialog result opens the device window, whose
 * ExitEvent restarts the process. Every path ends by shutting WPF down and exiting the process,
 * and any exception on the way is shown in a message box before that same exit.
 */
using KNXnetIPLittleHelper.ViewModel;
using System;
using System.IO;
using System.Windows;
using ResxEdit;

namespace KNXnetIPLittleHelper
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            try
            {
                // Folders are created up front; CreateDirectory also creates any missing parent
                // folders.
                var path = Header.FileBasePath;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if (!Directory.Exists(Header.FileSslBasePath))
                {
                    Directory.CreateDirectory(Header.FileSslBasePath);
                }


                Lang.Init();
                if (File.Exists(Header.FileLanguagePath))
                {
                    var language = File.ReadAllText(Header.FileLanguagePath);
                    // The file holds the enum's integer as text, so "1" becomes
                    // (LanguageTypeEnum)1; non-numeric text makes int.Parse throw, which lands in
                    // the catch block and ends the app.
                    Header.LanguageType = (ComEnum.LanguageTypeEnum)int.Parse(language);
                    new Util.LanguageHelper().SetLanguage(Header.LanguageType);
                }
                else
                {
                    new Util.LanguageHelper().InitLanguage();
                }


                Frm.LoginFrm  loginFrm = new Frm.LoginFrm();
                loginFrm.LoginViewModel.LanguageType = Header.LanguageType;
                // ShowDialog blocks until the login window closes; false, or null when it closed
                // without a DialogResult, skips the device window and goes straight to shutdown.
                var answer = loginFrm.ShowDialog();
                if (answer == true)
                {
                    Frm.FrmDevice frmMain = new Frm.FrmDevice();
                    // Windows Forms Restart launches a fresh instance of the program, and this
                    // instance then sets its dialog result and shuts down.
                    frmMain.ExitEvent += () =>
                    {
                        System.Windows.Forms.Application.Restart();
                        frmMain.DialogResult = true;
                        System.Windows.Application.Current.Shutdown();
                        return true;
                    };
                    frmMain.ShowDialog();
                }
                System.Windows.Application.Current.Shutdown();
                // Environment.Exit ends the process even if foreground threads are still running
                // after the WPF shutdown.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // The message box shows the message and the full exception text, including the
                // stack trace.
                string info = ex.Message + ex.ToString();
                string lblPrompt=ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                Frm.FrmOkMessageBox frmMessageInfoWindow = Frm.FrmOkMessageBox.CreateInstance(lblPrompt, info, "感叹号.png");

                frmMessageInfoWindow.ShowDialog();
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(0);
            }

        }
    }
}
