/*
 * The pager under the device grid: first, previous, next and last buttons and the page of pages.
 * Every change is first put to CanClickEvent, which may refuse it, and then raised as
 * GotoEventWith with the new page.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace KNXnetIPLittleHelper.Usercontrol
{
    public delegate void GotoEventHandler(MyPage myPage, int currentpage);

    public partial class MyPage : UserControl
    {
        private int currentpage = 1;
        private int totalrecord;

        public MyPage()
        {
            InitializeComponent();
            ShowPage();
        }

        /// <summary>
        /// 每页条数
        /// </summary>
        public int Numperpage { get; set; } = 10;

        public int Currentpage
        {
            get { return currentpage; }
            set { currentpage = value; ShowPage(); }
        }

        public int Totalrecord
        {
            get { return totalrecord; }
            set { totalrecord = value; ShowPage(); }
        }

        private int PageCount
        {
            get { return Math.Max(1, (totalrecord + Numperpage - 1) / Numperpage); }
        }

        /// <summary>
        /// Asked before every page change; false refuses it.
        /// </summary>
        public event Func<bool> CanClickEvent;

        public event GotoEventHandler GotoEventWith;

        private void ShowPage()
        {
            tbPage.Text = currentpage + "/" + PageCount;
        }

        private void GoTo(int page)
        {
            if (CanClickEvent != null && !CanClickEvent())
                return;
            Currentpage = Math.Max(1, Math.Min(page, PageCount));
            GotoEventWith?.Invoke(this, currentpage);
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            GoTo(1);
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            GoTo(currentpage - 1);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            GoTo(currentpage + 1);
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            GoTo(PageCount);
        }
    }
}
