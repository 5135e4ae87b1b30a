/*
 * Drives an external helper executable to list network interfaces, count the slaves on a chosen
 * interface, read a slave's EEPROM fields, and write either a .bin image or a config alias. It
 * also compares the drive's fields with values parsed from an ESI XML file. Every helper call goes
 * through SendEcatCommand, which builds the argument string and hands it to StartProcess;
 * StartProcess launches the helper with redirected streams, disables the menu and tree, and
 * returns standard output for the caller to read. When the helper exits, the ProcessExited handler
 * re-enables the controls and, for write commands, sets the status text and progress bar. Reads
 * and writes depend on shared state set earlier: SelectedDevice from a radio button click,
 * IsEcatScan from a successful scan, and Selected_Slave from the tree selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using Microsoft.Win32;
using System.Xml;


namespace EEPROM_Write_Tool_For_M4
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Taken from the executable's folder, so the helper is found whatever the working
        /// directory is.
        /// </summary>
        static String ExecutePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SYS", "EEPROM.exe");
        /// <summary>
        /// Rebuilt by SendEcatCommand for every command; its empty start value is what the
        /// constructor's first launch uses, so that run lists the devices.
        /// </summary>
        static String Arguments = "";
        /// <summary>
        /// Name is shown on a radio button and Address is stored in its Tag; Address becomes the
        /// first token of every helper command line.
        /// </summary>
        public class Device
        {
            public String Name;
            public String Address;
        }

        static bool IsProcessRunning = false;
        /// <summary>
        /// Set after an alias write so the following re-read counts as a write for status
        /// reporting; the Exited handler clears it once a write command finishes.
        /// </summary>
        static bool IsUpdateAlias = false;

        /// <summary>
        /// Chosen per command in SendEcatCommand and copied by StartProcess, so the Exited handler
        /// knows whether to report Success or Fail.
        /// </summary>
        private bool WriteCmd;
        /// <summary>
        /// True only after a scan found at least one slave; reads, writes and tree selection do
        /// nothing useful, or warn, until then.
        /// </summary>
        private bool IsEcatScan;
        private bool IsSolvevikFile;
        /// <summary>
        /// Slave number taken from the selected tree item's MinWidth; the Master root item gives 0.
        /// </summary>
        private Int32 Selected_Slave;
        private Device SelectedDevice = new Device();
        private List<String> DeviceNameLists = new List<String>();
        private List<String> DeviceAddrLists = new List<String>();

        /// <summary>
        /// Each helper call gets a new Process object, and the Exited handler closes it after the
        /// run.
        /// </summary>
        private Action<object, bool> ProcessExited;
        /// <summary>
        /// One start-info object is reused for every launch, and only its Arguments is replaced
        /// between calls.
        /// </summary>
        private ProcessStartInfo processStartInfo = new ProcessStartInfo(ExecutePath, Arguments);
        private StreamReader outputReader;
        private StreamReader errorReader;

        /// <summary>
        /// Nine rows whose indices match the names set in the constructor; values come from the ESI
        /// file, and index 0 is never filled.
        /// </summary>
        public string[] ReadEepromName = new string[9];
        public string[] ReadEepromValue = new string[9];

        private RadioButton newRadioButton;
        private TreeViewItem Child;
        private List<ReadEepromInfo> ReadEepromInfoList = new List<ReadEepromInfo>();
        /// <summary>
        /// EepromData holds rows read from the drive and EsiData holds rows parsed from the ESI
        /// file; both are bound to grids and compared by index.
        /// </summary>
        private ObservableCollection<ReadEepromInfo> EepromData = new ObservableCollection<ReadEepromInfo>();
        private ObservableCollection<ReadEepromInfo> EsiData = new ObservableCollection<ReadEepromInfo>();
        /// <summary>
        /// Its FileName persists between clicks, and the write button reuses it as the image path.
        /// </summary>
        private OpenFileDialog dialog = new OpenFileDialog();
        private OpenFileDialog Read_dialog = new OpenFileDialog();
        /// <summary>
        /// Root "Master" item; its MinWidth stays at the default 0, which is why selecting it
        /// clears the slave label.
        /// </summary>
        private TreeViewItem ParentSlave = new TreeViewItem();

        private ReadEepromInfo ReadEepromItem;
        public class ReadEepromInfo
        {
            public String Name { get; set; }
            public String Value { get; set; }
        }

        private enum EcatCommand
        {
            LoadDevice,
            ReadEepromInfo,
            ReadAllEepromInfo,
            WriteEepromInfo,
            WriteConfigAlias,
            DetectSlave,
            ReadSlaveInfo
        }

        private StreamReader SendEcatCommand(EcatCommand ecatcmd, int slv_addr, String file_path = "", int alias = 0)
        {
            WriteStatusBlk.Text = "";
            WriteProgressBar.Value = 0;
            try
            {

                switch (ecatcmd)
                {

                    case EcatCommand.LoadDevice:
                        Arguments = " ";
                        WriteCmd = false;
                        break;

                    case EcatCommand.ReadAllEepromInfo:
                        // Uses the same arguments as ReadEepromInfo, but never counts as a write.
                        Arguments = SelectedDevice.Address + " " + slv_addr + " -r \"\"";
                        WriteCmd = false;
                        break;

                    case EcatCommand.ReadEepromInfo:
                        Arguments = SelectedDevice.Address + " " + slv_addr + " -r \"\"";
                        // A plain read reports no status; when it is the re-read after an alias
                        // write, it carries the write flag so its exit sets Success or Fail.
                        if (IsUpdateAlias)
                        {
                            WriteCmd = true;
                        }
                        else
                        {
                            WriteCmd = false;
                        }
                        break;

                    case EcatCommand.WriteConfigAlias:
                        // The alias is appended as a decimal int. For example, hex "12" typed by
                        // the user arrives as 18 and gives "-walias 18".
                        Arguments = SelectedDevice.Address + " " + slv_addr + " -walias " + (alias);
                        // The bar sits at 50 while the helper runs; the Exited handler moves it to
                        // 100 or back to 0.
                        WriteProgressBar.Value = 50;
                        WriteStatusBlk.Text = "Writing...";
                        WriteCmd = true;
                        break;

                    case EcatCommand.WriteEepromInfo:
                        Arguments = SelectedDevice.Address + " " + slv_addr + " -w \"" + file_path + "\"";
                        WriteProgressBar.Value = 50;
                        WriteStatusBlk.Text = "Writing...";
                        WriteCmd = true;
                        break;

                    case EcatCommand.DetectSlave:
                        Arguments = SelectedDevice.Address + " " + slv_addr + " -s ";
                        WriteCmd = false;
                        break;
                }

                processStartInfo.Arguments = Arguments;
                StartProcess(processStartInfo, out outputReader, out errorReader);
                return outputReader;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Convert.ToString(ex));
                return StreamReader.Null;
            }
        }

        /// <summary>
        /// Redirection requires UseShellExecute false, and CreateNoWindow hides the helper's
        /// console. The menu and tree stay disabled until the Exited handler re-enables them.
        /// </summary>
        private void StartProcess(ProcessStartInfo processStartInfoTmp, out StreamReader outputReaderTmp, out StreamReader errorReaderTmp)
        {
            processStartInfoTmp.UseShellExecute = false;
            processStartInfoTmp.ErrorDialog = false;
            processStartInfoTmp.RedirectStandardError = true;
            processStartInfoTmp.RedirectStandardInput = true;
            processStartInfoTmp.RedirectStandardOutput = true;
            processStartInfoTmp.CreateNoWindow = true;

            // The handler keeps this command's WriteCmd, as the next command may set it before
            // this one's Exited is handled.
            bool writeCmd = WriteCmd;
            Process process = new Process();
            process.Exited += (s, e) => ProcessExited(s, writeCmd);
            process.StartInfo = processStartInfoTmp;
            // Exited is raised only when this is true, so it is set before Start.
            process.EnableRaisingEvents = true;
            IsProcessRunning = true;
            process.Start();

            MenuBar.IsEnabled = false;
            NodeTreeView.IsEnabled = false;
            outputReaderTmp = process.StandardOutput;
            errorReaderTmp = process.StandardError;
        }

        /// <summary>
        /// Filled only by GetInstance.
        /// </summary>
        private static MainWindow instance = null;

        /// <summary>
        /// ProcessExited is assigned before the first StartProcess, because the Exited event calls
        /// it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Exited is raised off the UI thread, so control updates go through the Dispatcher.
            // Status is shown only when WriteCmd was set for the finished command: "Fail" when
            // the helper exited with an error code, else "Success", unless another command of
            // the same update (the alias write and its re-read) has failed.
            ProcessExited = (s, writeCmd) =>
            {
                IsProcessRunning = false;
                // The exit code is read before Close below, since it cannot be read from a closed
                // Process.
                int exitCode = ((Process)s).ExitCode;
                this.Dispatcher.BeginInvoke(new Action(delegate {
                    MenuBar.IsEnabled = true;
                    NodeTreeView.IsEnabled = true;
                    if (writeCmd)
                    {
                        if (exitCode != 0)
                        {
                            WriteProgressBar.Value = 0;
                            WriteStatusBlk.Text = "Fail";
                        }
                        else if (WriteStatusBlk.Text != "Fail")
                        {
                            WriteProgressBar.Value = 100;
                            WriteStatusBlk.Text = "Success";
                        }
                        IsUpdateAlias = false;
                    }
                }));
                Process exitedProcess = (Process)s;
                exitedProcess.Close();
            };
            ParentSlave.Header = "Master";
            NodeTreeView.Items.Add(ParentSlave);
            // The first launch runs with the empty initial Arguments; its output is expected as
            // name and address lines in pairs.
            StartProcess(processStartInfo, out outputReader, out errorReader);

            // Each pass consumes two lines, so four output lines give two radio buttons. With an
            // odd count, the last address is the null that ReadLine returns at end of stream.
            while (outputReader.Peek() >= 0)
            {
                DeviceNameLists.Add(outputReader.ReadLine());
                DeviceAddrLists.Add(outputReader.ReadLine());
            }

            for (int i = 0; i < DeviceNameLists.Count; i++)
            {
                addNwDeviceControl(DeviceNameLists[i], DeviceAddrLists[i]);
            }
            // These labels line up with the ESI value indices used in button2_Click and the
            // comparisons.
            ReadEepromName[0] = "Slave";
            ReadEepromName[1] = "PDI Control";
            ReadEepromName[2] = "PDI Config";
            ReadEepromName[3] = "Config Alias";
            ReadEepromName[4] = "Checksum";
            ReadEepromName[5] = "Vendor ID";
            ReadEepromName[6] = "Product Code";
            ReadEepromName[7] = "Revision Number";
            ReadEepromName[8] = "Serial Number";
            WriteProgressBar.Value = 0;
            // Attached after the tree is built, so adding the Master item raises no selection
            // handling.
            this.NodeTreeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<Object>(SelectSlaveHandler);
        }

        /// <summary>
        /// Stores the slave number held in the selected item's MinWidth and clears the status. If
        /// the alias page is showing, it re-reads the alias for the new slave. Nothing happens
        /// before a successful scan.
        /// </summary>
        private void SelectSlaveHandler(object sender, RoutedEventArgs e)
        {
            if (IsEcatScan)
            {
                TreeViewItem selectitem = (TreeViewItem)NodeTreeView.SelectedItem;
                Selected_Slave = (int)selectitem.MinWidth;
                if (Selected_Slave == 0)
                {
                    SelectInfo.Text = ("");
                }
                else
                {
                    SelectInfo.Text = ("Select Slave " + Selected_Slave.ToString());
                }
                WriteProgressBar.Value = 0;
                WriteStatusBlk.Text = "";

                if (WriteAliasPage.Visibility == Visibility.Visible)
                {
                    ReadAliasFromDrive();
                }

            }
        }

        public void ReadAliasFromDrive()
        {
            if (IsEcatScan)
            {
                try
                {
                    // Cleared first, so a failed read leaves no alias of an earlier slave.
                    ReadAliasText.Text = "";
                    StreamReader sr = SendEcatCommand(EcatCommand.ReadEepromInfo, Selected_Slave);
                    List<String> str = new List<String>();
                    while (sr.Peek() > 0)
                    {
                        str.Add(sr.ReadLine());
                    }
                    ReadAliasText.Text = str[7];

                }
                catch (Exception ex) { }
            }
        }

        public string ReadVendorIDFromDrive()
        {
            try
            {
                if (IsEcatScan)
                {
                    StreamReader sr = SendEcatCommand(EcatCommand.ReadEepromInfo, Selected_Slave);
                    List<String> str = new List<String>();
                    while (sr.Peek() > 0)
                    {
                        str.Add(sr.ReadLine());
                    }
                    return str[11].Substring(4, 4);
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// The address travels in the button's Tag, so the click handler can set SelectedDevice
        /// without a separate lookup.
        /// </summary>
        public void addNwDeviceControl(String Name, String Address)
        {
            newRadioButton = new RadioButton();
            newRadioButton.Width = 500;
            newRadioButton.Height = 30;
            newRadioButton.Content = Name;
            newRadioButton.Tag = Address;
            RadioBtnList.Children.Add(newRadioButton);
            newRadioButton.Click += new RoutedEventHandler(this.newRadioButton_CheckedChanged);
        }

        private void ReleaseNote(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Not ready yet!", "Release Notes");
        }
        /// <summary>
        /// Only one of the four pages is visible at a time, and every switch clears the progress
        /// bar and status text.
        /// </summary>
        private void CallSetupPage(object sender, RoutedEventArgs e)
        {
            ReadPage.Visibility = Visibility.Collapsed;
            WritePage.Visibility = Visibility.Collapsed;
            WriteAliasPage.Visibility = Visibility.Collapsed;

            SetupPage.Visibility = Visibility.Visible;
            WriteProgressBar.Value = 0;
            WriteStatusBlk.Text = "";
        }

        private void CallReadPage(object sender, RoutedEventArgs e)
        {
            SetupPage.Visibility = Visibility.Collapsed;
            WritePage.Visibility = Visibility.Collapsed;
            WriteAliasPage.Visibility = Visibility.Collapsed;

            ReadPage.Visibility = Visibility.Visible;
            WriteProgressBar.Value = 0;
            WriteStatusBlk.Text = "";
        }

        private void CallWritePage(object sender, RoutedEventArgs e)
        {
            SetupPage.Visibility = Visibility.Collapsed;
            ReadPage.Visibility = Visibility.Collapsed;
            WriteAliasPage.Visibility = Visibility.Collapsed;

            WritePage.Visibility = Visibility.Visible;
            WriteProgressBar.Value = 0;
            WriteStatusBlk.Text = "";
        }

        private void CallAliasPage(object sender, RoutedEventArgs e)
        {
            SetupPage.Visibility = Visibility.Collapsed;
            ReadPage.Visibility = Visibility.Collapsed;
            WritePage.Visibility = Visibility.Collapsed;

            WriteAliasPage.Visibility = Visibility.Visible;
            WriteProgressBar.Value = 0;
            WriteStatusBlk.Text = "";
            // The alias page always shows the current slave's stored alias on entry.
            ReadAliasFromDrive();
        }

        private void newRadioButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            SelectedDevice.Name = Convert.ToString(((RadioButton)sender).Content);
            SelectedDevice.Address = Convert.ToString(((RadioButton)sender).Tag);
        }

        /// <summary>
        /// Fills EepromData with name/value pairs read from the drive. When ESI rows exist and at
        /// least nine drive rows came back, rows 6 to 8 (product, revision, serial) are compared as
        /// exact strings. Formatting differences such as letter case or padding therefore count as
        /// differences.
        /// </summary>
        private void ReadEepromInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsEcatScan)
            {
                StreamReader sr = SendEcatCommand(EcatCommand.ReadEepromInfo, Selected_Slave);
                EepromData.Clear();
                while (sr.Peek() > 0)
                {
                    ReadEepromItem = new ReadEepromInfo();
                    ReadEepromItem.Name = sr.ReadLine();
                    ReadEepromItem.Value = sr.ReadLine();
                    EepromData.Add(ReadEepromItem);
                }
                EepromInfoGrid.DataContext = EepromData;

                if (EsiData.Count > 0 && EepromData.Count > 8)
                {
                    string info = "";
                    bool ifdifference = false;
                    if (ReadEepromValue[6] != EepromData[6].Value)
                    {
                        ifdifference = true;
                        info += " - Product Code " + "\n";
                    }

                    if (ReadEepromValue[7] != EepromData[7].Value)
                    {
                        ifdifference = true;
                        info += " - Revision Number " + "\n";
                    }

                    if (ReadEepromValue[8] != EepromData[8].Value)
                    {
                        ifdifference = true;
                        info += " - Serial Number " + "\n";
                    }

                    if (ifdifference)
                    {
                        MessageBox.Show("Detected difference(s) \n" + info, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            else MessageBox.Show("Please select network interface first", "Warning");

        }



        private void WriteEepromInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            // The vendor read runs the helper before the other checks. Without a scan it returns
            // null, so the interface warning is tested before the vendor warning.
            if (ReadVendorIDFromDrive() == "AAAA")
            {
                IsSolvevikFile = true;
            }
            else
            {
                IsSolvevikFile = false;
            }
            // The progress value of 20 is replaced at once, because SendEcatCommand resets it to 0
            // and then sets 50 for a write.
            if (IsEcatScan && dialog.FileName != "" && IsSolvevikFile)
            {
                WriteProgressBar.Value = 20;
                SendEcatCommand(EcatCommand.WriteEepromInfo, Selected_Slave, dialog.FileName);
            }
            else if (dialog.FileName == "") MessageBox.Show("Please select local .bin file first", "Warning");
            else if (!IsEcatScan) MessageBox.Show("Please select network interface first", "Warning");
            else
            {
                MessageBox.Show("Only support Solvevik drive", "Warning");
            }
        }

        /// <summary>
        /// Loads a .bin file and shows its bytes as hex: each byte becomes two digits followed by
        /// two spaces, and the whole text is uppercased. For example, bytes 0x0A and 0xFF show as
        /// "0A  FF  ".
        /// </summary>
        private void BrowseFileBtn_Click(object sender, RoutedEventArgs e)
        {
            IsSolvevikFile = false;
            dialog.Title = "Select .bin file";
            // BaseDirectory ends with a separator, so GetDirectoryName returns the executable
            // folder itself, and "Bin Library" is looked up inside it.
            dialog.InitialDirectory = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "Bin Library");
            dialog.Filter = "(*.bin)|*.bin";
            if (dialog.ShowDialog() == true)
            {
                FilePathTextBlk.Text = dialog.FileName;
                byte[] bytes = File.ReadAllBytes(dialog.FileName);
                StringBuilder msg = new StringBuilder();
                foreach (byte b in bytes)
                {
                    msg.Append(Convert.ToString(b, 16).PadLeft(2, '0') + "  ");
                }
                EepromWriteInfo.Text = msg.ToString().ToUpper();
            }
        }

        /// <summary>
        /// Parses the alias text as hex and sends it. A parse failure, or any other exception,
        /// shows the invalid-value warning. The helper's output is appended with a timestamp. Then
        /// IsUpdateAlias is set, and ReadAliasFromDrive re-reads the alias; that re-read's exit
        /// decides the Success or Fail status.
        /// </summary>
        private void WriteWriteAliasBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsEcatScan)
            {
                try
                {
                    StreamReader sr = SendEcatCommand(EcatCommand.WriteConfigAlias, Selected_Slave, "", (int)Convert.ToUInt32(AliasText.Text, 16));
                    string nowtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    while (sr.Peek() > 0)
                    {
                        WriteAliasInfo.Text += ("(" + nowtime + ") " + sr.ReadToEnd());
                    }
                    IsUpdateAlias = true;
                    ReadAliasFromDrive();
                }
                catch (Exception ex) { MessageBox.Show("Please enter valid value", "Warning"); }
            }
            else MessageBox.Show("Please select network interface first", "Warning");
        }

        /// <summary>
        /// Runs slave detection on slave 1 and appends the raw output to the alias log.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            StreamReader sr = SendEcatCommand(EcatCommand.DetectSlave, 1);
            while (sr.Peek() > 0)
            {
                WriteAliasInfo.Text += (sr.ReadToEnd());
            }

        }

        private void AboutMessage(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("   EtherCAT Configuration Tool for Solvevik \n\n   Version - 1.0.0 \n\n   ©2018 SOLVEVIK Bradebex Corporation. \n\n   All Right Reserved.", "About", MessageBoxButton.OK, MessageBoxImage.Asterisk);

        }
        /// <summary>
        /// Clears the old slave items and IsEcatScan before detecting, so a failed scan leaves
        /// nothing selectable. Each new item stores its slave number in MinWidth; for example,
        /// output "3" gives Slave1 to Slave3 with MinWidth 1 to 3.
        /// </summary>
        private void Scan_Click(object sender, RoutedEventArgs e)
        {
            ParentSlave.Items.Clear();
            IsEcatScan = false;
            StreamReader sr = SendEcatCommand(EcatCommand.DetectSlave, 1);
            String str = "";
            while (sr.Peek() > 0)
            {
                str = sr.ReadToEnd();
            }

            // The whole output is parsed as the slave count. Int32.Parse rules allow surrounding
            // whitespace such as a trailing newline. A count of 0, or no count, adds no items and
            // leaves IsEcatScan false.
            if (str.Length != 0 && Char.IsNumber(str, 0))
            {
                for (int i = 1; i <= Convert.ToInt32(str); i++)
                {
                    Child = new TreeViewItem();
                    Child.Header = "Slave" + i;
                    Child.MinWidth = i;
                    ParentSlave.Items.Add(Child);
                }
                ParentSlave.IsExpanded = true;
                if (Convert.ToInt32(str) > 0) IsEcatScan = true;
            }
            else MessageBox.Show("Not found slaves", "Warning");
        }
        /// <summary>
        /// Setting the DataContext to a string unbinds both grids from the cleared collections.
        /// </summary>
        private void ClrEepromInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            EepromData.Clear();
            EsiData.Clear();
            EepromInfoGrid.DataContext = "";
            EepromInfoGrid2.DataContext = "";
        }

        private void ReadEepromInfo2Btn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ResetSetting(object sender, RoutedEventArgs e)
        {
            // Saving makes the reset persist in the user settings after the application closes.
            EEPROM_Write_Tool_For_M4.Properties.Settings.Default.HintOrNot = false;
            EEPROM_Write_Tool_For_M4.Properties.Settings.Default.Save();
            MessageBox.Show("Reset successfully.", "Reset Setting");
        }

        /// <summary>
        /// Loads an ESI XML file into EsiData. Rows 1 and 2 come from ConfigData, row 5 from Id,
        /// and rows 6 to 8 from the first Type element with two or three attributes; rows 3 and 4
        /// are fixed "0000". Any failure outside the Type parsing shows "Loading XML file fail".
        /// This includes a missing ConfigData or Id element, or having no Type element at all.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {

            Read_dialog.Title = "Select .xml file";
            Read_dialog.InitialDirectory = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "ESI Library");
            Read_dialog.Filter = "(*.xml)|*.xml";

            // If the dialog is cancelled, FileName keeps the previous choice, so an earlier file
            // is loaded again.
            if (Read_dialog.ShowDialog() == true)
            {
                ReadEepromPath.Text = Read_dialog.FileName;
            }
            try
            {
                if (Read_dialog.FileName != "")
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, DTDs and external entities referenced by the file are not
                    // fetched.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(Read_dialog.FileName);
                    XmlNodeList list = xmlDoc.GetElementsByTagName("ConfigData");

                    String str1 = list[0].InnerText;
                    // The first eight ConfigData characters are read as two 16-bit words with
                    // their bytes swapped. For example, "8003CC00" gives row 1 "0380" and row 2
                    // "00CC".
                    ReadEepromValue[1] = (str1.Substring(2, 2) + str1.Substring(0, 2));
                    ReadEepromValue[2] = (str1.Substring(6, 2) + str1.Substring(4, 2));
                    ReadEepromValue[3] = "0000";
                    ReadEepromValue[4] = "0000";


                    list = xmlDoc.GetElementsByTagName("Id");
                    if (list[0].InnerText.Contains("#x"))
                    {
                        // "#x" and "00" have the same length, so the substring always takes the
                        // last four characters. For example, "#x1234" gives "1234", which is then
                        // padded to "00001234".
                        ReadEepromValue[5] = list[0].InnerText.Replace("#x", "00").Substring(list[0].InnerText.Length - 4, 4).PadLeft(8, '0');
                    }
                    else
                    {
                        // A decimal Id is converted to hex; for example, "4660" gives "1234",
                        // padded to "00001234".
                        ReadEepromValue[5] = Convert.ToString(Convert.ToInt32(list[0].InnerText), 16).PadLeft(8, '0');
                    }

                    XmlNodeList nodeList = xmlDoc.SelectNodes("//Type");
                    try
                    {
                        foreach (XmlNode node in nodeList)
                        {
                            if (node.Attributes.Count == 3)
                            {
                                // Remove(0, 2) drops the "#x" prefix; for example, "#x1A" gives
                                // "0000001A".
                                ReadEepromValue[6] = node.Attributes.GetNamedItem("ProductCode").Value.Remove(0, 2).PadLeft(8, '0');
                                ReadEepromValue[7] = node.Attributes.GetNamedItem("RevisionNo").Value.Remove(0, 2).PadLeft(8, '0');
                                try
                                {
                                    // GetNamedItem returns null when SerialNo is absent, and the
                                    // resulting exception gives a zero serial.
                                    ReadEepromValue[8] = node.Attributes.GetNamedItem("SerialNo").Value.Remove(0, 2).PadLeft(8, '0');
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    ReadEepromValue[8] = "00000000";
                                    break;
                                }

                            }
                            if (node.Attributes.Count == 2)
                            {
                                ReadEepromValue[6] = node.Attributes.GetNamedItem("ProductCode").Value.Remove(0, 2).PadLeft(8, '0');
                                ReadEepromValue[7] = node.Attributes.GetNamedItem("RevisionNo").Value.Remove(0, 2).PadLeft(8, '0');
                                ReadEepromValue[8] = "00000000";
                                break;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while reading the attributes zeroes all three rows instead
                        // of failing the whole load.
                        ReadEepromValue[6] = "00000000";
                        ReadEepromValue[7] = "00000000";
                        ReadEepromValue[8] = "00000000";
                    }
                    // Throws when the file has no Type element, which ends the load in the outer
                    // catch.
                    str1 = nodeList[0].InnerText;

                    EsiData.Clear();
                    // Row 0 has no ESI value, so its Value stays null.
                    for (int i = 0; i < ReadEepromName.Length; i++)
                    {
                        ReadEepromItem = new ReadEepromInfo();
                        ReadEepromItem.Name = ReadEepromName[i];
                        ReadEepromItem.Value = ReadEepromValue[i];
                        EsiData.Add(ReadEepromItem);
                    }
                    EepromInfoGrid2.DataContext = EsiData;

                    // The mismatch warning appears only once all nine rows of drive data have also
                    // been read; the same check runs after a drive read when ESI data exists.
                    if (EepromData.Count > 8)
                    {
                        string info = "";
                        bool ifdifference = false;
                        if (ReadEepromValue[6] != EepromData[6].Value)
                        {
                            ifdifference = true;
                            info += " - Product Code " + "\n";
                        }

                        if (ReadEepromValue[7] != EepromData[7].Value)
                        {
                            ifdifference = true;
                            info += " - Revision Number " + "\n";
                        }

                        if (ReadEepromValue[8] != EepromData[8].Value)
                        {
                            ifdifference = true;
                            info += " - Serial Number " + "\n";
                        }

                        if (ifdifference)
                        {
                            MessageBox.Show("Detected difference(s) \n" + info, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Loading XML file fail", "Warning");
            }
        }

        /// <summary>
        /// The menu is rebuilt on every right press and offered only when the selected item's
        /// header starts with "Slave". It uses the tree's selected item, not necessarily the item
        /// clicked. Its single entry opens the read page.
        /// </summary>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseEventArgs e)
        {
            (sender as TreeViewItem).ContextMenu = null;
            TreeViewItem selectedItem = (TreeViewItem)NodeTreeView.SelectedItem;
            if (e.RightButton == MouseButtonState.Pressed && selectedItem != null && selectedItem.Header.ToString().Substring(0, 5) == "Slave")
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Header = selectedItem.Header;
                menuItem.Click += new RoutedEventHandler(this.CallReadPage);
                ContextMenu contextMenu = new ContextMenu();
                contextMenu.Items.Add(menuItem);
                (sender as TreeViewItem).ContextMenu = contextMenu;
            }

        }

        /// <summary>
        /// Does nothing for the Master item, or when no slave has been selected. Otherwise it opens
        /// the read page and performs the same read and ESI comparison as ReadEepromInfoBtn_Click.
        /// </summary>
        private void TreeViewItem_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (Selected_Slave != 0)
            {
                SetupPage.Visibility = Visibility.Collapsed;
                WritePage.Visibility = Visibility.Collapsed;
                WriteAliasPage.Visibility = Visibility.Collapsed;

                ReadPage.Visibility = Visibility.Visible;
                WriteProgressBar.Value = 0;
                WriteStatusBlk.Text = "";

                if (IsEcatScan)
                {
                    StreamReader sr = SendEcatCommand(EcatCommand.ReadEepromInfo, Selected_Slave);
                    EepromData.Clear();
                    while (sr.Peek() > 0)
                    {
                        ReadEepromItem = new ReadEepromInfo();
                        ReadEepromItem.Name = sr.ReadLine();
                        ReadEepromItem.Value = sr.ReadLine();
                        EepromData.Add(ReadEepromItem);
                    }
                    EepromInfoGrid.DataContext = EepromData;

                    if (EsiData.Count > 0 && EepromData.Count > 8)
                    {
                        string info = "";
                        bool ifdifference = false;
                        if (ReadEepromValue[6] != EepromData[6].Value)
                        {
                            ifdifference = true;
                            info += " - Product Code " + "\n";
                        }

                        if (ReadEepromValue[7] != EepromData[7].Value)
                        {
                            ifdifference = true;
                            info += " - Revision Number " + "\n";
                        }

                        if (ReadEepromValue[8] != EepromData[8].Value)
                        {
                            ifdifference = true;
                            info += " - Serial Number " + "\n";
                        }

                        if (ifdifference)
                        {
                            MessageBox.Show("Detected difference(s) \n" + info, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }

                    }
                }
                else MessageBox.Show("Please select network interface first", "Warning");
            }
        }


        /// <summary>
        /// Creates the window on first call, which runs the device listing in the constructor, and
        /// returns that same window on later calls.
        /// </summary>
        public static MainWindow GetInstance()
        {
            if (instance == null)
            {
                instance = new MainWindow();
            }
            return instance;
        }
    }
}
