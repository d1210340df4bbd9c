/*
 * Drives a two-channel arbitrary waveform generator over a VISA session so that an envelope
 * waveform plays after a trigger with a settable delay. Connect opens the session, checks the
 * installed options and puts both channels into coupled, precision-width, DC-routed output.
 * Download or Download2 then deletes all segments and loads segment 1 (zeros, or the envelope
 * behind a 480-sample tail prefix) and segment 2 (the envelope) on both channels, recording their
 * sample counts. Setting TriggerDelay splits the delay into whole 48-sample granules, kept in
 * DummyWaveformCount, plus a signed remainder applied through per-channel coarse and fine arm
 * delays. Trig, Trig2 or Trig3 read those shared fields to build sequence tables, then arm and
 * start playback and throw if the instrument reports an error. Most remaining properties map
 * one-to-one onto SCPI queries and commands.
 */
namespace SignalStudio.Hardware.EnvelopePlayback
{
    #region Imports

    using System;
    using System.Reflection;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using SignalStudio;
    using Ivi.Visa.Interop;
    using System.Text;
    using System.Threading;
    using System.Collections.Generic;
    #endregion

    /// <summary>
    /// Each import gets its own instance (non-shared creation policy). Instrument traffic goes
    /// either through the inherited Send, Query, SendNumber and QueryNumber helpers or straight
    /// through the fIO session, which carries the binary block transfers, the sequence-table rows
    /// and some direct writes.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Obfuscation(Exclude = true)]
    public class M8190AEnvelopeSignalGenerator2 : ArbitraryWaveformGenerator
    {
        /// <summary>
        /// Samples per delay granule. TriggerDelay counts the delay in whole granules of this many
        /// samples, and the Trig methods play granules of segment 1 ahead of the envelope.
        /// </summary>
        private const int GRANULARITY_LENGTH = 48;
        #region Constructors
        /// <summary>
        /// Granule-count threshold used by Trig3. 10 × 48 = 480, the same number of samples
        /// Download2 places in front of the envelope in segment 1.
        /// </summary>
        private const int MINIMAL_GRANULARITY_COUNT = 10;
        public M8190AEnvelopeSignalGenerator2()
        {
        }

        /// <summary>
        /// The address argument is not used here; the session is opened by Connect.
        /// </summary>
        public M8190AEnvelopeSignalGenerator2(string address)
        {
        }
        #endregion

        #region Fields
        /// <summary>
        /// Becomes true in Connect once hardwareResource reports a connection; while it is true,
        /// Connect skips opening a new VISA session. Close clears it, and so does any failure
        /// inside Connect's try block.
        /// </summary>
        private bool isConnected = false;
        /// <summary>
        /// Sample count of segment 1 as last written by Download or Download2 (bytes / 2). The Trig
        /// methods derive sequence start and end offsets from it, so a download has to come before
        /// them.
        /// </summary>
        private int dummyWaveformLength = 0;
        /// <summary>
        /// Sample count of segment 2, the envelope itself; each sequence entry that plays segment 2
        /// ends at envelopeWaveformLength − 1.
        /// </summary>
        private int envelopeWaveformLength = 0;
        IResourceManager3 rm = new ResourceManager();
        /// <summary>
        /// Formatted I/O session opened in Connect; used for the IEEE 488.2 block transfers, the
        /// sequence-table rows and the direct writes in Trig. Close closes it along with the
        /// inherited IO.
        /// </summary>
        FormattedIO488 fIO = new FormattedIO488();
        /// <summary>
        /// Exposed through HardwareResource; Connect passes this instance to it and then reads
        /// Connected, SerialNumber and Options from it.
        /// </summary>
        HardwareResource hardwareResource = new HardwareResource();
        /// <summary>
        /// Sample rate in samples per second used to convert TriggerDelay seconds into granules; at
        /// this default one granule lasts 48 / 15,360,000 = 3.125 µs. SampleRate and
        /// ExternalFrequencyRaster update it, FrequencyRaster does not.
        /// </summary>
        double sampleRate = 15360000.0d;
        float amplitude = 1.5f;
        /// <summary>
        /// Whole granules of trigger delay, written by the TriggerDelay setter and read by Trig,
        /// Trig2 and Trig3; it stays zero until a delay is set.
        /// </summary>
        int DummyWaveformCount=0;

        double minSampleClock = 400E+6;
        double maxSampleClock = 1E+9;
        double offset = 1.5;
        /// <summary>
        /// Signed remainder left by TriggerDelay after whole granules are removed; a positive value
        /// delays channel 2, a zero or negative one delays channel 1.
        /// </summary>
        double iqDelay = 0;
        int preScaler;
        AwgTriggerSlope awgTriggerSlope;
        bool outputEnabled;
        /// <summary>
        /// Name passed to the last Download or Download2 call; it is stored and not sent to the
        /// instrument.
        /// </summary>
        string fileName = "";
        #endregion

        #region Hardware Resource and Identification

        public HardwareResource HardwareResource
        {
            get
            {
                return hardwareResource;
            }
        }
        #endregion

        #region ArbitraryWaveformGenerator

