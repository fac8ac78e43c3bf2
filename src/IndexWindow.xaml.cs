/*
 * Drives a serial-port device through the shared SerialPortHelper.Instance. Each action checks
 * that the port is open and that the address text is valid, then builds a request with
 * NModbusHelper. It logs the request with ShowContent, sends it, logs the reply, and hands the
 * reply to ParseData, which shows an error or fills the channel boxes or device-info fields. A
 * device scan splits addresses 1–255 across five thread-pool workers that share the static isStop
 * and finishValue, and a sixth worker hides the progress bar. Timed reading runs on a
 * System.Timers.Timer whose callback reaches UI controls only through the Dispatcher, and any
 * change to the address text switches it off.
 */
namespace UpperComputer {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using UpperComputer.BLL;
    using UpperComputer.Common.Entity;
    using System.Threading;

    public partial class IndexWindow : Window {

        #region 属性字段
        /// <summary>
        /// Data bits, stop bits and parity are fixed and passed to every Open call. Only the port
        /// name and the baud rate come from the UI.
        /// </summary>
        private static int dataBits = 8;
        private static StopBits stopBits = StopBits.One;
        private static Parity parity = Parity.None;
        /// <summary>
        /// Interval for timed reading in milliseconds, taken from txtReadDataRate when the box is
        /// ticked.
        /// </summary>
        private static int readDataRate = 0;
        /// <summary>
        /// A new timer is created each time timed reading is ticked on. The previous timer is
        /// disposed first.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Index order CH1..CH8 matches the order of values in a QueryData reply, so index i shows
        /// value i.
        /// </summary>
        private IList<TextBox> textBoxList = new List<TextBox>();
        /// <summary>
        /// Static and shared by all scan workers. Any worker that finds a device sets it, and every
        /// other worker breaks at its next check.
        /// </summary>
        public static bool isStop = false;
        /// <summary>
        /// Counts the scan workers that have returned. The workers increment it with Interlocked,
        /// and the watcher waits for it to reach 5.
        /// </summary>
        public static int finishValue = 0;
        #endregion

        #region 构造函数
        public IndexWindow() {
            this.InitializeComponent();

            // Runs before LoadTextBoxList. ParseData fills channels only after textBoxList has its
            // eight entries.
            this.LoadPortList();
            this.LoadTextBoxList();
        }
        #endregion

        #region 加载数据
        /// <summary>
        /// 加载文本框列表
        /// </summary>
        private void LoadTextBoxList() {
            textBoxList.Add(this.txtCH1);
            textBoxList.Add(this.txtCH2);
            textBoxList.Add(this.txtCH3);
            textBoxList.Add(this.txtCH4);
            textBoxList.Add(this.txtCH5);
            textBoxList.Add(this.txtCH6);
            textBoxList.Add(this.txtCH7);
            textBoxList.Add(this.txtCH8);
        }

        /// <summary>
        /// 加载端口号列表
        /// </summary>
        private void LoadPortList() {
            //获取端口列表
            IList<KeyValue<string, string>> portList = CoreBll.GetPortNameList();

            //下拉框绑定端口号
            if(portList != null && portList.Any()) {
                // The first port is selected by default. If no ports come back, the combo box
                // keeps the list it already had.
                KeyValue<string, string> selectedItem = portList.First();

                this.cmbPortNameList.ItemsSource = portList;
                this.cmbPortNameList.SelectedItem = selectedItem;
            }
        }
        #endregion

