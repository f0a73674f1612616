/*
 * Provides the WPF workspace view model for one amplifier. It wraps a CDevice, builds a keyed set
 * of DSP data views for the user and manufacturing screens, and exposes commands that read, write,
 * load and save DSP settings. Coefficient values move between XML or CSV files, the device (SNMP
 * gets and sets through SnmpService) and CurrentCoefficients. The Visibility properties are worked
 * out from the user mode and the device model, both fixed at construction. The constructor
 * subscribes to the device's PropertyChanged and unsubscribes on RequestClose, so group membership
 * is saved again whenever the amp's GroupID changes while the workspace is open.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using CobraMote.AmpControls;
using CobraMote.CobraMoteDevice;
using CobraMote.CobraNet;
using CobraMote.DataViews;
using CobraMote.Infrastructure;
using CobraMote.Model;
using CobraMote.Snmp;
using Microsoft.Win32;

namespace CobraMote.ViewModels
{
    /// <summary>
    /// The base class receives device.ID, while DisplayName is set to the amp's IP address in the
    /// constructor.
    /// </summary>
    public sealed class AmpViewModel : WorkspaceViewModel
    {
        #region Private Members

        /// <summary>
        /// Read only by the manufacturer preset save, which walks its devices and their
        /// coefficients to decide which OIDs to read from the amp.
        /// </summary>
        private readonly DspControlMap mCurrentMap;
        /// <summary>
        /// Fixed for the lifetime of the view model, and no change notification is raised for the
        /// properties that read it, so the mode-based visibilities never change after construction.
        /// </summary>
        private readonly UserMode mCurrentUserMode;
        private readonly CDevice mSelectedDevice;
        /// <summary>
        /// Keyed by short lowercase names such as "peq1" or "c2lowpass". It is filled once during
        /// construction with TryAdd, so a repeated key would keep the first view and silently drop
        /// the later one.
        /// </summary>
        private readonly ConcurrentDictionary<string, AbstractDataView> mDataViews = new ConcurrentDictionary<string, AbstractDataView>();

        /// <summary>
        /// Assigned only in CreateCommands, which the constructor runs first, so bindings never see
        /// it null once the view model exists.
        /// </summary>
        private CommandMap mCommands;
        /// <summary>
        /// The FIR parameter whose taps a CSV load fills. While it is null, a CSV load returns
        /// without writing anything.
        /// </summary>
        private FirDevice mSelectedParameter;

        #endregion

        #region Public Methods

        /// <summary>
        /// Forwards straight to the device's own indexer, so lookup rules and unknown-name
        /// behaviour are those of CDevice.
        /// </summary>
        public DspControlBase this[string dspControlName]
        {
            get
            {
                return mSelectedDevice[dspControlName];
            }
        }

        #endregion

        #region Public Properties

        public CommandMap Commands
        {
            get
            {
                return mCommands;
            }
        }

        public CDevice SelectedAmp
        {
            get
            {
                return mSelectedDevice;
            }
        }

        /// <summary>
        /// Returns Hidden rather than Collapsed, so the bound element keeps its layout space even
        /// when it is not shown.
        /// </summary>
        public Visibility IsManufacturer
        {
            get
            {
                return (mCurrentUserMode == UserMode.Manufacturer) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Collapsed only in Default mode; it is Visible in every other mode, Manufacturer
        /// included.
        /// </summary>
        public Visibility KioskMode
        {
            get
            {
                return (mCurrentUserMode == UserMode.Default) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// SP2L and SP3 show channel 2. Paired with EnableChannel3, an SP3 shows both channels, and
        /// any other model shows neither.
        /// </summary>
        public Visibility EnableChannel2
        {
            get
            {
                return (mSelectedDevice.DeviceModel == DeviceModel.SP2L ||
                        mSelectedDevice.DeviceModel == DeviceModel.SP3)
                           ? Visibility.Visible
                           : Visibility.Collapsed;
            }
        }

        public Visibility EnableChannel3
        {
            get
            {
                return (mSelectedDevice.DeviceModel == DeviceModel.SP2H ||
                        mSelectedDevice.DeviceModel == DeviceModel.SP3)
                           ? Visibility.Visible
                           : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns the application-wide collection itself, so every amp workspace sees and saves
        /// the same groups.
        /// </summary>
        public ObservableCollection<Group> CurrentGroups
        {
            get
            {
                return App.Manager.GroupCollection;
            }
        }

        /// <summary>
        /// Same test as IsManufacturer, but it collapses the element instead of hiding it.
        /// </summary>
        public Visibility ReadDspVisibility
        {
            get
            {
                return (mCurrentUserMode != UserMode.Manufacturer) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public ConcurrentDictionary<string, AbstractDataView> DataViews
        {
            get
            {
                return mDataViews;
            }
        }

        /// <summary>
        /// Cleared and refilled by the manufacturer preset save, then serialized from here into the
        /// preset file.
        /// </summary>
        public ObservableCollection<CoefficientDataView> CurrentCoefficients { get; private set; }

        public ObservableCollection<FirDevice> FirParameters { get; private set; }

        public FirDevice SelectedParameter
        {
            get
            {
                return mSelectedParameter;
            }
            set
            {
                mSelectedParameter = value;
                // Raises change notification so a bound selector and the CSV load stay in step
                // with the chosen FIR parameter.
                SignalProperty("SelectedParameter");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// CreateCommands runs before the data views are built, and CurrentCoefficients is only
        /// created after both control loaders, so nothing those loaders call may touch it.
        /// </summary>
        public AmpViewModel(CDevice device, UserMode userMode, DspControlMap dspControlMap)
            : base(device.ID)
        {
            mSelectedDevice = device;
            DisplayName = device.IPAddress;
            mCurrentUserMode = userMode;
            mCurrentMap = dspControlMap;
            CreateCommands();
            LoadUserControls();
            LoadManufacturingControls();
            CurrentCoefficients = new ObservableCollection<CoefficientDataView>();
            FirParameters = IoC.Resolve<DeviceConstants>().FirParameters;
            // A group chosen for the amp is written to the stored groups while the workspace is open.
            mSelectedDevice.PropertyChanged += OnSelectedDevicePropertyChanged;
            // Detaching on close stops the device's event from holding this view model and from
            // saving groups again after the workspace is gone.
            RequestClose += (sender, e) => mSelectedDevice.PropertyChanged -= OnSelectedDevicePropertyChanged;
        }

        #endregion

        #region Command Handlers

        #region Preset Upload Handlers

        /// <summary>
        /// ShowDialog returns a nullable bool, and only an explicit true proceeds, so cancelling
        /// the dialog does nothing.
        /// </summary>
        void HandleManufacturerPresetLoad()
        {
            var file = new OpenFileDialog();
            SetPresetUploadOptions(file);
            if (file.ShowDialog() == true)
            {
                ProcessPresetFile(LoadPresetFile(file.FileName));
            }
        }

        private static void SetPresetUploadOptions(OpenFileDialog f)
        {
            f.CheckFileExists = true;
            f.Multiselect = false;
            f.Filter = "preset (*.xml)|*.xml";
            f.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Setting XmlResolver to null stops the document from resolving external resources such as
        /// DTDs. Malformed XML still throws from LoadXml, and nothing here catches it.
        /// </summary>
        private static XmlDocument LoadPresetFile(string fileToLoad)
        {
            var document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(File.ReadAllText(fileToLoad));
            return document;
        }

        /// <summary>
        /// Runs two passes over the same nodes. The first only checks that every coefficient has an
        /// oid and a value attribute and that the value parses as Int32; a missing attribute,
        /// non-numeric text or an out-of-range number aborts the whole upload with one message. The
        /// second pass builds the values, so &lt;coefficient oid="x" value="12"/&gt; becomes Oid
        /// "x", RawValue 12.
        /// </summary>
        private void ProcessPresetFile(XmlDocument xDoc)
        {
            XmlNodeList nodes = xDoc.SelectNodes(@"//preset/coefficients/coefficient");
            var uploadData = new List<CoefficientDataView>();

            var updateError = false;

            // When no node list comes back, uploadData stays empty, and WriteValuesToDevice then
            // sends nothing.
            if (nodes != null)
            {
                // ID and Value must be valid, test them here
                try
                {
                    foreach (XmlNode node in nodes)
                    {
                        string oid = node.Attributes["oid"].Value;
                        int value = Convert.ToInt32(node.Attributes["value"].Value);
                    }
                }
                catch (Exception)
                {
                    updateError = true;
                    MessageBox.Show("Error reading the preset file.");
                }


                if (!updateError)
                    uploadData.AddRange(from XmlNode node in nodes
                                        select new CoefficientDataView() { Oid = node.Attributes["oid"].Value, RawValue = Convert.ToInt32(node.Attributes["value"].Value) });
            }

            // The device values are re-read afterwards even when validation failed, so the screen
            // shows what the amp actually holds.
            if (!updateError)
                WriteValuesToDevice(uploadData);

            //Refresh DSP values that are readable
            RefreshDspValues();
        }

        /// <summary>
        /// Reads every read-write coefficient from the amp into CurrentCoefficients, then offers to
        /// save them as an XML preset. Devices of type gain_up_24dB_multi_channel and
        /// cn_gpio_control are skipped, as are coefficients named minus_one.
        /// </summary>
        void HandleManufacturerPresetSave()
        {
            CurrentCoefficients.Clear();

            foreach (DspControlMap.Device device in from d in mCurrentMap.Devices
                                                    where d.DeviceType != "gain_up_24dB_multi_channel" && d.DeviceType != "cn_gpio_control"
                                                    select d)
            {
                IEnumerable<DspControlMap.Device.Coefficient> coefficients = from x in device.Coefficients
                                                                             where x.Mode == DspControlMap.Device.Coefficient.AccessMode.ReadWrite &&
                                                                                   x.Name != "minus_one"
                                                                             select x;

                // This first page-0 list only supplies PageCount; the loop rebuilds the list for
                // each page index, so each SNMP request carries one page with a page size of 30
                // OIDs.
                var slice = new PagedList<DspControlMap.Device.Coefficient>(coefficients, 0, 30);
                // A fresh SnmpService is created for each map device; every page of that device
                // reuses it.
                var snmpService = new SnmpService();

                for (int i = 0; i < slice.PageCount; i++)
                {
                    slice = new PagedList<DspControlMap.Device.Coefficient>(coefficients, i, 30);
                    var oids = slice.Select(o => o.Oid).ToList();

                    IList<Lextm.SharpSnmpLib.Variable> stackedResults;

                    // The results come back through the out parameter, and ProcessAllResults
                    // tolerates a null list, so a failed read adds nothing rather than throwing
                    // there.
                    snmpService.GetSnmpValues(mSelectedDevice.IPAddress, oids, out stackedResults);
                    ProcessAllResults(stackedResults);
                }
            }

            // When nothing could be read, the method returns before any dialog, so an empty preset
            // is never offered.
            if (CurrentCoefficients.Count == 0)
                return;

            // The layout preset/coefficients/coefficient with oid and value attributes is the same
            // path ProcessPresetFile selects, so a saved file can be uploaded again. The date and
            // time use the current culture's short formats, and version is the constant 22.
            var saveDoc = new XDocument(
                new XElement("preset",
                             new XAttribute("date_created", DateTime.Now.ToShortDateString()),
                             new XAttribute("time_created", DateTime.Now.ToShortTimeString()),
                             new XAttribute("version", 22),
                             GetPresetValues()
                             )
                );

            var file = new SaveFileDialog();
            SetSavePresetOptions(file);
            if (file.ShowDialog() == true)
            {
                saveDoc.Save(file.FileName);
            }
        }

        /// <summary>
        /// Keeps only Integer32 values and skips every other SNMP type without a message.
        /// </summary>
        private void ProcessAllResults(IEnumerable<Lextm.SharpSnmpLib.Variable> resultsToProcess)
        {
            if (resultsToProcess == null)
                return;

            foreach (Lextm.SharpSnmpLib.Variable variable in resultsToProcess)
            {
                if (variable.Data.TypeCode != Lextm.SharpSnmpLib.SnmpType.Integer32)
                    continue;

                // Drops the first character of the textual OID before storing it; an empty OID
                // string would make Remove throw.
                string id = variable.Id.ToString().Remove(0, 1);
                int rawValue = ((Lextm.SharpSnmpLib.Integer32)variable.Data).ToInt32();

                CurrentCoefficients.Add(new CoefficientDataView { Oid = id, RawValue = rawValue });
            }
        }

        /// <summary>
        /// Suggests preset.xml in the application folder and asks before overwriting an existing
        /// file.
        /// </summary>
        private static void SetSavePresetOptions(SaveFileDialog f)
        {
            f.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            f.OverwritePrompt = true;
            f.Filter = "preset files (*.xml) |*.xml";
            f.FileName = "preset.xml";
        }

        /// <summary>
        /// Writes one coefficient element per entry, in the order the entries were read from the
        /// device.
        /// </summary>
        private XElement GetPresetValues()
        {
            return new XElement("coefficients", CurrentCoefficients.Select(value => new XElement("coefficient",
                                                                            new XAttribute("oid", value.Oid),
                                                                            new XAttribute("value", value.RawValue))));
        }

        #endregion

        #region FIR Handlers

        void HandleLoadFirCsvFile()
        {
            var file = new OpenFileDialog();
            SetUploadOptions(file);
            if (file.ShowDialog() == true)
            {
                ProcessCsvFile(LoadCsvFile(file.FileName));
            }
        }

        private static void SetUploadOptions(OpenFileDialog f)
        {
            f.CheckFileExists = true;
            f.Multiselect = false;
            f.Filter = "csv|*.csv";
            f.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Expects exactly one number per line and parses with the invariant culture, so "0.5"
        /// reads the same on any locale. Select is lazy: a blank or non-numeric line throws
        /// FormatException only when ProcessCsvFile enumerates the values, and nothing catches it.
        /// </summary>
        private static IEnumerable<double> LoadCsvFile(string fileToLoad)
        {
            string[] lines = File.ReadAllLines(fileToLoad);
            return lines.Select(line => Convert.ToDouble(line, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Does nothing unless a device and a FIR parameter are selected and the line count equals
        /// the tap count. A mismatch, for example 63 lines for 64 taps, returns silently.
        /// </summary>
        private void ProcessCsvFile(IEnumerable<double> values)
        {
            if (mSelectedDevice == null || SelectedParameter == null)
                return;

            int tapsCount = SelectedParameter.Taps.Count;

            int valuesCount = values.Count();

            double[] newValues = values.ToArray();

            if (tapsCount != valuesCount)
                return;

            //Write Values to view
            for (int q = 0; q < valuesCount; q++)
            {
                // Line q of the file goes to the tap named h_{q+1}, so the third line fills h_3.
                // Single throws if no tap, or more than one tap, carries that name.
                string tapName = string.Format("h_{0}", q + 1);
                SelectedParameter.Taps.Where(x => x.Name == tapName).Single().CurrentValue = newValues[q];
            }

            //Write Values to the device
            WriteValuesToDevice(SelectedParameter.Taps);
        }

        /// <summary>
        /// Sends one SNMP integer set per coefficient, using its Oid and RawValue. A true return
        /// from SetSnmpIntegerValue is treated as an error.
        /// </summary>
        private void WriteValuesToDevice(IEnumerable<ICoefficient> values)
        {
            var session = new SnmpService();

            var result = from firTap in values
                         select new
                         {
                             firTap,
                             error = session.SetSnmpIntegerValue(mSelectedDevice.IPAddress,
                                                                 firTap.Oid,
                                                                 firTap.RawValue)
                         };

            // ToList is what runs the lazy query, so each coefficient is written exactly once
            // before any retry.
            var errors = (from c in result where c.error select c.firTap).ToList();


            //Check for errors
            if (errors.Count > 0)
            {
                // Each failed coefficient is retried once. One message box is shown for each
                // coefficient whose retry also reports an error.
                foreach (ICoefficient tap in errors)
                {
                    if (session.SetSnmpIntegerValue(mSelectedDevice.IPAddress,
                                                    tap.Oid,
                                                    tap.RawValue))
                    {
                        MessageBox.Show("Error writing to device.");
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Applies the status only when its IP address matches this amp's, using ordinal string
        /// equality, so statuses meant for other amps are ignored.
        /// </summary>
        public void Handle(DeviceStatusInfo statusInfo)
        {
            if (mSelectedDevice.IPAddress.Equals(statusInfo.IPAddress))
                mSelectedDevice.SetStatusInformation(statusInfo);
        }

        public void RefreshDspValues()
        {
            mSelectedDevice.ReadManufacturingValues();
        }

        /// <summary>
        /// Asks for confirmation first. The amp is marked FirmwareUpload while the modal progress
        /// window runs, and set back to Online after the window closes.
        /// </summary>
        public void UpdateDspSetting()
        {
            MessageBoxResult r = MessageBox.Show("Would you like to save the amplifier Settings?", "Save Amplifier Settings", MessageBoxButton.YesNo);
            if (r != MessageBoxResult.Yes)
                return;

            mSelectedDevice.AmpState = DeviceState.FirmwareUpload;

            SaveDspSettings();

            mSelectedDevice.AmpState = DeviceState.Online;
        }

        /// <summary>
        /// Closes the workspace even when the user answered No to saving.
        /// </summary>
        public void UpdateAndClose()
        {
            UpdateDspSetting();
            CloseCommand.Execute(null);
        }

        /// <summary>
        /// The modal window runs the Firmware job for this amp's IP address and blocks until it
        /// finishes.
        /// </summary>
        private void SaveDspSettings()
        {
            //Save data back to CobraMote Amplifier
            var window = new ProgressWindow(new Firmware(mSelectedDevice.IPAddress));
            window.ShowDialog();
        }

        /// <summary>
        /// Written into the cobramote_preset format by SavePresetDocument; it is unrelated to the
        /// manufacturer preset layout.
        /// </summary>
        private static XElement GetInfoSection()
        {
            return new XElement("preset_info", new XElement("dsp_version", 22),
                                new XElement("date_created", DateTime.Now.ToShortDateString()));
        }


        private static XElement CreatePreset(XElement infoSection, CDevice device)
        {
            return new XElement("cobramote_preset", infoSection, device.GetPreset());
        }

        /// <summary>
        /// Any failure while building or writing the file is reported in the status text and logged
        /// instead of being thrown.
        /// </summary>
        private void SavePresetDocument(string fileName)
        {
            try
            {
                var pXmlDocument = new XDocument(CreatePreset(GetInfoSection(), mSelectedDevice));
                pXmlDocument.Save(fileName);
                App.Manager.NotifyStatusText("Preset was saved.");
            }
            catch (Exception ex)
            {
                App.Manager.NotifyStatusText("Error saving the preset.");
                var logger = new NLogLoggerService();
                logger.Error("Error saving the preset.", ex);
            }
        }

        /// <summary>
        /// Starts in a Presets folder under the application directory. A load failure is only
        /// logged; the user sees no message.
        /// </summary>
        public void PresetLoad()
        {
            var loadDialog = new OpenFileDialog
            {
                InitialDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Presets"),
                Filter = "Preset Files(*.xml)|*.xml",
                CheckFileExists = true
            };

            bool? success = loadDialog.ShowDialog();
            if (success == false)
                return;

            try
            {
                mSelectedDevice.LoadPreset(XDocument.Load(loadDialog.FileName));
            }
            catch (Exception ex)
            {
                var logger = new NLogLoggerService();
                logger.Error("Error loading preset.", ex);
            }
        }

        /// <summary>
        /// Returns on an explicit false from the dialog; otherwise the save goes through
        /// SavePresetDocument with its own error handling.
        /// </summary>
        public void PresetSave()
        {
            var saveDialog = new SaveFileDialog
            {
                InitialDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Presets"),
                Filter = "Preset Files(*.xml)|*.xml",
                OverwritePrompt = true
            };

            bool? success = saveDialog.ShowDialog();
            if (success == false)
                return;

            SavePresetDocument(saveDialog.FileName);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds every group's member list from the devices' GroupID, so the amp's MAC is stored
        /// under its new group only and the next scan puts the amp there.
        /// </summary>
        private void OnSelectedDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to GroupID; every other property change is ignored.
            if (e.PropertyName != "GroupID")
                return;

            foreach (var group in CurrentGroups)
            {
                // Saves every group, not only the old and new ones; each GroupViewModel is created
                // just to call SaveGroup.
                new GroupViewModel(group).SaveGroup();
            }
        }

        /// <summary>
        /// Registers the 12 user-level views. The "delay" entry wraps a DelayDataView inside a
        /// UserDelayDataView instead of storing it directly.
        /// </summary>
        private void LoadUserControls()
        {
            //Get Controls
            mDataViews.TryAdd("router", new RoutingDataView(mSelectedDevice));
            mDataViews.TryAdd("testtone", new TestToneDataView(mSelectedDevice));
            mDataViews.TryAdd("peq1", new ParametricDataView(mSelectedDevice, "ParametricEQ1", "Parametric EQ 1"));
            mDataViews.TryAdd("peq2", new ParametricDataView(mSelectedDevice, "ParametricEQ2", "Parametric EQ 2"));
            mDataViews.TryAdd("peq3", new ParametricDataView(mSelectedDevice, "ParametricEQ3", "Parametric EQ 3"));
            mDataViews.TryAdd("peq4", new ParametricDataView(mSelectedDevice, "ParametricEQ4", "Parametric EQ 4"));
            mDataViews.TryAdd("peq5", new ParametricDataView(mSelectedDevice, "ParametricEQ5", "Parametric EQ 5"));
            mDataViews.TryAdd("lowshelf", new ShelfDataView(mSelectedDevice, "LowShelf", "Low Shelf Filter"));
            mDataViews.TryAdd("highshelf", new ShelfDataView(mSelectedDevice, "HighShelf", "High Shelf Filter"));
            mDataViews.TryAdd("compressor", new CompressorDataView(mSelectedDevice, "Compressor", "Compressor"));
            mDataViews.TryAdd("delay", new UserDelayDataView(new DelayDataView(mSelectedDevice, "Delay", "65ms Delay")));
            mDataViews.TryAdd("cobranetrouting", new CobraNetRoutingDataView(mSelectedDevice));
        }

        /// <summary>
        /// Registers the manufacturing views. Channels 1 and 2 have nine each, including a
        /// side-chain EQ. Channel 3 has ten, with two high-pass filters and six parametric EQs but
        /// no side chain, and four shared controls follow. None of these keys repeats a user key,
        /// so every TryAdd adds its view.
        /// </summary>
        private void LoadManufacturingControls()
        {
            //Channel 1 Controls
            mDataViews.TryAdd("c1highpass1", new BandPassDataView(mSelectedDevice, "C1HighPass1", "High Pass Filter"));
            mDataViews.TryAdd("c1lowpass", new BandPassDataView(mSelectedDevice, "C1LowPass", "Low Pass Filter"));
            mDataViews.TryAdd("c1peq1", new ParametricDataView(mSelectedDevice, "C1ParametricEQ1", "Parametric EQ 1"));
            mDataViews.TryAdd("c1peq2", new ParametricDataView(mSelectedDevice, "C1ParametricEQ2", "Parametric EQ 2"));
            mDataViews.TryAdd("c1peq3", new ParametricDataView(mSelectedDevice, "C1ParametricEQ3", "Parametric EQ 3"));
            mDataViews.TryAdd("c1peq4", new ParametricDataView(mSelectedDevice, "C1ParametricEQ4", "Parametric EQ 4"));
            mDataViews.TryAdd("c1peq5", new ParametricDataView(mSelectedDevice, "C1ParametricEQ5", "Parametric EQ 5"));
            mDataViews.TryAdd("c1compressor", new CompressorDataView(mSelectedDevice, "C1Compressor", "Compressor"));
            mDataViews.TryAdd("c1sidechain", new ParametricDataView(mSelectedDevice, "C1SideChain", "SideChain EQ"));

            //Channel 2 Controls
            mDataViews.TryAdd("c2highpass1", new BandPassDataView(mSelectedDevice, "C2HighPass1", "High Pass Filter"));
            mDataViews.TryAdd("c2lowpass", new BandPassDataView(mSelectedDevice, "C2LowPass", "Low Pass Filter"));
            mDataViews.TryAdd("c2peq1", new ParametricDataView(mSelectedDevice, "C2ParametricEQ1", "Parametric EQ 1"));
            mDataViews.TryAdd("c2peq2", new ParametricDataView(mSelectedDevice, "C2ParametricEQ2", "Parametric EQ 2"));
            mDataViews.TryAdd("c2peq3", new ParametricDataView(mSelectedDevice, "C2ParametricEQ3", "Parametric EQ 3"));
            mDataViews.TryAdd("c2peq4", new ParametricDataView(mSelectedDevice, "C2ParametricEQ4", "Parametric EQ 4"));
            mDataViews.TryAdd("c2peq5", new ParametricDataView(mSelectedDevice, "C2ParametricEQ5", "Parametric EQ 5"));
            mDataViews.TryAdd("c2compressor", new CompressorDataView(mSelectedDevice, "C2Compressor", "Compressor"));
            mDataViews.TryAdd("c2sidechain", new ParametricDataView(mSelectedDevice, "C2SideChain", "SideChain EQ"));

            //Channel 3 Controls
            mDataViews.TryAdd("c3highpass1", new BandPassDataView(mSelectedDevice, "C3HighPass1", "High Pass Filter"));
            mDataViews.TryAdd("c3highpass2", new BandPassDataView(mSelectedDevice, "C3HighPass2", "High Pass Filter"));
            mDataViews.TryAdd("c3lowpass", new BandPassDataView(mSelectedDevice, "C3LowPass", "Low Pass Filter"));
            mDataViews.TryAdd("c3peq1", new ParametricDataView(mSelectedDevice, "C3ParametricEQ1", "Parametric EQ 1"));
            mDataViews.TryAdd("c3peq2", new ParametricDataView(mSelectedDevice, "C3ParametricEQ2", "Parametric EQ 2"));
            mDataViews.TryAdd("c3peq3", new ParametricDataView(mSelectedDevice, "C3ParametricEQ3", "Parametric EQ 3"));
            mDataViews.TryAdd("c3peq4", new ParametricDataView(mSelectedDevice, "C3ParametricEQ4", "Parametric EQ 4"));
            mDataViews.TryAdd("c3peq5", new ParametricDataView(mSelectedDevice, "C3ParametricEQ5", "Parametric EQ 5"));
            mDataViews.TryAdd("c3peq6", new ParametricDataView(mSelectedDevice, "C3ParametricEQ6", "Parametric EQ 6"));
            mDataViews.TryAdd("c3compressor", new CompressorDataView(mSelectedDevice, "C3Compressor", "Compressor"));

            //Other Controls
            mDataViews.TryAdd("entrydelay1", new DelayDataView(mSelectedDevice, "EntryDelay1", "3ms DSP Entry Delay"));
            mDataViews.TryAdd("entrydelay2", new DelayDataView(mSelectedDevice, "EntryDelay2", "3ms DSP Entry Delay"));
            mDataViews.TryAdd("entrydelay3", new DelayDataView(mSelectedDevice, "EntryDelay3", "3ms DSP Entry Delay"));
            mDataViews.TryAdd("exitcompressor", new CompressorDataView(mSelectedDevice, "ExitCompressor", "Exit Compressor"));
        }

        /// <summary>
        /// Sets up all our commands here.
        /// </summary>
        private void CreateCommands()
        {
            // The string names are the keys bindings use to find each command. Every handler
            // ignores the command parameter.
            mCommands = new CommandMap();

            //Add our normal commands
            mCommands.AddCommand("UpdateDSPSettingCommand", cmd => UpdateDspSetting());
            mCommands.AddCommand("PresetLoadCommand", cmd => PresetLoad());
            mCommands.AddCommand("PresetSaveCommand", cmd => PresetSave());
            mCommands.AddCommand("RefreshDspCommand", cmd => RefreshDspValues());

            // The manufacturer commands are registered in every user mode; nothing here checks
            // mCurrentUserMode before running them.
            mCommands.AddCommand("ManufacturerPresetLoadCommand", cmd => HandleManufacturerPresetLoad());
            mCommands.AddCommand("ManufacturerPresetSaveCommand", cmd => HandleManufacturerPresetSave());
            mCommands.AddCommand("LoadFirCsvFileCommand", cmd => HandleLoadFirCsvFile());
        }

        #endregion

        /// <summary>
        /// A plain ICoefficient holder carrying only Oid and RawValue. It carries values both into
        /// the device on preset upload and out of the device on preset save.
        /// </summary>
        public class CoefficientDataView : ICoefficient
        {
            public virtual string Oid { get; set; }

            public virtual int RawValue { get; set; }
        }

    }
}
