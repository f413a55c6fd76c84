/*
 * Drives a WPF panel that shows and operates the real robot controller matched to the active
 * station's virtual controller. The constructor resolves that connection. InitControllerEvents
 * loads the signal configuration into _IOs, enables only the indicators and buttons whose system
 * signals validated, and subscribes to execution-state, mode and controller-state changes that
 * recolor the indicators. InitIOScreen reads that same _IOs to build one row per matching digital
 * user signal, so it belongs after InitControllerEvents. Command handlers write system input
 * signals and then poll the controller until the expected state appears or the poll limit runs
 * out.
 */
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.Online;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Controller;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.IO;
using System.Drawing.Imaging;
using DRAVEVIO.Robotics.RobotStudio.Controllers;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online
{
    /// <summary>
    /// Interaction logic for UcRcControl.xaml
    /// </summary>
    public partial class UcRcControl : UserControl
    {
        #region Instance variables

        /// <summary>
        /// Controller-level subscription IDs from InitControllerEvents and InitIOScreen, kept so
        /// DeactivateControl can unsubscribe them all at once.
        /// </summary>
        private List<uint> _ContSubscriptions = new List<uint>();
        private List<uint> _TaskSubscriptions = new List<uint>();
        /// <summary>
        /// Real controller connection found at construction; null when the active station has no
        /// matching real controller, and set to null again by DeactivateControl.
        /// </summary>
        private RobControllerConnection _SelectedRobCtrlCon;
        private const int _ActionTypeMotorsOn = 1;
        private const int _ActionTypeProgramStart = 2;
        private const int _ActionTypeStartFromMain = 3;
        bool _IsRunning = false;
        bool _MotorsOn = false;
        /// <summary>
        /// Built as "name (ip)" in the constructor and used as the caption of every message box;
        /// stays empty when no connection was found.
        /// </summary>
        private string _ApplicationName = "";

        /// <summary>
        /// Reusable digital write values: DigitalHigh carries 1 and DigitalLow carries 0, both set
        /// in the constructor.
        /// </summary>
        private RobIOSignalValue DigitalHigh = new RobIOSignalValue();
        private RobIOSignalValue DigitalLow = new RobIOSignalValue();
        private Brush BrushActive = Brushes.Yellow;
        private Brush BrushNotActive = Brushes.LightGray;
        /// <summary>
        /// Indicator bitmaps created in InitIOScreen and shared by every signal row and by
        /// IOChange.
        /// </summary>
        BitmapImage _IO_On;
        BitmapImage _IO_Off;

        /// <summary>
        /// pulseWriteArg drives single pulses on command inputs, while setWriteArg is used for
        /// steady writes from the signal buttons.
        /// </summary>
        private RobIOSignalWriteArguments pulseWriteArg = new RobIOSignalWriteArguments();
        private RobIOSignalWriteArguments setWriteArg = new RobIOSignalWriteArguments();

        /// <summary>
        /// Signal configuration. It starts empty and is replaced by the station document, or by
        /// defaults, in InitControllerEvents.
        /// </summary>
        private ControllerInterfaceIOs _IOs = new ControllerInterfaceIOs();

        #endregion

        /// <summary>
        /// Constructor for UcRcControl
        /// </summary>
        public UcRcControl()
        {
            InitializeComponent();
            // Looks up the real controller paired with the active station's virtual one;
            // everything else in the control depends on this not being null.
            _SelectedRobCtrlCon = GetRelatedRealController(Station.ActiveStation);
            if (_SelectedRobCtrlCon != null)
                _ApplicationName = _SelectedRobCtrlCon.ControllerInfo.ControllerName + " ("
                                    + _SelectedRobCtrlCon.ControllerInfo.IPAddress + ")";

            // Fills in the shared values once here so the handlers do not rebuild them on every
            // write.
            DigitalHigh.IsDigital = true;
            DigitalHigh.DigitalValue = 1;
            DigitalLow.IsDigital = true;
            DigitalLow.DigitalValue = 0;
            // A pulse with no delay, an active length of 200 and one repetition; the units come
            // from the write-arguments type.
            this.pulseWriteArg.Delay = 0;
            this.pulseWriteArg.ActivePulseLength = 200;
            this.pulseWriteArg.PulseNo = 1;
            this.setWriteArg.Delay = 0;
         }
         public async Task DeactivateControl()
         {
            // Unsubscribing needs the connection, so with no connection the lists are left as they
            // are.
            if (_SelectedRobCtrlCon != null)
            {
                await _SelectedRobCtrlCon.TryUnsubscribe(_TaskSubscriptions);
                // The lists are cleared after unsubscribing so a later InitControllerEvents or
                // InitIOScreen starts from empty lists instead of releasing the same IDs twice.
                _TaskSubscriptions.Clear();

                await _SelectedRobCtrlCon.TryUnsubscribe(_ContSubscriptions);
                _ContSubscriptions.Clear();
            }

            _IO_On = null;
            _IO_Off = null;
            // After this, the command handlers that test the connection stop early with their
            // null-connection message.
            _SelectedRobCtrlCon = null;

         }
        /// <summary>
        /// Initialise Robot controller events for status and control
        /// </summary>
        /// <returns></returns>
        public async Task<bool> InitControllerEvents()
        {
            // Both the connection and an active station are needed, because the configuration is
            // stored as a document in the station.
            if ((_SelectedRobCtrlCon != null) && (Station.ActiveStation != null))
            {
                Station stn = Station.ActiveStation;
                // The document name comes from the connection, so each real controller keeps its
                // own signal configuration.
                string docName = OnLineHelperTools.Get_RC_SubscriptionsDocName(_SelectedRobCtrlCon);
                _IOs = OnLineHelperTools.LoadIOSubscriptionsProjectDocument(stn, docName);
                // With no stored document, the defaults are created and saved right away so the
                // next run loads the same configuration.
                if (_IOs == null)
                {
                    _IOs = new ControllerInterfaceIOs();
                    _IOs.CreateDefault();
                    OnLineHelperTools.SaveIOSubscriptionsProjectDocument(stn, _IOs, docName);
                }

                // Validation against the live controller decides the GetIsValid results used below
                // to enable each indicator and button.
                await _IOs.ValidateSystemIOs(_SelectedRobCtrlCon);

                m_IndicatorAuto.IsEnabled = _IOs.GetSystemOutIOByStatus(SYSSIG_OUT_Status.AutoOn).GetIsValid();
                m_IndicatorMotorsOn.IsEnabled = _IOs.GetSystemOutIOByStatus(SYSSIG_OUT_Status.MotOnState).GetIsValid();
                m_IndicatorExecuting.IsEnabled = _IOs.GetSystemOutIOByStatus(SYSSIG_OUT_Status.CycleOn).GetIsValid();

                // Reads the current execution state before subscribing so the Executing indicator
                // is correct before any change event arrives.
                RobControllerExecutionState ExeState = await _SelectedRobCtrlCon.Rapid.GetControllerExecutionState();
                UpdatgeControllerExecutionState(ExeState);

                // OnExecutionStateChange, OnOperatingModeChange and OnControllerStateChange only
                // recolor indicators. Each returned ID is kept for DeactivateControl.
                _ContSubscriptions.Add(await _SelectedRobCtrlCon.Rapid.SubscribeOnControllerExecutionState(OnExecutionStateChange));
                _ContSubscriptions.Add(await _SelectedRobCtrlCon.Controller.SubscribeOnModeChange(OnOperatingModeChange));
                _ContSubscriptions.Add(await _SelectedRobCtrlCon.Controller.SubscribeOnStateChange(OnControllerStateChange));

                m_StartMain.IsEnabled = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.StartMain_CYCLE).GetIsValid();
                // Continuous mode needs both continuous start signals, because the Start and
                // StartMain handlers each switch to their own continuous variant when it is
                // checked.
                m_ContinuousMode.IsEnabled = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.StartMain_CONT).GetIsValid() &&
                                             _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.Start_CONT).GetIsValid();
                m_Start.IsEnabled = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.Start).GetIsValid();
                m_Stop.IsEnabled = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.Stop).GetIsValid();

                m_MotrosOn.IsEnabled = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.MotorOn).GetIsValid();
                m_MotorsOff.IsEnabled = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.MotorOff).GetIsValid();


                this.m_grRobotControl.IsEnabled = true;
                this.m_grStatus.IsEnabled = true;
            }
            else
            {
                this.m_grRobotControl.IsEnabled = false;
                this.m_grStatus.IsEnabled = false;
            }
            // Returns true whether or not the control could be enabled; callers learn the outcome
            // only from which groups are enabled.
            return true;
        }

        public async Task<bool> InitIOScreen()
        {
            // The indicator images are converted once here and shared by every row.
            this._IO_Off = BitmapToImageSource(OnlineImages.SignalLow);
            this._IO_On = BitmapToImageSource(OnlineImages.SignalHigh);

            if (_IOs != null)
            {
                // One search object is reused, and only its Name changes for each configured
                // signal.
                RobIOSignalSearchProperties prop = new RobIOSignalSearchProperties();
                prop.Method = RobIOSignalSearchMethod.Name;
                foreach (UserIO ioPoint in _IOs.UserIO)
                {
                    prop.Name = ioPoint.Name;
                    RobIOSignalObject[] search_results;
                    search_results = await _SelectedRobCtrlCon.IO.SearchIOSignals(prop);
                    // A signal counts only when the name gives exactly one controller signal of
                    // the configured type. With zero or several matches, or a type mismatch, the
                    // signal gets no row and no subscription.
                    if (search_results.Length == 1)
                    {
                        if (search_results[0].Type == ioPoint.Type)
                        {
                            RobIOSignalValue ioValue = search_results[0].LogicalValue;
                            // Any matching signal is subscribed to, but only digital outputs and
                            // digital inputs get a row below.
                            _ContSubscriptions.Add(await _SelectedRobCtrlCon.IO.SubscribeOnIOSignal(search_results[0].Name, false, IOChange));

                            // Outputs get a clickable button that toggles the signal through
                            // B_Click; inputs get a read-only label.
                            if (ioPoint.Type == RobIOSignalType.DigitalOutput)
                            {
                                this.Add_DO_IoPoint(ioPoint, ioValue);
                            }
                            else if (ioPoint.Type == RobIOSignalType.DigitalInput)
                            {
                                this.Add_DI_IoPoint(ioPoint, ioValue);
                            }
                        }
                    }
                }
                // Rows are resized when the list size changes; the handler is added each time this
                // method runs.
                this.m_IoList.SizeChanged += M_IoList_SizeChanged;
            }
            return true;
        }

        private void M_IoList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Logs every size change before resizing the signal buttons and the list height.
            Logger.AddMessage(new LogMessage("m_IoList_SizeChanged " + e.NewSize.ToString()));
            UpdateControlSize(e.NewSize.Width);
            // Makes the outer list 5 units taller than the stack of rows it holds.
            this.m_IoList.Height = this.m_IoListStack.Height + 5;

        }
        private void UpdateControlSize(double ControlWidth)
        {
            // Walks each row panel and widens only the buttons, which output rows have; input
            // labels keep their width.
            foreach (var childElement in m_IoListStack.Children)
            {
                if (childElement is StackPanel)
                {
                    StackPanel spChild = (StackPanel)childElement;
                    Button bSignal = null;
                    foreach (var sPchild in spChild.Children)
                    {
                        if (sPchild is Button)
                        {
                            bSignal = (Button)sPchild;
                            // Leaves a 50-unit margin for the indicator image. For example, a
                            // width of 400 gives 350-wide buttons, while a width of 140 gives 90,
                            // which is not above 100, so the buttons keep their previous width.
                            double newWidth = ControlWidth - 50;
                            if (newWidth > 100)
                            {
                                bSignal.Width = newWidth;
                            }
                        }
                    }
                }
           }
        }

        /// <summary>
        /// Subscription callback for user signals. It finds a row by the signal name stored in each
        /// indicator image's Tag.
        /// </summary>
        private void IOChange(string Name,
                           RobIOSignalValue SignalValue,
                           RobIOSignalLogicalState LogicalState)
        {
            foreach (var childElement in m_IoListStack.Children)
            {
                if (childElement is StackPanel)
                {
                    StackPanel spChild = (StackPanel)childElement;
                    foreach (var sPchild in spChild.Children)
                    {
                        if (sPchild is Image)
                        {
                            Image iIO_Image = (Image)sPchild;
                            // Only images are compared, so a row's button, which has the same Tag,
                            // is never changed here.
                            if ((string)iIO_Image.Tag == Name)
                            {
                                // Any nonzero digital value shows the on image; 0 shows the off
                                // image.
                                if (SignalValue.DigitalValue != 0)
                                {
                                    iIO_Image.Source = _IO_On;
                                }
                                else
                                {
                                    iIO_Image.Source = _IO_Off; ;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds an output row: an indicator image followed by a button. Both are tagged with the
        /// signal name so IOChange and B_Click can map them back to the controller signal.
        /// </summary>
        private void Add_DO_IoPoint(UserIO IoPoint, RobIOSignalValue ioValue)
        {
            StackPanel spIoItem = new StackPanel();
            spIoItem.Orientation = Orientation.Horizontal;
            spIoItem.VerticalAlignment = VerticalAlignment.Top;
            // Rows start as wide as the list; UpdateControlSize later resizes only the buttons
            // inside them.
            spIoItem.Width = this.m_IoList.Width;
            spIoItem.Margin = new Thickness(0, 5, 0, 0);

            Button bSignal = new Button();
            bSignal.Name = "m_" + IoPoint.Name;
            bSignal.Content = IoPoint.ToString();
            bSignal.Tag = IoPoint.Name;
            bSignal.Margin = new Thickness(5, 0, 0, 0);
            bSignal.HorizontalContentAlignment = HorizontalAlignment.Left;
            bSignal.VerticalContentAlignment = VerticalAlignment.Center;
            // Each button's Click is attached here; ClearButtonEvents detaches it again.
            bSignal.Click += B_Click;

            Image iIO_Image = new Image();
            iIO_Image.Tag = IoPoint.Name;
            iIO_Image.Height = 16;
            iIO_Image.Width = 16;
            // The starting image comes from the value read during InitIOScreen; later changes
            // arrive through IOChange.
            if (ioValue.DigitalValue != 0)
            {
                iIO_Image.Source = _IO_On;
            }
            else
            {
                iIO_Image.Source = _IO_Off;
            }

            spIoItem.Children.Add(iIO_Image);
            spIoItem.Children.Add(bSignal);
            m_IoListStack.Children.Add(spIoItem);
        }

        /// <summary>
        /// Builds an input row, which matches an output row except that a Label replaces the
        /// button, so inputs can be watched but not clicked.
        /// </summary>
        private void Add_DI_IoPoint(UserIO IoPoint, RobIOSignalValue ioValue)
        {
            StackPanel spIoItem = new StackPanel();
            spIoItem.Orientation = Orientation.Horizontal;
            spIoItem.VerticalAlignment = VerticalAlignment.Top;
            spIoItem.Width = this.m_IoList.Width;
            spIoItem.Margin = new Thickness(0, 5, 0, 0);

            Label lSignal = new Label();
            lSignal.Name = "m_" + IoPoint.Name;
            lSignal.Content = IoPoint.ToString();
            lSignal.Tag = IoPoint.Name;
            lSignal.Margin = new Thickness(5, 0, 0, 0);
            lSignal.HorizontalContentAlignment = HorizontalAlignment.Left;
            lSignal.VerticalContentAlignment = VerticalAlignment.Center;

            Image iIO_Image = new Image();
            iIO_Image.Tag = IoPoint.Name;
            iIO_Image.Height = 16;
            iIO_Image.Width = 16;
            if (ioValue.DigitalValue != 0)
            {
                iIO_Image.Source = _IO_On;
            }
            else
            {
                iIO_Image.Source = _IO_Off;
            }

            spIoItem.Children.Add(iIO_Image);
            spIoItem.Children.Add(lSignal);
            m_IoListStack.Children.Add(spIoItem);
        }
        /// <summary>
        /// Detaches B_Click from every signal button in the list, reaching them through the same
        /// row panels the Add methods build.
        /// </summary>
        private void ClearButtonEvents()
        {
            foreach (var childElement in m_IoListStack.Children)
            {
                if (childElement is StackPanel)
                {
                    StackPanel spChild = (StackPanel)childElement;
                    foreach (var sPchild in spChild.Children)
                    {
                        if (sPchild is Button)
                            ((Button)sPchild).Click -= B_Click;
                    }
                }
            }
        }
        /// <summary>
        /// Toggles the output named in the clicked button's Tag: it reads the live value, then
        /// writes the opposite one.
        /// </summary>
        private async void B_Click(object sender, RoutedEventArgs e)
        {
            Button bSender = (Button)e.Source;
            string ioName = (string) bSender.Tag;

            RobIOSignalSearchProperties prop = new RobIOSignalSearchProperties();
            prop.Method = RobIOSignalSearchMethod.Name;
            prop.Name = ioName;
            RobIOSignalObject[] search_results;
            // Searches again at click time instead of trusting the row, so a signal that no longer
            // resolves to exactly one match is ignored silently.
            search_results = await _SelectedRobCtrlCon.IO.SearchIOSignals(prop);
            if (search_results.Length == 1)
            {
                if ((search_results[0].Type == RobIOSignalType.DigitalInput) ||
                    (search_results[0].Type == RobIOSignalType.DigitalOutput))
                {
                    uint nValue = 0;
                    RobIOSignalValue writeValue = search_results[0].LogicalValue;
                    // For example, a current value of 1 is not equal to 0, so DigitalLow is
                    // written; a current value of 0 writes DigitalHigh.
                    if (writeValue.DigitalValue != nValue)
                        writeValue = DigitalLow;
                    else
                        writeValue = DigitalHigh;

                    // A steady write, not a pulse, so the output stays at the new value until it
                    // is clicked again.
                    var result = 
                        await _SelectedRobCtrlCon.IO.TryWriteIOSignal(ioName, 
                                RobIOSignalWriteMode.Body, writeValue, this.setWriteArg);

                    // Only a negative status is reported as a failure; after a successful write
                    // the image updates through IOChange.
                    if (result.Status < 0)
                    {
                        MessageBox.Show("Failed to write to IO point: " + ioName,
                            _ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Copies the drawing bitmap into a WPF image through an in-memory BMP.
        /// </summary>
        private BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Bmp);
                // The stream must be rewound after saving, or the image would read from its end.
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad makes EndInit decode the whole stream right away, so the image still
                // works after the using block disposes the stream.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }

        #region Controll Events

        /// <summary>
        /// Starts the program from main as one cycle, or continuously when the checkbox is checked;
        /// PerformOnAction turns the motors on first if needed.
        /// </summary>
        private async void m_StartMain_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                ControllerActionResult result = new ControllerActionResult();
                if (m_ContinuousMode.IsChecked.Value)
                {
                    result = await PerformOnAction(SYSSIG_IN_Action.StartMain_CONT);
                }
                else
                {
                    result = await PerformOnAction(SYSSIG_IN_Action.StartMain_CYCLE);
                }
                if (result.Success == false)
                {
                    MessageBox.Show(result.ErrorMessage,
                        _ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (NullReferenceException ex)
            {
                // A missing connection raises NullReferenceException in PerformOnAction; only its
                // message is logged, while other exceptions go through the full error log.
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Same flow as StartMain, but it uses the plain Start signal or its continuous variant.
        /// </summary>
        private async void m_Start_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ControllerActionResult result = new ControllerActionResult();
                if (m_ContinuousMode.IsChecked.Value)
                {
                    result = await PerformOnAction(SYSSIG_IN_Action.Start_CONT);
                }
                else
                {
                    result = await PerformOnAction(SYSSIG_IN_Action.Start);
                }
                if (result.Success == false)  {
                    MessageBox.Show(result.ErrorMessage, _ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (NullReferenceException ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Stop current running program
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void m_Stop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Raises NullReferenceException so the shared catch below logs the missing
                // connection.
                if (_SelectedRobCtrlCon == null)
                    throw new NullReferenceException("Real Controller connection is not available");

                var ExeState = await _SelectedRobCtrlCon.Rapid.GetControllerExecutionState();

                // Stopping a program that is not running is treated as done, with no message.
                if (ExeState != RobControllerExecutionState.Running)
                    return;

                var State = await _SelectedRobCtrlCon.Controller.GetOperatingMode();

                // The signal-driven stop only works in Auto mode, so other modes are rejected
                // before anything is written.
                if (State != RobControllerOperatingMode.Auto)  {
                    MessageBox.Show("Not able to stop execution\r\nController NOT in Auto", 
                        _ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                string _errorMessage = "";

                string ioName = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.Stop).Name;

                // Pulses the configured Stop input once. Only a write timeout is treated as a
                // write failure.
                var opResult =
                    await _SelectedRobCtrlCon.IO.TryWriteIOSignal(ioName, RobIOSignalWriteMode.Pulse,
                        DigitalHigh, this.pulseWriteArg);
                if (opResult.Timeout == true)
                {
                    _errorMessage = "Set digital IO error\r\nFailed to set IO point soStop";
                }
                else
                {
                    // Polls for Stopped up to 20 times, 100 ms apart; if it is not seen in time,
                    // an unknown-error message is shown.
                    if (!await this.WaitForExecutionStateChange(RobControllerExecutionState.Stopped, 20))
                    {
                        _errorMessage = "Not able to stop execution\r\nUnknown error";
                    }
                }
                if (_errorMessage.Length > 0) {
                    MessageBox.Show(_errorMessage, _ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return;
            }
            catch (NullReferenceException ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }


        /// <summary>
        /// Runs the motors-on path of PerformOnAction, which also clears a resettable emergency
        /// stop first when a reset signal is configured.
        /// </summary>
        private async void m_MotrosOn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ControllerActionResult result = await PerformOnAction(SYSSIG_IN_Action.MotorOn);
                if (result.Success == false)  {
                    MessageBox.Show(result.ErrorMessage, _ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (NullReferenceException ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        private async void m_MotorsOff_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_SelectedRobCtrlCon == null)
                    throw new NullReferenceException("Real Controller connection is not available");

                // Only acts when the motors are on; any other controller state returns silently.
                var State = await _SelectedRobCtrlCon.Controller.GetControllerState();
                // Are the motors not on? 
                if (State != RobControllerState.MotorsOn)
                    return;

                var Mode = await _SelectedRobCtrlCon.Controller.GetOperatingMode();
                if (Mode != RobControllerOperatingMode.Auto)
                {
                    MessageBox.Show("Not able to Set Motors Off\r\nController NOT in Auto", _ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }


                string _errorMessage = "";

                // Pulses the configured MotorOff input, then polls for MotorsOFF the same way
                // m_Stop_Click polls for Stopped.
                string ioName = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.MotorOff).Name;
                var opResult =
                    await _SelectedRobCtrlCon.IO.TryWriteIOSignal(ioName, RobIOSignalWriteMode.Pulse,
                        DigitalHigh, this.pulseWriteArg);

                if (opResult.Timeout == true)
                {
                    _errorMessage = "Set digital IO error\r\nFailed to set IO point soMotorsOff";
                }
                else
                {
                    if (!await this.WaitForStateChange(RobControllerState.MotorsOFF, 20))
                    {
                        _errorMessage = "Not able to Set Motors Off\r\nUnknown error";
                    }
                }
                if (_errorMessage.Length > 0) {
                    MessageBox.Show(_errorMessage, _ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return;
            }
            catch (NullReferenceException ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        #endregion

        #region Helper methods
        /// <summary>
        /// Finds the real controller connection paired with the virtual controller of the station's
        /// active task. It returns null when there is no station or no virtual connection, or when
        /// no pairing is found.
        /// </summary>
        private RobControllerConnection GetRelatedRealController(Station stn)
        {
            if (stn == null)
                return null;
            var taskContext = stn.ActiveTask.GetTaskContext();
            RobControllerConnection virtualConn = taskContext.RobControllerConnection;
            if (virtualConn == null)
                return null;

            // The identifier is built from the virtual controller's system ID, name and address.
            ControllerID virtualId = new ControllerID(virtualConn.ControllerInfo.SystemId,
                                                          virtualConn.ControllerInfo.Name,
                                                          virtualConn.ControllerInfo.IPAddress, true);

            global::RobotStudio.API.Internal.TransferRelation matchingRelation;
            RobControllerConnection conn = OnlineHelper.GetMatchingRealRobControllerConnection(virtualId, out matchingRelation);

            // A connection is returned only when the pairing relation was also found.
            if ((conn != null) && (matchingRelation != null))
                return conn;

            return null;
        }

        private global::RobotStudio.API.Internal.TransferRelation FindMatchingTransferRelation(ControllerID virtControllerID)
        {
            global::RobotStudio.API.Internal.TransferRelation matchingRelation = null;

            foreach (global::RobotStudio.API.Internal.TransferRelation transferRelation in ControllerManager.Relations)
            {
                if ((virtControllerID.SystemId != transferRelation.FirstEndPoint.Id) ||
                    (virtControllerID.SystemId != transferRelation.SecondEndPoint.Id))
                {
                    if (transferRelation.ExcludedUrls.Count > 0)
                    {
                        matchingRelation = transferRelation;
                        break;
                    }
                }
            }
            return matchingRelation;
        }
        #endregion

        #region observers

        #region Observers

        /// <summary>
        /// Subscription callbacks for the three controller events. Each one lights its indicator
        /// yellow in the matching state and gray otherwise.
        /// </summary>
        private void OnControllerStateChange(RobControllerState state) {
            if (state == RobControllerState.MotorsOn) {
                this.m_IndicatorMotorsOn.Fill = BrushActive;
            } else {
                m_IndicatorMotorsOn.Fill = BrushNotActive;
            }
        }

        private void OnOperatingModeChange(RobControllerOperatingMode state) {
            if (state == RobControllerOperatingMode.Auto) {
                m_IndicatorAuto.Fill = BrushActive;
            } else {
                m_IndicatorAuto.Fill = BrushNotActive;
            }
        }

        private void OnExecutionStateChange(RobControllerConnection conn, RobControllerExecutionState state) {
            this.UpdatgeControllerExecutionState(state);
        }
        /// <summary>
        /// Shared by the subscription callback and by InitControllerEvents, which uses it for the
        /// first reading.
        /// </summary>
        private void UpdatgeControllerExecutionState(RobControllerExecutionState State)
        {
                if (State== RobControllerExecutionState.Running) {
                    m_IndicatorExecuting.Fill = BrushActive;
                } else {
                    m_IndicatorExecuting.Fill = BrushNotActive;
                }
        }

        /// <summary>
        /// Update the user interface according to settings
        /// </summary>
        private void UpdateInterface()
        {
            // Enables buttons as opposites: Stop only while _IsRunning is set, and Motors Off only
            // while _MotorsOn is set.
            if (_IsRunning == true)
            {
                m_StartMain.IsEnabled = false;
                m_Start.IsEnabled = false;
                m_Stop.IsEnabled = true;
            }
            else
            {
                m_StartMain.IsEnabled = true;
                m_Start.IsEnabled = true;
                m_Stop.IsEnabled = false;
            }

            if (_MotorsOn == true)
            {
                m_MotrosOn.IsEnabled = false;
                m_MotorsOff.IsEnabled = true;
            }
            else
            {
                m_MotrosOn.IsEnabled = true;
                m_MotorsOff.IsEnabled = false;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Performs On Controller Action None Stop control
        /// </summary>
        /// <param name="ActionType"></param>
        /// <returns>action result with success flag and error message</returns>
        private async Task<ControllerActionResult> PerformOnAction(SYSSIG_IN_Action ActionType)
        {
            // Shared command sequence for motors on and the four start actions: check state,
            // require Auto, clear a resettable emergency stop, turn the motors on, and for start
            // actions pulse the start signal and wait for Running. Success is set only when the
            // requested end state is confirmed; otherwise ErrorMessage says why.
            if (_SelectedRobCtrlCon == null)
                throw new NullReferenceException("Real Controller connection is not available");
            ControllerActionResult result = new ControllerActionResult();
            bool tryMotorsOn = false;

            // Read once and not refreshed, so every state check below uses this first reading,
            // even after the emergency-stop reset.
            var State = await _SelectedRobCtrlCon.Controller.GetControllerState();
            // An action whose target is already reached returns success at once, without the Auto
            // check and without writing any signal.
            if (ActionType == SYSSIG_IN_Action.MotorOn)
            {
                // Are the motors already on? 
                if (State == RobControllerState.MotorsOn)
                {
                    result.Success = true;
                    return result;
                }    
            }
            else if ((ActionType == SYSSIG_IN_Action.Start)          || 
                     (ActionType == SYSSIG_IN_Action.Start_CONT)     || 
                     (ActionType == SYSSIG_IN_Action.StartMain_CYCLE) || 
                     (ActionType == SYSSIG_IN_Action.StartMain_CONT))
            {
                var ExeState = await _SelectedRobCtrlCon.Rapid.GetControllerExecutionState();

                if (ExeState == RobControllerExecutionState.Running)
                {
                    result.Success = true;
                    return result;
                }
            }

            // Every signal-driven action below needs Auto mode.
            var Mode = await _SelectedRobCtrlCon.Controller.GetOperatingMode();
            if (Mode != RobControllerOperatingMode.Auto)
            {
                result.ErrorMessage = "Action can not be performed\r\nController NOT in Auto";
                return result;
            }
            // Default write arguments for the steady reset writes, kept apart from the pulse
            // settings.
            RobIOSignalWriteArguments defaultWriteArgs = new RobIOSignalWriteArguments();

            // Failure, emergency stop and initializing states set an error and skip the motors-on
            // step; the start step then skips too because ErrorMessage is no longer empty.
            if (State == RobControllerState.Failure)
            {
                result.ErrorMessage = "Not able to Set Motors On\r\nController in System Failure State ";
            }
            else if (State == RobControllerState.EmergencyStop)
            {
                result.ErrorMessage = "Not able to Set Motors On\r\nController in Emergency Stop State";
            }
            else if (State == RobControllerState.Initializing)
            {
                result.ErrorMessage = "Not able to Set Motors On\r\nController in System Init Init";
            }
            else if ((State == RobControllerState.EmergencyStopReset)&&
                      _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.ResetEstop).GetIsValid())
            {
                // The reset path runs only when the controller waits for an emergency-stop reset
                // and the configured reset signal is valid; otherwise the state reaches the final
                // else.
                string ioName = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.ResetEstop).Name;

                // The reset input is held high while the code polls for MotorsOFF, which shows the
                // stop was cleared, and is then written low again below whatever the outcome.
                var opResult=
                    await _SelectedRobCtrlCon.IO.TryWriteIOSignal(ioName, RobIOSignalWriteMode.Body,
                        DigitalHigh, defaultWriteArgs);

                if (opResult.Timeout == true) {
                    result.ErrorMessage = "Set digital IO error\r\nFailed to set IO point soResetEStop";
                }
                else
                {
                    if (await this.WaitForStateChange(RobControllerState.MotorsOFF, 20))
                    {
                        tryMotorsOn = true;
                    }
                    else
                    {
                        result.ErrorMessage = "Not able to Set Motors On\r\nController emergency stop mode\r\nthat could not be cleared";
                    }
                }
                // This write runs even after a timeout or a failed wait, so the reset signal is
                // not left high.
                opResult =
                    await _SelectedRobCtrlCon.IO.TryWriteIOSignal(ioName, RobIOSignalWriteMode.Body,
                        DigitalLow, defaultWriteArgs);

                if (opResult.Timeout == true)
                {
                    result.ErrorMessage = "Set digital IO error\r\nFailed to reset IO point soResetEStop";
                }
            }
            else
            {
                // Any other state, such as MotorsOFF, goes straight to the motors-on step.
                tryMotorsOn = true;
            }

            if (tryMotorsOn)
            {
                // Motors already on needs no pulse. If the motor-on signal is not valid, this step
                // is skipped and no error is set.
                if ((State != RobControllerState.MotorsOn)&&
                    _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.MotorOn).GetIsValid())
                {
                    string ioName = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.MotorOn).Name;
                    var opResult =
                        await _SelectedRobCtrlCon.IO.TryWriteIOSignal(ioName, RobIOSignalWriteMode.Pulse,
                            DigitalHigh, this.pulseWriteArg);

                    if (opResult.Timeout == true)
                    {
                        result.ErrorMessage = "Set digital IO error\r\nFailed to set IO point soMotorsOn";
                    }
                    else
                    {
                        var b = await this.WaitForStateChange(RobControllerState.MotorsOn, 20);
                        // Success is set here only for the MotorOn action. For a start action,
                        // reaching MotorsOn leaves the outcome to the start step.
                        if (b && (ActionType == SYSSIG_IN_Action.MotorOn))
                        {
                            result.Success = true;
                        }
                        else if (!b)
                        {
                            result.ErrorMessage = "Not able to Set Motors On\r\nUnknown problem";
                        }
                    }
                }
            }
            // Example: a Start action in Auto with the motors off and the program stopped pulses
            // the motor-on signal, sees MotorsOn, then pulses Start and returns success once
            // Running is seen.
            if ((ActionType == SYSSIG_IN_Action.Start)          ||
                (ActionType == SYSSIG_IN_Action.Start_CONT)     ||
                (ActionType == SYSSIG_IN_Action.StartMain_CYCLE)||
                (ActionType == SYSSIG_IN_Action.StartMain_CONT))
            {
                if (result.ErrorMessage.Length == 0)
                {
                    // The cycle start-from-main signal is the default, and the other three actions
                    // replace it with their own signal.
                    string ioName = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.StartMain_CYCLE).Name;
                    if (ActionType == SYSSIG_IN_Action.StartMain_CONT)
                        ioName = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.StartMain_CONT).Name;
                    else if (ActionType == SYSSIG_IN_Action.Start)
                        ioName = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.Start).Name;
                    else if (ActionType == SYSSIG_IN_Action.Start_CONT)
                        ioName = _IOs.GetSystemInIOByAction(SYSSIG_IN_Action.Start_CONT).Name;
                    var opResult =
                        await _SelectedRobCtrlCon.IO.TryWriteIOSignal(ioName, RobIOSignalWriteMode.Pulse,
                            DigitalHigh, this.pulseWriteArg);

                    if (opResult.Timeout == true)
                    {
                        result.ErrorMessage = "Set digital IO error\r\nFailed to set IO point soStart or soStartAtMain";
                    }
                    else
                    {
                        // Success for a start action requires the execution state to reach Running
                        // within the poll limit.
                        if (await this.WaitForExecutionStateChange(RobControllerExecutionState.Running, 20))
                        {
                            result.Success = true;
                        }
                        else
                        {
                            result.ErrorMessage = "Not able to start execution\r\nUnknown problem";
                        }
                    }
                }
            }
            // On return, Success is true or ErrorMessage explains the failure, except in the
            // skipped motors-on case above.
            return result;
        }
        /// <summary>
        /// Polls the controller state every 100 ms, at most TimeOut times, and returns whether the
        /// last reading equals DesiredState. With TimeOut 20, the delays alone add up to about two
        /// seconds.
        /// </summary>
        private async Task<bool> WaitForStateChange(RobControllerState DesiredState, int TimeOut)
        {
            int loopCount = 0;
            // Starting from Undefined forces at least one real reading, unless Undefined is the
            // desired state, which returns true at once.
            var nowState = RobControllerState.Undefined;
            // Both operands are plain bools, so the non-short-circuit & gives the same result as
            // &&.
            while (!(nowState == DesiredState) & (loopCount < TimeOut))
            {
                await Task.Delay(100);
                nowState = await _SelectedRobCtrlCon.Controller.GetControllerState();
                loopCount++;
            }
            return (nowState == DesiredState);
        }

        /// <summary>
        /// Same polling loop as WaitForStateChange, but it reads the execution state instead of the
        /// controller state.
        /// </summary>
        private async Task<bool> WaitForExecutionStateChange(RobControllerExecutionState DesiredExecState, int TimeOut)
        {
            int loopCount = 0;
            var nowExecState = RobControllerExecutionState.Undefined;
            while (!(nowExecState == DesiredExecState) & (loopCount < TimeOut))
            {
                await Task.Delay(100);
                nowExecState = await _SelectedRobCtrlCon.Rapid.GetControllerExecutionState();
                loopCount++;
            }
            return (nowExecState == DesiredExecState);
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
