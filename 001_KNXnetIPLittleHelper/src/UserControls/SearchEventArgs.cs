/*
 * Carries a search string as event data through the settable SearchText property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace KNXnetIPLittleHelper.UserControls
{
    public class SearchEventArgs : EventArgs
    {
        public string SearchText { get; set; }
    }
}