        /// <summary>
        /// Write-only. Splits the requested delay in seconds into DummyWaveformCount whole granules
        /// plus a signed remainder, then puts that remainder on one channel's coarse and fine arm
        /// delay and zeroes the other channel's. The granule part is applied later by the Trig
        /// methods, so set this before triggering and after any change to the sample rate.
        /// </summary>
        public override double TriggerDelay
        {
            set
            {
                // Duration of one granule in seconds: 3.125 µs at the default 15.36 MHz.
                double length = ((1 / this.sampleRate) * GRANULARITY_LENGTH);
                // The floor gives the granule count just below the requested delay. Example: 10
                // µs / 3.125 µs = 3.2, which gives 3.
                DummyWaveformCount = (int)Math.Floor(value / length);
                // Distances from the requested delay to the granule counts just below and just
                // above it; the nearer one wins, and a tie goes to the lower. Example: 12 µs gives
                // floor 3, left error 2.625 µs, right error 0.5 µs, so the count becomes 4.
                double leftError = Math.Abs(value - DummyWaveformCount * GRANULARITY_LENGTH * (1 / this.sampleRate));
                double rightError = Math.Abs(value - ((DummyWaveformCount + 1) * GRANULARITY_LENGTH * (1 / this.sampleRate)));
                DummyWaveformCount = leftError <= rightError ? DummyWaveformCount : DummyWaveformCount + 1;
                // Remainder after the whole granules. For 10 µs it is 10 − 3 × 3.125 = 0.625 µs;
                // for 12 µs it is 12 − 4 × 3.125 = −0.5 µs. For a non-negative delay, rounding to
                // the nearest granule keeps its size within half a granule.
                iqDelay = value - (DummyWaveformCount * GRANULARITY_LENGTH * (1 / this.sampleRate));
                // Set the instrument to the specified triggerDelay
                double coarseDelay;
                double fineDelay;
                // The sign picks the channel. The other channel's coarse and fine delays are set
                // to zero, so only the difference between the two channels remains.
                if (iqDelay > 0)
                {
                    // The coarse part is the remainder truncated to a multiple of 1e-14 s, and the
                    // fine part is what is left over. For 0.625 µs the quotient is about
                    // 62,500,000, so coarse is 6.25e-7 s and fine is near zero. At the default
                    // rate the remainder stays below about 1.56 µs, which keeps the quotient
                    // within int range.
                    coarseDelay = 1e-14 * (int)(iqDelay / 1e-14);
                    fineDelay = iqDelay - coarseDelay;
                    // Each of these four assignments queries that channel's maximum and clamps to
                    // it before sending.
                    OutputCoarseDelayChannel2 = coarseDelay;
                    OutputFineDelayChannel2 = fineDelay;
                    OutputCoarseDelayChannel1 = 0;
                    OutputFineDelayChannel1 = 0;
                    // Reads one entry from the instrument's error queue; the reply is not
                    // inspected here.
                    Query(":SYST:ERR?");
                }
                else
                {
                    // Same split applied to the magnitude of a zero or negative remainder. For
                    // −0.5 µs the quotient is 50,000,000, which puts 5e-7 s of coarse delay on
                    // channel 1.
                    coarseDelay = 1e-14 * (int)(Math.Abs(iqDelay) / 1e-14);
                    fineDelay = Math.Abs(iqDelay) - coarseDelay;
                    OutputCoarseDelayChannel1 = coarseDelay;
                    OutputFineDelayChannel1 = fineDelay;
                    OutputCoarseDelayChannel2 = 0;
                    OutputFineDelayChannel2 = 0;
                    Query(":SYST:ERR?");
                }
            }
        }

        /// <summary>
        /// Cached only; no command is sent. The value sets the granule duration in TriggerDelay, so
        /// change it before assigning the delay.
        /// </summary>
        public double SampleRate
        {
            get
            {
                return this.sampleRate;
            }
            set
            {
                sampleRate = value;
            }
        }

        /// <summary>
        /// The getter returns the cached value, not a reading from the instrument.
        /// </summary>
        public double Voltage
        {
            get
            {
                return amplitude;
            }
            set
            {
                // Stored as a float, then sent to channel 1 through AmplitudeChannel1, whose
                // command depends on channel 1's current output route.
                amplitude = (float)value;
                AmplitudeChannel1 = value;
            }
        }

        /// <summary>
        /// Cached only; setting it sends no command.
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
        /// Cached only; setting it sends no command.
        /// </summary>
        public AwgTriggerSlope TriggerSlope
        {
            get
            {
                return awgTriggerSlope;
            }
            set
            {
                awgTriggerSlope = value;
            }
        }

        public void InitializeRanges(InstrumentModel model)
        {
        }

        public override object Clone()
        {
            return this;
        }

        /// <summary>
        /// Setting switches both channel outputs on or off with two commands; the getter returns
        /// the cached value instead of querying.
        /// </summary>
        public override bool OutputEnabled
        {
            get
            {
                return outputEnabled;
            }
            set
            {
                this.outputEnabled = value;
                OutputStateChannel1 = value;
                OutputStateChannel2 = value;
            }
        }

        /// <summary>
        /// Write-only; the value goes to SendNumber with the channel 1 differential-offset header
        /// (DiffOffset2 does the same for channel 2).
        /// </summary>
        public double DiffOffset1
        {
            set
            {
                SendNumber(":OUTP1:DIOF ", value);
            }
        }

        public double DiffOffset2
        {
            set
            {
                SendNumber(":OUTP2:DIOF ", value);
            }
        }

        /// <summary>
        /// Write-only termination voltage for channel 1's DC output path; DCVoltTerm2 is the
        /// channel 2 counterpart.
        /// </summary>
        public double DCVoltTerm1
        {
            set
            {
                SendNumber(":DC1:VOLT:TERM ", value);
            }
        }
        public double DCVoltTerm2
        {
            set
            {
                SendNumber(":DC2:VOLT:TERM ", value);

            }
        }

        /// <summary>
        /// Write-only; true sends ON and false sends OFF for channel 1's complement output.
        /// </summary>
        public bool ComplementOutputState1
        {
            set
            {
                Send(":OUTP1:COMP " + ((value) ? "ON" : "OFF"));
            }
        }

        public bool ComplementOutputState2
        {
            set
            {
                Send(":OUTP2:COMP " + ((value) ? "ON" : "OFF"));
            }
        }

        /// <summary>
        /// Loads the waveform as segment 2, and a zero buffer of equal length as segment 1, on both
        /// channels after deleting every existing segment. At least 1000 samples are required;
        /// shorter input raises InvalidOperationException after *CLS has already gone out.
        /// </summary>
        public void Download(float[] waveformData, string instrumentFileName, bool selectWaveform = true)
        {
            // Clear Error Queue and Status Byte Register
            Send("*CLS");
            int dataIndex = 0;
            if (waveformData.Length < 1000)
            {
                throw new InvalidOperationException("waveform length too short");
            }
            // Two bytes per sample, so 1000 samples take 2000 bytes.
            byte[] data = new byte[waveformData.Length * 2];

            for (int i = 0; i < waveformData.Length; i++)
            {
                // Scale by 8191 and truncate toward zero, then shift left 2 bits, which leaves the
                // low two bits zero. Example: 1.0 → 8191 → 32764 (0x7FFC); 0.5 → 4095 → 16380;
                // −1.0 → −8191 → −32764.
                short asShort = (short)((8191f * waveformData[i]));
                short asShortShifted = (short)(asShort << 2);
                // Low byte first, then high byte: 32764 is stored as 0xFC, 0x7F.
                data[dataIndex++] = (byte)asShortShifted;
                data[dataIndex++] = (byte)(asShortShifted >> 8);
            }

            fileName = instrumentFileName;
            dataIndex = 0;
            // Zero samples encode as zero bytes, so segment 1 is silence as long as the envelope.
            byte[] dataZero = new byte[waveformData.Length * 2];
            for (int i = 0; i < waveformData.Length; i++)
            {
                short asShort = 0;
                short asShortShifted = (short)(asShort << 2);
                dataZero[dataIndex++] = (byte)asShortShifted;
                dataZero[dataIndex++] = (byte)(asShortShifted >> 8);
            }
            // Clears every segment on both channels so that the define commands below start from
            // an empty segment list.
            Send(":TRACe1:DELete:ALL");
            Send(":TRACe2:DELete:ALL");
            // Each call defines, fills, outputs and selects a segment, so after these four calls
            // segment 2 is the selected segment on both channels.
            DownloadWaveform(1, 1, dataZero.Length / 2, dataZero);
            DownloadWaveform(1, 2, data.Length / 2, data);
            DownloadWaveform(2, 1, dataZero.Length / 2, dataZero);
            DownloadWaveform(2, 2, data.Length / 2, data);
            // Stored as sample counts for the sequence offsets the Trig methods compute.
            this.dummyWaveformLength = dataZero.Length / 2;
            this.envelopeWaveformLength = data.Length / 2;
        }

