using MELLATRA.UserControls.DialogControl;
using MELLATRA.Util;
using System.Windows;
using System.Windows.Controls;

namespace MELLATRA.Tools
{
    public class MessageDialogManager
    {
        public static MainWindow WindowOwner { get; set; }

        /// <summary>
        /// Worker threads call this too, so the dialog is shown on the window's thread.
        /// </summary>
        public static bool? Show(MessageDialogModel model)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                BasicDialog modal = new BasicDialog();
                modal.DataContext = model;
                modal.Owner = WindowOwner;
                bool? result = modal.ShowDialog();
                return result;
            });
        }
    }
}
