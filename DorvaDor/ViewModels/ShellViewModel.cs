/*
 * Backs the main window: keeps the dialog coordinator it receives, publishes itself as the
 * "DlgCtx" application resource, exposes the entry assembly's version, and shows a dialog for each
 * SHOW_MESSAGE app event.
 */
using System;
using System.Windows;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Regions;
using Unity;
using Prism.Events;
using Common;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro;
using System.Reflection;
using Microsoft.Win32;


namespace DorvaDor.ViewModels
{
    public class ShellViewModel : BindableBase
    {

        private IDialogCoordinator dialogCoordinator;

        /// <summary>
        /// The window resolves this with an override on the parameter named dc, so renaming it
        /// breaks that resolution.
        /// </summary>
        public ShellViewModel(IDialogCoordinator dc, IEventAggregator ea)
        {

            dialogCoordinator = dc;
            Application.Current.Resources.Add("DlgCtx", this);
            Version v = Assembly.GetEntryAssembly().GetName().Version;
            

            
            AppVer = v.ToString();
            // The hub's notifications and messages, shown on the UI thread.
            ea.GetEvent<AppEvent>().Subscribe(ShowMessage, ThreadOption.UIThread, false, ad => ad.appOperType == "SHOW_MESSAGE");
        }

        private void ShowMessage(AppData ad)
        {
            // The hub sends the title, a line break, then the text.
            string[] parts = ad.arguments.Split(new[] { '\n' }, 2);
            // Splitting at most once keeps later line breaks in the text; "Error\nDisk full" gives
            // title "Error" and text "Disk full", and with no break the text is empty.
            dialogCoordinator.ShowMessageAsync(this, parts[0], parts.Length > 1 ? parts[1] : "");
        }


        private String appVer;
        


        public  String AppVer {

            get { return this.appVer; }
            set { this.appVer=value;  }
        }

	}
}