        /// <summary>
        /// Same encoding, minimum length and segment order as Download, but segment 1 holds the
        /// last 480 envelope samples followed by the whole envelope, so samples cut from segment 1
        /// come from waveform data instead of zeros. The 1000-sample minimum guarantees that a
        /// 480-sample tail exists.
        /// </summary>
        public void Download2(float[] waveformData, string instrumentFileName, bool selectWaveform = true)
        {
            // Clear Error Queue and Status Byte Register
            Send("*CLS");
            int dataIndex = 0;
            if (waveformData.Length < 1000)
            {
                throw new InvalidOperationException("waveform length too short");
            }
            byte[] data = new byte[waveformData.Length * 2];

            for (int i = 0; i < waveformData.Length; i++)
            {
                short asShort = (short)((8191f * waveformData[i]));
                short asShortShifted = (short)(asShort << 2);
                data[dataIndex++] = (byte)asShortShifted;
                data[dataIndex++] = (byte)(asShortShifted >> 8);
            }

            fileName = instrumentFileName;
            dataIndex = 0;
            // N + 480 samples: the 960 extra bytes reserve a 480-sample prefix. Example: for N =
            // 1000, segment 1 has 1480 samples.
            byte[] dataZero = new byte[waveformData.Length * 2 + 960];
            // The full envelope is written after the prefix, at samples 480 to N + 479.
            dataIndex = 960;
            for (int i = 0; i < waveformData.Length; i++)
            {
                short asShort = (short)((8191f * waveformData[i]));
                short asShortShifted = (short)(asShort << 2);
                dataZero[dataIndex++] = (byte)asShortShifted;
                dataZero[dataIndex++] = (byte)(asShortShifted >> 8);
            }
            dataIndex = 0;
            // Fills the prefix with envelope samples N − 480 to N − 1. For N = 1000, segment 1
            // reads samples 520–999 and then 0–999.
            for (int i = 0; i < 480; i++)
            {
                short asShort = (short)((8191f * waveformData[waveformData.Length - 480 + i]));
                short asShortShifted = (short)(asShort << 2);
                dataZero[dataIndex++] = (byte)asShortShifted;
                dataZero[dataIndex++] = (byte)(asShortShifted >> 8);
            }
            Send(":TRACe1:DELete:ALL");
            Send(":TRACe2:DELete:ALL");
            DownloadWaveform(1, 1, dataZero.Length / 2, dataZero);
            DownloadWaveform(1, 2, data.Length / 2, data);
            DownloadWaveform(2, 1, dataZero.Length / 2, dataZero);
            DownloadWaveform(2, 2, data.Length / 2, data);
            // Here dummyWaveformLength − envelopeWaveformLength equals 480, the difference Trig3
            // uses for counts up to 10.
            this.dummyWaveformLength = dataZero.Length / 2;
            this.envelopeWaveformLength = data.Length / 2;
        }



        /// <summary>
        /// Sends its commands in the order define, write data, output, select; the final select
        /// leaves this segment active on the channel.
        /// </summary>
        private void DownloadWaveform(int channel, int segmentId, int sampleCount, byte[] byteArray)
        {
            fIO.WriteString(String.Format(":TRACe{0}:DEFine {1}," + sampleCount.ToString(), channel, segmentId), true);
            // WriteIEEEBlock sends the bytes as an IEEE 488.2 definite-length binary block; the
            // data starts at sample offset 0 of the segment.
            fIO.WriteIEEEBlock(String.Format(":TRAC{0}:DATA {1},0,", channel, segmentId), byteArray, true);
            fIO.WriteString(String.Format(":OUTPut{0} {1}", channel, segmentId), true);
            fIO.WriteString(String.Format(":TRACe{0}:SELect {1}", channel, segmentId), true);
        }
        /// <summary>
        /// Same steps as DownloadWaveform for one segment, but the define and data commands carry a
        /// combined channel header, and output and select are then sent separately for each
        /// channel.
        /// </summary>
        private void DownloadWaveformForAllChannels(int segmentId, int sampleCount, byte[] byteArray)
        {
            fIO.WriteString(String.Format(":TRACe1|2:DEFine {0}," + sampleCount.ToString(), segmentId), true);
            fIO.WriteIEEEBlock(String.Format(":TRACe1|2:DATA {0},0,", segmentId), byteArray, true);
            fIO.WriteString(String.Format(":OUTPut1 {0}", segmentId), true);
            fIO.WriteString(String.Format(":TRACe1:SELect {0}", segmentId), true);
            fIO.WriteString(String.Format(":OUTPut2 {0}", segmentId), true);
            fIO.WriteString(String.Format(":TRACe2:SELect {0}", segmentId), true);
        }

        /// <summary>
        /// Builds a text list with a comma before every value, so {1, −2} becomes ",1,−2" and an
        /// empty array gives an empty string.
        /// </summary>
        private string GetNumericValues(short[] data)
        {
            StringBuilder waveBuilder = new StringBuilder();
            long numberOfValues = data.Length;
            for (long i = 0; i < numberOfValues; i++)
            {
                waveBuilder.Append("," + data[i].ToString());
            }
            return waveBuilder.ToString();
        }

