/*
 * Thin wrapper over MessageBox.Show: one variant returns the result, ShowOkCancel returns true
 * only for OK, and ShowMessageBox posts the box to the UI thread without waiting. ShowOkCancel
 * takes the header first, the others take the text first.
 */
using System.Windows;

namespace LanvaZo.Framework
{
    public class DialogService : IDialogService
    {
        public MessageBoxResult ShowMessageBoxReturnResult(string Text, string Header, MessageBoxButton Buttons)
        {
            return MessageBox.Show(Text, Header, Buttons);
           
        }

        public bool ShowOkCancel(string Header, string Text)
        {
           
            return MessageBox.Show(Text, Header, MessageBoxButton.OKCancel) == MessageBoxResult.OK
                        ? true
                        : false;
        }

        public void ShowMessageBox(string Text, string Header, MessageBoxButton Buttons)
        {
            Helpers.DispatcherHelper.BeginInvokeOnUIThread(() => MessageBox.Show(Text, Header, Buttons));
        }
    }
}
