/*
 * Opens as a modal dialog the window type in this namespace named by the clicked button's caption.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace KNXnetIPLittleHelper.Frm
{
	/// <summary>
	/// Interaktionslogik für Menu.xaml
	/// </summary>
	public partial class Menu : Window
	{
		public Menu()
		{
			InitializeComponent();
		}

		private void ButtonClick(object sender, RoutedEventArgs e)
		{
			// Sender is the panel holding the handler; OriginalSource is the clicked button.
			Button b = (Button)e.OriginalSource;
			Type t = this.GetType();
			System.Reflection.Assembly assembly = t.Assembly;
			Window window = (Window)assembly.CreateInstance(t.Namespace + "." + b.Content?.ToString());
			window.ShowDialog();           
		}
	}
}