        /// <summary>
        /// Depends on earlier calls: the offsets come from the segment lengths stored by a download
        /// and from DummyWaveformCount set by TriggerDelay. After the mode is chosen, both channels
        /// are set to self-arming triggered mode, channel 1 is started, and the method throws the
        /// instrument's message if the error queue reports anything else than no error.
        /// </summary>
        public override void Trig()
        {
            var dcAmplitudeMaxChannel1 = DCAmplitudeMAX;
            var dcAmplitudeMinChannel1 = DCAmplitudeMIN;
            // The count set by TriggerDelay decides the branch: with no whole granule of delay the
            // envelope plays alone.
            if (DummyWaveformCount != 0)
            {
                // Entry 0 plays the last GRANULARITY_LENGTH samples of segment 1, repeated
                // DummyWaveformCount times, and entry 1 plays all of segment 2 once. Both channels
                // receive identical tables, so only the delay lines separate them.
                MakeSequence(1, 0, 268435456, 1, DummyWaveformCount, 1, dummyWaveformLength - GRANULARITY_LENGTH, dummyWaveformLength - 1);
                MakeSequence(1, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);
                MakeSequence(2, 0, 268435456, 1, DummyWaveformCount, 1, dummyWaveformLength - GRANULARITY_LENGTH, dummyWaveformLength - 1);
                MakeSequence(2, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);
                // Switches both channels to sequence mode (STS, which FunctionModeChannel1 reads
                // as STSequence) so the tables just written drive playback.
                Send(":FUNC1:MODE STS");
                Send(":FUNC2:MODE STS");
            }
            else
            {
                // With no whole granules, the tables are skipped: segment 2 is selected directly
                // and both channels run in arbitrary mode.
                fIO.WriteString(":TRACe1:SELect 2", true);
                fIO.WriteString(":TRACe2:SELect 2", true);
                Send(":FUNC1:MODE ARB");
                Send(":FUNC2:MODE ARB");
                // Waits five seconds, then sends *OPC? and reads the reply, which blocks until the
                // instrument reports that pending operations are complete.
                Thread.Sleep(5000);
                fIO.WriteString("*OPC?", true);
                fIO.ReadString();
            }
            // Self-arming plus triggered mode makes each channel wait for a trigger instead of
            // playing continuously; the trigger-mode setters send gate 0 and then continuous 0 for
            // each channel.
            Send(":INIT:CONT1:ENAB SELF");
            Send(":INIT:CONT2:ENAB SELF");
            TriggerModeChannel1 = AxieAwgTriggerMode.Triggered;
            TriggerModeChannel2 = AxieAwgTriggerMode.Triggered;
            // Only channel 1 is started here; Connect switched channel coupling on.
            Send(":INIT:IMM1");
            // One error-queue entry is read; a reply without the text "No error" becomes the
            // exception message.
            string errorMessage = Query(":SYST:ERR?");
            if (!errorMessage.Contains("No error"))
                throw new Exception(errorMessage);


        }

        /// <summary>
        /// Like Trig, but entry 0 plays 48 × DummyWaveformCount samples of segment 1 once instead
        /// of repeating one granule, and with zero granules it still uses sequence mode.
        /// </summary>
        public void Trig2()
        {
            var dcAmplitudeMaxChannel1 = DCAmplitudeMAX;
            var dcAmplitudeMinChannel1 = DCAmplitudeMIN;
            if (DummyWaveformCount != 0)
            {
                // The start offset is envelopeWaveformLength − 48 × count, and the end is
                // envelopeWaveformLength − 1. Example: N = 1000 and count 3 give offsets 856 to
                // 999, 144 samples. The start stays non-negative only while 48 × count ≤ N.
                MakeSequence(1, 0, 268435456, 1, 1, 1, envelopeWaveformLength - GRANULARITY_LENGTH * DummyWaveformCount, envelopeWaveformLength - 1);
                MakeSequence(1, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);
                MakeSequence(2, 0, 268435456, 1, 1, 1, envelopeWaveformLength - GRANULARITY_LENGTH * DummyWaveformCount, envelopeWaveformLength - 1);
                MakeSequence(2, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);
                Send(":FUNC1:MODE STS");
                Send(":FUNC2:MODE STS");
            }
            else
            {
                // Zero granules: entry 0 plays segment 1 from 0 to N − 1 once, then entry 1 plays
                // all of segment 2.
                MakeSequence(1, 0, 268435456, 1, 1, 1, 0, envelopeWaveformLength - 1);
                MakeSequence(1, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);
                MakeSequence(2, 0, 268435456, 1, 1, 1, 0, envelopeWaveformLength - 1);
                MakeSequence(2, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);
                Send(":FUNC1:MODE STS");
                Send(":FUNC2:MODE STS");
            }
            Send(":INIT:CONT1:ENAB SELF");
            Send(":INIT:CONT2:ENAB SELF");
            TriggerModeChannel1 = AxieAwgTriggerMode.Triggered;
            TriggerModeChannel2 = AxieAwgTriggerMode.Triggered;
            Send(":INIT:IMM1");
            string errorMessage = Query(":SYST:ERR?");
            if (!errorMessage.Contains("No error"))
                throw new Exception(errorMessage);


        }

        /// <summary>
        /// Sequence-mode variant that picks its offsets by comparing DummyWaveformCount with
        /// MINIMAL_GRANULARITY_COUNT. Both branches play entry 0 once, from a computed start to the
        /// last sample of segment 1, and then segment 2.
        /// </summary>
        public void Trig3()
        {
            var dcAmplitudeMaxChannel1 = DCAmplitudeMAX;
            var dcAmplitudeMinChannel1 = DCAmplitudeMIN;

            // Above 10 granules, the start lies 48 × count samples before the end of segment 1.
            // Example: dummy length 1480 and count 12 give 904 to 1479, 576 samples.
            if (DummyWaveformCount > MINIMAL_GRANULARITY_COUNT)
            {
                MakeSequence(1, 0, 268435456, 1, 1, 1, dummyWaveformLength - GRANULARITY_LENGTH * DummyWaveformCount, dummyWaveformLength - 1);
                MakeSequence(1, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);
                MakeSequence(2, 0, 268435456, 1, 1, 1, dummyWaveformLength - GRANULARITY_LENGTH * DummyWaveformCount, dummyWaveformLength - 1);
                MakeSequence(2, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);
                Send(":FUNC1:MODE STS");
                Send(":FUNC2:MODE STS");
            }
            else
            {
                // For counts up to 10, the start is dummyWaveformLength − envelopeWaveformLength −
                // 48 × count, which after Download2 is 480 − 48 × count. Example: N = 1000 and
                // count 3 give start 336 and end 1479, so 144 prefix samples and then the whole
                // envelope copy.
                MakeSequence(1, 0, 268435456, 1, 1, 1, dummyWaveformLength - envelopeWaveformLength - GRANULARITY_LENGTH * DummyWaveformCount, dummyWaveformLength - 1);
                MakeSequence(1, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);
                MakeSequence(2, 0, 268435456, 1, 1, 1, dummyWaveformLength - envelopeWaveformLength - GRANULARITY_LENGTH * DummyWaveformCount, dummyWaveformLength - 1);
                MakeSequence(2, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);
                Send(":FUNC1:MODE STS");
                Send(":FUNC2:MODE STS");
            }
            Send(":INIT:CONT1:ENAB SELF");
            Send(":INIT:CONT2:ENAB SELF");
            TriggerModeChannel1 = AxieAwgTriggerMode.Triggered;
            TriggerModeChannel2 = AxieAwgTriggerMode.Triggered;
            Send(":INIT:IMM1");
            string errorMessage = Query(":SYST:ERR?");
            if (!errorMessage.Contains("No error"))
                throw new Exception(errorMessage);


        }

