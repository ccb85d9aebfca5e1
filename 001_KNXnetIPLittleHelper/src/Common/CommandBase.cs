/*
 * Adapts two assignable delegates to WPF's ICommand, so a view model supplies an action and its
 * enabling test without subclassing; each ICommand call forwards its parameter to the matching
 * delegate.
 */
using System;
using System.Windows.Input;

namespace KNXnetIPLittleHelper.Common
{
	/// <summary>
	/// Base class for all commands
	/// </summary>
	public class CommandBase : ICommand
	{

		#region DO HANDLERS

		/// <summary>
		/// The Execute method handler
		/// </summary>
		public Action<object> DoExecute { get; set; } = null;

		/// <summary>
		/// The CanExecute delegate
		/// </summary>
		public Func<object, bool> DoCanExecute { get; set; } = null;

		#endregion DO HANDLERS

		#region EVENTS

		/// <summary>
		/// WPF asks again whenever it suggests a requery, so an enabling test whose answer
		/// changes with the application's state is read anew.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		/// <summary>
		/// Handles ICommand.CanExecute
		/// </summary>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public bool CanExecute(object parameter)
		{
			// With no DoCanExecute assigned this returns false, so bound controls stay disabled.
			return DoCanExecute?.Invoke(parameter) ?? false;
		}

		/// <summary>
		/// Handles ICommand.Execute
		/// </summary>
		/// <param name="parameter"></param>
		public void Execute(object parameter)
		{
			// An unset DoExecute makes this a no-op.
			DoExecute?.Invoke(parameter);
		}

		#endregion EVENTS

	}
}
