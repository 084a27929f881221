/*
 * Acts as the Modbus engine for factory testing and maps zero-based holding register addresses to
 * device values and actions. Reads return two-byte values built from the device identity, package
 * versions, the clock, button and USB state, and a cached CRC32 of the main application. Writes to
 * the MAC and serial registers only stage bytes, which take effect when a later Command write
 * selects the matching update. The clock is set once both time registers have been written. The UI
 * thread updates the pressed button under a lock that register reads share.
 */
using System;
using System.Text;
using System.IO;
using System.Net.Sockets;

using Honeywell.SPMFlex.MainApp.LocalUI.Input;
using Honeywell.SPMFlex.MainApp.Logging;
using Honeywell.SPMFlex.MainApp.Modbus;
using Honeywell.SPMFlex.MainApp.Platform;
using Honeywell.SPMFlex.MainApp.Security;

using Honeywell.SPMFlex.MainApp.LocalSettings;
using Honeywell.SPMFlex.MainApp.Utilities;
    
using Ionic.Crc;

namespace Honeywell.SPMFlex.ManufacturingTestApp
{
    public class TestFixtureEngine : IModbusEngine
    {
        /*
         * Registers
         */
        // Add 40001 to get actual value that's sent between devices.
        private const int HoldingRegisterOffset     = 40001;

        /// <summary>
        /// These are full register numbers, while incoming addresses are zero-based. Example:
        /// address 201 plus the offset gives 40202, the button status register.
        /// </summary>
        private const int AuthenticationState       = 40201;
        private const int ButtonStatus              = 40202;
        private const int ChallengeNum1             = 40203;
        private const int ChallengeNum2             = 40204;
        private const int ChallengeResponse1        = 40205;
        private const int ChallengeResponse2        = 40206;
        private const int Command                   = 40207;
        private const int PKGRev                    = 40208;
        private const int PKGBuild                  = 40209;
        private const int UIRev                     = 40210;
        private const int UIBuild                   = 40211;
        private const int FutureExpansion           = 40212;
        private const int UICRC32_1                 = 40213;
        private const int UICRC32_2                 = 40214;
        private const int TimeDate1                 = 40215;
        private const int TimeDate2                 = 40216;
        private const int MacAddr1                  = 40217;
        private const int MacAddr2                  = 40218;
        private const int MacAddr3                  = 40219;
        private const int SerialNum1                = 40220;
        private const int SerialNum2                = 40221;
        private const int SerialNum3                = 40222;
        private const int SerialNum4                = 40223;
        private const int SerialNum5                = 40224;
        private const int SerialNum6                = 40225;
        private const int SerialNum7                = 40226;
        private const int SerialNum8                = 40227;
        private const int SerialNum9                = 40228;

        /*
         * Commands
         */
        private const ushort BacklightOff           = 0x0201;
        private const ushort BacklightDim           = 0x0202;
        private const ushort BacklightIn            = 0x0203;
        private const ushort BacklightOut           = 0x0204;
        private const ushort MacUpdate              = 0x0301;
        private const ushort SNUpdate               = 0x0401;
        private const ushort ClearEvents            = 0x0402;
        private const ushort TestLCD                = 0x0403;
        private const ushort ResetCFG               = 0x0404;
        private const ushort Reboot                 = 0x0505;
        private const ushort PowerOff               = 0x0506;

        /// <summary>
        /// Raised for the LCD test command. The constructor seeds it with an empty method so it can
        /// be invoked when nobody has subscribed.
        /// </summary>
        public event Action TestImageDisplay;
        
        private BacklightController backlightController = new BacklightController();
        private PowerControl         powerControl = new PowerControl();
        
        private DatabaseLogging eventHistory = DatabaseLogging.GetDefaultLogging();

        /// <summary>
        /// Reference point for the time registers, which carry whole seconds elapsed since this
        /// value.
        /// </summary>
        private static DateTime baseTime = new DateTime(2000, 1, 1);

        private IUniqueID uniqueID;

        /// <summary>
        /// Guards pressedButton, which the UI thread writes through PressedButton and
        /// GetButtonRegister reads.
        /// </summary>
        private object pressedButtonLock = new object();
        private HardwareButton pressedButton;

        private static string mainAppPath = @"\windows\MainApp.exe";

        // For the CRC32 value of the operational firmware.
        private bool crcIsSet = false;
        /// <summary>
        /// Filled on the first CRC register read and reused after that; crcIsSet tells whether it
        /// holds a value yet.
        /// </summary>
        private int mainAppCRC;