        // Make a sequence
        private void MakeSequence(int channel, int index, int control, int seqLoop, int segLoop, int segId, int segStartOff, int segEndOff)
        {
            // Writes one sequence-table row for the channel, with fields in this order: row index,
            // control word, sequence loop count, segment loop count, segment id, start offset and
            // end offset in samples. The Trig methods write rows 0 and 1 on each channel.
            fIO.WriteString(string.Format(":SOURce:STABle{0}:DATA {1},{2},{3},{4},{5},{6},{7}", channel, index, control, seqLoop, segLoop,
                segId, segStartOff, segEndOff), true);
        }

        /// <summary>
        /// Opens the VISA session once, then validates and configures the instrument. When already
        /// connected, a call skips the open but still refreshes hardwareResource and repeats the
        /// option checks and the output setup.
        /// </summary>
        public override void Connect(string address)
        {
            // A null, empty or whitespace address is rejected before any I/O, outside the try
            // block.
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new InvalidOperationException("Address can not be empty");
            }
            try
            {
                if (!isConnected)
                {
                    // Opens with NO_LOCK and a 10000 ms timeout in the option string; the opened
                    // session becomes fIO's I/O, and base.Connect then connects the inherited
                    // helpers to the same address.
                    fIO.IO = (IMessage)rm.Open(address, AccessMode.NO_LOCK, 0, "Timeout = 10000");
                    base.Connect(address);
                }

                // Passes this instance to hardwareResource; its Connected flag chooses the branch
                // below, and its serial number and options are read afterwards.
                hardwareResource.UpdateConnection(this);

                if (hardwareResource.Connected)
                {
                    hardwareResource.Connected = true;
                    isConnected = true;
                    this.Log.Info("M8190A is connected: " + hardwareResource.SerialNumber);
                    // Both option checks throw inside the try, so a missing option ends in the
                    // catch below, which resets isConnected to false and wraps the message,
                    // although isConnected was set true just above.
                    if (!hardwareResource.Options.Contains("002"))
                        throw new Exception("No 002 Option,can not be be used as the envelope signal generator with accuate trigger delay adjust ability");
                    if (!hardwareResource.Options.Contains("AMP"))
                        throw new Exception("No AMP option, can be be used as the envelope signal generator");
                    // Couples the channels, sets precision DAC width on both and routes both
                    // outputs to the DC path. AmplitudeChannel1/2 and the offset properties choose
                    // their commands from this route.
                    ChannelCoupling = true;
                    AxieAwgOutputDacWidthChannel1 = AxieAwgOutputDacWidth.WPRecision;
                    AxieAwgOutputDacWidthChannel2 = AxieAwgOutputDacWidth.WPRecision;
                    OutputRouteChannel1 = AxieAwgOutputRoute.DC;
                    OutputRouteChannel2 = AxieAwgOutputRoute.DC;
                }
                else
                {
                    hardwareResource.Connected = false;
                    isConnected = false;
                    this.Log.WriteLine(TraceLevel.Warning, "M8190A is not connected");
                }
            }
            catch (Exception e)
            {
                // Any exception raised inside the try is rethrown as a plain Exception with its
                // message appended; the original exception is not attached as the inner exception.
                isConnected = false;
                throw new Exception("M8190A Initialization Error: Verify Connectivity in Keysight Connection Expert.\n" + e.Message);
            }
        }

        /// <summary>
        /// Returns the cached flag without querying the instrument.
        /// </summary>
        public override bool IsConnected()
        {
            return isConnected;
        }

        public override void Close()
        {
            // Clears the connection flags and closes the VISA sessions opened in Connect.
            hardwareResource.Connected = false;
            isConnected = false;
            fIO.IO?.Close();
            this.IO?.Close();
        }
        #endregion

        #region Instrument Commands

        #region Switch Controls

        /// <summary>
        /// Stops channel 1, then channel 2.
        /// </summary>
        public void Abort()
        {
            AbortChannel1();
            AbortChannel2();
        }

        private void AbortChannel1()
        {
            Send(":ABOR1");
        }

        private void AbortChannel2()
        {
            Send(":ABOR2");
        }

        /// <summary>
        /// Queries the lower limit of the external sample clock; ExternalSampleFrequencyMax reads
        /// the upper one.
        /// </summary>
        public double ExternalSampleFrequencyMin
        {
            get
            {
                double value = QueryNumber("FREQuency:RASTer:EXTernal? MIN");
                return value;
            }
        }



        public double ExternalSampleFrequencyMax
        {
            get
            {
                double value = QueryNumber("FREQuency:RASTer:EXTernal? MAX");
                return value;
            }
        }

