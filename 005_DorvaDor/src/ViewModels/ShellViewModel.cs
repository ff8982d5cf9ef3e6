using System;
using System.Windows;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Regions;
using Microsoft.Practices.Unity;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro;
using System.Reflection;
using Microsoft.Win32;


namespace DorvaDor.ViewModels
{
    public class ShellViewModel : BindableBase
    {

        private IDialogCoordinator dialogCoordinator;

        public ShellViewModel(IDialogCoordinator dc)
        {

            dialogCoordinator = dc;
            // Registering under "DlgCtx" throws if another ShellViewModel was already built, so
            // only one may exist.
            Application.Current.Resources.Add("DlgCtx", this);
            // Reads the executable's version, not this library's.
            Version v = Assembly.GetEntryAssembly().GetName().Version;
            

            
            AppVer = v.ToString();
        }


        private String appVer;
        


        /// <summary>
        /// The setter raises no change notification, so bindings see only values set before they
        /// read.
        /// </summary>
        public  String AppVer {

            get { return this.appVer; }
            set { this.appVer=value;  }
        }

	}
}
