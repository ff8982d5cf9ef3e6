using Unity;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.IO;
using System.Windows;
using System.Xml;
using Common;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using MaterialForms;
using System.Windows.Media;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.IO.Ports;
using System.Windows.Controls;

namespace PortModule.ViewModels
{
    public class ChartsRibbonViewModel : BindableBase
    {
        private ICommunicationHub ch;
        private IEventAggregator ea;
        private IRegionManager regionManager;
        public DelegateCommand ShowChartsViewCommand {get;set;}
        public DelegateCommand ShowScadaViewCommand {get;set;}

        /// <summary>
        /// Static, so every new ChartsRibbonViewModel replaces the ScadaViewModel that all
        /// instances share.
        /// </summary>
        public static ScadaViewModel window
        {
            get;
            set;
        }



        public ChartsRibbonViewModel(ICommunicationHub ch, IEventAggregator ea, IRegionManager regionManager)
        {
            ShowChartsViewCommand = new DelegateCommand(DoShowChartsViewCommand);
            ShowScadaViewCommand = new DelegateCommand(DoShowScadaViewCommand);
            this.ch = ch;
            this.ea = ea;
            this.regionManager = regionManager;
            window = new ScadaViewModel(this.ch, this.ea);
            if (ch.BackupChosen) LoadBackupScada();

        }

        private void DoShowChartsViewCommand()
        {
            //MainRegion is the name of region in shell. We refer to region defined in shell by its name
            regionManager.RequestNavigate("MainRegion", "ChartsView");
        }
        public void DoShowScadaViewCommand()
        {
            //MainRegion is the name of region in shell. We refer to region defined in shell by its name
            regionManager.RequestNavigate("MainRegion", "ScadaView");
        }

        private void LoadBackupScada()
        {
            String BackupFilePath;
            try
            {
                //conditional for xml presence
                BackupFilePath = "\\lanbedex\\BackupSettings.xml";
                XmlDocument doc = new XmlDocument();
                doc.Load(BackupFilePath);

                // Add the namespace.  
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                // No query below uses this prefix, so "window" and "file" match only elements with
                // no namespace.
                nsmgr.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");

                XmlNodeList scadaWindowTags = doc.SelectNodes("//window", nsmgr);
                int numTags = 0;
                //here we check if data in xml is correct. We want to read by xml node correctly.
                String defaultValue = "unknown";
                String visible = "null";
                String filePath = "null";
                // Each pass overwrites visible, so only the last window element decides whether a
                // file is loaded.
                foreach (XmlNode nodeWindow in scadaWindowTags)
                {
                    defaultValue = "unknown";
                    visible = ch.getCheckNodeAttribute(nodeWindow, "visible", defaultValue);
                    String name = ch.getCheckNodeAttribute(nodeWindow, "name", defaultValue);
                    numTags++;
                }
                //files:
                foreach (XmlNode nodeFile in doc.SelectNodes("//file", nsmgr))
                {
                    defaultValue = "unknown";
                    filePath = ch.getCheckNodeAttribute(nodeFile, "path", defaultValue);
                    numTags++;
                }
                // Runs whenever the file loads, even if no window element is visible.
                DoShowScadaViewCommand();
                if (visible == "true")
                {

                    //this part is invoked when only one file should be loaded
                    window.LoadSetPath(filePath);
                }
            }
            // A missing file or folder, or a file that is not well-formed XML, skips the optional
            // backup.
            catch (IOException)
            {

            }
            catch (XmlException)
            {

            }
        }
    }
}