        /// <summary>
        /// The getter reads the coupling state as a number and reports true only for 1; the setter
        /// sends 1 or 0.
        /// </summary>
        public bool ChannelCoupling
        {
            get
            {
                int state = (int)QueryNumber(":INST:COUP:STAT?");
                if (state == 1)
                    return true;
                else
                    return false;
            }
            set
            {
                string sendstring = (value ? ":INST:COUP:STAT 1" : ":INST:COUP:STAT 0");
                Send(sendstring);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgReferenceSource ReferenceSource
        {
            get
            {
                // Maps the reply by prefix; any reply it does not recognise reads as External.
                string state = Query(":ROSC:SOUR?");
                if (state.StartsWith("EXT"))
                    return AxieAwgReferenceSource.External;
                if (state.StartsWith("INT"))
                    return AxieAwgReferenceSource.Internal;
                if (state.StartsWith("AXI"))
                    return AxieAwgReferenceSource.Axi;
                return AxieAwgReferenceSource.External;

            }
            set
            {
                // Any other enum value sends nothing.
                if (value == AxieAwgReferenceSource.Axi)
                    Send(":ROSC:SOUR AXI");
                else if (value == AxieAwgReferenceSource.External)
                    Send(":ROSC:SOUR EXT");
                else if (value == AxieAwgReferenceSource.Internal)
                    Send(":ROSC:SOUR INT");
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double ReferenceFrequency
        {
            get
            {
                double value = QueryNumber(":ROSC:FREQ?");
                return value;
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
                // Internal raster frequency. Unlike ExternalFrequencyRaster, setting it leaves
                // sampleRate unchanged, so TriggerDelay keeps using the previous rate.
                double value = QueryNumber("FREQuency:RASTer?");
                return value;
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
                // Alias of FrequencyRaster in both directions.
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
                double value = QueryNumber("FREQuency:RASTer:EXTernal?");
                return value;
            }
            set
            {
                SendNumber("FREQuency:RASTer:EXTernal ", value);
                // Keeps sampleRate in step with the external clock so that TriggerDelay converts
                // seconds into granules at this rate.
                this.sampleRate = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgChannelClockSource FrequencyRasterSource1
        {
            get
            {
                // Prefix match; any reply it does not recognise reads as Internal.
                // FrequencyRasterSource2 behaves the same for channel 2.
                string state = Query(":FREQuency:RASTer:SOURce1?");
                if (state.StartsWith("EXT"))
                    return AxieAwgChannelClockSource.External;
                if (state.StartsWith("INT"))
                    return AxieAwgChannelClockSource.Internal;
                return AxieAwgChannelClockSource.Internal;

            }
            set
            {
                if (value == AxieAwgChannelClockSource.Internal)
                    Send(":FREQuency:RASTer:SOURce1 INT");
                else if (value == AxieAwgChannelClockSource.External)
                    Send(":FREQuency:RASTer:SOURce1 EXT");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgChannelClockSource FrequencyRasterSource2
        {
            get
            {
                string state = Query(":FREQuency:RASTer:SOURce2?");
                if (state.StartsWith("EXT"))
                    return AxieAwgChannelClockSource.External;
                if (state.StartsWith("INT"))
                    return AxieAwgChannelClockSource.Internal;
                return AxieAwgChannelClockSource.Internal;

            }
            set
            {
                if (value == AxieAwgChannelClockSource.Internal)
                    Send(":FREQuency:RASTer:SOURce2 INT");
                else if (value == AxieAwgChannelClockSource.External)
                    Send(":FREQuency:RASTer:SOURce2 EXT");
            }
        }



        /// <summary>
        /// These four limit properties read channel 1's coarse and fine arm delay maximum and
        /// minimum.
        /// </summary>
        public double ChannelCoarseDelayMAX
        {
            get
            {
                double value = QueryNumber(":ARM:CDEL1? MAX");
                return value;
            }
        }

        public double ChannelCoarseDelayMin
        {
            get
            {
                double value = QueryNumber(":ARM:CDEL1? MIN");
                return value;
            }
        }

        public double ChannelFineDelayMAX
        {
            get
            {
                double value = QueryNumber(":ARM:DEL1? MAX");
                return value;
            }
        }

        public double ChannelFineDelayMin
        {
            get
            {
                double value = QueryNumber(":ARM:DEL1? MIN");
                return value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool OutputStateChannel1
        {
            get
            {
                // The reply is parsed as a number; 1 means on and any other value off.
                double state = QueryNumber(":OUTP1?");
                return state == 1;
            }
            set
            {
                Send(":OUTP1 " + ((value) ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool OutputStateChannel2
        {
            get
            {
                double state = QueryNumber(":OUTP2?");
                return state == 1;
            }
            set
            {
                Send(":OUTP2 " + ((value) ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgOutputRoute OutputRouteChannel1
        {
            get
            {
                string state = "";
                state = Query(":OUTPut1:ROUTe?");
                // DAC is tested before AC and DC; a reply that matches none of them reads as
                // Direct.
                if (state.StartsWith("DAC"))
                {
                    return AxieAwgOutputRoute.Direct;
                }
                else if (state.StartsWith("AC"))
                {
                    return AxieAwgOutputRoute.AC;
                }
                else if (state.StartsWith("DC"))
                {
                    return AxieAwgOutputRoute.DC;
                }

                return AxieAwgOutputRoute.Direct;

            }
            set
            {
                // Direct maps to the DAC route command; any other value sends nothing.
                if (value == AxieAwgOutputRoute.Direct)
                    Send(":OUTPut1:ROUTe DAC");
                else if (value == AxieAwgOutputRoute.AC)
                    Send(":OUTPut1:ROUTe AC");
                else if (value == AxieAwgOutputRoute.DC)
                    Send(":OUTPut1:ROUTe DC");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgOutputRoute OutputRouteChannel2
        {
            get
            {
                string state = "";
                state = Query(":OUTPut2:ROUTe?");
                if (state.StartsWith("DAC"))
                {
                    return AxieAwgOutputRoute.Direct;
                }
                else if (state.StartsWith("AC"))
                {
                    return AxieAwgOutputRoute.AC;
                }
                else if (state.StartsWith("DC"))
                {
                    return AxieAwgOutputRoute.DC;
                }

                return AxieAwgOutputRoute.Direct;

            }
            set
            {
                if (value == AxieAwgOutputRoute.Direct)
                    Send(":OUTPut2:ROUTe DAC");
                else if (value == AxieAwgOutputRoute.AC)
                    Send(":OUTPut2:ROUTe AC");
                else if (value == AxieAwgOutputRoute.DC)
                    Send(":OUTPut2:ROUTe DC");
            }
        }

        public AxieAwgOutputDacWidth AxieAwgOutputDacWidthChannel1
        {
            get
            {
                string state = "";
                state = Query(":TRAC1:DWID?");
                // Compared in upper case so either case of reply matches; any reply it does not
                // recognise reads as WPRecision.
                if (state.ToUpper().StartsWith("WPR"))
                {
                    return AxieAwgOutputDacWidth.WPRecision;
                }
                else if (state.ToUpper().StartsWith("WSP"))
                {
                    return AxieAwgOutputDacWidth.WSPeed;
                }
                return AxieAwgOutputDacWidth.WPRecision;
            }
            set
            {
                // Sends the enum member name as the parameter, so WPRecision goes out as
                // ":TRAC1:DWID WPRecision".
                Send(":TRAC1:DWID " + value.ToString());
            }
        }

        public AxieAwgOutputDacWidth AxieAwgOutputDacWidthChannel2
        {
            get
            {
                string state = "";
                state = Query(":TRAC2:DWID?");
                if (state.ToUpper().StartsWith("WPR"))
                {
                    return AxieAwgOutputDacWidth.WPRecision;
                }
                else if (state.ToUpper().StartsWith("WSP"))
                {
                    return AxieAwgOutputDacWidth.WSPeed;
                }
                return AxieAwgOutputDacWidth.WPRecision;
            }
            set
            {
                Send(":TRAC2:DWID " + value.ToString());
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgDacFormat DacFormatChannel1
        {
            get
            {
                // Prefixes are tested in the order DNRZ, DOUB, NRZ, RZ; any reply it does not
                // recognise reads as DNRZ.
                string state = Query("DAC1:FORM?");
                if (state.StartsWith("DNRZ"))
                    return AxieAwgDacFormat.DNRZ;
                if (state.StartsWith("DOUB"))
                    return AxieAwgDacFormat.Doublet;
                if (state.StartsWith("NRZ"))
                    return AxieAwgDacFormat.NRZ;
                if (state.StartsWith("RZ"))
                    return AxieAwgDacFormat.RZ;
                return AxieAwgDacFormat.DNRZ;

            }
            set
            {
                if (value == AxieAwgDacFormat.DNRZ)
                    Send("DAC1:FORM DNRZ");
                else if (value == AxieAwgDacFormat.Doublet)
                    Send("DAC1:FORM DOUBlet");
                else if (value == AxieAwgDacFormat.NRZ)
                    Send("DAC1:FORM NRZ");
                else if (value == AxieAwgDacFormat.RZ)
                    Send("DAC1:FORM RZ");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgDacFormat DacFormatChannel2
        {
            get
            {
                string state = Query("DAC2:FORM?");
                if (state.StartsWith("DNRZ"))
                    return AxieAwgDacFormat.DNRZ;
                if (state.StartsWith("DOUB"))
                    return AxieAwgDacFormat.Doublet;
                if (state.StartsWith("NRZ"))
                    return AxieAwgDacFormat.NRZ;
                if (state.StartsWith("RZ"))
                    return AxieAwgDacFormat.RZ;
                return AxieAwgDacFormat.DNRZ;
            }
            set
            {
                if (value == AxieAwgDacFormat.DNRZ)
                    Send("DAC2:FORM DNRZ");
                else if (value == AxieAwgDacFormat.Doublet)
                    Send("DAC2:FORM DOUBlet");
                else if (value == AxieAwgDacFormat.NRZ)
                    Send("DAC2:FORM NRZ");
                else if (value == AxieAwgDacFormat.RZ)
                    Send("DAC2:FORM RZ");
            }
        }

        /// <summary>
        /// Channel 1 DC amplitude upper limit; the three Trig methods query it and its MIN
        /// counterpart before building their sequences.
        /// </summary>
        private double DCAmplitudeMAX
        {
            get
            {
                double value = QueryNumber(":DC1:VOLT:AMPL? MAX");
                return value;
            }
        }

        private double DCAmplitudeMIN
        {
            get
            {
                double value = QueryNumber(":DC1:VOLT:AMPL? MIN");
                return value;
            }
        }

        private double DCOffsetMAX
        {
            get
            {
                double value = QueryNumber(":DC1:VOLT:OFFS? MAX");
                return value;
            }
        }

        private double DCOffsetMIN
        {
            get
            {
                double value = QueryNumber(":DC1:VOLT:OFFS? MIN");
                return value;
            }
        }

        public double AmplitudeChannel1
        {
            get
            {
                // The route is queried on every access. The AC, DC or DAC branch is chosen by a
                // test on the reply: it starts with AC, or holds DC.
                string outRoute = Query(":OUTP1:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    double amplitudeAC = QueryNumber(":AC1:VOLT:AMPL?");
                    return amplitudeAC;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                {
                    double amplitudeDC = QueryNumber(":DC1:VOLT:AMPL?");
                    return amplitudeDC;
                }
                double value = QueryNumber(":DAC1:VOLT:AMPL?");
                return value;
            }
            set
            {
                // Same route dispatch as the getter. A DAC reply contains no "DC" substring, so it
                // falls to the last branch; the AC command uses the short form and the DC and DAC
                // commands the long form.
                string outRoute = Query(":OUTP1:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    SendNumber(":AC1:VOLT:AMPL ", value);
                }
                else if (outRoute.ToUpper().Contains("DC"))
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
        /// Channel 2 counterpart of AmplitudeChannel1, with the same route dispatch.
        /// </summary>
        public double AmplitudeChannel2
        {
            get
            {
                string outRoute = Query(":OUTP2:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    double amplitudeAC = QueryNumber(":AC2:VOLT:AMPL?");
                    return amplitudeAC;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                {
                    double amplitudeDC = QueryNumber(":DC2:VOLT:AMPL?");
                    return amplitudeDC;
                }
                double value = QueryNumber(":DAC2:VOLT:AMPL?");
                return value;
            }
            set
            {
                string outRoute = Query(":OUTP2:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    SendNumber(":AC2:VOLT:AMPL ", value);
                }
                else if (outRoute.ToUpper().Contains("DC"))
                {
                    SendNumber(":DC2:VOLTage:AMPLitude ", value);
                }
                else
                {
                    SendNumber(":DAC2:VOLTage:AMPLitude ", value);
                }
            }
        }

        public double AmplitudeOffsetChannel1
        {
            get
            {
                // With an AC route the getter reports 0, and the setter returns without sending
                // anything, since no offset command is issued for that path.
                string outRoute = Query(":OUTP1:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    return 0;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                {
                    double offsetDC = QueryNumber(":DC1:VOLT:OFFS?");
                    return offsetDC;
                }
                double value = QueryNumber(":DAC1:VOLT:OFFS?");
                return value;
            }
            set
            {
                string outRoute = Query(":OUTP1:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    return;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                {
                    SendNumber(":DC1:VOLT:OFFS ", value);
                }
                else
                {
                    SendNumber(":DAC1:VOLT:OFFS ", value);
                }
            }
        }


        public double AmplitudeOffsetChannel2
        {
            get
            {
                string outRoute = Query(":OUTP2:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    return 0;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                {
                    double offsetDC = QueryNumber(":DC2:VOLT:OFFS?");
                    return offsetDC;
                }
                double value = QueryNumber(":DAC2:VOLT:OFFS?");
                return value;
            }
            set
            {
                string outRoute = Query(":OUTP2:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    return;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                {
                    SendNumber(":DC2:VOLT:OFFS ", value);
                }
                else
                {
                    SendNumber(":DAC2:VOLT:OFFS ", value);
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputFineDelayChannel1
        {
            get
            {
                double value = QueryNumber(":ARM:DEL1?");
                return value;
            }
            set
            {
                // Values above the instrument's reported maximum are clamped to it; the maximum is
                // queried again on every set.
                double max = QueryNumber(":ARM:DEL1? max");
                if (value > max) { value = max; }
                SendNumber(":ARM:DEL1 ", value);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputFineDelayChannel2
        {
            get
            {
                double value = QueryNumber(":ARM:DEL2?");
                return value;
            }
            set
            {
                double max = QueryNumber(":ARM:DEL2? max");
                if (value > max) { value = max; }
                SendNumber(":ARM:DEL2 ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputCoarseDelayChannel1
        {
            get
            {
                double value = QueryNumber(":ARM:CDEL1?");
                return value;
            }
            set
            {
                // Same clamp as the fine delay, against the coarse delay maximum; TriggerDelay
                // writes through these setters.
                double max = QueryNumber(":ARM:CDEL1? max");
                if (value > max) { value = max; }
                SendNumber(":ARM:CDEL1 ", value);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputCoarseDelayChannel2
        {
            get
            {
                double value = QueryNumber(":ARM:CDEL2?");
                return value;
            }
            set
            {
                double max = QueryNumber(":ARM:CDEL2? max");
                if (value > max) { value = max; }
                SendNumber(":ARM:CDEL2 ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool ReducedNoiseFloorChannel1
        {
            get
            {
                // Reduced-noise-floor state parsed as a number; 1 means on.
                double value = QueryNumber(":ARM:RNO1?");
                return value == 1;
            }
            set
            {
                Send(":ARM:RNO1 " + ((value) ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool ReducedNoiseFloorChannel2
        {
            get
            {
                double value = QueryNumber(":ARM:RNO2?");
                return value == 1;
            }
            set
            {
                Send(":ARM:RNO2 " + ((value) ? "ON" : "OFF"));
            }
        }

        /// <summary>
        /// The four marker 1 sync and sample level properties pass values straight to and from the
        /// instrument.
        /// </summary>
        public double Marker1SyncVoltageAmplitude
        {
            get
            {
                double value = QueryNumber(":MARK1:SYNC:VOLT:AMPL?");
                return value;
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
                double value = QueryNumber(":MARK1:SYNC:VOLT:OFFS?");
                return value;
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
                double value = QueryNumber(":MARK1:SAMP:VOLT:AMPL?");
                return value;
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
                double value = QueryNumber(":MARK1:SAMP:VOLT:OFFS?");
                return value;
            }
            set
            {
                SendNumber(":MARK1:SAMP:VOLT:OFFS ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgSequenceMode FunctionModeChannel1
        {
            get
            {
                string value = Query(":FUNC1:MODE?");
                if (value.StartsWith("ARB"))
                    return AxieAwgSequenceMode.Arbitrary;
                // STSC is tested before STS because a scenario reply also begins with STS; any
                // reply it does not recognise reads as Arbitrary.
                if (value.StartsWith("STSC"))
                    return AxieAwgSequenceMode.STScenario;
                if (value.StartsWith("STS"))
                    return AxieAwgSequenceMode.STSequence;
                return AxieAwgSequenceMode.Arbitrary;

            }
            set
            {
                if (value == AxieAwgSequenceMode.Arbitrary)
                    Send(":FUNC1:MODE ARBitrary");
                else if (value == AxieAwgSequenceMode.STSequence)
                    Send(":FUNC1:MODE STSequence");
                else if (value == AxieAwgSequenceMode.STScenario)
                    Send(":FUNC1:MODE STSCenario");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgSequenceMode FunctionModeChannel2
        {
            get
            {
                string value = Query(":FUNC2:MODE?");
                if (value.StartsWith("ARB"))
                    return AxieAwgSequenceMode.Arbitrary;
                if (value.StartsWith("STSC"))
                    return AxieAwgSequenceMode.STScenario;
                if (value.StartsWith("STS"))
                    return AxieAwgSequenceMode.STSequence;
                return AxieAwgSequenceMode.Arbitrary;

            }
            set
            {
                if (value == AxieAwgSequenceMode.Arbitrary)
                    Send(":FUNC2:MODE ARBitrary");
                else if (value == AxieAwgSequenceMode.STSequence)
                    Send(":FUNC2:MODE STSequence");
                else if (value == AxieAwgSequenceMode.STScenario)
                    Send(":FUNC2:MODE STSCenario");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgArmMode ArmingModeChannel1
        {
            get
            {
                // A reply starting with SELF reads as Self; ARM or anything else reads as Armed.
                string value = Query(":INITiate:CONTinuous1:ENABle?");
                if (value.StartsWith("SELF"))
                    return AxieAwgArmMode.Self;
                if (value.StartsWith("ARM"))
                    return AxieAwgArmMode.Armed;
                return AxieAwgArmMode.Armed;

            }
            set
            {
                if (value == AxieAwgArmMode.Armed)
                    Send(":INITiate:CONTinuous1:ENABle ARMed");
                else if (value == AxieAwgArmMode.Self)
                    Send(":INITiate:CONTinuous1:ENABle SELF");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgArmMode ArmingModeChannel2
        {
            get
            {
                string value = Query(":INITiate:CONTinuous2:ENABle?");
                if (value.StartsWith("SELF"))
                    return AxieAwgArmMode.Self;
                if (value.StartsWith("ARM"))
                    return AxieAwgArmMode.Armed;
                return AxieAwgArmMode.Armed;

            }
            set
            {
                if (value == AxieAwgArmMode.Armed)
                    Send(":INITiate:CONTinuous2:ENABle ARMed");
                else if (value == AxieAwgArmMode.Self)
                    Send(":INITiate:CONTinuous2:ENABle SELF");
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgTriggerMode TriggerModeChannel1
        {
            get
            {
                // Continuous takes precedence: continuous 1 reads as Continuous whatever the gate
                // state; otherwise gate 0 is Triggered and any other gate value Gated.
                double continuous = QueryNumber(":INIT:CONT1?");
                double gated = QueryNumber(":INIT:GATE1?");
                if (continuous == 1)
                    return AxieAwgTriggerMode.Continuous;
                if (gated == 0)
                    return AxieAwgTriggerMode.Triggered;
                return AxieAwgTriggerMode.Gated;
            }
            set
            {
                if (value == AxieAwgTriggerMode.Continuous)
                    Send(":INIT:CONT1 1");
                else if (value == AxieAwgTriggerMode.Triggered)
                {
                    // Triggered and gated both set the gate state before clearing continuous mode;
                    // Continuous sends continuous 1 and leaves the gate as it was.
                    Send(":INIT:GATE1 0");
                    Send(":INIT:CONT1 0");
                }
                else//Gate
                {
                    Send(":INIT:GATE1 1");
                    Send(":INIT:CONT1 0");
                }
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgTriggerMode TriggerModeChannel2
        {
            get
            {
                double continuous = QueryNumber(":INIT:CONT2?");
                double gated = QueryNumber(":INIT:GATE2?");
                if (continuous == 1)
                    return AxieAwgTriggerMode.Continuous;
                if (gated == 0)
                    return AxieAwgTriggerMode.Triggered;
                return AxieAwgTriggerMode.Gated;
            }
            set
            {
                if (value == AxieAwgTriggerMode.Continuous)
                    Send(":INIT:CONT2 1");
                else if (value == AxieAwgTriggerMode.Triggered)
                {
                    Send(":INIT:GATE2 0");
                    Send(":INIT:CONT2 0");
                }
                else//Gate
                {
                    Send(":INIT:GATE2 1");
                    Send(":INIT:CONT2 0");
                }
            }
        }
        #endregion
        #endregion
    }
}
