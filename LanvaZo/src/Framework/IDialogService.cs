using System.Windows;

namespace LanvaZo.Framework
{
    /// <summary>
    /// Header is the caption; Buttons chooses which buttons the box offers.
    /// </summary>
    public interface IDialogService
    {
        void ShowMessageBox(string Text, string Header, MessageBoxButton Buttons);
    }
}
