/*
 * Plain data holder for a path, a window name, a visibility string and a view model, all settable
 * after construction.
 */
using System;
using PortModule.ViewModels;

namespace PortModule
{
    public class ApplicationBackupData
    {
        public ApplicationBackupData()
        {
        }

        /// <summary>
        /// Unlike the empty constructor, this rejects null arguments with ArgumentNullException;
        /// scadaPath is checked first, so when both are null the error names scadaPath.
        /// </summary>
        public ApplicationBackupData(string nameActiveWindow, string scadaPath)
        {
            ScadaPath = scadaPath ?? throw new ArgumentNullException(nameof(scadaPath));

            NameActiveWindow = nameActiveWindow ?? throw new ArgumentNullException(nameof(nameActiveWindow));
        }


        public string ScadaPath { get; set; }
        public string NameActiveWindow { get; set; }
        public string ScadaVisible { get; set; }
        public ScadaViewModel ViewModel { get; set; }
    }
}
