using MELLATRA.UserControls.DialogControl;
using MELLATRA.Util;
using System.Windows;
using System.Windows.Controls;

namespace MELLATRA.Tools
{
    public class MessageDialogManager
    {
        public static MainWindow WindowOwner { get; set; }

        public static bool? Show(MessageDialogModel model)
        {
            BasicDialog modal = new BasicDialog();
            modal.DataContext = model;
            modal.Owner = WindowOwner;
            bool? result = modal.ShowDialog();
            return result;
        }
    }
}
