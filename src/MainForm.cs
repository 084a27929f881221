/*
 * Runs the factory test screen and connects the test engine, key input and two background tasks.
 * Key presses go to a button processor, and each state change is copied into the engine that a
 * Modbus server is built around. The engine can ask the form to show a test image. One timer
 * starts the SPI loopback listener on its own thread. Another timer refreshes the IP address shown
 * on screen. Handlers that can be called from worker threads check InvokeRequired and re-post
 * themselves to the UI thread before they touch controls.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Honeywell.SPMFlex.MainApp.LocalUI.Input;
using Honeywell.SPMFlex.MainApp.Platform;
using Honeywell.SPMFlex.MainApp.Modbus;
using Honeywell.SPMFlex.ManufacturingTestApp.Properties;

namespace Honeywell.SPMFlex.ManufacturingTestApp
{
    public partial class MainForm : Form
    {
        private ButtonKeyProcessor keyProcessor;
        private TestFixtureEngine engine;
        private INetworkManager networkManager;
        private IUniqueID uniqueID;
        private RotationController rotationController;
        
        public MainForm()
        {
            InitializeComponent();
            
            uniqueID = new UniqueID();
            networkManager = new NetworkManager(uniqueID.GetSerialNumberString());
            rotationController = new RotationController();
            engine = new TestFixtureEngine(uniqueID);
            // TestImage checks InvokeRequired, so the engine can raise this event from any thread.
            engine.TestImageDisplay += this.TestImage;
            keyProcessor = new ButtonKeyProcessor(rotationController);
            keyProcessor.ButtonStateChanged += this.HandleButtonStateChanged;


            ModbusServer server = new ModbusServer(engine);
        }

        private void spiTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                SpiLoopbackConnection spiLoopback = new SpiLoopbackConnection();
                spiLoopback.Error += this.SPIError;
                // The timer is disabled only after the connection object has been built. If that
                // constructor throws, the catch reports the error and the still-enabled timer
                // tries again on its next tick.
                this.spiTimer.Enabled = false;
                this.ConnectionStatus.Text = "Connected";
                System.Threading.Thread spiConnThread = new System.Threading.Thread(spiLoopback.Run);
                spiConnThread.Start();
            }
            catch (Exception ex)
            {
                this.SPIError(ex);
            }
        }

        private void ipTimer_Tick(object sender, EventArgs e)
        {
            this.IPAddressField.Text = "IP: " + networkManager.GetCurrentStatus().IPAddress;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            this.IPAddressField.Text = "IP: " + networkManager.GetCurrentStatus().IPAddress;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Marking the key handled stops further processing of it. KeyPreview lets the form see
            // keys before its child controls do.
            e.Handled = true;
            keyProcessor.KeyDown(e.KeyData);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            e.Handled = true;
            keyProcessor.KeyUp(e.KeyData);
        }

        public void HandleButtonStateChanged()
        {
            // The engine reads this value under its own lock when the button status register is
            // polled.
            engine.PressedButton = keyProcessor.DownButton;
        }

        private void SPIError(Exception ex)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new SpiLoopbackConnection.ErrorHandler(this.SPIError), ex);
                return;
            }
            this.ConnectionStatus.Text = ex.Message +"\r\n" +ex.StackTrace;
        }

        private void TestImage()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(this.TestImage));
                return;
            }

            this.testBox.Image = Resources.testImage;
            this.testBox.Visible = true;
            this.testBox.BringToFront();
        }
    }
}
