/*
 * Groups the WPF buttons, gauge text boxes, images and child-window indexes that make up one SCADA
 * window, and starts every list empty so callers can add without null checks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PortModule.ViewModels
{
	public class ScadaWindow
	{
		public ScadaWindow()
		{
			name = String.Empty;
			buttons = new List<Button>();
			gauges = new List<TextBox>();
            images = new List<Image>();
            indexChildren = new List<int>();
        }

		public string name{ get; set; }
		public List<Button> buttons{ get; set; }

        //gaugesTextBoxes
        public List<TextBox> gauges{ get; set; }
        public List<Image> images { get; set; }
		//indexes of all atached windows
		public List<int> indexChildren { get; set; }
	}
}
