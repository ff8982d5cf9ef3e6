/*
 * Builds a SCADA screen inside a WPF Grid from an XML screen file: a background image, read-only
 * value boxes, buttons that write a register or open another screen, and two-state images. Each
 * element tied to a device register appends a WatchedScadaParam to Watched. The entry's position
 * in Watched is stored in the control's Tag and sent with every request, so replies arriving
 * through the event aggregator find their entry again. ViewEpoch grows with each screen or overlay
 * load and travels as the operation id, so replies from older screens are dropped. While sampling
 * is on, a one-shot timer polls every watched register, and a second timer rewrites a backup file
 * every 20 seconds.
 */
using Common;
using log4net;
using MaterialForms;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace PortModule.ViewModels
{
	/// <summary>
	/// Implements INotifyPropertyChanged so bindings on Watched, IsSamplingActive and SampleRate
	/// refresh when those setters run.
	/// </summary>
	public class ScadaViewModel : INotifyPropertyChanged
	{
		// Interfaces
		#region active_channels

		private ICommunicationHub _ch;
		/// <summary>
		/// Used both to subscribe to ModbusEvent replies and to build the placeholder DeviceData
		/// returned for an unknown device name.
		/// </summary>
		private IEventAggregator Ea;
		private log4net.ILog Logger;

		public ICommunicationHub Ch
		{
			get
			{
				return _ch;
			}
			set
			{
				_ch = value;
			}
		}

        #endregion

        /// <summary>
        /// Holds the screen path, visibility flag and active window name that
        /// SaveActualScadaConfiguration writes out. LoadSetPath, LoadNewWindow and the jump button
        /// handler update it.
        /// </summary>
        public ApplicationBackupData backupData = new ApplicationBackupData("main", "null");

        // GUI events banding
        #region GUI_event

        public ICommand HomeSetCommand { get; private set; }
		public ICommand LoadSetCommand { get; private set; }

		#endregion

		#region queries_from_GUI

		/// <summary>
		/// Polling timer. It is created in EnableSampling and disposed and set to null in
		/// DisableSampling, so it is null whenever sampling is off.
		/// </summary>
		Timer aTimer;
		/// <summary>
		/// Repeating backup timer, created by SetTimer in the constructor and never stopped by the
		/// code here.
		/// </summary>
		Timer backupTimer;
		/// <summary>
		/// Host grid supplied by the view. It must be set before any screen is loaded, because
		/// every loader adds children to it, and LoadSetPath keeps only its child 0.
		/// </summary>
		Grid thisGrid;
		bool isSamplingActive;
		/// <summary>
		/// The position of an entry is the index that controls keep in Tag and that requests carry
		/// as their tag. Entries are therefore only appended between full reloads, which clear the
		/// list.
		/// </summary>
		ObservableCollection<WatchedScadaParam> watched;
		Random rnd;
		public Grid ThisGrid { get { return thisGrid; } set { thisGrid = value; } }
		/// <summary>
		/// The constructor assigns through this setter, so a bound view is notified of the initial
		/// empty collection.
		/// </summary>
		public ObservableCollection<WatchedScadaParam> Watched
		{
			get
			{
				return watched;
			}
			set
			{
				watched = value;
				OnPropertyChanged("Watched");
			}
		}

		#endregion

		// Main
		#region constructor
		public ScadaViewModel(ICommunicationHub ch, IEventAggregator ea)
		{
			Ch = ch;
			Ea = ea;
			rnd = new Random();
			// The first screen load raises this to 1, so no reply is accepted before a screen has
			// been loaded.
			ViewEpoch = 0;
			// One round per second until the user sets another rate; the timer refuses 0.
			sampleRate = 1;
			Watched = new ObservableCollection<WatchedScadaParam>();
			this.HomeSetCommand = new DelegateCommand(this.HomeSet);
			this.LoadSetCommand = new DelegateCommand(this.LoadSet);
			Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // The backup timer starts here, so the first backup write happens 20 seconds after
            // construction, even if no screen was loaded and backupData still holds its initial
            // values.
            SetTimer();
            backupData.ViewModel = this;
            swl = new List<ScadaWindow>();
        }
		#endregion

		// Sampling section
		#region sampling

		List<ScadaWindow> swl;
		/// <summary>
		/// Seconds between polling passes. The value is read only when EnableSampling creates the
		/// timer, so a change takes effect the next time sampling is enabled.
		/// </summary>
		double sampleRate;
		/// <summary>
		/// The setter calls EnableSampling or DisableSampling on every assignment, not only when
		/// the value changes. Those methods update the backing flag themselves.
		/// </summary>
		public bool IsSamplingActive
		{
			get
			{
				return isSamplingActive;
			}
			set
			{
				if (value)
				{
					EnableSampling();
				}
				else
				{
					DisableSampling();
				}
				OnPropertyChanged("IsSamplingActive");
			}
		}
		public double SampleRate
		{
			get
			{
				return sampleRate;
			}
			set
			{
				sampleRate = value;
				OnPropertyChanged("SampleRate");
			}
		}
		#endregion

		// SCADA config
		#region config
		public string MainScadaPath { get; private set; }
		/// <summary>
		/// Incremented by LoadSetPath and LoadNewWindow. It is sent as the operation id of each
		/// request and compared in Received.
		/// </summary>
		public int ViewEpoch { get; private set; }


        /// <summary>
        /// Turns a raw 16-bit register into display text and returns the numeric value through
        /// dVal. Enumerated types return the matching name with dVal set to the raw value. Standard
        /// types are scaled, and only this path also writes origVal and CurVal on the entry.
        /// Received then overwrites origVal and CurVal either way.
        /// </summary>
        private string regVal2Str(UInt16 val, WatchedScadaParam wsp, out double dVal)
        {
            double retVal;
            dVal = 0;
            DevRegEnumPair dep;
            // Any ParType other than "std" is treated as an enumeration looked up by raw value.
            if (wsp.ParType != "std")
            {
                try
                {
                    // First throws InvalidOperationException when no pair matches, which moves the
                    // search on to the extended list.
                    dep = wsp.NonStdDomain.First(x => x.val == val);
                }
                catch (InvalidOperationException)
                {
                    try
                    {
                        // The broad catch also covers a missing extended list. In both cases the
                        // raw number is shown as plain text.
                        dep = wsp.NonStdDomainExt.First(x => x.val == val);
                    }
                    catch (Exception)
                    {
                        dVal = val;
                        return val.ToString();
                    }
                }
                dVal = val;
                return dep.name;
            }
            // Scale is the number of decimal places: Scale 2 gives a factor of 10^-2, so raw 1234
            // becomes 12.34. The factor goes through float, so it carries float precision.
            double scale = wsp.Scale != 0 ? (float)Math.Pow(10, -wsp.Scale) : 1.0f;
            // Signed registers are read as two's complement: raw 65526 cast to Int16 is -10, which
            // with Scale 1 gives -1.0.
            retVal = wsp.Signed ? scale * (Int16)val : scale * val;
            wsp.origVal = val;
            wsp.CurVal = dVal = retVal;
            return retVal.ToString(wsp.FormatStr, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Replaces the whole screen with the contents of one screen file. Gauges, buttons and
        /// images are read in that order, which fixes their indices in Watched.
        /// </summary>
        public void LoadSetPath(string storagePath)
		{
			// Raised before loading, even if the load then fails, so replies to requests from the
			// previous screen are ignored from now on.
			ViewEpoch++;
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, external references inside the screen file are not fetched
				// while it loads.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(storagePath);
				backupData.ScadaPath = storagePath;
                backupData.ScadaVisible = "true";
				// Walks from the end and stops at index 1, so child 0 survives. Everything earlier
				// loads added goes, including overlay controls and bit images.
				for(int i = ThisGrid.Children.Count - 1; i >= 1; i--)
				{
					ThisGrid.Children.RemoveAt(i);
				}

				Watched.Clear();
				// The overlay windows went with the grid children, so none is open any more.
				swl.Clear();
				// Each loader receives 0 here, because a callee's increment only changes its own
				// copy.
				int ndx = 0;
				// Added first so that gauges, buttons and images added later in the same cell are
				// drawn on top of it. It also sets MainScadaPath to this file's folder.
				scadaBackgroundImage(xmlDoc, storagePath);
				foreach (XmlNode gaugenode in xmlDoc.SelectNodes("/scada/gauge"))
				{
					scadaGauges(gaugenode, ndx);
				}
				foreach (XmlNode buttonnode in xmlDoc.SelectNodes("/scada/button"))
				{
					scadaButtons(buttonnode, ndx);
				}
				foreach (XmlNode imagenode in xmlDoc.SelectNodes("/scada/image"))
				{
					scadaImage(imagenode, ndx);
				}
				
			}
			catch (Exception ex)
			{
				// Elements added before the failing node stay on the grid. Their Watched entries
				// stay too, and the new ViewEpoch is already in effect.
				DialogFactory.Alert("Error in loading XML" +
				"\r\nPath:" + storagePath +
				"\r\n" + ex.Message).Show("RootDialog", 400).WaitWithPumping();
			}

		}

        /// <summary>
        /// Toggles an overlay screen. The first call for a path adds its background (anchored
        /// bottom-right), gauges and buttons on top of the current screen and records them in a
        /// ScadaWindow. A second call for the same path removes those controls and forgets the
        /// window. Image nodes are not read for overlays.
        /// </summary>
        public void LoadNewWindow(string storagePath)
        {
            // Raised on opening and on closing alike, so replies already in flight for the current
            // screen are dropped as well.
            ViewEpoch++;
            try
            {
                ScadaWindow sw = new ScadaWindow();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // The file is parsed even when the call only closes the overlay, so a file that
                // has since become unreadable raises the error dialog instead of closing the
                // overlay.
                xmlDoc.Load(storagePath);
                bool found = false;
                // Overlays are identified by their full file path.
                foreach (ScadaWindow item in swl)
                {
                    if (item.name == storagePath)
                    {
                        found = true;
                        sw = item;
                    }
                }

                if (found == false)
                {
                backupData.ScadaPath = storagePath;
                sw.name = storagePath;
                    backupData.ScadaVisible = "true";
                    Image img = scadaWindowImage(xmlDoc, storagePath);
                    // Count - 1 right after an Add is the grid index of the element just added.
                    sw.indexChildren.Add(ThisGrid.Children.Count - 1);
                    sw.images.Add(img);
                    XmlNodeList gaugenodes = xmlDoc.SelectNodes("/scada/gauge");
                    int ndx = 0;
                    foreach (XmlNode gaugenode in gaugenodes)
                    {
                        // Each gauge appends a Watched entry. Closing the overlay removes only the
                        // controls, so these entries keep being polled until the next LoadSetPath
                        // clears the list.
                        TextBox textbox = scadaGauges(gaugenode, ndx);
                        sw.gauges.Add(textbox);
                        sw.indexChildren.Add(ThisGrid.Children.Count - 1);
                    }

                    foreach (XmlNode buttonnode in xmlDoc.SelectNodes("/scada/button"))
                    {
                        Button button = scadaButtons(buttonnode, ndx);
                        sw.buttons.Add(button);
                        sw.indexChildren.Add(ThisGrid.Children.Count - 1);
                    }
                    swl.Add(sw);
                }
                else
                {
                    // Removal goes through the stored control references, not indexChildren, so it
                    // still works after other children have shifted the indices.
                    foreach (Button item in sw.buttons)
                    {
                        ThisGrid.Children.Remove(item);
                    }
                    foreach (TextBox item in sw.gauges)
                    {
                        ThisGrid.Children.Remove(item);
                    }
                    foreach (Image item in sw.images)
                    {
                        ThisGrid.Children.Remove(item);
                    }

                    swl.Remove(sw);
                }
            }
            catch (Exception ex)
            {
                DialogFactory.Alert("Error in loading XML" +
                "\r\nPath:" + storagePath +
                "\r\n" + ex.Message).Show("RootDialog", 400).WaitWithPumping();
            }
        }

        /// <summary>
        /// Takes the first /scada/background node as a file name relative to the screen file's
        /// folder and shows it at natural size, anchored top-left. An empty node list makes
        /// imageNodes[0] null, which ends the load with an error.
        /// </summary>
        Image scadaBackgroundImage(XmlDocument xmlDoc, string storagePath)
        {
            XmlNodeList imageNodes = xmlDoc.SelectNodes("/scada/background");
            // From here on, links, image names and HomeSet resolve against the folder of the most
            // recently loaded file.
            MainScadaPath = Path.GetDirectoryName(storagePath);
            string path = MainScadaPath + "\\" + imageNodes[0].InnerText;
            Image image = new Image();
            image.Stretch = Stretch.None;
            // The Uri constructor needs an absolute path here, so storagePath must be absolute.
            image.Source = new BitmapImage(new Uri(path));
            image.VerticalAlignment = VerticalAlignment.Top;
            image.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetRow(image, 1);
            Grid.SetColumn(image, 0);
            ThisGrid.Children.Add(image);
            return image;
        }

        /// <summary>
        /// Same as scadaBackgroundImage, except that the image is anchored bottom-right so the
        /// overlay does not cover the main background's origin.
        /// </summary>
        Image scadaWindowImage(XmlDocument xmlDoc, string storagePath)
        {
            XmlNodeList imageNodes = xmlDoc.SelectNodes("/scada/background");
            // Opening an overlay moves MainScadaPath to the overlay's folder, which later jump,
            // window and home actions then use.
            MainScadaPath = Path.GetDirectoryName(storagePath);
            string path = MainScadaPath + "\\" + imageNodes[0].InnerText;
            Image image = new Image();
            image.Stretch = Stretch.None;
            image.Source = new BitmapImage(new Uri(path));
            image.VerticalAlignment = VerticalAlignment.Bottom;
            image.HorizontalAlignment = HorizontalAlignment.Right;
            Grid.SetRow(image, 1);
            Grid.SetColumn(image, 0);
            ThisGrid.Children.Add(image);
            return image;
        }

        /// <summary>
        /// Builds a two-state indicator. "name" is the ON picture and "nameOFF" the OFF picture,
        /// both sized from the same width and height. Received swaps them according to the
        /// register's value.
        /// </summary>
        void scadaImage(XmlNode node, int ndx)
        {
            // Placeholder id used in attribute lookups until the real id is read further down.
            string paramId = "unknown";
            Image img = new Image();
            string image_name = _ch.getCheckNodeAttribute(node, "name", paramId);
            BitmapImage bitmap = new BitmapImage(new Uri(MainScadaPath + "\\" + image_name));
            img.Source = bitmap;
            img.Width = (double.Parse(_ch.getCheckNodeAttribute(node, "width", paramId)));
            img.Height = (double.Parse(_ch.getCheckNodeAttribute(node, "height", paramId)));
            
            Image img2 = new Image();
            image_name = _ch.getCheckNodeAttribute(node, "nameOFF", paramId);
            BitmapImage bitmap2 = new BitmapImage(new Uri(MainScadaPath + "\\" + image_name));
            img2.Source = bitmap2;
            img2.Width = (double.Parse(_ch.getCheckNodeAttribute(node, "width", paramId)));
            img2.Height = (double.Parse(_ch.getCheckNodeAttribute(node, "height", paramId)));
            paramId = _ch.getCheckNodeAttribute(node, "id", paramId);
            string devName = _ch.getCheckNodeAttribute(node, "dev", paramId);
            DeviceData deviceReference = checkedScadaDevice(devName);
            DeviceRegister regReference = checkedScadaRegister(deviceReference, devName, paramId);
            WatchedScadaParam newWatched = setWatchedScadaParam(regReference, node, paramId);
            // Bit makes Received show ImageON for value 1 and ImageOFF for value 0.
            newWatched.Bit = true;
            newWatched.ImageOFF = img2;
            newWatched.ImageON = img;
            Grid.SetRow(img, 1);
            Grid.SetColumn(img, 0);
            // Only the ON picture is placed at first. PrevVal starts at 1, so a first reading of 1
            // changes nothing, while a first reading of 0 swaps in the OFF picture.
            ThisGrid.Children.Add(img);
        }

        /// <summary>
        /// Creates the Watched entry first, then a read-only TextBox bound to that entry's
        /// CurValTxt, so every reply updates the box through the binding.
        /// </summary>
        TextBox scadaGauges(XmlNode node, int ndx)
		{
			string paramId = "unknown";
            paramId = _ch.getCheckNodeAttribute(node, "id", paramId);
			DeviceData deviceReference;
			DeviceRegister regReference;
			string devName = _ch.getCheckNodeAttribute(node, "dev", paramId);
			deviceReference = checkedScadaDevice(devName);
			regReference = checkedScadaRegister(deviceReference, devName, paramId);
			// Device and register lookups show an alert on failure but return placeholders, so the
			// gauge is still created.
			WatchedScadaParam newWatched = setWatchedScadaParam(regReference, node, paramId);

			// ЦИФРОВОЙ ДИСПЛЕЙ
            #region gauges
            TextBox gauge = new TextBox();
			gauge.Width = (double.Parse(_ch.getCheckNodeAttribute(node, "width", paramId)));
			gauge.Height = double.Parse(_ch.getCheckNodeAttribute(node, "height", paramId));
			// Position is given as left and top margins inside grid row 1, column 0, measured from
			// the top-left corner.
			gauge.Margin = new Thickness(double.Parse(_ch.getCheckNodeAttribute(node, "marginl", paramId)), double.Parse(_ch.getCheckNodeAttribute(node, "margint", paramId)), 0, 0);
			gauge.FontSize = double.Parse(_ch.getCheckNodeAttribute(node, "fontsize", paramId));
			gauge.IsReadOnly = true;
			Binding displayedValueBinding = new Binding();
			displayedValueBinding.Source = newWatched;
			displayedValueBinding.Path = new PropertyPath("CurValTxt");
			gauge.SetBinding(TextBox.TextProperty, displayedValueBinding);
			gauge.BorderThickness = new Thickness(3);
			gauge.VerticalAlignment = VerticalAlignment.Top;
			gauge.HorizontalAlignment = HorizontalAlignment.Left;
			// Mode "W" makes the box editable through a dialog opened on double-click, and the
			// light background marks it as such.
			if (_ch.getCheckNodeAttribute(node, "mode", paramId) == "W")
			{
				gauge.MouseDoubleClick += ScadaFldDblclick;
				gauge.Background = Brushes.AliceBlue;
			}
			gauge.IsInactiveSelectionHighlightEnabled = false;
			gauge.TextAlignment = TextAlignment.Right;
			gauge.VerticalContentAlignment = VerticalAlignment.Center;
			// The entry was just appended, so this equals Watched.Count - 1.
			gauge.Tag = Watched.IndexOf(newWatched);
			Grid.SetRow(gauge, 1);
			Grid.SetColumn(gauge, 0);
			ThisGrid.Children.Add(gauge);
			// The value was passed in by copy, so this increment has no effect on the caller's
			// counter.
			ndx++;
			return gauge;
            #endregion
        }

		/// <summary>
		/// Builds a button from size, position, r/g/b colour bytes (each 0 to 255, or byte.Parse
		/// throws) and a mode. "set", "reset" and "toggle" watch a register and keep its index in
		/// Tag. "jump" and "window" keep a screen name in Tag. Any other mode gives a button with
		/// no click handler.
		/// </summary>
		Button scadaButtons(XmlNode node, int ndx)
		{
			string paramId = "unknown";
			string buttonMode = "empty";
			Button button = new Button();
			button.Width = (double.Parse(_ch.getCheckNodeAttribute(node, "width", paramId)));
			button.Height = double.Parse(_ch.getCheckNodeAttribute(node, "height", paramId));
			button.Margin = new Thickness(double.Parse(_ch.getCheckNodeAttribute(node, "marginl", paramId)), double.Parse(_ch.getCheckNodeAttribute(node, "margint", paramId)), 0, 0);
			button.FontSize = double.Parse(_ch.getCheckNodeAttribute(node, "fontsize", paramId));
			button.VerticalAlignment = VerticalAlignment.Top;
			button.HorizontalAlignment = HorizontalAlignment.Left;
			byte red = byte.Parse(_ch.getCheckNodeAttribute(node, "r", paramId));
			byte green = byte.Parse(_ch.getCheckNodeAttribute(node, "g", paramId));
			byte blue = byte.Parse(_ch.getCheckNodeAttribute(node, "b", paramId));
			button.Background = new SolidColorBrush(Color.FromRgb(red, green, blue));
			buttonMode = _ch.getCheckNodeAttribute(node, "mode", paramId);
			button.Content = _ch.getCheckNodeAttribute(node, "buttontext", paramId);
			// The mode string is compared case-sensitively.
			switch (buttonMode)
			{
				case "set":
					string stringParamID = _ch.getCheckNodeAttribute(node, "id", paramId);
					// The entry setWatchedScadaParam adds below takes this place in Watched.
					button.Tag = Watched.Count;
					string devName = _ch.getCheckNodeAttribute(node, "dev", paramId);
					DeviceData deviceReference;
					DeviceRegister regReference;
					deviceReference = checkedScadaDevice(devName);
					regReference = checkedScadaRegister(deviceReference, devName, stringParamID);
					WatchedScadaParam newWatched = setWatchedScadaParam(regReference, node, stringParamID);
					button.Click += ScadaButtonSetBitClicked;
					break;
				case "reset":
					stringParamID = _ch.getCheckNodeAttribute(node, "id", paramId);
					button.Tag = Watched.Count;
					devName = _ch.getCheckNodeAttribute(node, "dev", paramId);
					deviceReference = checkedScadaDevice(devName);
					regReference = checkedScadaRegister(deviceReference, devName, stringParamID);
					newWatched = setWatchedScadaParam(regReference, node, stringParamID);
					button.Click += ScadaButtonResetBitClicked;
					break;
                case "toggle":
                    stringParamID = _ch.getCheckNodeAttribute(node, "id", paramId);
                    button.Tag = Watched.Count;
                    devName = _ch.getCheckNodeAttribute(node, "dev", paramId);
                    deviceReference = checkedScadaDevice(devName);
                    regReference = checkedScadaRegister(deviceReference, devName, stringParamID);
                    newWatched = setWatchedScadaParam(regReference, node, stringParamID);
                    button.Click += ScadaButtonToggleBitClicked;
                    break;
                case "jump":
					// The link is a file name without extension; the click handler adds ".smf" and
					// the current MainScadaPath.
					button.Tag = _ch.getCheckNodeAttribute(node, "link", paramId);
					button.Click += ScadaButtonNewScreenClicked;
					break;
                case "window":
                    button.Tag = _ch.getCheckNodeAttribute(node, "link", paramId);
                    button.Click += ScadaButtonNewWindowClicked;
                    break;

            }
			Grid.SetRow(button, 1);
			Grid.SetColumn(button, 0);
            ThisGrid.Children.Add(button);
            return button;
		}

		/// <summary>
		/// Lets the user pick a folder and loads main.smf from it as the home screen.
		/// </summary>
		private void LoadSet()
		{
			try
			{
				System.Windows.Forms.FolderBrowserDialog browseForFolder = new System.Windows.Forms.FolderBrowserDialog();
				browseForFolder.RootFolder = Environment.SpecialFolder.MyComputer;
				browseForFolder.ShowNewFolderButton = false;
				if (browseForFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					MainScadaPath = browseForFolder.SelectedPath;
					// LoadSetPath catches its own load errors, so the catch below mainly covers
					// the folder dialog.
					LoadSetPath(browseForFolder.SelectedPath + "\\main.smf");
				}
			}
			catch (Exception ex)
			{
				DialogFactory.Alert("Error during loading SCADA view:"+ex.Message, "ERROR").Show("RootDialog", 400).WaitWithPumping();
			}
		}

		/// <summary>
		/// Builds the edit dialog for a writable gauge. Standard registers get one text field under
		/// the key "newValue". Enumerated registers get two selection lists under "newValueS" and
		/// "newValueL", and the long list is empty when there is no extended domain.
		/// </summary>
		MaterialDialog GenerateRegisterValueDialog(WatchedScadaParam p)
		{
			// The prefilled value is rounded to Scale decimals and formatted in the current
			// culture. checkConvertRegValTxt turns a comma back into a point.
			if (p.ParType == "std")
				return new MaterialDialog
				{
					Title = "Enter Register Value",
					Form = new MaterialForm
					{
						Children =
						{
							new CaptionSchema { Name =  "Register #"+p.ParamNum+" ["+p.ParamName+"] @"+p.Device },
							new StringSchema { Name = " ", Key = "newValue", IconKind=MaterialDesignThemes.Wpf.PackIconKind.RotateLeft, Value = Math.Round(p.CurVal, p.Scale).ToString() }
						}
					},
					PositiveAction = "SET REGISTER"
				};
			else
			{
				List<string> shortDomainStrings = new List<string>();
				List<string> fullDomainStrings = new List<string>();
				bool setFullDomain = p.NonStdDomainExt != null;
				foreach (DevRegEnumPair elem in p.NonStdDomain)
				{
					shortDomainStrings.Add(elem.name);
				}
				if (setFullDomain)
				{
					foreach (DevRegEnumPair elem in p.NonStdDomainExt)
					{
						fullDomainStrings.Add(elem.name);
					}
				}
				

					return new MaterialDialog
					{
						Title = "Enter Register Value",
						Form = new MaterialForm
						{
							Children =
							{
								new CaptionSchema { Name =  "Register #"+p.ParamNum+" ["+p.ParamName+"] @"+p.Device },
								new SelectionSchema { Name = "Short values list", Key = "newValueS", IconKind=MaterialDesignThemes.Wpf.PackIconKind.RotateLeft, Items = new ObservableCollection<object>(shortDomainStrings)},
								new SelectionSchema { Name = "Long values list", Key = "newValueL", IconKind=MaterialDesignThemes.Wpf.PackIconKind.RotateLeft, Items = new ObservableCollection<object>(fullDomainStrings)}
							}
						},
						PositiveAction = "SET REGISTER"
					};
			}
			
		}

		/// <summary>
		/// Opens the edit dialog for the gauge at the index in its Tag and sends the chosen value
		/// as a single write when it differs from what is shown.
		/// </summary>
		void ScadaFldDblclick(object sender, MouseButtonEventArgs e)
		{
			int gNdx = (int)((TextBox)sender).Tag;
			WatchedScadaParam wp = Watched[gNdx];
			MaterialDialog md = GenerateRegisterValueDialog(wp);
			if (md.Show("RootDialog", 400).WaitWithNestedMessageLoop() == true)
			{
				Dictionary<string, object> vals = md.Form.GetValuesDictionary();
				string strVal;
				if (vals.ContainsKey("newValueS"))
				{
					// The short-list choice wins when one is made and it differs from the current
					// text. Otherwise the long-list choice is used, which may be null.
					strVal = (vals["newValueS"] != null && (string)vals["newValueS"] != wp.CurValTxt) ? (string)vals["newValueS"] : (string)vals["newValueL"];
				}
				else
				{
					strVal = (string)vals["newValue"];
				}
				int preVal;
				// Nothing is sent when no value was chosen, when the text is unchanged, or when it
				// does not convert.
				if (strVal != null && strVal != wp.CurValTxt && checkConvertRegValTxt(strVal, wp, out preVal))
				{
					// The cast to UInt16 gives negative entries two's-complement form: -5 is sent
					// as 65531, which regVal2Str reads back as -5 for a signed register.
					MsgData mev = new MsgData(wp.Device,
						"ScadaMod",
						CommOperType.ExternalControl,
						ViewEpoch,
						wp.ParamID,
						1,
						gNdx,
						true,
						(UInt16)preVal);
					if (_ch.ExecSingleOperation(mev) != TransmissionResult.OK)
						_ch.ShowNotification(NotifType.Error, "Usuccessfull setting register " + wp.ParamNum + " data");
				}

			}
		}

        /// <summary>
        /// Replaces the whole screen with the linked file from the current folder.
        /// </summary>
        void ScadaButtonNewScreenClicked(object sender, RoutedEventArgs e)
        {
            LoadSetPath(MainScadaPath + "\\" + (string)((Button)e.OriginalSource).Tag + ".smf");
            // Recorded even if the load failed, so the backup names the window that was requested.
            backupData.NameActiveWindow = (string)((Button)e.OriginalSource).Tag;

        }

        /// <summary>
        /// Opens the linked overlay, or closes it if it is already open.
        /// </summary>
        void ScadaButtonNewWindowClicked(object sender, RoutedEventArgs e)
        {
            LoadNewWindow(MainScadaPath + "\\" + (string)((Button)e.OriginalSource).Tag + ".smf");
        }

        /// <summary>
        /// Writes 1 to the button's register, using the index in Tag to find the entry.
        /// </summary>
        void ScadaButtonSetBitClicked(object sender, RoutedEventArgs e)
		{
			int butNdx = (int)((Button)sender).Tag;
			WatchedScadaParam wp = Watched[butNdx];
			MsgData mev = new MsgData(wp.Device,
								"ScadaMod",
								CommOperType.ExternalControl,
								ViewEpoch,
								wp.ParamID,
								1,
								butNdx,
								true,
								1);
			if (_ch.ExecSingleOperation(mev) != TransmissionResult.OK)
				_ch.ShowNotification(NotifType.Error, "Usuccessfull setting register " + wp.ParamNum + " data");
		}

		/// <summary>
		/// Writes 0 to the button's register; otherwise the same as ScadaButtonSetBitClicked.
		/// </summary>
		void ScadaButtonResetBitClicked(object sender, RoutedEventArgs e)
		{
			int butNdx = (int)((Button)sender).Tag;
			WatchedScadaParam wp = Watched[butNdx];
			MsgData mev = new MsgData(wp.Device,
								"ScadaMod",
								CommOperType.ExternalControl,
								ViewEpoch,
								wp.ParamID,
								1,
								butNdx,
								true,
								0);
			if (_ch.ExecSingleOperation(mev) != TransmissionResult.OK)
				_ch.ShowNotification(NotifType.Error, "Usuccessfull setting register " + wp.ParamNum + " data");
		}

        /// <summary>
        /// Flips a register between 0 and 1 based on the last polled value.
        /// </summary>
        void ScadaButtonToggleBitClicked(object sender, RoutedEventArgs e)
        {
            int butNdx = (int)((Button)sender).Tag;
            WatchedScadaParam wp = Watched[butNdx];
            // Uses the scaled CurVal truncated to int. A value other than 0 or 1 is written back
            // unchanged; for example a reading of 2 sends 2.
            int reg_static_val = (int)wp.CurVal;
            if ((int)wp.CurVal == 0)
            {
                reg_static_val = 1;
            }
            if ((int)wp.CurVal == 1)
            {
                reg_static_val = 0;
            }
            
            MsgData mev = new MsgData(wp.Device,
                                "ScadaMod",
                                CommOperType.ExternalControl,
                                ViewEpoch,
                                wp.ParamID,
                                1,
                                butNdx,
                                true,
                                (UInt16)reg_static_val);
            if (_ch.ExecSingleOperation(mev) != TransmissionResult.OK)
                _ch.ShowNotification(NotifType.Error, "Usuccessfull setting register " + wp.ParamNum + " data");
        }

        /// <summary>
        /// Reloads main.smf from MainScadaPath, which is the folder of the last screen or overlay
        /// loaded, not necessarily the folder picked in LoadSet.
        /// </summary>
        void HomeSet()
		{
			LoadSetPath(MainScadaPath + "\\main.smf");
		}

		/// <summary>
		/// Привязка имени устройства задания из панели настроек к объекту устройства из списка текущих устройств
		/// </summary>
		/// <param name="devName">Имя устройства</param>
		/// <returns>Объект устройства</returns>
		DeviceData checkedScadaDevice(string devName)
		{
			// A blank device is built first so that a failed lookup can still return something
			// after the alert, letting the screen load continue.
			DeviceData dd = new DeviceData(_ch, Ea);
			try
			{
				// Any exception from the lookup lands in the catch below.
				dd = _ch.Devices[devName];
				return dd;
			}
			catch (Exception)
			{
				DialogFactory.Alert("Unknown device:" + devName + ". Load devices first",
					"ERROR").Show("RootDialog", 400).WaitWithPumping();
				return dd;
			}
		}

		/// <summary>
		/// Генерация и привязка значений регистра к ID регистра
		/// </summary>
		/// <param name="dr">Объект регистра</param>
		/// <param name="node">Текущая строка описания индикатора/надписи</param>
		/// <param name="paramId">ID регистра</param>
		/// <returns>Объект отслеживаемого регистра</returns>
		WatchedScadaParam setWatchedScadaParam(DeviceRegister dr, XmlNode node, string paramId)
		{
			// Copies the register's description and the node's dev and format attributes into a
			// new entry, then appends it to Watched. The caller relies on the entry landing at
			// index Count - 1.
			WatchedScadaParam newWatched = new WatchedScadaParam();
			newWatched.Device = _ch.getCheckNodeAttribute(node, "dev", paramId);
			// Truncated to 16 bits; the id travels in requests as a UInt16.
			newWatched.ParamID = (UInt16)dr.Id;
			newWatched.FormatStr = _ch.getCheckNodeAttribute(node, "format", paramId);
			newWatched.Scale = dr.DotPlace;
			newWatched.ParamName = dr.ParName;
			newWatched.ParamNum = dr.Group + "." + dr.Par;
			newWatched.Signed = dr.IsSigned;
			newWatched.Units = dr.UnitsSI;
			// These lists are shared with the register object, and regVal2Str, the dialog and
			// checkConvertRegValTxt all read them from here.
			newWatched.NonStdDomain = dr.NonStdDomain;
			newWatched.NonStdDomainExt = dr.NonStdDomainExt;
			newWatched.ParType = dr.ParType;
			newWatched.ExtendedParType = dr.ExtendedParType;
			newWatched.Bit = false;
			newWatched.ImageON = new Image();
			newWatched.ImageOFF = new Image();
			newWatched.PrevVal = 1;
			// Appending is the only way entries enter Watched outside a full clear, which keeps
			// earlier Tag indices valid.
			Watched.Add(newWatched);
			return newWatched;
		}

		/// <summary>
		/// Привязка ID регистра из панели настроек к объекту регистра из списка регистров устройства
		/// </summary>
		/// <param name="dd">Объект устройства</param>
		/// <param name="devName">Имя устройства</param>
		/// <param name="paramId">ID регистра</param>
		/// <returns>Объект регистра</returns>
		DeviceRegister checkedScadaRegister(DeviceData dd, string devName, string paramId)
		{
			// Placeholder returned after the alert when the id is not a number or the device has
			// no such register.
			DeviceRegister dr = new DeviceRegister();
			dr.par = "0";
			try
			{
				// A non-numeric id makes Int32.Parse throw, which lands in the same catch as a
				// missing register.
				dr = dd.RegistersInfo[Int32.Parse(paramId)];
				return dr;
			}
			catch (Exception)
			{

				DialogFactory.Alert("Unknown Register:" + paramId + " in device:" + devName,
					"ERROR").Show("RootDialog", 400).WaitWithPumping();
				return dr;
			}
		}
		#endregion

        // Sampler section
        #region sample

        void OnTimedEvent(object source, ElapsedEventArgs e)
		{
			// Counts in step with the foreach, so each request carries the entry's position in
			// Watched as its tag.
			int watchIndex = 0;
			try
			{
				// System.Timers.Timer raises Elapsed on a thread-pool thread, so this loop can run
				// while the UI thread clears Watched. The enumerator then throws, and the
				// exception is logged below.
				foreach (WatchedScadaParam item in Watched)
				{
					MsgData mev = new MsgData(item.Device,
							"ScadaMod",
							CommOperType.RegularPolling,
							ViewEpoch,
							item.ParamID,
							1,
							watchIndex,
							true,
							0);
					// A failed send is only counted on the entry; the pass goes on to the next
					// register.
					if (_ch.ExecSingleOperation(mev) != TransmissionResult.OK)
					{
						item.UnsuccessfullTransmitions++;
					}
					watchIndex++;
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged as warnings and do not stop polling, because the finally
				// block restarts the timer.
				Logger.Warn("Exception:" + ex.Message);
			}
			finally
			{
				// AutoReset is off, so the timer restarts only after every request in this pass
				// has been issued, also after a pass cut short by a screen change. Passes never
				// overlap, and the gap between them is SampleRate seconds plus the pass time.
				aTimer.Start();
			}
		}


		/// <summary>
		/// Проверка корректности ввода значения регистра
		/// </summary>
		bool checkConvertRegValTxt(string val, WatchedScadaParam wp, out int result)
		{
			// result is 0 whenever the method returns false.
			result = 0;
			if (wp.ParType == "std")
			{
				// A comma decimal separator is accepted by turning it into a point before the
				// invariant-culture parse.
				val = val.Replace(',', '.');
				double dVal;
				if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out dVal))
				{
					// Reverses the display scaling: with Scale 2, text "12.34" becomes 12.34 /
					// 0.01 = 1234, rounded to the nearest integer.
					double scale = wp.Scale != 0 ? (float)Math.Pow(10, -wp.Scale) : 1.0f;
					dVal /= scale;
					result = (int)Math.Round(dVal);
					return true;
				}
			}
			else
			{
				// Enumerated input must match a name exactly; the short list is searched first,
				// then the extended list.
				DevRegEnumPair dep = wp.NonStdDomain.Find(x => x.name == val);
				if (dep == null)
				{
					dep = wp.NonStdDomainExt.Find(x => x.name == val);
				}
				if (dep != null)
				{
					result = dep.val;
					return true;
				}

			}
			return false;
		}


		/// <summary>
		/// Applies one Modbus reply to its Watched entry. It runs on the UI thread because of the
		/// subscription option, so it may change grid children directly.
		/// </summary>
		void Received(MsgData mev)
		{
			// Replies from an earlier screen or overlay load carry an older epoch and are ignored.
			// This stops a stale tag from indexing into the rebuilt Watched list.
			if (mev.OperId != ViewEpoch)
				return;
			else
			{
				// The tag is the Watched index that was sent with the request.
				WatchedScadaParam wp = Watched[mev.tag];
				if (mev.Result == CommOperResult.OK)
				{
					double dVal;
					// Text, raw value, numeric value and time are updated only for successful
					// replies; failed ones leave the previous reading on screen.
					wp.CurValTxt = regVal2Str(mev.val[0], wp, out dVal);
					wp.origVal = mev.val[0];
					wp.CurVal = dVal;
					wp.SampleTime = mev.GotAnswerTime;
					// The pictures are swapped only when the value changes. The new one is added
					// before the old one is removed, so the indicator never disappears between the
					// two steps.
					if (wp.Bit == true)
					{
						// Values other than exactly 0 or 1 leave the pictures as they are.
						if (wp.CurVal == 0 && wp.CurVal != wp.PrevVal)
						{
							Grid.SetRow(wp.ImageOFF, 1);
							Grid.SetColumn(wp.ImageOFF, 0);
                            ThisGrid.Children.Add(wp.ImageOFF);
							ThisGrid.Children.Remove(wp.ImageON);
						}
						if (wp.CurVal == 1 && wp.CurVal != wp.PrevVal)
						{
							Grid.SetRow(wp.ImageON, 1);
							Grid.SetColumn(wp.ImageON, 0);
                            ThisGrid.Children.Add(wp.ImageON);
							ThisGrid.Children.Remove(wp.ImageOFF);
						}
					}
					// Stored for every successful reply, so the next comparison is always against
					// the latest reading.
					wp.PrevVal = wp.CurVal;

				}
					
			}
		}

		/// <summary>
		/// Subscribes to replies and starts the first one-shot polling pass after SampleRate
		/// seconds.
		/// </summary>
		void EnableSampling()
		{

			// The filter passes only events whose CallerId is "ScadaMod", the id used by every
			// request here. Passing false for keepSubscriberReferenceAlive makes Prism hold this
			// subscriber weakly.
			Ea.GetEvent<ModbusEvent>().Subscribe(Received, ThreadOption.UIThread, false,
				m => m.CallerId == "ScadaMod");
			// The interval is in milliseconds: SampleRate 1 gives 1000 ms, and 0.5 gives 500 ms.
			aTimer = new System.Timers.Timer(SampleRate * 1000);
			aTimer.Elapsed += OnTimedEvent;
			// One-shot mode; OnTimedEvent restarts the timer itself when a pass ends.
			aTimer.AutoReset = false;
			aTimer.Enabled = true;
			isSamplingActive = true;
			aTimer.Start();
		}

		/// <summary>
		/// Stops replies from being applied and releases the polling timer.
		/// </summary>
		void DisableSampling()
		{
			// Replies still in flight after this point are not delivered to Received.
			Ea.GetEvent<ModbusEvent>().Unsubscribe(Received);
			aTimer.Enabled = false;
			aTimer.Dispose();
			aTimer = null;
			isSamplingActive = false;
		}
		#endregion

		// Service Property
		#region service
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
        #endregion

        /// <summary>
        /// Сохранение описания интерфейса
        /// </summary>
        public void SaveActualScadaConfiguration()
        {
            // The path is rooted at the current drive, and FileMode.Create overwrites the previous
            // backup each time.
            FileStream fs = new FileStream("\\lanbedex\\BackupSettings.xml", FileMode.Create);
            XmlWriterSettings xmlWriterSetting = new XmlWriterSettings();
            xmlWriterSetting.Indent = true;
            xmlWriterSetting.OmitXmlDeclaration = true;
            XmlWriter xmlWriter = XmlWriter.Create(fs, xmlWriterSetting);
            // Writes a scada root with prefix x, holding a window element with visible and name
            // attributes and a file element with the screen path.
            xmlWriter.WriteStartElement("x", "scada", "123");
            xmlWriter.WriteStartElement("window");
            xmlWriter.WriteAttributeString("visible", null, backupData.ScadaVisible);
            xmlWriter.WriteAttributeString("name", null, backupData.NameActiveWindow);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("file");
            xmlWriter.WriteAttributeString("path", null, backupData.ScadaPath);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.Close();
            fs.Close();
        }

        /// <summary>
        /// Starts the repeating 20-second backup. It is called once, from the constructor.
        /// </summary>
        void SetTimer()
        {
            // 20000 ms is 20 seconds between backup writes.
            backupTimer = new Timer(20000);
            backupTimer.Elapsed += OnBackupTimedEvent;
            backupTimer.AutoReset = true;
            backupTimer.Enabled = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread and reads backupData, which the UI thread updates during
        /// screen loads.
        /// </summary>
        void OnBackupTimedEvent(object source, ElapsedEventArgs e)
        {
            SaveActualScadaConfiguration();
        }

    }

}