        private static void EmptyFunction()
        {}

        public TestFixtureEngine(IUniqueID uniqueID)
        {
            // No handler can be attached before the constructor runs, so this always installs the
            // empty method. Later subscribers are combined with it.
            if (TestImageDisplay == null)
            {
                TestImageDisplay = EmptyFunction;
            }

            this.uniqueID = uniqueID;

            // The staging buffers start from the current MAC and serial number. They are sized to
            // 6 and 18 bytes to match three and nine registers of two bytes each.
            macAddrToWrite = uniqueID.GetMacAddress();
            ArrayHelper.Resize<byte>(ref macAddrToWrite, 6);

            serialNumberToWrite = uniqueID.GetSerialNumber();
            ArrayHelper.Resize<byte>(ref serialNumberToWrite, 18);
        }

        public byte[] GetHoldingRegisterValue(int address)
        {
            // Example: address 219 becomes 40220, the first serial number register, which reads
            // the serial number from offset 0.
            int actualAddress = address + HoldingRegisterOffset;

            switch (actualAddress)
            {
                case AuthenticationState:
                    return BigEndianBitConverter.GetBytes((ushort)AuthenticationHandler.LoggedinState.FactoryTest);

                case ButtonStatus:
                    return ValueExtractor.GetBytes(GetButtonRegister());

                case ChallengeNum1:
                case ChallengeNum2:
                case ChallengeResponse1:
                case ChallengeResponse2:
                    // The challenge, Command and expansion registers read back as zero. Command
                    // acts only on writes.
                    return ValueExtractor.GetBytes((Int16)0);

                case Command:
                    return ValueExtractor.GetBytes((Int16)0);

                case PKGRev:
                    return new byte[] { PackageVersion.Package.MajorVersion, PackageVersion.Package.MinorVersion };

                case PKGBuild:
                    return ValueExtractor.GetBytes(PackageVersion.Package.BuildNumber);

                case UIRev:
                    return new byte[] { PackageVersion.UserInterface.MajorVersion, PackageVersion.UserInterface.MinorVersion };

                case UIBuild:
                    return ValueExtractor.GetBytes(PackageVersion.UserInterface.BuildNumber);

                case FutureExpansion:
                    return ValueExtractor.GetBytes((Int16)0);

                case UICRC32_1:
                    // The 32-bit CRC is split across two registers. After the first read, both
                    // registers use the cached value from GetMainAppCRC.
                    return ValueExtractor.GetFirstTwoBytes(GetMainAppCRC());

                case UICRC32_2:
                    return ValueExtractor.GetSecondTwoBytes(GetMainAppCRC());

                case TimeDate1:
                    // Each time register read calls GetTime on its own and takes a fresh clock
                    // reading.
                    return ValueExtractor.GetFirstTwoBytes(GetTime());
                
                case TimeDate2:
                    return ValueExtractor.GetSecondTwoBytes(GetTime());

                case MacAddr1:
                    // MAC and serial reads come from uniqueID, not from the staged buffers that
                    // writes fill.
                    return ValueExtractor.GetBytes(uniqueID.GetMacAddress(), 0);

                case MacAddr2:
                    return ValueExtractor.GetBytes(uniqueID.GetMacAddress(), 2);

                case MacAddr3:
                    return ValueExtractor.GetBytes(uniqueID.GetMacAddress(), 4);
                
                case SerialNum1:
                    return ValueExtractor.GetBytes(uniqueID.GetSerialNumber(), 0);

                case SerialNum2:
                    return ValueExtractor.GetBytes(uniqueID.GetSerialNumber(), 2);

                case SerialNum3:
                    return ValueExtractor.GetBytes(uniqueID.GetSerialNumber(), 4);

                case SerialNum4:
                    return ValueExtractor.GetBytes(uniqueID.GetSerialNumber(), 6);

                case SerialNum5:
                    return ValueExtractor.GetBytes(uniqueID.GetSerialNumber(), 8);

                case SerialNum6:
                    return ValueExtractor.GetBytes(uniqueID.GetSerialNumber(), 10);

                case SerialNum7:
                    return ValueExtractor.GetBytes(uniqueID.GetSerialNumber(), 12);

                case SerialNum8:
                    return ValueExtractor.GetBytes(uniqueID.GetSerialNumber(), 14);

                case SerialNum9:
                    return ValueExtractor.GetBytes(uniqueID.GetSerialNumber(), 16);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the same address mapping as reads. Only the Command, time, MAC and serial registers
        /// accept writes; every other address returns false. Each accepted write uses value[0] and
        /// value[1].
        /// </summary>
        public bool SetHoldingRegisterValue(int address, byte[] value)
        {
            switch (HoldingRegisterOffset + address)
            {
                case Command:
                    return IssueCommand(value);

                case TimeDate1:
                    timeToWrite[0] = value[0];
                    timeToWrite[1] = value[1];
                    // These flags record which time bytes have arrived, so the clock changes only
                    // when both halves are present. The halves can arrive in either order.
                    timeToWriteSent[0] = true;
                    timeToWriteSent[1] = true;

                    SetNewTime();
                    return true;

                case TimeDate2:
                    timeToWrite[2] = value[0];
                    timeToWrite[3] = value[1];
                    timeToWriteSent[2] = true;
                    timeToWriteSent[3] = true;

                    SetNewTime();
                    return true;
                
                case MacAddr1:
                    macAddrToWrite[0] = value[0];
                    macAddrToWrite[1] = value[1];
                    // Staged only. A later Command write of MacUpdate passes the whole buffer to
                    // uniqueID.
                    return true;

                case MacAddr2:
                    macAddrToWrite[2] = value[0];
                    macAddrToWrite[3] = value[1];
                    return true;

                case MacAddr3:
                    macAddrToWrite[4] = value[0];
                    macAddrToWrite[5] = value[1];
                    return true;

                case SerialNum1:
                    serialNumberToWrite[0] = value[0];
                    serialNumberToWrite[1] = value[1];
                    // Staged until a Command write of SNUpdate passes all 18 bytes to uniqueID.
                    return true;

                case SerialNum2:
                    serialNumberToWrite[2] = value[0];
                    serialNumberToWrite[3] = value[1];
                    return true;

                case SerialNum3:
                    serialNumberToWrite[4] = value[0];
                    serialNumberToWrite[5] = value[1];
                    return true;

                case SerialNum4:
                    serialNumberToWrite[6] = value[0];
                    serialNumberToWrite[7] = value[1];
                    return true;

                case SerialNum5:
                    serialNumberToWrite[8] = value[0];
                    serialNumberToWrite[9] = value[1];
                    return true;

                case SerialNum6:
                    serialNumberToWrite[10] = value[0];
                    serialNumberToWrite[11] = value[1];
                    return true;

                case SerialNum7:
                    serialNumberToWrite[12] = value[0];
                    serialNumberToWrite[13] = value[1];
                    return true;

                case SerialNum8:
                    serialNumberToWrite[14] = value[0];
                    serialNumberToWrite[15] = value[1];
                    return true;

                case SerialNum9:
                    serialNumberToWrite[16] = value[0];
                    serialNumberToWrite[17] = value[1];
                    return true;
                
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// MainForm writes this when the key processor reports a change. The lock keeps each read
        /// and write consistent with the check in GetButtonRegister.
        /// </summary>
        public HardwareButton PressedButton
        {
            get
            {
                lock (pressedButtonLock)
                {
                    return pressedButton;
                }
            }
            set
            {
                lock (pressedButtonLock)
                {
                    pressedButton = value;
                }
            }

        }

        private bool IssueCommand(byte[] value)
        {
            // The command code is the first two bytes, read big-endian: bytes 0x04 0x01 give
            // 0x0401, which is SNUpdate. Unrecognized codes fall through and return false.
            switch (BigEndianBitConverter.ToUInt16(value, 0))
            {
                case BacklightOff:
                    backlightController.SetBacklightLevel(0);
                    return true;

                case BacklightDim:
                    backlightController.SetBacklightLevel(40);
                    return true;

                case BacklightIn:
                    backlightController.SetBacklightLevel(60);
                    return true;

                case BacklightOut:
                    backlightController.SetBacklightLevel(90);
                    return true;

                case MacUpdate:
                    // Commits the staged MAC and then soft-resets the device. The serial update
                    // below does not reset.
                    uniqueID.SetMacAddress(macAddrToWrite);
                    powerControl.SoftReset();
                    return true;

                case SNUpdate:
                    uniqueID.SetSerialNumber(serialNumberToWrite);
                    return true;

                case ClearEvents:
                    eventHistory.DeleteAllRecords();
                    return true;

                case TestLCD:
                    TestImageDisplay();
                    return true;

                case ResetCFG:
                    // Returns false when deleting the configuration hits an IOException, so the
                    // write reports failure.
                    return ResetConfiguration();

                case Reboot:
                    powerControl.SoftReset();
                    return true;

                case PowerOff:
                    powerControl.SoftOff();
                    return true;
            }

            return false;
        }
        
        private void SetNewTime()
        {
            // Runs after each time register write but acts only once all four bytes are flagged.
            // Example: bytes 0x00 0x00 0x0E 0x10 read big-endian as 3600, so the clock is set to
            // one hour after baseTime.
            if (timeToWriteSent[0] && timeToWriteSent[1] &&
                timeToWriteSent[2] && timeToWriteSent[3])
            {
                uint timeToWriteInSeconds = BigEndianBitConverter.ToUInt32(timeToWrite, 0);
                
                DateTime time = baseTime.AddSeconds(timeToWriteInSeconds);
                WindowsDateTime.Set(time);

                // Clearing the flags means the next time change needs both registers written
                // again.
                for (int i = 0; i < timeToWriteSent.Length; i++)
                {
                    timeToWriteSent[i] = false;
                }
            }
        }

        private uint GetTime()
        {
            // Convert.ToUInt32 rounds the fractional seconds to the nearest whole number. It
            // throws OverflowException if the value is negative or above UInt32.MaxValue.
            return Convert.ToUInt32(DateTime.Now.Subtract(baseTime).TotalSeconds);
        }

        private byte[] macAddrToWrite;
        private byte[] serialNumberToWrite;

        /// <summary>
        /// Four staged time bytes in big-endian order, with one flag per byte. Each register write
        /// fills and flags two of them.
        /// </summary>
        private byte[] timeToWrite = new byte[4];
        private bool[] timeToWriteSent = new bool[4];

        /// <summary>
        /// Bit layout: Back 0x1, Enter 0x2, Up 0x4, Down 0x8, USB disk 0x10. pressedButton holds a
        /// single button, so at most one of the low four bits is set. Example: Enter with a USB
        /// disk present gives 0x12.
        /// </summary>
        private ushort GetButtonRegister()
        {
            ushort currentButtonRegValue = 0x0000;

            lock (pressedButtonLock)
            {
                if (pressedButton == HardwareButton.Back) currentButtonRegValue |= 0x1;

                if (pressedButton == HardwareButton.Enter)  currentButtonRegValue |= 0x2;

                if (pressedButton == HardwareButton.Up) currentButtonRegValue |= 0x04;

                if (pressedButton == HardwareButton.Down) currentButtonRegValue |= 0x08;
            }

            // Checked outside the lock because it does not read pressedButton.
            if (SystemPaths.IsUSBDiskPresent)
            {
                currentButtonRegValue |= 0x10;
            }

            return currentButtonRegValue;
        }

        private bool ResetConfiguration()
        {
            // Points at the directory whose path GetSettingsFilename returns. The delete below
            // removes it together with everything inside it.
            DirectoryInfo configDir = new DirectoryInfo(SystemPaths.GetSettingsFilename(""));

            try
            {
                // A missing directory counts as success. Only IOException is turned into false;
                // other exceptions propagate to the caller.
                if (configDir.Exists)
                {
                    configDir.Delete(true);
                }
            }
            catch (IOException)
            {
                return false;
            }

            return true;
        }


        private static int ComputeCRC32(string fileName)
        {
            // The stream updates its CRC as bytes pass through Read. Passing false lets disposal
            // also close the file opened here.
            using (CrcCalculatorStream calcCrc32 = new CrcCalculatorStream(File.OpenRead(fileName), false))
            {
                const int BUFFER_SIZE = 1024;
                byte[] buffer = new byte[BUFFER_SIZE];

                // Reads continue while full 1024-byte blocks come back. The first shorter read
                // ends the loop, and Crc then covers every byte read.
                while (calcCrc32.Read(buffer, 0, BUFFER_SIZE) == BUFFER_SIZE) { 
                    // No other processing required once all bytes are read.
                }

                return calcCrc32.Crc;
            }
        }

        private int GetMainAppCRC()
        {
            // Computed on the first CRC register read and then cached. If the file cannot be read,
            // the exception propagates and crcIsSet stays false, so the next read tries again.
            if (!crcIsSet) {
                mainAppCRC = ComputeCRC32(mainAppPath);
                crcIsSet = true;
                return mainAppCRC;
            }
            return mainAppCRC;
        }
    }
}
