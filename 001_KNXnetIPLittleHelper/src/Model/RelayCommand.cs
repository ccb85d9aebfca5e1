/*
 * A command made of an execute and a can-execute delegate.
 */
using System;
using KNXnetIPLittleHelper.Common;

namespace KNXnetIPLittleHelper.Model
{
    public class RelayCommand : CommandBase
    {
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            DoExecute = execute;
            DoCanExecute = canExecute;
        }
    }
}
