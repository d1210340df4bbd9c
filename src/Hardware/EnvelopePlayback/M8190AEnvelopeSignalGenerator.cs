/*
 * Drives a two-channel arbitrary waveform generator as an envelope source by sending text commands
 * through the inherited Send, SendNumber, Query and QueryNumber helpers. Connect checks the
 * instrument options and then puts both channels into coupled mode, precision DAC width and the DC
 * output route. Download writes a 480-sample zero padding segment and the scaled envelope into
 * segments 1 and 2 of both channels and records their lengths. Trig turns those lengths into
 * sequence table entries, selects sequence mode, starts channel 1 and throws on any queued error.
 * The TriggerDelay setter splits a requested delay into whole padding steps and a remainder, and
 * the remainder goes to one channel's coarse and fine delay.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using SignalStudio.Models;
using System.Windows;

namespace SignalStudio.Hardware.EnvelopePlayback
{
    /// <summary>
    /// Defines a Hardware Resource based on a Keysight M8190AEnvelope Arbitrary Waveform Generator (AWG)
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Obfuscation(Exclude = true)]
    public class M8190AEnvelopeSignalGenerator : ArbitraryWaveformGenerator
    {
        #region Private Fields

        /// <summary>
        /// Samples in one padding segment. TriggerDelay's step is this many samples at sampleRate,
        /// and Download sizes the padding segment from it, so both change together.
        /// </summary>
        private const int GRANULARITY_LENGTH = 480;
        /// <summary>
        /// Set by Connect, cleared by Close and returned by IsConnected. When it is true, Connect
        /// skips opening the base connection again but still refreshes the resource details.
        /// </summary>
        private bool isConnected;  // is Hardware connected?
        /// <summary>
        /// Cached by the Voltage setter and returned by its getter. The default of 1.5 is what the
        /// getter reports before any set.
        /// </summary>
        private float amplitude = 1.5f; //volt
        /// <summary>
        /// Set by Download to the padding length. Trig uses this value minus 1 as the last sample
        /// offset of sequence entry 0, and it is zero until Download has run.
        /// </summary>
        private int dummyWaveformLength;
        /// <summary>
        /// Number of envelope samples from the last Download. Trig's entry 1 ends at this value
        /// minus 1, so it plays the whole envelope.
        /// </summary>
        private int envelopeWaveformLength;
        /// <summary>
        /// Padding repeat count. TriggerDelay sets it to the nearest whole number of steps, and
        /// Trig sets it to 1 before writing the sequence table.
        /// </summary>
        private int DummyWaveformCount = 0;
        /// <summary>
        /// Signed remainder of the requested delay after the whole padding steps are taken out. Its
        /// sign decides which channel receives the coarse and fine delay.
        /// </summary>
        private double iqDelay; //IQ信号间延时

        private double minSampleClock = 400.0e6; //hz
        private double maxSampleClock = 1000.0e6; //hz
        private int preScaler = 0;
        private AwgTriggerSlope awgTriggerSlope;
        private bool outputEnabled;

        /// <summary>
        /// Holds the connection details that UpdateConnection fills in Connect. Connect checks its
        /// Options there, and Close clears its Connected flag.
        /// </summary>
        private HardwareResource hardwareResource = new HardwareResource();
        /// <summary>
        /// Sample rate in Hz, used only on the host side to size TriggerDelay's step. It changes
        /// through SampleRate or the ExternalFrequencyRaster setter.
        /// </summary>
        private double sampleRate = 15.36e6;
        /// <summary>
        /// Returned by VoltageOffset. Setting it sends nothing to the instrument.
        /// </summary>
        private double offset = 1.5; //Offset voltage

        /// <summary>
        /// Instrument file name passed to the last Download.
        /// </summary>
        private string fileName = "";

        #endregion

        #region Public Properties
        /// <summary>
        /// Gives callers the resource details gathered by Connect, such as the serial number and
        /// options.
        /// </summary>
        public HardwareResource HardwareResource
        {
            get { return hardwareResource; }
        }
        #endregion

        #region Construction

        /// <summary>
        /// Default <see cref="M8190AEnvelopeSignalGenerator"/> constructor
        /// </summary>
        public M8190AEnvelopeSignalGenerator()
        {

        }

        /// <summary>
        /// Creates <see cref="M8190AEnvelopeSignalGenerator"/> with a visa address
        /// </summary>
        /// <param name="address"></param>
        public M8190AEnvelopeSignalGenerator(string address)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets/Sets IQ trigger delay offset of the instrument
        /// </summary>
        public override double TriggerDelay
        {
            // The setter reads sampleRate, so SampleRate or ExternalFrequencyRaster must hold the
            // clock in use before a delay is set. Otherwise the split between whole steps and the
            // remainder is computed for the wrong rate.
            set
            {
                // One padding step is 480 samples at the stored rate. At the default 15.36e6 Hz
                // that is 480 / 15.36e6 = 31.25 us.
                double stepDelay = 1.0 / sampleRate * GRANULARITY_LENGTH; //为保证RF同步，IQ延时需要是AIQ48320/AIQ16320的整数倍

                // The floor, for negative delays too; the next lines choose the nearer of this count
                // and the count plus one.
                DummyWaveformCount = (int)Math.Floor(value / stepDelay); //IQ信号分离后，根据IQ延时插入空的IQ波形长度    

                // Distance from the requested delay to the segment boundary at the floored
                // count.
                double tmpValueDown = Math.Abs(value - DummyWaveformCount * GRANULARITY_LENGTH * 1.0 / sampleRate);
                // Distance from the requested delay to the boundary one step above the floored
                // count. Comparing the two distances picks the nearer boundary, and a tie goes to
                // the lower count.
                double tmpValueUp = Math.Abs(value - (DummyWaveformCount + 1) * GRANULARITY_LENGTH * 1.0 / sampleRate);

                // Example at 15.36e6 Hz with a value of 50 us: the floored count is 1 (31.25 us,
                // 18.75 us away), count 2 is 62.5 us (12.5 us away), so 2 is chosen.
                DummyWaveformCount = (tmpValueDown) <= (tmpValueUp) ? DummyWaveformCount : DummyWaveformCount + 1;

                // Remainder after the whole steps. Choosing the nearer count keeps it within half
                // a step, at most 15.625 us at 15.36e6 Hz. In the 50 us example it is 50 - 62.5 =
                // -12.5 us.
                iqDelay = value - DummyWaveformCount * GRANULARITY_LENGTH * 1.0 / sampleRate;

                // A positive remainder delays channel 2. Zero or a negative remainder delays
                // channel 1. The other channel's delays are set to 0, so only the difference
                // between the two channels remains.
                if (iqDelay > 0)
                {
                    // The int cast counts whole multiples of 1e-14 s, truncating toward zero. The
                    // coarse delay gets that multiple, and the fine delay gets the leftover below
                    // 1e-14 s.
                    var coarse = 1e-14 * (int)(iqDelay / 1e-14);
                    var fine = iqDelay - coarse;

                    // Each delay setter queries the instrument maximum and clamps larger values
                    // before sending. The instrument may therefore apply less delay than computed
                    // here.
                    OutputCoarseDelayChannel2 = coarse;
                    OutputFineDelayChannel2 = fine;

                    // Zeroing channel 1 stops an earlier delay on it from adding to the new
                    // difference.
                    OutputCoarseDelayChannel1 = 0;
                    OutputFineDelayChannel1 = 0;
                }
                else
                {
                    // Same split on the magnitude of the remainder. For the -12.5 us example the
                    // count is 1250000000, so the coarse delay is about 12.5 us and the fine delay
                    // is near zero.
                    var coarse = 1e-14 * (int)(Math.Abs(iqDelay) / 1e-14);
                    var fine = Math.Abs(iqDelay) - coarse;

                    // Channel 1 carries the delay here because the remainder was zero or negative.
                    OutputCoarseDelayChannel1 = coarse;
                    OutputFineDelayChannel1 = fine;

                    OutputCoarseDelayChannel2 = 0;
                    OutputFineDelayChannel2 = 0;
                }

            }
        }

        /// <summary>
        /// Gets/Sets the sample rate of the instrument in Hz
        /// </summary>
        public double SampleRate
        {
            // Returns the cached rate. It is not read from the instrument.
            get { return sampleRate; }
            // Only updates the field that TriggerDelay uses for its step size. No command is sent
            // to the instrument.
            set
            {
                sampleRate = value;
            }
        }
        /// <summary>
        /// Gets/Sets the voltage of the instrument in volts
        /// </summary>
        public double Voltage
        {
            // Returns the value from the last set, not a reading of the instrument's current
            // amplitude.
            get { return amplitude; }
            set
            {
                // Cached as a float for the getter. The full double value still goes to the
                // instrument below.
                amplitude = (float)value;

                // AmplitudeChannel1 picks the AC, DC or DAC amplitude command from the current
                // route. After Connect the route is DC, so this writes the DC amplitude of output
                // 1.
                AmplitudeChannel1 = value; //包络VPP
            }
        }

        /// <summary>
        /// Stored locally only. Setting it sends no command to the instrument.
        /// </summary>
        public double VoltageOffset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
            }
        }

        /// <summary>
        /// Kept in a field only. Neither get nor set talks to the instrument.
        /// </summary>
        public AwgTriggerSlope TriggerSlope
        {
            get { return awgTriggerSlope; }
            set { awgTriggerSlope = value; }
        }
        public void InitializeRanges(InstrumentModel model)
        {

        }

        #endregion

        #region Implement Interface
        #region Object

        public override object Clone()
        {
            return this;
        }

        #endregion

        #region IArbitraryWaveformGenerator

        /// <summary>
        /// Gets/sets the output trigger connection state of the instrument
        /// </summary>
        public override bool OutputEnabled
        {
            // Returns the flag last set through this property, not a reading from the instrument.
            get { return outputEnabled; }
            set
            {
                // Both channels are switched together, each through its own output command.
                outputEnabled = value;
                OutputStateChannel1 = value;
                OutputStateChannel2 = value;
            }
        }

        /// <summary>
        /// Sends the differential offset for output 1. Nothing is cached, which is why the property
        /// has no getter.
        /// </summary>
        public double DiffOffset1
        {
            set { SendNumber(":OUTP1:DIOF ", value); }
        }

        /// <summary>
        /// Same as DiffOffset1 for output 2.
        /// </summary>
        public double DiffOffset2
        {
            set { SendNumber(":OUTP2:DIOF ", value); }
        }

        /// <summary>
        /// Sends the DC termination voltage for DC output 1. The value is not kept locally.
        /// </summary>
        public double DCVoltTerm1
        {
            set { SendNumber(":DC1:VOLT:TERM ", value); }
        }

        public double DCVoltTerm2
        {
            set { SendNumber(":DC2:VOLT:TERM ", value); }
        }

        /// <summary>
        /// Sends ON or OFF for channel 1's complementary output. Abort sets both complementary
        /// outputs to OFF.
        /// </summary>
        public bool ComplementOutputState1
        {
            set { Send(":OUTP1:COMP " + (value ? "ON" : "OFF")); }
        }

        public bool ComplementOutputState2
        {
            set { Send(":OUTP2:COMP " + (value ? "ON" : "OFF")); }
        }

        /// <summary>
        /// Downloads the waveform to the AWG
        /// </summary>
        /// <param name="waveformData">Waveform float[] array</param>
        /// <param name="instrumentFileName">The waveform filename on the instrument</param>
        public void Download(float[] waveformData, string instrumentFileName, bool selectWaveform = true)
        {
            // Clears the instrument status and error queue. The error query at the end of Trig
            // then reports only errors raised after this download.
            Send("*CLS");
            // Scales the samples to signed 14-bit and then shifts left by 2, placing the value in
            // the upper 14 bits of the word. Example: 0.5 gives 4095, and 4095 << 2 is 16380.
            short[] newWaveformData = new short[waveformData.Length];

            // Each sample is scaled and shifted into the new array. The caller's float array is
            // left unchanged.
            for (int i = 0; i < waveformData.Length; i++)
            {
                // Inputs are assumed to lie in [-1, 1]: 1.0 gives 8191, the largest 14-bit value.
                newWaveformData[i] = (short)(waveformData[i] * 8191.0f);
                // The shift is done on an int and then cast back; +/-8191 shifted still fits.
                newWaveformData[i] = (short)(newWaveformData[i] << 2);
            }

            //- Download
            this.fileName = instrumentFileName;


            // The padding segment is 480 zero samples. Its length must equal GRANULARITY_LENGTH,
            // because TriggerDelay counts delay in whole segments of this size.
            short[] dummyData = new short[GRANULARITY_LENGTH]; // IQ Delay fix to A16320, arbitrary*480 sample points
            dummyData.Initialize();

            // Removes every existing segment on both channels before segments 1 and 2 are defined
            // anew with the current lengths.
            Send(":TRACe1:DELete:ALL");
            Send(":TRACe2:DELete:ALL");

            // Segment 1 on each channel holds the zero padding and segment 2 holds the envelope.
            // Both channels get identical data, and Trig refers to these segment ids when it
            // builds the sequence tables.
            DownloadWaveform(1, 1, dummyData);
            DownloadWaveform(1, 2, newWaveformData); //包络
            DownloadWaveform(2, 1, dummyData);
            DownloadWaveform(2, 2, newWaveformData);

            // The lengths are kept for Trig, which uses each one minus 1 as the last sample offset
            // of a sequence entry. A 1000-sample envelope gives an end offset of 999.
            dummyWaveformLength = GRANULARITY_LENGTH;
            envelopeWaveformLength = newWaveformData.Length;
        }

        /// <summary>
        /// Sends four commands for one channel and segment: define the segment with the data
        /// length, write the samples at offset 0, the output command, then select the segment. For
        /// channel 1, segment 2 and 1000 samples, it first sends ':TRACe1:DEFine 2,1000' and then
        /// ':TRAC1:DATA 2,0' followed by the 1000 comma-led values.
        /// </summary>
        private void DownloadWaveform(int channel, int segmentId, short[] data)
        {
            // The length in the define command equals the number of values written next, so the
            // segment is filled exactly from offset 0.
            long length = data.Length;

            //define the segment with at least 480 points (=>I+Q(waveform maybe not) each at least 240 pts)
            Send(string.Format(":TRACe{0}:DEFine {1},", channel, segmentId) + length.ToString());

            //write the given length of waveform data into the given segment - RAW Format
            Send(string.Format(":TRAC{0}:DATA {1},0", channel, segmentId) + GetNumericValues(data));

            //enable output
            Send(string.Format(":OUTPut{0} {1}", channel, segmentId));

            //select the active segment of the channel
            Send(string.Format(":TRACe{0}:SELect {1}", channel, segmentId));
        }

        private void DownloadWaveformForAllChannels(int segmentId, short[] data)
        {
            long length = data.Length;

            //define the segment with at least 480 points (=>I+Q(waveform maybe not) each at least 240 pts)
            Send(string.Format(":TRACe:DEFine {0},", segmentId) + length.ToString());

            //write the given length of waveform data into the given segment - RAW Format
            Send(string.Format(":TRAC:DATA {0},0", segmentId) + GetNumericValues(data));

            //enable output
            Send(string.Format(":OUTPut {0}", segmentId));

            //select the active segment of the channel
            Send(string.Format(":TRACe:SELect {0}", segmentId));
        }

        /// <summary>
        /// Every value, including the first, is preceded by a comma. This matches the command
        /// prefixes above, which end in the offset "0", so that the offset is followed by the data
        /// list.
        /// </summary>
        private string GetNumericValues(short[] data)
        {
            // All samples go into one command string. For data {0, 16380} the result is
            // ",0,16380", and an empty array gives an empty string, leaving the command ending at
            // the offset.
            StringBuilder values = new StringBuilder();
            for (long i = 0; i < data.Length; i++)
            {
                values.Append("," + data[i].ToString());
            }
            return values.ToString();
        }


        /// <summary>
        /// Triggers the instrument to playback the Arbitrary Waveform.
        /// </summary>
        public override void Trig()
        {
            // The DC amplitude limits are queried from channel 1 before any sequence command is
            // sent.
            double dcAmplitudeMaxChannel1 = DCAmplitudeMAX;
            double dcAmplitudeMinChannel1 = DCAmplitudeMIN;
            // Fixes the padding repeat count at 1 for the entries written below, replacing the
            // count that TriggerDelay computed.
            DummyWaveformCount = 1;
            // Entry 0 plays segment 1, the padding, from sample 0 to its last sample, and entry 1
            // plays segment 2, the envelope. Both end offsets come from the lengths stored by
            // Download, so Download must run before Trig.
            MakeSequence(1, 0, 0, 1, DummyWaveformCount, 1, 0, dummyWaveformLength - 1);
            MakeSequence(1, 1, 0, 1, 0, 2, 0, envelopeWaveformLength - 1);

            // Rewrites entries 0 and 1 with control words and loop 1. This replaces the two
            // entries just written; entry 1 plays the whole envelope in segment 2.
            MakeSequence(1, 0, 0x10000000, 1, 1, 1, 0, dummyWaveformLength - 1);
            MakeSequence(1, 1, 0x40010000, 1, 1, 2, 0, envelopeWaveformLength - 1);

            // Channel 2 gets the same two entries and the same rewrite with control words, so both
            // channels play padding followed by envelope.
            MakeSequence(2, 0, 0, 1, DummyWaveformCount, 1, 0, dummyWaveformLength - 1);
            MakeSequence(2, 1, 0, 1, 0, 2, 0, envelopeWaveformLength - 1);

            MakeSequence(2, 0, 0x10000000, 1, 1, 1, 0, dummyWaveformLength - 1);
            MakeSequence(2, 1, 0x40010000, 1, 1, 2, 0, envelopeWaveformLength - 1);


            // STS is the short form of the mode that FunctionModeChannel1/2 report as STSequence,
            // in which each channel plays its sequence table.
            Send(":FUNC1:MODE STS");
            Send(":FUNC2:MODE STS");

            // Sets the arming mode that ArmingModeChannel1/2 report as Self, for both channels.
            Send(":INIT:CONT1:ENAB SELF");
            Send(":INIT:CONT2:ENAB SELF");

            // The Triggered branch of each setter sends gate 0 and then continuous 0, so playback
            // waits for a trigger.
            TriggerModeChannel1 = AxieAwgTriggerMode.Triggered;
            TriggerModeChannel2 = AxieAwgTriggerMode.Triggered;

            // Only channel 1 receives the immediate start command.
            Send(":INIT:IMM1");

            // Because Download cleared the error queue with *CLS, a reply here reflects commands
            // sent since that download.
            string errorInfo = Query(":SYST:ERR?");

            // Any reply that does not contain "No error" becomes the exception message. The
            // instrument keeps whatever state the earlier commands set.
            if (!errorInfo.Contains("No error"))
            {
                throw new Exception(errorInfo);
            }
        }


        /// <summary>
        /// Writes one sequence table entry as a comma list in this order: index, control word,
        /// sequence loop, segment loop, segment id, start offset, end offset. The control int is
        /// printed in decimal, so Trig's 0x40010000 entry with a 1000-sample envelope sends
        /// ':SOURce:STABle1:DATA 1,1073807360,1,1,2,0,999'.
        /// </summary>
        private void MakeSequence(int channel,int index, int control, int seqLoop, 
            int segLoop,int segId,int segStartOff,int segEndOff)
        {
            //对于不同的通道，定义不同的子序列，加载到指定通道


            Send(string.Format(":SOURce:STABle{0}:DATA {1},{2},{3},{4},{5},{6},{7}", 
                channel,index, control, seqLoop, segLoop, segId, segStartOff, segEndOff));

        }

        /// <summary>
        /// Connects to the target instrument
        /// </summary>
        /// <param name="address">VISA Connection string</param>
        public override void Connect(string address)
        {
            // This check runs before the try block, so an empty or blank address throws
            // InvalidOperationException unwrapped. Exceptions raised inside the try, including the
            // option checks, come out wrapped with the connectivity message.
            if (string.IsNullOrWhiteSpace(address))
                throw new InvalidOperationException("Address can not be empty");

            try
            {
                // When already connected, the base connection is not opened again. The resource
                // refresh and setup below still run.
                if (!isConnected)
                {
                    base.Connect(address);
                }

                // UpdateConnection fills the resource details from this instrument. Its Connected
                // flag then decides which branch runs.
                hardwareResource.UpdateConnection(this);
                if (hardwareResource.Connected)
                {
                    hardwareResource.Connected = true;
                    isConnected = true;

                    Log.Info("M8190A is connected: " + hardwareResource.SerialNumber);
                    // Both options are required. If either is missing, the exception is caught
                    // below, isConnected goes back to false and the message is wrapped.
                    if (!hardwareResource.Options.Contains("002"))
                    {
                        throw new Exception("No 002 Option,can not be be used as the envelope signal generator with accuate trigger delay adjust ability");
                    }
                    if (!hardwareResource.Options.Contains("AMP"))
                    {
                        throw new Exception("No AMP option, can be be used as the envelope signal generator");
                    }

                    // Setup order is channel coupling first, then precision DAC width and the DC
                    // route on both channels. The DC route is what makes AmplitudeChannel1 and
                    // AmplitudeOffsetChannel1 use their DC commands.
                    ChannelCoupling = true;

                    AxieAwgOutputDacWidthChannel1 = AxieAwgOutputDacWidth.WPRecision;
                    AxieAwgOutputDacWidthChannel2 = AxieAwgOutputDacWidth.WPRecision;
                    OutputRouteChannel1 = AxieAwgOutputRoute.DC;
                    OutputRouteChannel2 = AxieAwgOutputRoute.DC;
                }
                else
                {
                    // A failed connection throws nothing. It only logs a warning and leaves both
                    // flags false, so callers must check IsConnected.
                    hardwareResource.Connected = false;
                    isConnected = false;
                    Log.WriteLine(TraceLevel.Warning, "M8190A is not connected");
                }
            }
            catch (Exception e)
            {
                // Cleared before rethrowing, so IsConnected reports false after any failure inside
                // the try block.
                isConnected = false;
                throw new Exception("M8190A Initialization Error: Verify Connectivity in Keysight Connection Expert.\n" + e.Message);
            }
        }
        #endregion


        /// <summary>
        /// Checks the connection state of the instrument object to the hardware
        /// </summary>
        /// <returns></returns>
        public override bool IsConnected()
        {
            // Returns the flag kept by Connect and Close. The instrument is not queried.
            return isConnected;
        }

        /// <summary>
        /// Disconnects from the AWG
        /// </summary>
        public override void Close()
        {
            // Local flags are cleared and the session is closed. No command is sent to the
            // instrument.
            hardwareResource.Connected = false;
            isConnected = false;
            this.IO?.Close();
        }
        #endregion

        #region Abort Action
        /// <summary>
        /// Stops playback on both channels first, then switches both the normal and the
        /// complementary outputs off. The cached outputEnabled flag is not changed.
        /// </summary>
        public void Abort()
        {
            AbortChannel1();
            AbortChannel2();
            OutputStateChannel1 = false;
            OutputStateChannel2 = false;

            ComplementOutputState1 = false;
            ComplementOutputState2 = false;
        }

        private void AbortChannel1()
        {
            Send(":ABOR1");
        }

        private void AbortChannel2()
        {
            Send(":ABOR2");
        }
        #endregion
        #region Hardware Setting

        /// <summary>
        /// Gets the External Frequency Raster minimum bound value
        /// </summary>
        public double ExternalSampleFrequencyMin
        {
            get
            {
                // Read from the instrument on each get. The result is not stored in sampleRate.
                double d = QueryNumber("FREQuency:RASTer:EXTernal? MIN");
                return d;
            }
        }
        /// <summary>
        /// Gets external frequency raster maximum bound value
        /// </summary>
        public double ExternalSampleFrequencyMax
        {
            get
            {
                // Upper bound of the same external raster range, also queried on each get.
                double d = QueryNumber("FREQuency:RASTer:EXTernal? MAX");
                return d;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgOutputRoute OutputRouteChannel1
        {
            // Maps the route reply by prefix: DAC to Direct, AC to AC and DC to DC. Any other
            // reply falls back to Direct.
            get
            {
                var route = "";
                route = Query(":OUTPut1:ROUTe?");
                if (route.StartsWith("DAC"))
                {
                    return AxieAwgOutputRoute.Direct;
                }
                else if (route.StartsWith("AC"))
                {
                    return AxieAwgOutputRoute.AC;
                }
                else if (route.StartsWith("DC"))
                {
                    return AxieAwgOutputRoute.DC;
                }
                return AxieAwgOutputRoute.Direct;
            }
            // Values other than Direct, AC and DC send nothing.
            set
            {
                if (value == AxieAwgOutputRoute.Direct)
                {
                    Send(":OUTPut1:ROUTe DAC");
                }
                else if (value == AxieAwgOutputRoute.AC)
                {
                    Send(":OUTPut1:ROUTe AC");
                }
                else if (value == AxieAwgOutputRoute.DC)
                {
                    Send(":OUTPut1:ROUTe DC");
                }
            }
        }

        /// <summary>
        /// Same mapping as OutputRouteChannel1, applied to output 2.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgOutputRoute OutputRouteChannel2
        {
            get
            {
                var route = "";
                route = Query(":OUTPut2:ROUTe?");
                if (route.StartsWith("DAC"))
                {
                    return AxieAwgOutputRoute.Direct;
                }
                else if (route.StartsWith("AC"))
                {
                    return AxieAwgOutputRoute.AC;
                }
                else if (route.StartsWith("DC"))
                {
                    return AxieAwgOutputRoute.DC;
                }
                return AxieAwgOutputRoute.Direct;
            }
            set
            {
                if (value == AxieAwgOutputRoute.Direct)
                {
                    Send(":OUTPut2:ROUTe DAC");
                }
                else if (value == AxieAwgOutputRoute.AC)
                {
                    Send(":OUTPut2:ROUTe AC");
                }
                else if (value == AxieAwgOutputRoute.DC)
                {
                    Send(":OUTPut2:ROUTe DC");
                }
            }
        }

        /// <summary>
        /// The reply is upper-cased before matching, so mixed-case replies still match. Anything
        /// that is neither WPR nor WSP is reported as WPRecision.
        /// </summary>
        public AxieAwgOutputDacWidth AxieAwgOutputDacWidthChannel1
        {
            get
            {
                var width = "";
                width = Query(":TRAC1:DWID?");
                if (width.ToUpper().StartsWith("WPR"))
                {
                    return AxieAwgOutputDacWidth.WPRecision;
                }
                else if (width.ToUpper().StartsWith("WSP"))
                {
                    return AxieAwgOutputDacWidth.WSPeed;
                }

                return AxieAwgOutputDacWidth.WPRecision;
            }
            set
            {
                // Sends the enum member name as text, for example ':TRAC1:DWID WPRecision'. The
                // member names must therefore stay valid instrument parameters.
                Send(":TRAC1:DWID " + value.ToString());
            }
        }

        public AxieAwgOutputDacWidth AxieAwgOutputDacWidthChannel2
        {
            get
            {
                var width = "";
                width = Query(":TRAC2:DWID?");
                if (width.ToUpper().StartsWith("WPR"))
                {
                    return AxieAwgOutputDacWidth.WPRecision;
                }
                else if (width.ToUpper().StartsWith("WSP"))
                {
                    return AxieAwgOutputDacWidth.WSPeed;
                }

                return AxieAwgOutputDacWidth.WPRecision;
            }
            set
            {
                // Same text conversion as channel 1, so renaming an enum member changes the
                // command sent on both channels.
                Send(":TRAC2:DWID " + value.ToString());
            }
        }
        /// <summary>
        /// Gets/sets the DAC format for the channel
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgDacFormat DacFormatChannel1
        {
            // Matches the reply by prefix without upper-casing. A reply that fits none of the four
            // formats is reported as DNRZ.
            get
            {
                var dac = Query("DAC1:FORM?");
                if (dac.StartsWith("DNRZ"))
                {
                    return AxieAwgDacFormat.DNRZ;
                }
                else if (dac.StartsWith("DOUB"))
                {
                    return AxieAwgDacFormat.Doublet;
                }
                else if (dac.StartsWith("NRZ"))
                {
                    return AxieAwgDacFormat.NRZ;
                }
                else if (dac.StartsWith("RZ"))
                {
                    return AxieAwgDacFormat.RZ;
                }
                return AxieAwgDacFormat.DNRZ;
            }
            // Values outside the four formats send nothing.
            set
            {
                if (value == AxieAwgDacFormat.DNRZ)
                {
                    Send("DAC1:FORM DNRZ");
                }
                else if (value == AxieAwgDacFormat.Doublet)
                {
                    Send("DAC1:FORM DOUBlet");
                }
                else if (value == AxieAwgDacFormat.NRZ)
                {
                    Send("DAC1:FORM NRZ");
                }
                else if (value == AxieAwgDacFormat.RZ)
                {
                    Send("DAC1:FORM RZ");
                }
            }
        }

        /// <summary>
        /// Same mapping as DacFormatChannel1, applied to DAC 2.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgDacFormat DacFormatChannel2
        {
            get
            {
                var dac = Query("DAC2:FORM?");
                if (dac.StartsWith("DNRZ"))
                {
                    return AxieAwgDacFormat.DNRZ;
                }
                else if (dac.StartsWith("DOUB"))
                {
                    return AxieAwgDacFormat.Doublet;
                }
                else if (dac.StartsWith("NRZ"))
                {
                    return AxieAwgDacFormat.NRZ;
                }
                else if (dac.StartsWith("RZ"))
                {
                    return AxieAwgDacFormat.RZ;
                }
                return AxieAwgDacFormat.DNRZ;
            }
            set
            {
                if (value == AxieAwgDacFormat.DNRZ)
                {
                    Send("DAC2:FORM DNRZ");
                }
                else if (value == AxieAwgDacFormat.Doublet)
                {
                    Send("DAC2:FORM DOUBlet");
                }
                else if (value == AxieAwgDacFormat.NRZ)
                {
                    Send("DAC2:FORM NRZ");
                }
                else if (value == AxieAwgDacFormat.RZ)
                {
                    Send("DAC2:FORM RZ");
                }
            }
        }

        /// <summary>
        /// 包络DCAmplitude动态范围
        /// </summary>
        private double DCAmplitudeMAX
        {
            // Queried from DC output 1 on each get. Trig reads this value and DCAmplitudeMIN at
            // its start.
            get
            {
                double d = QueryNumber(":DC1:VOLT:AMPL? MAX");
                return d;
            }
        }
        /// <summary>
        /// 包络DCAmplitude动态范围
        /// </summary>
        private double DCAmplitudeMIN
        {
            get
            {
                double d = QueryNumber(":DC1:VOLT:AMPL? MIN");
                return d;
            }
        }

        /// <summary>
        /// 包络DCOffset动态范围
        /// </summary>
        private double DCOffsetMAX
        {
            get
            {
                // DC offset limits of output 1, read on each get like the amplitude limits.
                double d = QueryNumber(":DC1:VOLT:OFFS? MAX");
                return d;
            }
        }
        /// <summary>
        /// 包络DCOffset动态范围
        /// </summary>
        private double DCOffsetMIN
        {
            get
            {
                double d = QueryNumber(":DC1:VOLT:OFFS? MIN");
                return d;
            }
        }


        /// <summary>
        /// Each get and set first queries output 1's route and then uses the matching AC, DC or DAC
        /// amplitude command. Every access therefore costs at least two instrument exchanges.
        /// </summary>
        public double AmplitudeChannel1
        {
            get
            {
                var route = Query(":OUTP1:ROUT?");
                // StartsWith is used for AC, so the direct route's reply "DAC" is not taken for AC.
                if (route.ToUpper().StartsWith("AC"))
                {
                    var d = QueryNumber(":AC1:VOLT:AMPL?");
                    return d;
                }
                else if (route.ToUpper().Contains("DC"))
                {
                    // A reply of "DC" contains DC and lands here. "DAC" does not contain "DC" as a
                    // substring, which keeps the direct route out of this branch.
                    var d = QueryNumber(":DC1:VOLT:AMPL?");
                    return d;
                }
                else
                {
                    // In the direct (DAC) route the getter reads the DAC amplitude that the setter
                    // writes.
                    var d = QueryNumber(":DAC1:VOLT:AMPL?");
                    return d;
                }
            }
            set
            {
                // The setter picks its command the same way as the getter, so a written value is
                // read back through the same route.
                var route = Query(":OUTP1:ROUT?");
                if (route.ToUpper().StartsWith("AC"))
                {
                    SendNumber(":AC1:VOLT:AMPL ", value);
                }
                else if (route.ToUpper().Contains("DC"))
                {
                    SendNumber(":DC1:VOLTage:AMPLitude ", value);
                }
                else
                {
                    SendNumber(":DAC1:VOLTage:AMPLitude ", value);
                }
            }
        }
        /// <summary>
        /// Same route-based choice as AmplitudeChannel1, applied to output 2.
        /// </summary>
        public double AmplitudeChannel2
        {
            get
            {
                var route = Query(":OUTP2:ROUT?");
                if (route.ToUpper().StartsWith("AC"))
                {
                    var d = QueryNumber(":AC2:VOLT:AMPL?");
                    return d;
                }
                else if (route.ToUpper().Contains("DC"))
                {
                    var d = QueryNumber(":DC2:VOLT:AMPL?");
                    return d;
                }
                else
                {
                    var d = QueryNumber(":DAC2:VOLT:AMPL?");
                    return d;
                }
            }
            set
            {
                var route = Query(":OUTP2:ROUT?");
                if (route.ToUpper().StartsWith("AC"))
                {
                    SendNumber(":AC2:VOLT:AMPL ", value);
                }
                else if (route.ToUpper().Contains("DC"))
                {
                    SendNumber(":DC2:VOLTage:AMPLitude ", value);
                }
                else
                {
                    SendNumber(":DAC2:VOLTage:AMPLitude ", value);
                }
            }
        }
        /// <summary>
        /// The AC route has no offset: the getter reports 0 and the setter sends nothing. DC and
        /// DAC routes use their own offset commands.
        /// </summary>
        public double AmplitudeOffsetChannel1
        {
            get
            {
                var route = Query(":OUTP1:ROUT?");
                if (route.ToUpper().StartsWith("AC"))
                {
                    return 0;
                }
                else if (route.ToUpper().Contains("DC"))
                {
                    var d = QueryNumber(":DC1:VOLT:OFFS?");
                    return d;
                }
                else
                {
                    var d = QueryNumber(":DAC1:VOLT:OFFS?");
                    return d;
                }
            }
            set
            {
                var route = Query(":OUTP1:ROUT?");
                if (route.ToUpper().StartsWith("AC"))
                {
                }
                else if (route.ToUpper().Contains("DC"))
                {
                    SendNumber(":DC1:VOLT:OFFS ", value);
                }
                else
                {
                    SendNumber(":DAC1:VOLT:OFFS ", value);
                }
            }
        }
        /// <summary>
        /// Same route-based offset handling as AmplitudeOffsetChannel1, applied to output 2.
        /// </summary>
        public double AmplitudeOffsetChannel2
        {
            get
            {
                var route = Query(":OUTP2:ROUT?");
                if (route.ToUpper().StartsWith("AC"))
                {
                    return 0;
                }
                else if (route.ToUpper().Contains("DC"))
                {
                    var d = QueryNumber(":DC2:VOLT:OFFS?");
                    return d;
                }
                else
                {
                    var d = QueryNumber(":DAC2:VOLT:OFFS?");
                    return d;
                }
            }
            set
            {
                var route = Query(":OUTP2:ROUT?");
                if (route.ToUpper().StartsWith("AC"))
                {
                }
                else if (route.ToUpper().Contains("DC"))
                {
                    SendNumber(":DC2:VOLT:OFFS ", value);
                }
                else
                {
                    SendNumber(":DAC2:VOLT:OFFS ", value);
                }
            }
        }


        /// <summary>
        /// 通道内IQ细调:-15ns到15ns, 分辨率10ps
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputFineDelayChannel1
        {
            // Reads channel 1's current fine delay. TriggerDelay writes this property in seconds.
            get
            {
                var d = QueryNumber(":ARM:DEL1?");
                return d;
            }
            set
            {
                // The maximum is queried on every set and only larger values are clamped. A value
                // below the minimum is sent unchanged for the instrument to handle.
                var max = QueryNumber(":ARM:DEL1? max");
                if (value > max)
                {
                    value = max;
                }
                SendNumber(":ARM:DEL1 ", value);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputFineDelayChannel2
        {
            get
            {
                var d = QueryNumber(":ARM:DEL2?");
                return d;
            }
            set
            {
                // Same clamp against the instrument maximum, for channel 2's fine delay.
                var max = QueryNumber(":ARM:DEL2? max");
                if (value > max)
                {
                    value = max;
                }
                SendNumber(":ARM:DEL2 ", value);
            }
        }
        /// <summary>
        /// 通道内IQ偏移粗调1e-14s
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputCoarseDelayChannel1
        {
            // Reads channel 1's current coarse delay. TriggerDelay fills it with whole multiples
            // of 1e-14 s.
            get
            {
                var d = QueryNumber(":ARM:CDEL1?");
                return d;
            }
            set
            {
                // Clamps against the queried maximum before sending, as the fine delay setters do.
                var max = QueryNumber(":ARM:CDEL1? max");
                if (value > max)
                {
                    value = max;
                }
                SendNumber(":ARM:CDEL1 ", value);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputCoarseDelayChannel2
        {
            get
            {
                var d = QueryNumber(":ARM:CDEL2?");
                return d;
            }
            set
            {
                // Same clamp for channel 2's coarse delay.
                var max = QueryNumber(":ARM:CDEL2? max");
                if (value > max)
                {
                    value = max;
                }
                SendNumber(":ARM:CDEL2 ", value);
            }
        }
        /// <summary>
        /// 通道1模拟电路噪声过滤, 信号输出有噪声OFF, 信号没噪声ON
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool ReducedNoiseFloorChannel1
        {
            get
            {
                var d = QueryNumber(":ARM:RNO1?");
                // Only a numeric reply of exactly 1 counts as on. Any other number reads as false.
                return d == 1.0 ? true : false;
            }
            set
            {
                Send(":ARM:RNO1 " + (value ? "ON" : "OFF"));
            }
        }
        /// <summary>
        /// 通道2模拟电路噪声过滤, 信号输出有噪声OFF, 信号没噪声ON
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool ReducedNoiseFloorChannel2
        {
            get
            {
                // Same rule for channel 2: a reply of 1 means on, anything else means off.
                var d = QueryNumber(":ARM:RNO2?");
                return d == 1.0 ? true : false;
            }
            set
            {
                Send(":ARM:RNO2 " + (value ? "ON" : "OFF"));
            }
        }

        /// <summary>
        /// 各路marker信号
        /// </summary>
        public double Marker1SyncVoltageAmplitude
        {
            // The marker properties send and read values directly, with no caching. The sync
            // marker and the sample marker each have an amplitude and an offset.
            get
            {
                double d = QueryNumber(":MARK1:SYNC:VOLT:AMPL?");
                return d;
            }
            set
            {
                SendNumber(":MARK1:SYNC:VOLT:AMPL ", value);
            }
        }
        public double Marker1SyncVoltageOffset
        {
            get
            {
                double d = QueryNumber(":MARK1:SYNC:VOLT:OFFS?");
                return d;
            }
            set
            {
                SendNumber(":MARK1:SYNC:VOLT:OFFS ", value);
            }
        }
        public double Marker1SampleVoltageAmplitude
        {
            get
            {
                double d = QueryNumber(":MARK1:SAMP:VOLT:AMPL?");
                return d;
            }
            set
            {
                SendNumber(":MARK1:SAMP:VOLT:AMPL ", value);
            }
        }
        public double Marker1SampleVoltageOffset
        {
            get
            {
                double d = QueryNumber(":MARK1:SAMP:VOLT:OFFS?");
                return d;
            }
            set
            {
                SendNumber(":MARK1:SAMP:VOLT:OFFS ", value);
            }
        }

        /// <summary>
        /// 通道1的输出模式， 这里使用默认值
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgSequenceMode FunctionModeChannel1
        {
            get
            {
                // Only the first comma-separated field of the reply is matched.
                string[] v = Query(":FUNC1:MODE?").Split(',');

                if (v[0].StartsWith("ARB"))
                {
                    return AxieAwgSequenceMode.Arbitrary;
                }
                // STSC is tested before STS because a scenario reply also starts with STS.
                // Swapping the two tests would report scenario mode as sequence mode.
                if (v[0].StartsWith("STSC"))
                {
                    return AxieAwgSequenceMode.STScenario;
                }
                else if (v[0].StartsWith("STS"))
                {
                    return AxieAwgSequenceMode.STSequence;
                }
                // Replies matching none of the prefixes are reported as Arbitrary.
                return AxieAwgSequenceMode.Arbitrary;
            }
            set
            {
                if (value == AxieAwgSequenceMode.Arbitrary)
                {
                    Send(":FUNC1:MODE ARBitrary");
                }
                else if (value == AxieAwgSequenceMode.STSequence)
                {
                    Send(":FUNC1:MODE STSequence");
                }
                else if (value == AxieAwgSequenceMode.STScenario)
                {
                    Send(":FUNC1:MODE STSCenario");
                }
            }
        }

        /// <summary>
        /// 通道2的输出模式， 这里使用默认值
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgSequenceMode FunctionModeChannel2
        {
            get
            {
                string[] v = Query(":FUNC2:MODE?").Split(',');

                if (v[0].StartsWith("ARB"))
                {
                    return AxieAwgSequenceMode.Arbitrary;
                }
                // Same STSC-before-STS ordering as channel 1, so scenario mode is not reported as
                // sequence mode.
                if (v[0].StartsWith("STSC"))
                {
                    return AxieAwgSequenceMode.STScenario;
                }
                else if (v[0].StartsWith("STS"))
                {
                    return AxieAwgSequenceMode.STSequence;
                }
                return AxieAwgSequenceMode.Arbitrary;
            }
            set
            {
                if (value == AxieAwgSequenceMode.Arbitrary)
                {
                    Send(":FUNC2:MODE ARBitrary");
                }
                else if (value == AxieAwgSequenceMode.STSequence)
                {
                    Send(":FUNC2:MODE STSequence");
                }
                else if (value == AxieAwgSequenceMode.STScenario)
                {
                    Send(":FUNC2:MODE STSCenario");
                }
            }
        }
        /// <summary>
        /// 模块1,1通道上升序列前传达触发的模式
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgArmMode ArmingModeChannel1
        {
            get
            {
                // SELF maps to Self. ARM and any other reply map to Armed.
                string v = Query(":INITiate:CONTinuous1:ENABle?");

                if (v.StartsWith("SELF"))
                {
                    return AxieAwgArmMode.Self;
                }
                else if (v.StartsWith("ARM"))
                {
                    return AxieAwgArmMode.Armed;
                }
                return AxieAwgArmMode.Armed;
            }
            set
            {
                if (value == AxieAwgArmMode.Armed)
                {
                    Send(":INITiate:CONTinuous1:ENABle ARMed");
                }
                else if (value == AxieAwgArmMode.Self)
                {
                    Send(":INITiate:CONTinuous1:ENABle SELF");
                }
            }
        }

        /// <summary>
        /// 模块1,2通道上升序列前传达触发的模式
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgArmMode ArmingModeChannel2
        {
            get
            {
                string v = Query(":INITiate:CONTinuous2:ENABle?");

                if (v.StartsWith("SELF"))
                {
                    return AxieAwgArmMode.Self;
                }
                else if (v.StartsWith("ARM"))
                {
                    return AxieAwgArmMode.Armed;
                }
                return AxieAwgArmMode.Armed;
            }
            set
            {
                if (value == AxieAwgArmMode.Armed)
                {
                    Send(":INITiate:CONTinuous2:ENABle ARMed");
                }
                else if (value == AxieAwgArmMode.Self)
                {
                    Send(":INITiate:CONTinuous2:ENABle SELF");
                }
            }
        }
        /// <summary>
        /// 模块1, 1通道上升序列输出控制OFF:输出关闭（DC值）, ON: 输出打开
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool OutputStateChannel1
        {
            get
            {
                // A reply of 1 means on. OutputEnabled and Abort drive these output setters.
                double d = QueryNumber(":OUTP1?");
                return d == 1.0 ? true : false;
            }
            set
            {
                Send(":OUTP1 " + (value ? "ON" : "OFF"));
            }
        }

        /// <summary>
        /// 模块1, 2通道上升序列输出控制OFF:输出关闭（DC值）, ON: 输出打开
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool OutputStateChannel2
        {
            get
            {
                double d = QueryNumber(":OUTP2?");
                return d == 1.0 ? true : false;
            }
            set
            {
                Send(":OUTP2 " + (value ? "ON" : "OFF"));
            }
        }
        /// <summary>
        /// 1,1通道上升序列输出的触发模式
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgTriggerMode TriggerModeChannel1
        {
            // Takes two queries. Continuous takes precedence, so the gate setting is ignored while
            // continuous is on; otherwise gate 0 means Triggered and any other value means Gated.
            get
            {
                double continuous = QueryNumber(":INIT:CONT1?");
                double gated = QueryNumber(":INIT:GATE1?");

                if (continuous == 1.0)
                {
                    return AxieAwgTriggerMode.Continuous;
                }
                else
                {
                    if (gated == 0.0)
                    {
                        return AxieAwgTriggerMode.Triggered;
                    }
                    else
                    {
                        return AxieAwgTriggerMode.Gated;
                    }
                }
            }
            // Continuous sends only continuous 1 and leaves the gate setting as it was. The other
            // branches send the gate first and then continuous 0, and any value other than
            // Continuous or Triggered is treated as Gated.
            set
            {
                if (value == AxieAwgTriggerMode.Continuous)
                {
                    Send(":INIT:CONT1 1");
                }
                else if (value == AxieAwgTriggerMode.Triggered)
                {
                    Send(":INIT:GATE1 0");
                    Send(":INIT:CONT1 0");
                }
                else
                {
                    Send(":INIT:GATE1 1");
                    Send(":INIT:CONT1 0");
                }
            }
        }
        /// <summary>
        /// 1,2通道上升序列输出的触发模式
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgTriggerMode TriggerModeChannel2
        {
            get
            {
                // Same two-query rule as channel 1, applied to channel 2.
                double continuous = QueryNumber(":INIT:CONT2?");
                double gated = QueryNumber(":INIT:GATE2?");

                if (continuous == 1.0)
                {
                    return AxieAwgTriggerMode.Continuous;
                }
                else
                {
                    if (gated == 0.0)
                    {
                        return AxieAwgTriggerMode.Triggered;
                    }
                    else
                    {
                        return AxieAwgTriggerMode.Gated;
                    }
                }
            }
            set
            {
                if (value == AxieAwgTriggerMode.Continuous)
                {
                    Send(":INIT:CONT2 1");
                }
                else if (value == AxieAwgTriggerMode.Triggered)
                {
                    Send(":INIT:GATE2 0");
                    Send(":INIT:CONT2 0");
                }
                else
                {
                    Send(":INIT:GATE2 1");
                    Send(":INIT:CONT2 0");
                }
            }
        }

        /// <summary>
        /// 通道IQ
        /// OFF(DCAC迁移,通道2无，或者信道合并关闭),ON(DCAC迁移,通道2无，或者信道合并开启)
        /// </summary>
        public bool ChannelCoupling
        {
            get
            {
                // The reply is truncated to int, and only 1 counts as coupled.
                var d = (int)QueryNumber(":INST:COUP:STAT?");
                if (d != 1)
                {
                    return false;
                }
                return true;
            }
            set
            {
                string v = value ? ":INST:COUP:STAT 1" : ":INST:COUP:STAT 0";
                Send(v);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgReferenceSource ReferenceSource
        {
            get
            {
                // Matches the reply by prefix. Unknown replies fall back to External.
                var v = Query(":ROSC:SOUR?");
                if (v.StartsWith("EXT"))
                {
                    return AxieAwgReferenceSource.External;
                }
                else if (v.StartsWith("INT"))
                {
                    return AxieAwgReferenceSource.Internal;
                }
                else if (v.StartsWith("AXI"))
                {
                    return AxieAwgReferenceSource.Axi;
                }

                return AxieAwgReferenceSource.External;
            }
            set
            {
                if (value == AxieAwgReferenceSource.Axi)
                {
                    Send(":ROSC:SOUR AXI");
                }
                else if (value == AxieAwgReferenceSource.External)
                {
                    Send(":ROSC:SOUR EXT");
                }
                else if (value == AxieAwgReferenceSource.Internal)
                {
                    Send(":ROSC:SOUR INT");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double ReferenceFrequency
        {
            get
            {
                // Read from the instrument on each get, with no local copy.
                double v = QueryNumber(":ROSC:FREQ?");
                return v;
            }
            set
            {
                SendNumber(":ROSC:FREQ ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double FrequencyRaster
        {
            get
            {
                // Internal raster frequency, read straight from the instrument. Setting it does
                // not change the sampleRate field that TriggerDelay uses.
                double v = QueryNumber("FREQuency:RASTer?");
                return v;
            }
            set
            {
                SendNumber("FREQuency:RASTer ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double InternalSampleFrequency
        {
            get
            {
                // Alias of FrequencyRaster: both names read and send the same raster command.
                return FrequencyRaster;
            }
            set
            {
                FrequencyRaster = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double ExternalFrequencyRaster
        {
            get
            {
                var d = QueryNumber("FREQuency:RASTer:EXTernal?");
                return d;
            }
            // Also copies the value into sampleRate, so TriggerDelay's step follows the external
            // clock. Setting 1.0e9 makes one step 480 / 1.0e9 = 480 ns.
            set
            {
                SendNumber("FREQuency:RASTer:EXTernal ", value);
                sampleRate = value;
            }
        }

        /// <summary>
        /// Gets/Sets Frequency Raster Source for Channel1
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgChannelClockSource FrequencyRasterSource1
        {
            // EXT maps to External. INT and any other reply map to Internal.
            get
            {
                var v = Query(":FREQuency:RASTer:SOURce1?");
                if (v.StartsWith("EXT"))
                {
                    return AxieAwgChannelClockSource.External;
                }
                else if (v.StartsWith("INT"))
                {
                    return AxieAwgChannelClockSource.Internal;
                }
                else
                {
                    return AxieAwgChannelClockSource.Internal;
                }
            }
            set
            {
                if (value == AxieAwgChannelClockSource.Internal)
                {
                    Send(":FREQuency:RASTer:SOURce1 INT");
                }
                else if (value == AxieAwgChannelClockSource.External)
                {
                    Send(":FREQuency:RASTer:SOURce1 EXT");
                }
            }
        }

        /// <summary>
        /// Gets/Sets Frequency Raster Source for Channel2
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgChannelClockSource FrequencyRasterSource2
        {
            get
            {
                var v = Query(":FREQuency:RASTer:SOURce2?");
                if (v.StartsWith("EXT"))
                {
                    return AxieAwgChannelClockSource.External;
                }
                else if (v.StartsWith("INT"))
                {
                    return AxieAwgChannelClockSource.Internal;
                }
                else
                {
                    return AxieAwgChannelClockSource.Internal;
                }
            }
            set
            {
                if (value == AxieAwgChannelClockSource.Internal)
                {
                    Send(":FREQuency:RASTer:SOURce2 INT");
                }
                else if (value == AxieAwgChannelClockSource.External)
                {
                    Send(":FREQuency:RASTer:SOURce2 EXT");
                }
            }
        }

        /// <summary>
        /// 获取通道1拍频高频延时的最大范围
        /// </summary>
        public double ChannelCoarseDelayMAX
        {
            get
            {
                // These four range queries read channel 1's delay limits only.
                double d = QueryNumber(":ARM:CDEL1? MAX");
                return d;
            }
        }

        /// <summary>
        /// 获取通道1拍频高频延时的最小范围
        /// </summary>
        public double ChannelCoarseDelayMin
        {
            get
            {
                double d = QueryNumber(":ARM:CDEL1? MIN");
                return d;
            }
        }

        /// <summary>
        /// 获取通道1拍频低频延时的最大范围
        /// </summary>
        public double ChannelFineDelayMAX
        {
            get
            {
                double d = QueryNumber(":ARM:DEL1? MAX");
                return d;
            }
        }

        /// <summary>
        /// 获取通道1拍频低频延时的最小范围
        /// </summary>
        public double ChannelFineDelayMin
        {
            get
            {
                double d = QueryNumber(":ARM:DEL1? MIN");
                return d;
            }
        }
        #endregion


    }
}