        #region 按钮事件
        /// <summary>
        /// 清空记录
        /// </summary> 
        private void BtnClearLog_Click(object sender, RoutedEventArgs e) {
            rtxtLog.Document.Blocks.Clear();
        }
        /// <summary>
        /// 刷新端口列表
        /// </summary> 
        private void BtnRefreshPortInfo_Click(object sender, RoutedEventArgs e) {
            this.LoadPortList();
        }
        /// <summary>
        /// 打开串口
        /// </summary> 
        private void btnOpenPort_Click(object sender, RoutedEventArgs e) {
            // The button toggles: an open port is closed, and a closed port is opened with the
            // selected settings.
            try {
                //检查串口是否已经打开，如果已经打开则先关闭，否则仍然可以重新打开
                if(SerialPortHelper.Instance.IsOpen) {
                    // Timed reading is stopped before the port closes, so the timer stops sending
                    // on it.
                    this.CloseTimingRead();

                    SerialPortHelper.Instance.Close();
                }
                else {
                    //获取串口号
                    if(this.cmbPortNameList.SelectedItem == null) {
                        MessageBox.Show("请选择端口", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // PKey holds the port name passed to Open.
                    string portName = ((KeyValue<string, string>)this.cmbPortNameList.SelectedItem).PKey;

                    // Here the Tag of the selected item is converted to an int and passed to Open
                    // as the baud rate.
                    int baudRate = Convert.ToInt32(((ComboBoxItem)this.cmbBaudRateList.SelectedItem).Tag);
                    SerialPortHelper.Instance.Open(portName, baudRate, dataBits, stopBits, parity);
                }

                // The controls follow the port's real state after the attempt, not the state that
                // was requested.
                this.SetSerialPortControl(SerialPortHelper.Instance.IsOpen);
            }
            catch(Exception ex) {
                MessageBox.Show(ex.Message, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                // After a failure the controls are synced again, because the port may have been
                // left either open or closed.
                this.SetSerialPortControl(SerialPortHelper.Instance.IsOpen);
            }
        }

        /// <summary>
        /// 设置串口操作状态
        /// </summary>
        private void SetSerialPortControl(bool isOpen) {
            if(isOpen) {
                this.btnOpenPort.Content = "关闭串口";
            }
            else {
                this.btnOpenPort.Content = "打开串口";
            }
            // Port and baud selection are locked while the port is open, so its settings cannot
            // change under an open connection.
            this.cmbPortNameList.IsEnabled = !isOpen;
            this.cmbBaudRateList.IsEnabled = !isOpen;
        }

        /// <summary>
        /// 查找设备
        /// </summary> 
        private void BtnScanDevice_Click(object sender, RoutedEventArgs e) {
            if(!SerialPortHelper.Instance.IsOpen) {
                MessageBox.Show("请先打开串口", "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Both flags are static, so they are reset here before a new scan starts.
            isStop = false;
            finishValue = 0;
            this.pbarScanDevice.Visibility = Visibility.Visible;
            // The five workers cover 1–50, 51–100, 101–150, 151–200 and 201–255. Each worker
            // creates its own NModbusHelper.
            ThreadPool.QueueUserWorkItem((p1) => {
                NModbusHelper nModbusHelper = new NModbusHelper();
                for(int i = 1; i <= 50; i++) {
                    if(isStop) {
                        break;
                    }
                    // A nonzero result counts as a found device. That address is written to
                    // txtAddress on the UI thread, and isStop ends the scan.
                    byte id = nModbusHelper.GetSlaveId((byte)i);
                    if(id > 0) {
                        this.Dispatcher.Invoke(new Action(() => {
                            this.txtAddress.Text = id.ToString();
                        }));
                        isStop = true;
                        break;
                    }
                }

                // The worker counts itself finished whether it found a device, stopped early or
                // used up its range.
                Interlocked.Increment(ref finishValue);
            });

            ThreadPool.QueueUserWorkItem((p2) => {
                NModbusHelper nModbusHelper = new NModbusHelper();
                for(int i = 51; i <= 100; i++) {
                    if(isStop) {
                        break;
                    }
                    byte id = nModbusHelper.GetSlaveId((byte)i);
                    if(id > 0) {
                        this.Dispatcher.Invoke(new Action(() => {
                            this.txtAddress.Text = id.ToString();
                        }));
                        isStop = true;
                        break;
                    }
                }

                Interlocked.Increment(ref finishValue);
            });

            ThreadPool.QueueUserWorkItem((p3) => {
                NModbusHelper nModbusHelper = new NModbusHelper();
                for(int i = 101; i <= 150; i++) {
                    if(isStop) {
                        break;
                    }
                    byte id = nModbusHelper.GetSlaveId((byte)i);
                    if(id > 0) {
                        this.Dispatcher.Invoke(new Action(() => {
                            this.txtAddress.Text = id.ToString();
                        }));
                        isStop = true;
                        break;
                    }
                }

                Interlocked.Increment(ref finishValue);
            });

            ThreadPool.QueueUserWorkItem((p4) => {
                NModbusHelper nModbusHelper = new NModbusHelper();
                for(int i = 151; i <= 200; i++) {
                    if(isStop) {
                        break;
                    }
                    byte id = nModbusHelper.GetSlaveId((byte)i);
                    if(id > 0) {
                        this.Dispatcher.Invoke(new Action(() => {
                            this.txtAddress.Text = id.ToString();
                        }));
                        isStop = true;
                        break;
                    }
                }

                Interlocked.Increment(ref finishValue);
            });

            ThreadPool.QueueUserWorkItem((p5) => {
                NModbusHelper nModbusHelper = new NModbusHelper();
                // The range ends at 255, the largest byte value, so the (byte)i cast never wraps.
                for(int i = 201; i <= 255; i++) {
                    if(isStop) {
                        break;
                    }
                    byte id = nModbusHelper.GetSlaveId((byte)i);
                    if(id > 0) {
                        this.Dispatcher.Invoke(new Action(() => {
                            this.txtAddress.Text = id.ToString();
                        }));
                        isStop = true;
                        break;
                    }
                }

                Interlocked.Increment(ref finishValue);
            });

            ThreadPool.QueueUserWorkItem((p6) => {
                // Polls every 300 ms until all five workers have finished or any worker found a
                // device. After a find, the bar can hide while other workers are still inside a
                // request.
                while(finishValue != 5 && !isStop) {
                    Thread.Sleep(300);
                }

                this.Dispatcher.Invoke(new Action(() => {
                    this.pbarScanDevice.Visibility = Visibility.Hidden;
                }));
            });
        }

        /// <summary>
        /// 设置设备地址
        /// </summary> 
        private void btnSetAddress_Click(object sender, RoutedEventArgs e) {
            //校验
            if(this.chkTimingRead.IsChecked.HasValue && this.chkTimingRead.IsChecked.Value) {
                // Changing the address is refused while timed reading is ticked, so timer requests
                // do not mix with this one.
                MessageBox.Show("请先取消勾选定时读数据，再执行该操作", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if(!SerialPortHelper.Instance.IsOpen) {
                MessageBox.Show("请先打开串口", "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            string msg = "";
            // Each check writes its reason into msg when it rejects the text.
            if(!Util.CheckSlaveId(this.txtAddress.Text, ref msg)) {
                MessageBox.Show(msg, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if(!Util.CheckNewSlaveId(this.txtNewAddress.Text, ref msg)) {
                MessageBox.Show(msg, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            NModbusHelper nmhelper = new NModbusHelper();
            // byte.Parse relies on the two checks above having accepted both texts.
            IList<byte> sendData = nmhelper.GetSetAddressSendData(byte.Parse(this.txtAddress.Text), byte.Parse(this.txtNewAddress.Text));
            //发送数据
            ShowContent(sendData, OperateType.Sent);
            //接收数据
            IList<byte> receiveData = nmhelper.SetAddress(sendData);
            // This reply is parsed twice: here for the log and error label, and below to decide
            // whether to switch addresses.
            ShowContent(receiveData, OperateType.Receive);
            //解析数据
            this.ParseData(receiveData, ModbusOperateType.SetID);
            // The address box is switched to the new address only on a clean reply, so later reads
            // go to it. This change also fires Address_Changed, which stops timed reading.
            ModbusReceiveDataEntity setIdResult = nmhelper.ParseData(receiveData, ModbusOperateType.SetID);
            if(setIdResult != null && string.IsNullOrWhiteSpace(setIdResult.Msg)) {
                this.txtAddress.Text = this.txtNewAddress.Text;
            }

            // This message appears even on a failed reply. Errors show in lblErrorInfo through
            // ParseData.
            MessageBox.Show("设置设备地址操作完成", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// 设置波特率
        /// </summary>
        private void BtnSetBaudRate_Click(object sender, RoutedEventArgs e) {
            //校验
            if(this.chkTimingRead.IsChecked.HasValue && this.chkTimingRead.IsChecked.Value) {
                // Timed reading must be off here too, matching the rule for setting the address.
                MessageBox.Show("请先取消勾选定时读数据，再执行该操作", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if(!SerialPortHelper.Instance.IsOpen) {
                MessageBox.Show("请先打开串口", "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            string msg = "";
            if(!Util.CheckSlaveId(this.txtAddress.Text, ref msg)) {
                MessageBox.Show(msg, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The Tag is the baud code of ProtocolHelper.DictionaryBaudRate, not the baud rate. For
            // example, selecting 9600 sends code 4.
            byte newBaudRate = Convert.ToByte(((ComboBoxItem)this.cmbSetBaudRateList.SelectedItem).Tag);
            NModbusHelper nmhelper = new NModbusHelper();
            // The request is built for the device at the current address and carries the baud
            // code, not a baud rate.
            IList<byte> sendData = nmhelper.GetSetBaudRateSendData(byte.Parse(this.txtAddress.Text), newBaudRate);
            //发送数据
            ShowContent(sendData, OperateType.Sent);
            //接收数据
            IList<byte> receiveData = SerialPortHelper.Instance.SendAndReceiveData(sendData);
            ShowContent(receiveData, OperateType.Receive);
            //解析数据
            this.ParseData(receiveData, ModbusOperateType.SetBaudRate);

            // As with setting the address, this message appears whether or not the reply carried
            // an error.
            MessageBox.Show("设置波特率操作完成", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        private void BtnReadData_Click(object sender, RoutedEventArgs e) {
            //检查串口是否打开
            if(!SerialPortHelper.Instance.IsOpen) {
                MessageBox.Show("请先打开串口", "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            //校验设备地址
            string msg = "";
            if(!Util.CheckSlaveId(this.txtAddress.Text, ref msg)) {
                MessageBox.Show(msg, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // byte.Parse relies on CheckSlaveId having accepted this text.
            byte address = byte.Parse(this.txtAddress.Text);

            NModbusHelper nmhelper = new NModbusHelper();
            // A single read with the same request and parsing path as the timer callback.
            IList<byte> sendData = nmhelper.GetQueryDataSendData(address);
            //发送数据
            ShowContent(sendData, OperateType.Sent);
            //接收数据
            IList<byte> receiveData = SerialPortHelper.Instance.SendAndReceiveData(sendData);
            ShowContent(receiveData, OperateType.Receive);
            //解析数据
            this.ParseData(receiveData, ModbusOperateType.QueryData);
        }

        /// <summary>
        /// 定时读数据
        /// </summary>
        private void chkTimingRead_Click(object sender, RoutedEventArgs e) {
            // Only the ticked branch checks the port, the address and the rate. Unticking only
            // tears the timer down.
            if(this.chkTimingRead.IsChecked.HasValue && this.chkTimingRead.IsChecked.Value) {
                //检查串口是否打开
                if(!SerialPortHelper.Instance.IsOpen) {
                    MessageBox.Show("请先打开串口", "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Each refusal here unticks the box again, the same as the refusal below.
                    this.chkTimingRead.IsChecked = false;
                    return;
                }
                //校验设备地址
                string msg = "";
                if(!Util.CheckSlaveId(this.txtAddress.Text, ref msg)) {
                    MessageBox.Show(msg, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.chkTimingRead.IsChecked = false;
                    return;
                }
                if(!Util.CheckTimingRate(this.txtReadDataRate.Text, ref msg)) {
                    MessageBox.Show(msg, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Every refusal unticks the box, so it never stays ticked with no timer running.
                    this.chkTimingRead.IsChecked = false;
                    return;
                }
                // The value goes straight into Timer.Interval in milliseconds. For example, "500"
                // polls every 500 ms.
                readDataRate = int.Parse(this.txtReadDataRate.Text);
                this.txtReadDataRate.IsReadOnly = true;
                // The old timer is disposed first, so two timers never poll at the same time.
                if(timer != null) {
                    timer.Dispose();
                }
                timer = new System.Timers.Timer();
                timer.Enabled = true;
                timer.Interval = readDataRate;
                timer.Start();
                // Elapsed runs on a thread-pool thread, so TimingQueryData must use the Dispatcher
                // for every control.
                timer.Elapsed += new ElapsedEventHandler(TimingQueryData);
            }
            else {
                // The rate box becomes editable again, and the current timer is stopped and
                // disposed.
                this.txtReadDataRate.IsReadOnly = false;
                if(timer != null) {
                    timer.Enabled = false;
                    timer.Stop();
                    timer.Close();
                    timer.Dispose();
                }
            }
        }
        /// <summary>
        /// 定时查询数据
        /// </summary> 
        public void TimingQueryData(object sender, System.Timers.ElapsedEventArgs e) {
            // The value 1 is replaced below. Dispatcher.Invoke blocks until the UI thread has read
            // the address box.
            byte address = 1;
            this.Dispatcher.Invoke(new Action(() => {
                address = byte.Parse(this.txtAddress.Text);
            }));
            NModbusHelper nmhelper = new NModbusHelper();
            IList<byte> sendData = nmhelper.GetQueryDataSendData(address);
            //发送数据
            this.Dispatcher.Invoke(new Action(() => {
                ShowContent(sendData, OperateType.Sent);
            }));
            //接收数据
            IList<byte> receiveData = SerialPortHelper.Instance.SendAndReceiveData(sendData);
            // Logging and parsing happen together on the UI thread, because both touch controls.
            this.Dispatcher.Invoke(new Action(() => {
                ShowContent(receiveData, OperateType.Receive);
                //解析数据
                this.ParseData(receiveData, ModbusOperateType.QueryData);
            }));
        }
        /// <summary>
        /// 关闭定时读数据
        /// </summary>
        private void CloseTimingRead() {
            // Setting IsChecked in code does not raise Click, so the timer is torn down here
            // directly rather than through chkTimingRead_Click.
            if(this.chkTimingRead.IsChecked.HasValue && this.chkTimingRead.IsChecked.Value) {
                this.chkTimingRead.IsChecked = false;
                this.txtReadDataRate.IsReadOnly = false;
                if(timer != null) {
                    timer.Enabled = false;
                    timer.Stop();
                    timer.Close();
                    timer.Dispose();
                }
            }
        }
        /// <summary>
        /// 显示数据
        /// </summary>
        private void ShowContent(IList<byte> data, OperateType operType) {
            // A null or empty reply, for example when no reply arrives, logs nothing.
            if(data == null || !data.Any()) {
                return;
            }
            string content = string.Empty;
            // Prefix choices: time plus Tx/Rx gives "[12:30:05 Tx] ", time alone gives "[12:30:05]
            // ", Tx/Rx alone gives "[Rx] ", and with neither there is no prefix.
            if(this.chkShowTime.IsChecked.HasValue && this.chkShowTime.IsChecked.Value) {
                if(this.chkShowTxRx.IsChecked.HasValue && this.chkShowTxRx.IsChecked.Value) {
                    content = $"[{DateTime.Now.ToString("HH:mm:ss")} {(operType == OperateType.Sent ? "Tx" : "Rx")}] ";
                }
                else {
                    content = $"[{DateTime.Now.ToString("HH:mm:ss")}] ";
                }
            }
            else {
                if(this.chkShowTxRx.IsChecked.HasValue && this.chkShowTxRx.IsChecked.Value) {
                    content = $"[{(operType == OperateType.Sent ? "Tx" : "Rx")}] ";
                }
            }
            content += Util.ByteListToHexStr(data);
            // Without auto newline, each frame ends with a space, so successive frames run
            // together on one line.
            if(this.chkAutoNewLine.IsChecked.HasValue && this.chkAutoNewLine.IsChecked.Value) {
                content += "\r";
            }
            else {
                content += @" ";
            }

            this.rtxtLog.AppendText(content);
            this.rtxtLog.ScrollToEnd();
        }

        /// <summary>
        /// 显示错误信息
        /// </summary>
        private void ParseData(IList<byte> data, ModbusOperateType type) {
            // An empty reply leaves the error label and the channel boxes unchanged.
            if(data == null || !data.Any()) {
                return;
            }
            NModbusHelper nmhelper = new NModbusHelper();
            ModbusReceiveDataEntity receive = nmhelper.ParseData(data, type);
            // Any message from the parser shows in the error label and skips all field updates. A
            // clean reply clears the label.
            if(!string.IsNullOrWhiteSpace(receive.Msg)) {
                this.lblErrorInfo.Content = $"错误信息：{receive.Msg}";
                return;
            }
            else {
                this.lblErrorInfo.Content = "";
            }

            switch(type) {
                case ModbusOperateType.QueryData:
                    string unit = " mV";
                    // Module types 3 and 6 are labelled in uA, and all other module types in mV.
                    byte moduleType = Convert.ToByte(((ComboBoxItem)this.cmbModuleType.SelectedItem).Tag);
                    if(moduleType == 3 || moduleType == 6) {
                        unit = " uA";
                    }
                    // A short reply fills the remaining boxes with zero. For example, 4 values
                    // leave CH5–CH8 at "0 mV". Values beyond the eighth are not shown.
                    int dataNum = receive.Data.Count;
                    for(int i = 0; i < textBoxList.Count; i++) {
                        if(i < dataNum) {
                            textBoxList[i].Text = receive.Data[i].ToString() + unit;
                        }
                        else {
                            textBoxList[i].Text ="0" + unit;
                        }
                    }
                    break;
                case ModbusOperateType.QueryDeviceInfo:
                    // The address must be 1–255 and the baud code 1–12 before the code is used as
                    // a key into DictionaryBaudRate.
                    if(receive.Address < 1 || receive.Address > 255 || receive.BaudRate < 1 || receive.BaudRate > 12) {
                        MessageBox.Show($"查询出的设置地址({receive.Address})或波特率值({receive.BaudRate})是错误的值", "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    this.txtShowAddress.Text = receive.Address.ToString();
                    // The baud code from the reply is turned into the display text through
                    // DictionaryBaudRate.
                    this.txtShowBaudRate.Text = ProtocolHelper.DictionaryBaudRate[receive.BaudRate];
                    break;
            }
        }
        #endregion

        #region  改变事件
        /// <summary>
        /// 查询设备信息
        /// </summary>
        private void BtnDeviceInfo_Click(object sender, RoutedEventArgs e) {
            if(!SerialPortHelper.Instance.IsOpen) {
                MessageBox.Show("请先打开串口", "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            string msg = "";
            if(!Util.CheckSlaveId(this.txtAddress.Text, ref msg)) {
                MessageBox.Show(msg, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            NModbusHelper nmhelper = new NModbusHelper();
            // The request is built for the current address, and the reply fills the address and
            // baud display fields.
            IList<byte> sendData = nmhelper.GetDeviceInfoSendData(byte.Parse(this.txtAddress.Text));
            //发送数据
            ShowContent(sendData, OperateType.Sent);
            //接收数据
            IList<byte> receiveData = SerialPortHelper.Instance.SendAndReceiveData(sendData);
            ShowContent(receiveData, OperateType.Receive);
            //解析数据
            this.ParseData(receiveData, ModbusOperateType.QueryDeviceInfo);
        }

        private void Address_Changed(object sender, TextChangedEventArgs e) {
            // chkTimingRead is null when TextChanged fires while the window's XAML is still
            // loading.
            if(this.chkTimingRead == null) {
                return;
            }
            this.chkTimingRead.IsChecked = false;
            this.txtReadDataRate.IsReadOnly = false;
            // With the box now unticked, the click handler takes its stop branch and disposes the
            // running timer.
            this.chkTimingRead_Click(sender, e);
        }
        #endregion
    }
}
