/*
 * Drives a two-channel arbitrary waveform generator over a VISA session so that it plays one
 * envelope waveform, with a trigger delay set finer than one sample. Connect opens the session,
 * checks the installed options and sets channel coupling, DAC width and DC routing. A Download
 * method then writes 16-bit samples into segments 1 and 2 of both channels and records their
 * lengths in fields. A Trig method reads those lengths to build each channel's sequence table and
 * start playback. The TriggerDelay setter splits a delay into whole samples, which Trig3 uses, and
 * a remainder that goes to the output delay registers.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Ivi.Visa.Interop;

namespace SignalStudio.Hardware.EnvelopePlayback
{
    /// <summary>
    /// Exported through MEF as an Instrument; the NonShared policy gives each import its own
    /// instance, so the cached fields below are per instance.
    /// </summary>
    [Export(typeof(Instrument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class M8190AEnvelopeSignalGenerator3 : ArbitraryWaveformGenerator
    {
        /// <summary>
        /// Read and written only through the Voltage property; no command in this class sends this
        /// value to the instrument.
        /// </summary>
        private double amplitude = 1.5;
        /// <summary>
        /// Connect fills this through UpdateConnection; its Connected flag and Options string
        /// decide whether Connect goes on to configure the outputs.
        /// </summary>
        private HardwareResource hardwareResource = new HardwareResource();
        /// <summary>
        /// Set only in Connect's connected branch and cleared by Close or by any failure inside
        /// Connect; a repeat Connect returns early while it is true.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// TriggerDelay takes its sample period as 1 / sampleRate, so the 15.36 MHz default gives a
        /// period of about 65.1 ns. It changes through SampleRate, which sends nothing, or through
        /// ExternalFrequencyRaster, which also programs the instrument.
        /// </summary>
        private double sampleRate = 15360000;
        /// <summary>
        /// Read and written only through VoltageOffset, like amplitude; nothing here sends it.
        /// </summary>
        private double offset = 1.5;
        /// <summary>
        /// Sample count of segment 1, set by Download and Download2 but not by Download3, so after
        /// Download3 it still holds the earlier value. Trig builds its segment 1 slice offsets from
        /// it.
        /// </summary>
        private int dummyWaveformLength = 0;
        /// <summary>
        /// Sample count of segment 2, set by every Download method. Each Trig method uses it for
        /// end offsets, and Trig3 also adds it to the idle length.
        /// </summary>
        private int envelopeWaveformLength = 0;
        /// <summary>
        /// Created in Connect together with fIO and used there to open the session.
        /// </summary>
        IResourceManager3 rm;
        /// <summary>
        /// Carries the segment and sequence table writes directly rather than going through Send.
        /// The Download, Trig and sequence methods therefore need a prior successful Connect, or
        /// fIO is still null.
        /// </summary>
        IFormattedIO488 fIO;
        /// <summary>
        /// Length in samples of the segment 1 slice that Trig and Trig2 place before the envelope,
        /// counted once per DummyWaveformCount.
        /// </summary>
        const int GRANULARITY_LENGTH = 48;
        const double IQ_DELAY_RANGE = 0.00000001;

        /// <summary>
        /// Starts at 0, and Trig sets it to 1. Trig2 reads it to pick its branch, so Trig2 behaves
        /// differently before and after any Trig call on this instance.
        /// </summary>
        int DummyWaveformCount = 0;
        double iqDelay = 0;
        /// <summary>
        /// Whole-sample part of the trigger delay, written by TriggerDelay and read by Trig3. It is
        /// negative when the requested delay rounds below zero.
        /// </summary>
        int DelaySampleCount = 0;
        int preScaler = 0;
        /// <summary>
        /// Stored and returned by TriggerSlope only; no command in this class sends it.
        /// </summary>
        AwgTriggerSlope awgTriggerSlope;
        const int MINIMAL_GRANULARITY_COUNT = 10;
        /// <summary>
        /// Cached state returned by OutputEnabled. The getter never asks the instrument, so it can
        /// differ from the real outputs after Reset or after direct OutputStateChannel1/2 writes.
        /// </summary>
        bool outputEnabled = false;
        private string fileName = "";
      

        /// <summary>
        /// Exposes the resource that Connect updates; Connect's log lines read its serial number,
        /// firmware revision and options.
        /// </summary>
        public HardwareResource HardwareResource
        {
            get { return hardwareResource; }
        }

        public M8190AEnvelopeSignalGenerator3()
            : base()
        {
        }

        public M8190AEnvelopeSignalGenerator3(string address)
        {
        }

        /// <summary>
        /// Splits a delay into whole sample periods (DelaySampleCount, used by Trig3) plus a
        /// sub-sample remainder set on the channel output delays. The floor is taken first, for
        /// negative delays too, and the next two lines round to the nearest sample, with ties
        /// going to the lower count.
        /// </summary>
        public override double TriggerDelay
        {
            set
            {
                DelaySampleCount = (int)Math.Floor(value / (1.0 / sampleRate));
                double remainDelay1 = Math.Abs(value - DelaySampleCount * (1.0 / sampleRate));
                double remainDelay2 = Math.Abs(value - (DelaySampleCount + 1) * (1.0 / sampleRate));
                DelaySampleCount = remainDelay1 <= remainDelay2 ? DelaySampleCount : DelaySampleCount + 1;
                // Worked example at 15.36 MHz (period about 65.104 ns) with value = 100 ns. The
                // floored count is 1, with remainders of 34.9 ns and 30.2 ns, so the count
                // becomes 2. That leaves iqDelay = 100 - 130.208 = -30.208 ns.
                iqDelay = value - DelaySampleCount * (1.0 / sampleRate);

                // A positive remainder delays channel 2. A zero or negative remainder delays
                // channel 1 by its magnitude. The other channel's coarse and fine delays are
                // zeroed so that only one channel carries the offset. In the 100 ns example
                // iqDelay is -30.208 ns, so channel 1 takes it.
                if (iqDelay > 0)
                {
                    // Truncating to a whole multiple of 1e-14 s gives the coarse part, and the
                    // small rest goes to the fine register. Rounding keeps the remainder within
                    // half a sample period, so the int cast holds for sample rates above about 23
                    // kHz. Below that, the remainder can pass the int limit of about 21.47 µs in
                    // 1e-14 steps.
                    double coarseDelay = 1e-14 * (int)(iqDelay / 1e-14);
                    double fineDelay = iqDelay - coarseDelay;

                    // Each delay setter first queries the instrument maximum and caps the value to
                    // it, so every setter here costs a query and a send.
                    OutputCoarseDelayChannel2 = coarseDelay;
                    OutputFineDelayChannel2 = fineDelay;

                    OutputCoarseDelayChannel1 = 0;
                    OutputFineDelayChannel1 = 0;

                    // The reply is read and dropped; SCPI's SYST:ERR? removes the entry it
                    // reports, so one error raised by the delay writes leaves the queue before any
                    // later check.
                    this.Query(":SYST:ERR?"); // fineDelay must be equal to i * 1E-14
                }
                else
                {
                    // Same split on the magnitude. For the -30.208 ns example that is about 3.02
                    // million steps of 1e-14 s as the coarse part, with the fine part the leftover
                    // below one step.
                    double coarseDelay = 1e-14 * (int)(Math.Abs(iqDelay) / 1e-14);
                    double fineDelay = Math.Abs(iqDelay) - coarseDelay;

                    OutputCoarseDelayChannel1 = coarseDelay;
                    OutputFineDelayChannel1 = fineDelay;

                    OutputCoarseDelayChannel2 = 0;
                    OutputFineDelayChannel2 = 0;
                    this.Query(":SYST:ERR?"); // fineDelay must be equal to i * 1E-14
                }
            }
        }

        /// <summary>
        /// Changes only the cached rate that TriggerDelay reads; the instrument's raster is set
        /// through FrequencyRaster or ExternalFrequencyRaster. Set it before TriggerDelay, because
        /// that setter uses the rate at once.
        /// </summary>
        public double SampleRate
        {
            get
            {
                return sampleRate;
            }
            set
            {
                sampleRate = value;
            }
        }

        public double Voltage
        {
            get
            {
                return amplitude;
            }
            set
            {
                amplitude = value;
            }
        }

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

        #region instrument common methods

        public override void InitializeRanges(InstrumentModel model)
        {
        }

        public override object Clone()
        {
            return this;
        }


        /// <summary>
        /// Both channels switch together, and the cached flag is stored before either command is
        /// sent.
        /// </summary>
        public override bool OutputEnabled
        {
            get
            {
                return outputEnabled;
            }
            set
            {
                outputEnabled = value;

                OutputStateChannel1 = value;
                OutputStateChannel2 = value;
            }
        }

        /// <summary>
        /// Differential Offset for Channle 1
        /// </summary>
        public double DiffOffset1
        {
            set
            {
                // Write-only; there is no getter, so the present differential offset cannot be
                // read back through this class.
                this.SendNumber(":OUTP1:DIOF ", value);
            }
        }
        /// <summary>
        /// Differential Offset for Channle 2
        /// </summary>
        public double DiffOffset2
        {
            set
            {
                this.SendNumber(":OUTP2:DIOF ", value);
            }
        }

        /// <summary>
        /// defines the termination for DC out, only valid for DC channle 1
        /// </summary>
        public double DCVoltTerm1
        {
            set
            {
                this.SendNumber(":DC1:VOLT:TERM ", value);
            }
        }

        /// <summary>
        /// defines the termination for DC out, only valid for DC channle 2
        /// </summary>
        public double DCVoltTerm2
        {
            set
            {
                this.SendNumber(":DC2:VOLT:TERM ", value);
            }
        }


        /// <summary>
        /// Channle 1 complement output State
        /// </summary>
        public bool ComplementOutputState1
        {
            set
            {
                this.Send(":OUTP1:COMP " + (value ? "ON" : "OFF"));
            }
        }
        /// <summary>
        /// Channle 2 complement output State
        /// </summary>
        public bool ComplementOutputState2
        {
            set
            {
                this.Send(":OUTP2:COMP " + (value ? "ON" : "OFF"));
            }
        }

        /// <summary>
        /// Returns one entry from the error queue as the raw reply text. Trig3 checks it for the
        /// substring "No error" to decide success.
        /// </summary>
        public override string CheckErrorQueue()
        {
            string ret = this.Query(":SYST:ERR?");

            return ret;

        }

        /// <summary>
        /// The one-second sleep blocks the calling thread after *RST before any further command can
        /// be sent.
        /// </summary>
        public override void Reset()
        {
            this.Send("*RST");

            System.Threading.Thread.Sleep(1000);
        }

        #endregion
         
        #region Waveform Memory Control

        public void Download(float[] waveformData, string instrumentFileName, bool selectWaveform = true)
        {
            // *CLS empties the status and error queue first, so the error checks in a later Trig
            // see only errors raised from this load onward.
            this.Send("*CLS");

            int idx1 = 0;

            // Rejects fewer than 1000 samples before any segment is deleted; a null array fails
            // earlier on Length.
            if (waveformData.Length < 1000)
            {
                throw new InvalidOperationException("waveform length too short");
            }

            // envelope data 
            byte[] byteArray_envelope = new byte[waveformData.Length * 2];

            for (int idx = 0; idx < waveformData.Length; idx++)
            {
                short sData;
                // Scales a sample to an integer code by truncation toward zero: 1.0 gives 8191,
                // 0.5 gives 4095 and -1.0 gives -8191. Input is expected within -1..1.
                sData = (short)(8191 * waveformData[idx]);

                // Shifting left by two leaves the two low bits clear; 8191 becomes 32764. The
                // bytes go out low byte first, 0xFC then 0x7F. A sample whose code reaches 8192
                // wraps here, since 8192 << 2 = 32768 becomes -32768 in a short.
                short sdataWithMarker = (short)(sData << 2);
                byteArray_envelope[idx1++] = (byte)(sdataWithMarker);
                byteArray_envelope[idx1++] = (byte)(sdataWithMarker >> 8);
            }
            fileName = instrumentFileName;

            //dummy waveform download
            idx1 = 0;
            // Segment 1 has the envelope's length but holds only zeros, and every sample encodes
            // to the bytes 0, 0.
            byte[] byteArray_dummy = new byte[waveformData.Length * 2];
            for (int i = 0; i < waveformData.Length; i++)
            {
                short sData = 0; //dummy waveform  
                short sdataWithMarker = (short)(sData << 2);
                byteArray_dummy[idx1++] = (byte)(sdataWithMarker);
                byteArray_dummy[idx1++] = (byte)(sdataWithMarker >> 8);
            }

            // Every segment on both channels is deleted first, so ids 1 and 2 can be defined again
            // with new lengths.
            this.Send(":TRACe1:DELete:ALL");
            this.Send(":TRACe2:DELete:ALL");

            // Each channel gets segment 1, then segment 2. Every DownloadWaveform call also
            // selects the segment it just wrote, so segment 2 ends up selected on both channels.
            DownloadWaveform(1, 1, byteArray_dummy.Length / 2, byteArray_dummy);
            DownloadWaveform(1, 2, byteArray_envelope.Length / 2, byteArray_envelope);

            DownloadWaveform(2, 1, byteArray_dummy.Length / 2, byteArray_dummy);
            DownloadWaveform(2, 2, byteArray_envelope.Length / 2, byteArray_envelope);

            // Trig computes its tail offsets from this value, the sample count of segment 1.
            dummyWaveformLength = byteArray_dummy.Length / 2;
            envelopeWaveformLength = byteArray_envelope.Length / 2;
        }

        public void Download2(float[] waveformData, string instrumentFileName, bool selectWaveform = true)
        {
            this.Send("*CLS");

            int idx1 = 0;

            // The 1000-sample minimum also keeps the tail copy index Length - 480 below from going
            // negative.
            if (waveformData.Length < 1000)
            {
                throw new InvalidOperationException("waveform length too short");
            }

            // envelope data 
            byte[] byteArray_envelope = new byte[waveformData.Length * 2];

            for (int idx = 0; idx < waveformData.Length; idx++)
            {
                short sData;
                // Same scaling and byte packing as Download; segment 2 is the plain envelope.
                sData = (short)(8191 * waveformData[idx]);

                short sdataWithMarker = (short)(sData << 2);
                byteArray_envelope[idx1++] = (byte)(sdataWithMarker);
                byteArray_envelope[idx1++] = (byte)(sdataWithMarker >> 8);
            }
            fileName = instrumentFileName;

            //dummy waveform download
            idx1 = 0;
            // Segment 1 is 480 samples longer than the envelope. The first 960 bytes are reserved
            // for a prefix, and the full envelope is written from byte 960.
            byte[] byteArray_dummy = new byte[waveformData.Length * 2 + 960];
            idx1 = 960;
            for (int i = 0; i < waveformData.Length; i++)
            {
                short sData = (short)(8191 * waveformData[i]);//dummy waveform  
                short sdataWithMarker = (short)(sData << 2);
                byteArray_dummy[idx1++] = (byte)(sdataWithMarker);
                byteArray_dummy[idx1++] = (byte)(sdataWithMarker >> 8);
            }
            idx1 = 0;
            // The prefix is filled with the envelope's last 480 samples. With 1000 samples,
            // segment 1 holds samples 520..999 and then 0..999, 1480 samples in all.
            for (int i = 0; i < 480; i++)
            {
                short sData = (short)(8191 * waveformData[waveformData.Length - 480 + i]);//dummy waveform  
                short sdataWithMarker = (short)(sData << 2);
                byteArray_dummy[idx1++] = (byte)(sdataWithMarker);
                byteArray_dummy[idx1++] = (byte)(sdataWithMarker >> 8);
            }

            // Clearing both channels' traces before redefining lets segment 1 take its new, longer
            // size.
            this.Send(":TRACe1:DELete:ALL");
            this.Send(":TRACe2:DELete:ALL");

            DownloadWaveform(1, 1, byteArray_dummy.Length / 2, byteArray_dummy);
            DownloadWaveform(1, 2, byteArray_envelope.Length / 2, byteArray_envelope);

            DownloadWaveform(2, 1, byteArray_dummy.Length / 2, byteArray_dummy);
            DownloadWaveform(2, 2, byteArray_envelope.Length / 2, byteArray_envelope);

            // Here dummyWaveformLength is N + 480, so Trig's final 48-sample slice of segment 1 is
            // the envelope's own last 48 samples. For N = 1000, that is segment indices
            // 1432..1479.
            dummyWaveformLength = byteArray_dummy.Length / 2;
            envelopeWaveformLength = byteArray_envelope.Length / 2;
        }


        public void Download3(float[] waveformData, string instrumentFileName, bool selectWaveform = true)
        {
            // Unlike the other two methods, this one checks no minimum length and writes no
            // segment 1. Trig3 is the only Trig method here whose sequence plays segment 2 without
            // a segment 1 entry. dummyWaveformLength keeps whatever an earlier load left.
            this.Send("*CLS");

            int idx1 = 0;

            // envelope data 
            byte[] byteArray_envelope = new byte[waveformData.Length * 2];

            for (int idx = 0; idx < waveformData.Length; idx++)
            {
                short sData;
                sData = (short)(8191 * waveformData[idx]);

                short sdataWithMarker = (short)(sData << 2);
                byteArray_envelope[idx1++] = (byte)(sdataWithMarker);
                byteArray_envelope[idx1++] = (byte)(sdataWithMarker >> 8);
            }
            fileName = instrumentFileName;

            // Deleting all traces also removes any segment 1 left by an earlier Download or
            // Download2.
            this.Send(":TRACe1:DELete:ALL");
            this.Send(":TRACe2:DELete:ALL");
            DownloadWaveform(1, 2, byteArray_envelope.Length / 2, byteArray_envelope);
            DownloadWaveform(2, 2, byteArray_envelope.Length / 2, byteArray_envelope);
            envelopeWaveformLength = byteArray_envelope.Length / 2;
        }
        /// <summary>
        /// Download waveform to segment only
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="segmentId"></param>
        /// <param name="sampleCount"></param>
        /// <param name="byteArray"></param>
        private void DownloadWaveform(int channel, int segmentId, int sampleCount, byte[] byteArray)
        {
            // define a waveform with segment ID
            fIO.WriteString(String.Format(":TRACe{0}:DEFine " + segmentId.ToString() + "," + sampleCount.ToString(), channel), true);
            // download the waveform
            // "TRAC1:DATA 1, 0, # 8 DataBlockLength waveformdata"
            fIO.WriteIEEEBlock(String.Format(":TRAC{0}:DATA " + segmentId.ToString() + ",0,", channel), byteArray, true);

            // Turn on the output of the channel if it is off
            fIO.WriteString(String.Format(":OUTPut{0} " + segmentId.ToString(), channel), true);
            // Select the waveform to play
            fIO.WriteString(String.Format(":TRACe{0}:SELect " + segmentId.ToString(), channel), true);

        }

        private void DownloadWaveformForAllChannels(int segmentId, int sampleCount, byte[] byteArray)
        {
            // define a waveform with segment ID
            fIO.WriteString(String.Format(":TRACe1|2:DEFine " + segmentId.ToString() + "," + sampleCount.ToString()), true);
            // download the waveform
            // "TRAC1:DATA 1, 0, # 8 DataBlockLength waveformdata"
            fIO.WriteIEEEBlock(String.Format(":TRACe1|2:DATA " + segmentId.ToString() + ",0,"), byteArray, true);

            // Turn on the output on CH1 if it is off
            fIO.WriteString(String.Format(":OUTPut1 " + segmentId.ToString()), true);
            // Select the waveform to play
            fIO.WriteString(String.Format(":TRACe1:SELect " + segmentId.ToString()), true);

            fIO.WriteString(String.Format(":OUTPut2 " + segmentId.ToString()), true);
            // Select the waveform to play
            fIO.WriteString(String.Format(":TRACe2:SELect " + segmentId.ToString()), true);

        }

        private string GetNumericValues(short[] data)
        {
            StringBuilder sb = new StringBuilder();

            for (long i = 0; i < data.Length; i++)
            {
                sb.Append("," + data[i]);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Builds a two-entry sequence on each channel. Entry 0 plays the last 48 samples of
        /// segment 1 DummyWaveformCount times, and entry 1 plays all of segment 2 once. It needs
        /// Download or Download2 first for the segments and lengths; with both lengths still 0, the
        /// offsets come out as -48 and -1. It then arms and starts playback, and it throws if the
        /// next error queue entry lacks "No error".
        /// </summary>
        public override void Trig()
        {
            double dcAmplitudeMaxChannel1 = DCAmplitudeMAX;
            double dcAmplitudeMinChannel1 = DCAmplitudeMIN;

            // Fixed at 1 here. This also makes every later Trig2 call on this instance take its
            // first branch.
            DummyWaveformCount = 1;

            if (DummyWaveformCount != 0)
            {
                // sequence chain 1, tail of the dummy waveform
                int segmentID = 1;
                int envelopeSegmentID = 2;

                // With dummyWaveformLength L, entry 0 plays the last granule, samples L-48 .. L-1.
                // For example, L = 1000 gives 952 .. 999.
                int startOffset = dummyWaveformLength - GRANULARITY_LENGTH * 1;
                int endOffset = dummyWaveformLength - 1;
                // Arguments are channel, table index, control word, sequence loop count, segment
                // loop count, segment id, and start and end offsets. A full segment runs from 0 to
                // length - 1.
                MakeSequence(1, 0, 0x10000000, 1, DummyWaveformCount, segmentID, startOffset, endOffset);
                // sequence chain 2, envelope waveform
                MakeSequence(1, 1, 1073807360, 1, 1, envelopeSegmentID, 0, envelopeWaveformLength - 1);


                // Channel 2 gets the same two rows, so both outputs play identical sequences.
                MakeSequence(2, 0, 0x10000000, 1, DummyWaveformCount, segmentID, startOffset, endOffset);
                // sequence chain 2, envelope waveform
                MakeSequence(2, 1, 1073807360, 1, 1, envelopeSegmentID, 0, envelopeWaveformLength - 1);

                // Sequence mode is set only after both tables are written.
                this.Send(":FUNC1:MODE STS");
                this.Send(":FUNC2:MODE STS");
            }
            else
            {
                //ARB MODE
                fIO.WriteString(":TRACe1:SELect 2", true);
                fIO.WriteString(":TRACe2:SELect 2", true);

                this.Send(":FUNC1:MODE ARB");
                this.Send(":FUNC2:MODE ARB");

                System.Threading.Thread.Sleep(5000);

                fIO.WriteString("*OPC?", true);
                fIO.ReadString();
            }

            // Self arming comes first. TriggerModeChannel1/2 = Triggered then sends gate off
            // followed by continuous off on each channel.
            this.Send(":INIT:CONT1:ENAB SELF");
            this.Send(":INIT:CONT2:ENAB SELF");

            TriggerModeChannel1 = AxieAwgTriggerMode.Triggered;
            TriggerModeChannel2 = AxieAwgTriggerMode.Triggered;

            // Only channel 1 is started by name; Connect earlier turned channel coupling on.
            this.Send(":INIT:IMM1");

            string error = this.Query(":SYST:ERR?");

            // The test is a substring match on "No error"; any other reply becomes the exception
            // message unchanged.
            if (!error.Contains("No error"))
                throw new Exception(error);
        }

        /// <summary>
        /// Plays a segment 1 slice, then segment 2, on both channels, like Trig, but the slice
        /// offsets are counted from envelopeWaveformLength and the slice is played once. When
        /// DummyWaveformCount is 0, meaning Trig has not run on this instance, each channel plays
        /// segment 1 from 0 to the envelope length minus one and then all of segment 2.
        /// </summary>
        public void Trig2()
        {
            double dcAmplitudeMaxChannel1 = DCAmplitudeMAX;
            double dcAmplitudeMinChannel1 = DCAmplitudeMIN;

            if (DummyWaveformCount != 0)
            {
                // sequence chain 1
                int segmentID = 1;
                int envelopeSegmentID = 2;

                // start = envelope length - 48 * count, so a 1000-sample envelope with count 1
                // gives 952..999. The offsets index segment 1. After Download2, whose segment 1
                // begins with a 480-sample prefix, the same numbers fall on envelope samples
                // 472..519.
                int startOffset = envelopeWaveformLength - GRANULARITY_LENGTH * DummyWaveformCount;
                int endOffset = envelopeWaveformLength - 1;
                MakeSequence(1, 0, 0x10000000, 1, 1, segmentID, startOffset, endOffset);
                // sequence chain 2
                MakeSequence(1, 1, 1073807360, 1, 1, envelopeSegmentID, 0, envelopeWaveformLength - 1);

                MakeSequence(2, 0, 0x10000000, 1, 1, segmentID, startOffset, endOffset);

                // sequence chain 2
                MakeSequence(2, 1, 1073807360, 1, 1, envelopeSegmentID, 0, envelopeWaveformLength - 1);


                this.Send(":FUNC1:MODE STS");
                this.Send(":FUNC2:MODE STS");
            }
            else
            {
                // sequence chain 1
                MakeSequence(1, 0, 0x10000000, 1, 1, 1, 0, envelopeWaveformLength - 1);

                // sequence chain 2
                MakeSequence(1, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);

                MakeSequence(2, 0, 0x10000000, 1, 1, 1, 0, envelopeWaveformLength - 1);

                // sequence chain 2
                MakeSequence(2, 1, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);


                this.Send(":FUNC1:MODE STS");
                this.Send(":FUNC2:MODE STS");
            }

            // Same arming, trigger mode, start and error check as in Trig.
            this.Send(":INIT:CONT1:ENAB SELF");
            this.Send(":INIT:CONT2:ENAB SELF");

            TriggerModeChannel1 = AxieAwgTriggerMode.Triggered;
            TriggerModeChannel2 = AxieAwgTriggerMode.Triggered;

            this.Send(":INIT:IMM1");

            string error = this.Query(":SYST:ERR?");

            if (!error.Contains("No error"))
                throw new Exception(error);
        }


        /// <summary>
        /// Places an idle stretch before the envelope instead of a segment 1 slice. Each channel
        /// gets an idle row of DelaySampleCount + envelope length samples, then a row playing all
        /// of segment 2. TriggerDelay must be set and a Download method run first. A 1000-sample
        /// envelope with DelaySampleCount 2 gives a 1002-sample idle row, and the sub-sample rest
        /// already sits in the output delay registers.
        /// </summary>
        public void Trig3()
        {
            double dcAmplitudeMaxChannel1 = DCAmplitudeMAX;
            double dcAmplitudeMinChannel1 = DCAmplitudeMIN;


            this.Log.WriteLine(TraceLevel.Verbose, "Delayed idle time counts: " + DelaySampleCount);

            int idx = 0;
            // add delayed idle time to sequence chain 1
            AddIdleDelayIntoSequence(1, idx, 2415919104, 1, 0, 0, DelaySampleCount + envelopeWaveformLength, 0);
            idx++;
            // add the envelope segment
            MakeSequence(1, idx, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);


            idx = 0;
            // Channel 2 gets the same idle row and envelope row, so both outputs share the
            // whole-sample delay. Only the sub-sample part differs between channels.
            AddIdleDelayIntoSequence(2, idx, 2415919104, 1, 0, 0, DelaySampleCount + envelopeWaveformLength, 0);
            idx++;
            // add the envelope segment
            MakeSequence(2, idx, 1073807360, 1, 1, 2, 0, envelopeWaveformLength - 1);

            this.Send(":FUNC1:MODE STS");
            this.Send(":FUNC2:MODE STS");

            this.Send(":INIT:CONT1:ENAB SELF");
            this.Send(":INIT:CONT2:ENAB SELF");

            TriggerModeChannel1 = AxieAwgTriggerMode.Triggered;
            TriggerModeChannel2 = AxieAwgTriggerMode.Triggered;

            this.Send(":INIT:IMM1");

            // On failure the queue is cleared with *CLS, then checked again after one second, and
            // cleared once more if that check also fails. The second reply only decides the extra
            // clear; the exception always carries the first reply.
            string error = CheckErrorQueue();
            if (!error.Contains("No error"))
            {
                this.Send("*CLS");
                System.Threading.Thread.Sleep(1000);
                string err1 = CheckErrorQueue();
                if (!err1.Contains("No error"))
                {
                    this.Send("*CLS");
                    System.Threading.Thread.Sleep(1000);
                }
                throw new Exception(error);
            }
        }


        /// <summary>
        /// Writes one sequence table row in the same eight-field layout as MakeSequence. Fields
        /// five to seven carry a command code, an idle sample value and an idle length instead of a
        /// segment loop, id and offsets.
        /// </summary>
        private void AddIdleDelayIntoSequence(int channel, int index, uint control, int seqLoop, int commandcode, int idleSample, int ToBeDelayedSampleCounts, int reserved = 0)
        {
            fIO.WriteString(String.Format(":SOURce:STABle{0}:DATA {1},{2},{3},{4},{5},{6},{7}", channel, index, control,
                seqLoop, commandcode, idleSample, ToBeDelayedSampleCounts, reserved), true);
        }



        /// <summary>
        /// Writes one row of one channel's sequence table as a comma-separated list. Rows are
        /// addressed by index, so a later write to the same index replaces that row, and each
        /// channel needs its own call.
        /// </summary>
        private void MakeSequence(int channel, int index, uint control, int seqLoop, int segLoop, int segId, int segStartOff, int segEndOff)
        {
            fIO.WriteString(String.Format(":SOURce:STABle{0}:DATA {1},{2},{3},{4},{5},{6},{7}", channel, index, control,
                seqLoop, segLoop, segId, segStartOff, segEndOff), true);
        }

        #endregion

        #region instrument common method

        /// <summary>
        /// Returns at once when already connected, keeping the open session, so a repeat call
        /// does no I/O.
        /// </summary>
        public override void Connect(string address)
        {
            // A blank or whitespace address is rejected before the connected check, so it throws
            // even on an instance that is already connected.
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new InvalidOperationException("Address can not be empty");
            }
            if (isConnected)
                return;
            try
            {
                 
                 // Any failure to create the VISA types is reported as the IO library being
                 // absent. The original exception is dropped.
                 rm = new ResourceManager();
                 fIO = new FormattedIO488();
            }
            catch
            {
                throw new Exception("This feature need install IO Libraries Suite, just install latest version");
            }

            try
            {
                // Opens the resource with no lock and a 10000 ms timeout. The session becomes
                // fIO's IO, which every direct fIO write in this class uses.
                this.fIO.IO = (IMessage)rm.Open(address, AccessMode.NO_LOCK, 0, "Timeout = 10000");
                base.Connect(address);
                hardwareResource.UpdateConnection(this);

                // The Connected flag that UpdateConnection leaves decides between full setup and
                // the warning branch below.
                if (hardwareResource.Connected)
                {
                    hardwareResource.Connected = true;
                    isConnected = true;
                    this.Log.Info("M8190A is connected: " + hardwareResource.SerialNumber);
                    this.Log.Info("M8190A firmware version: " + hardwareResource.FirmwareRevision);
                    this.Log.Info("M8190A installed options: " + hardwareResource.Options);

                    // The option checks run after isConnected is set to true. Their exceptions
                    // land in the catch below, which sets it back to false and prefixes the
                    // message.
                    if (!hardwareResource.Options.Contains("002"))
                        throw new Exception("No 002 Option,can not be be used as the envelope signal generator with accuate trigger delay adjust ability");
                    if (!hardwareResource.Options.Contains("AMP"))
                        throw new Exception("No AMP option, can be be used as the envelope signal generator");

                    // Setup order is coupling on, both DAC widths set to WPRecision, then both
                    // outputs routed to DC. The amplitude and offset properties look up the route
                    // on each call, so after this they address the DC1 and DC2 settings.
                    ChannelCoupling = true;
                    AxieAwgOutputDacWidthChannel1 = AxieAwgOutputDacWidth.WPRecision;
                    AxieAwgOutputDacWidthChannel2 = AxieAwgOutputDacWidth.WPRecision;

                    OutputRouteChannel1 = AxieAwgOutputRoute.DC;
                    OutputRouteChannel2 = AxieAwgOutputRoute.DC;
                }
                else
                {
                    // No exception is thrown here; the caller gets a normal return and has to
                    // check IsConnected.
                    hardwareResource.Connected = false;
                    isConnected = false;
                    this.Log.WriteLine(TraceLevel.Warning, "M8190A is not connected");
                }
            }
            catch (Exception ex)
            {
                // Any failure in opening or setting up, option checks included, is rethrown with
                // only its message appended; the original exception object and stack trace are not
                // kept.
                isConnected = false;
                throw new Exception("M8190A Initialization Error: Verify Connectivity in Keysight Connection Expert.\n" + ex.Message);
            }
        }

        public override bool IsConnected()
        {
            return isConnected;
        }

        /// <summary>
        /// Resets the flags and closes the VISA sessions opened in Connect.
        /// </summary>
        public override void Close()
        {
            hardwareResource.Connected = false;
            isConnected = false;
            // The null-conditional calls let Close run before any Connect without throwing; rm and
            // fIO themselves stay assigned.
            fIO?.IO?.Close();
            this.IO?.Close();
        }

        /// <summary>
        /// Stops channel 1, then channel 2, with separate commands.
        /// </summary>
        public void Abort()
        {
            AbortChannel1();
            AbortChannel2();
        }

        private void AbortChannel1()
        {
            this.Send(":ABOR1");
        }
        private void AbortChannel2()
        {
            this.Send(":ABOR2");
        }

        #endregion instrument common method


        #region Instrument SCPI Command Set


        #region AWG Frequency Commands

        /// <summary>
        /// Minimum Sample Clock Frequency of external Sample clock source
        /// </summary>
        public double ExternalSampleFrequencyMin
        {
            get
            {
                // This range getter and the ones after it send one query on each read and cache
                // nothing.
                double result = this.QueryNumber("FREQuency:RASTer:EXTernal? MIN");
                return result;
            }
        }
        /// <summary>
        /// Maximum Sample Clock Frequency of external Sample clock source
        /// </summary>
        public double ExternalSampleFrequencyMax
        {
            get
            {
                double result = this.QueryNumber("FREQuency:RASTer:EXTernal? MAX");
                return result;
            }
        }

        /// <summary>
        /// Maximum internal sample clock frequency
        /// </summary>
        public double InternalSampleFrequencyMax
        {
            get
            {
                double result = this.QueryNumber(":FREQ:RAST? MAX");
                return result;
            }
        }
        /// <summary>
        /// Minimum internal sample clock frequency
        /// </summary>
        public double InternalSampleFrequencyMin
        {
            get
            {
                double result = this.QueryNumber(":FREQ:RAST? MIN");
                return result;
            }
        }

        public bool ChannelCoupling
        {
            get
            {
                // The numeric reply is truncated to int, so any reply that truncates to 1 reads as
                // coupled; 0 or anything else reads as not coupled.
                int result = (int)this.QueryNumber(":INST:COUP:STAT?");
                if (result != 1)
                    return false;
                return true;
            }
            set
            {
                // Connect turns this on before any Trig method starts only channel 1.
                string setValue = value ? ":INST:COUP:STAT 1" : ":INST:COUP:STAT 0";
                this.Send(setValue);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgReferenceSource ReferenceSource
        {
            get
            {
                // Matches reply prefixes; a reply that starts with none of EXT, INT or AXI is
                // reported as External.
                string result = this.Query(":ROSC:SOUR?");
                if (result.StartsWith("EXT"))
                    return AxieAwgReferenceSource.External;
                if (result.StartsWith("INT"))
                    return AxieAwgReferenceSource.Internal;
                if (result.StartsWith("AXI"))
                    return AxieAwgReferenceSource.Axi;
                return AxieAwgReferenceSource.External;
            }
            set
            {
                // Any enum value other than these three sends nothing.
                if (value == AxieAwgReferenceSource.Axi)
                {
                    this.Send(":ROSC:SOUR AXI");
                }
                else if (value == AxieAwgReferenceSource.External)
                {
                    this.Send(":ROSC:SOUR EXT");
                }
                else if (value == AxieAwgReferenceSource.Internal)
                {
                    this.Send(":ROSC:SOUR INT");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double ReferenceFrequency
        {
            get
            {
                double result = this.QueryNumber(":ROSC:FREQ?");
                return result;
            }
            set
            {
                this.SendNumber(":ROSC:FREQ ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double FrequencyRaster
        {
            get
            {
                double result = this.QueryNumber("FREQuency:RASTer?");
                return result;
            }
            set
            {
                this.SendNumber("FREQuency:RASTer ", value);
            }
        }


        /// <summary>
        /// Alias of FrequencyRaster. Unlike ExternalFrequencyRaster, setting it leaves the cached
        /// sampleRate that TriggerDelay uses unchanged.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double InternalSampleFrequency
        {
            get
            {
                return FrequencyRaster;
            }
            set
            {
                FrequencyRaster = value;
            }
        }

        /// <summary>
        /// reference PLL frequency setting
        /// </summary>
        public double RoscFreq
        {
            get
            {
                // Reads and writes the same reference frequency setting as ReferenceFrequency.
                double result = this.QueryNumber(":ROSC:FREQ?");
                return result;
            }
            set
            {
                this.SendNumber(":ROSC:FREQ", value);
            }
        }

        /// <summary>
        /// expected external sample clock frequency
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double ExternalFrequencyRaster
        {
            get
            {
                double result = this.QueryNumber("FREQuency:RASTer:EXTernal?");
                return result;
            }
            set
            {
                this.SendNumber("FREQuency:RASTer:EXTernal ", value);
                // Keeps TriggerDelay's sample period in step with the external clock. The cache
                // updates only after the send returns, so a throwing send leaves it unchanged.
                sampleRate = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgChannelClockSource FrequencyRasterSource1
        {
            get
            {
                // A reply that starts with neither EXT nor INT reads as Internal.
                string result = this.Query(":FREQuency:RASTer:SOURce1?");
                if (result.StartsWith("EXT"))
                    return AxieAwgChannelClockSource.External;
                if (result.StartsWith("INT"))
                    return AxieAwgChannelClockSource.Internal;
                return AxieAwgChannelClockSource.Internal;
            }
            set
            {
                if (value == AxieAwgChannelClockSource.Internal)
                {
                    this.Send(":FREQuency:RASTer:SOURce1 INT");
                }
                else if (value == AxieAwgChannelClockSource.External)
                {
                    this.Send(":FREQuency:RASTer:SOURce1 EXT");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgChannelClockSource FrequencyRasterSource2
        {
            get
            {
                string result = this.Query(":FREQuency:RASTer:SOURce2?");
                if (result.StartsWith("EXT"))
                    return AxieAwgChannelClockSource.External;
                if (result.StartsWith("INT"))
                    return AxieAwgChannelClockSource.Internal;
                return AxieAwgChannelClockSource.Internal;
            }
            set
            {
                if (value == AxieAwgChannelClockSource.Internal)
                {
                    this.Send(":FREQuency:RASTer:SOURce2 INT");
                }
                else if (value == AxieAwgChannelClockSource.External)
                {
                    this.Send(":FREQuency:RASTer:SOURce2 EXT");
                }
            }
        }


        public double ChannelCoarseDelayMAX
        {
            get
            {
                // These delay range getters report channel 1 limits only; the delay setters below
                // query each channel's own maximum instead.
                double result = this.QueryNumber(":ARM:CDEL1? MAX");
                return result;
            }

        }

        public double ChannelCoarseDelayMin
        {
            get
            {
                double result = this.QueryNumber(":ARM:CDEL1? MIN");
                return result;
            }

        }

        public double DCAmplitudeMaxChannel2
        {
            get
            {
                double result = this.QueryNumber(":DC2:VOLT:AMPL? MAX");
                return result;
            }

        }

        public double DCAmplitudeMinChannel2
        {
            get
            {
                double result = this.QueryNumber(":DC2:VOLT:AMPL? MIN");
                return result;
            }

        }

        public double ChannelFineDelayMAX
        {
            get
            {
                double result = this.QueryNumber(":ARM:DEL1? MAX");
                return result;
            }

        }

        public double ChannelFineDelayMin
        {
            get
            {
                double result = this.QueryNumber(":ARM:DEL1? MIN");
                return result;
            }

        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool OutputStateChannel1
        {
            get
            {
                // The numeric reply must equal exactly 1 to read as on.
                double outState = this.QueryNumber(":OUTP1?");
                return outState == 1;
            }
            set
            {
                this.Send(":OUTP1 " + (value ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool OutputStateChannel2
        {
            get
            {
                double outState = this.QueryNumber(":OUTP2?");
                return outState == 1;
            }
            set
            {
                this.Send(":OUTP2 " + (value ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgOutputRoute OutputRouteChannel1
        {
            get
            {
                string result = "";

                // Prefix tests run DAC, AC, DC; since each of these replies matches only its own
                // prefix, the order just decides the fallback, and anything unmatched reads as
                // Direct.
                result = this.Query(":OUTPut1:ROUTe?");
                if (result.StartsWith("DAC"))
                    return AxieAwgOutputRoute.Direct;
                if (result.StartsWith("AC"))
                    return AxieAwgOutputRoute.AC;
                if (result.StartsWith("DC"))
                    return AxieAwgOutputRoute.DC;
                return AxieAwgOutputRoute.Direct;
            }
            set
            {
                if (value == AxieAwgOutputRoute.Direct)
                {
                    this.Send(":OUTPut1:ROUTe DAC");
                }
                else if (value == AxieAwgOutputRoute.AC)
                {
                    this.Send(":OUTPut1:ROUTe AC");
                }
                else if (value == AxieAwgOutputRoute.DC)
                {
                    this.Send(":OUTPut1:ROUTe DC");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgOutputRoute OutputRouteChannel2
        {
            get
            {
                string result = "";

                // Same decoding as channel 1, applied to channel 2's route reply.
                result = this.Query(":OUTPut2:ROUTe?");
                if (result.StartsWith("DAC"))
                    return AxieAwgOutputRoute.Direct;
                if (result.StartsWith("AC"))
                    return AxieAwgOutputRoute.AC;
                if (result.StartsWith("DC"))
                    return AxieAwgOutputRoute.DC;
                return AxieAwgOutputRoute.Direct;
            }
            set
            {
                if (value == AxieAwgOutputRoute.Direct)
                {
                    this.Send(":OUTPut2:ROUTe DAC");
                }
                else if (value == AxieAwgOutputRoute.AC)
                {
                    this.Send(":OUTPut2:ROUTe AC");
                }
                else if (value == AxieAwgOutputRoute.DC)
                {
                    this.Send(":OUTPut2:ROUTe DC");
                }
            }
        }

        public AxieAwgOutputDacWidth AxieAwgOutputDacWidthChannel1
        {
            get
            {
                string result = "";

                result = this.Query(":TRAC1:DWID?");
                // The reply is upper-cased before the prefix tests, and an unmatched reply reads
                // as WPRecision.
                if (result.ToUpper().StartsWith("WPR"))
                    return AxieAwgOutputDacWidth.WPRecision;
                if (result.ToUpper().StartsWith("WSP"))
                    return AxieAwgOutputDacWidth.WSPeed;
                return AxieAwgOutputDacWidth.WPRecision;
            }
            set
            {
                // Sends the enum member's name as the parameter. WPRecision gives ":TRAC1:DWID
                // WPRecision", so renaming the enum members changes the command text.
                this.Send(":TRAC1:DWID " + value.ToString());
            }
        }

        public AxieAwgOutputDacWidth AxieAwgOutputDacWidthChannel2
        {
            get
            {
                string result = "";

                result = this.Query(":TRAC2:DWID?");
                if (result.ToUpper().StartsWith("WPR"))
                    return AxieAwgOutputDacWidth.WPRecision;
                if (result.ToUpper().StartsWith("WSP"))
                    return AxieAwgOutputDacWidth.WSPeed;
                return AxieAwgOutputDacWidth.WPRecision;
            }
            set
            {
                this.Send(":TRAC2:DWID " + value.ToString());
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgDacFormat DacFormatChannel1
        {
            get
            {
                string result = this.Query("DAC1:FORM?");

                // DNRZ is tested before NRZ, and NRZ before RZ. With StartsWith, each of these
                // replies matches only its own test, and an unknown reply reads as DNRZ.
                if (result.StartsWith("DNRZ"))
                    return AxieAwgDacFormat.DNRZ;
                if (result.StartsWith("DOUB"))
                    return AxieAwgDacFormat.Doublet;
                if (result.StartsWith("NRZ"))
                    return AxieAwgDacFormat.NRZ;
                if (result.StartsWith("RZ"))
                    return AxieAwgDacFormat.RZ;
                return AxieAwgDacFormat.DNRZ;
            }
            set
            {
                if (value == AxieAwgDacFormat.DNRZ)
                {
                    this.Send("DAC1:FORM DNRZ");
                }
                else if (value == AxieAwgDacFormat.Doublet)
                {
                    this.Send("DAC1:FORM DOUBlet");
                }
                else if (value == AxieAwgDacFormat.NRZ)
                {
                    this.Send("DAC1:FORM NRZ");
                }
                else if (value == AxieAwgDacFormat.RZ)
                {
                    this.Send("DAC1:FORM RZ");
                }
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgDacFormat DacFormatChannel2
        {
            get
            {
                // Same prefix order and DNRZ fallback as channel 1.
                string result = this.Query("DAC2:FORM?");
                if (result.StartsWith("DNRZ"))
                    return AxieAwgDacFormat.DNRZ;
                if (result.StartsWith("DOUB"))
                    return AxieAwgDacFormat.Doublet;
                if (result.StartsWith("NRZ"))
                    return AxieAwgDacFormat.NRZ;
                if (result.StartsWith("RZ"))
                    return AxieAwgDacFormat.RZ;
                return AxieAwgDacFormat.DNRZ;
            }
            set
            {
                if (value == AxieAwgDacFormat.DNRZ)
                {
                    this.Send("DAC2:FORM DNRZ");
                }
                else if (value == AxieAwgDacFormat.Doublet)
                {
                    this.Send("DAC2:FORM DOUBlet");
                }
                else if (value == AxieAwgDacFormat.NRZ)
                {
                    this.Send("DAC2:FORM NRZ");
                }
                else if (value == AxieAwgDacFormat.RZ)
                {
                    this.Send("DAC2:FORM RZ");
                }
            }
        }

        /// <summary>
        /// Private channel 1 DC limits, queried from the instrument on every read.
        /// </summary>
        double DCAmplitudeMAX
        {
            get
            {
                double result = this.QueryNumber(":DC1:VOLT:AMPL? MAX");
                return result;
            }
        }


        double DCAmplitudeMIN
        {
            get
            {
                double result = this.QueryNumber(":DC1:VOLT:AMPL? MIN");
                return result;
            }

        }

        double DCOffsetMAX
        {
            get
            {
                double result = this.QueryNumber(":DC1:VOLT:OFFS? MAX");
                return result;
            }

        }

        double DCOffsetMIN
        {
            get
            {
                double result = this.QueryNumber(":DC1:VOLT:OFFS? MIN");
                return result;
            }

        }

        public double AmplitudeChannel1
        {
            get
            {
                // Asks for the output route first and picks the matching amplitude command, so
                // each get or set takes two round trips. AC is tested with StartsWith and DC with
                // Contains. A DAC reply neither starts with AC nor contains the letters DC
                // together, so it falls to the DAC command.
                string outRoute = this.Query(":OUTP1:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    double result = this.QueryNumber(":AC1:VOLT:AMPL?");
                    return result;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                {
                    double result = this.QueryNumber(":DC1:VOLT:AMPL?");
                    return result;
                }
                else
                {
                    double result = this.QueryNumber(":DAC1:VOLT:AMPL?");
                    return result;
                }
            }
            set
            {
                string outRoute = this.Query(":OUTP1:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                    this.SendNumber(":AC1:VOLT:AMPL ", value);
                else if (outRoute.ToUpper().Contains("DC"))
                    this.SendNumber(":DC1:VOLTage:AMPLitude ", value);
                else
                    this.SendNumber(":DAC1:VOLTage:AMPLitude ", value);
            }
        }

        public double AmplitudeChannel2
        {
            get
            {
                // Same route lookup as channel 1, using channel 2's commands.
                string outRoute = this.Query(":OUTP2:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    double result = this.QueryNumber(":AC2:VOLT:AMPL?");
                    return result;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                {
                    double result = this.QueryNumber(":DC2:VOLT:AMPL?");
                    return result;
                }
                else
                {
                    double result = this.QueryNumber(":DAC2:VOLT:AMPL?");
                    return result;
                }
            }
            set
            {
                string outRoute = this.Query(":OUTP2:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                    this.SendNumber(":AC2:VOLT:AMPL ", value);
                else if (outRoute.ToUpper().Contains("DC"))
                    this.SendNumber(":DC2:VOLTage:AMPLitude ", value);
                else
                    this.SendNumber(":DAC2:VOLTage:AMPLitude ", value);
            }
        }

        public double AmplitudeOffsetChannel1
        {
            get
            {
                string outRoute = this.Query(":OUTP1:ROUT?");
                // With AC routing the offset reads as 0, and a write sends no command at all. The
                // DC and DAC routes each have their own offset command.
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    return 0;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                {
                    double result = this.QueryNumber(":DC1:VOLT:OFFS?");
                    return result;
                }
                else
                {
                    double result = this.QueryNumber(":DAC1:VOLT:OFFS?");
                    return result;
                }
            }
            set
            {
                string outRoute = this.Query(":OUTP1:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    return;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                    this.SendNumber(":DC1:VOLT:OFFS ", value);
                else
                    this.SendNumber(":DAC1:VOLT:OFFS ", value);
            }
        }

        public double AmplitudeOffsetChannel2
        {
            get
            {
                // Same rule for channel 2: AC reads 0 and drops writes.
                string outRoute = this.Query(":OUTP2:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    return 0;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                {
                    double result = this.QueryNumber(":DC2:VOLT:OFFS?");
                    return result;
                }
                else
                {
                    double result = this.QueryNumber(":DAC2:VOLT:OFFS?");
                    return result;
                }
            }
            set
            {
                string outRoute = this.Query(":OUTP2:ROUT?");
                if (outRoute.ToUpper().StartsWith("AC"))
                {
                    return;
                }
                else if (outRoute.ToUpper().Contains("DC"))
                    this.SendNumber(":DC2:VOLT:OFFS ", value);
                else
                    this.SendNumber(":DAC2:VOLT:OFFS ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputFineDelayChannel1
        {
            get
            {
                double result = this.QueryNumber(":ARM:DEL1?");
                return result;
            }
            set
            {
                // The requested delay is capped at the reported maximum before sending, so an
                // oversize request is shortened without error. A value below the minimum is sent
                // as given.
                double maxValue = this.QueryNumber(":ARM:DEL1? max");
                if (value > maxValue)
                    value = maxValue;
                this.SendNumber(":ARM:DEL1 ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputFineDelayChannel2
        {
            get
            {
                double result = this.QueryNumber(":ARM:DEL2?");
                return result;
            }
            set
            {
                // Same cap for channel 2's fine delay.
                double maxValue = this.QueryNumber(":ARM:DEL2? max");
                if (value > maxValue)
                    value = maxValue;
                this.SendNumber(":ARM:DEL2 ", value);
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputCoarseDelayChannel1
        {
            get
            {
                double result = this.QueryNumber(":ARM:CDEL1?");
                return result;
            }
            set
            {
                // Same cap on the coarse delay; TriggerDelay relies on these setters when it
                // splits a remainder.
                double maxValue = this.QueryNumber(":ARM:CDEL1? max");
                if (value > maxValue)
                    value = maxValue;
                this.SendNumber(":ARM:CDEL1 ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double OutputCoarseDelayChannel2
        {
            get
            {
                double result = this.QueryNumber(":ARM:CDEL2?");
                return result;
            }
            set
            {
                double maxValue = this.QueryNumber(":ARM:CDEL2? max");
                if (value > maxValue)
                    value = maxValue;
                this.SendNumber(":ARM:CDEL2 ", value);
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool ReducedNoiseFloorChannel1
        {
            get
            {
                double result = this.QueryNumber(":ARM:RNO1?");
                // Only a numeric reply equal to 1 reads as on.
                return result == 1d;
            }
            set
            {
                this.Send(":ARM:RNO1 " + (value ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool ReducedNoiseFloorChannel2
        {
            get
            {
                double result = this.QueryNumber(":ARM:RNO2?");
                return result == 1;
            }
            set
            {
                this.Send(":ARM:RNO2 " + (value ? "ON" : "OFF"));
            }
        }

        /// <summary>
        /// Marker Amplitude in SYNC channel
        /// </summary>
        public double Marker1SyncVoltageAmplitude
        {
            get
            {
                // Marker voltage properties pass values straight through with one query or command
                // each, and cache nothing.
                double result = this.QueryNumber(":MARK1:SYNC:VOLT:AMPL?");
                return result;
            }
            set
            {
                this.SendNumber(":MARK1:SYNC:VOLT:AMPL ", value);
            }
        }
        /// <summary>
        /// Marker Offset in SYNC channel
        /// </summary>
        public double Marker1SyncVoltageOffset
        {
            get
            {
                double result = this.QueryNumber(":MARK1:SYNC:VOLT:OFFS?");
                return result;
            }
            set
            {
                this.SendNumber(":MARK1:SYNC:VOLT:OFFS ", value);
            }
        }
        /// <summary>
        /// Marker Amplitude in SAMP channel
        /// </summary>
        public double Marker1SampleVoltageAmplitude
        {
            get
            {
                double result = this.QueryNumber(":MARK1:SAMP:VOLT:AMPL?");
                return result;
            }
            set
            {
                this.SendNumber(":MARK1:SAMP:VOLT:AMPL ", value);
            }
        }
        /// <summary>
        /// Marker Offset in SAMP channel
        /// </summary>
        public double Marker1SampleVoltageOffset
        {
            get
            {
                double result = this.QueryNumber(":MARK1:SAMP:VOLT:OFFS?");
                return result;
            }
            set
            {
                this.SendNumber(":MARK1:SAMP:VOLT:OFFS ", value);
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgSequenceMode FunctionModeChannel1
        {
            get
            {
                // STSC must be tested before STS, because a scenario reply such as STSC also
                // starts with STS and would otherwise read as STSequence. An unknown reply reads
                // as Arbitrary.
                string result = this.Query(":FUNC1:MODE?");
                if (result.StartsWith("ARB"))
                    return AxieAwgSequenceMode.Arbitrary;
                if (result.StartsWith("STSC"))
                    return AxieAwgSequenceMode.STScenario;
                if (result.StartsWith("STS"))
                    return AxieAwgSequenceMode.STSequence;
                return AxieAwgSequenceMode.Arbitrary;
            }
            set
            {
                if (value == AxieAwgSequenceMode.Arbitrary)
                {
                    this.Send(":FUNC1:MODE ARBitrary");
                }
                else if (value == AxieAwgSequenceMode.STSequence)
                {
                    this.Send(":FUNC1:MODE STSequence");
                }
                else if (value == AxieAwgSequenceMode.STScenario)
                {
                    this.Send(":FUNC1:MODE STSCenario");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgSequenceMode FunctionModeChannel2
        {
            get
            {
                // Same STSC-before-STS order as channel 1.
                string result = this.Query(":FUNC2:MODE?");
                if (result.StartsWith("ARB"))
                    return AxieAwgSequenceMode.Arbitrary;
                if (result.StartsWith("STSC"))
                    return AxieAwgSequenceMode.STScenario;
                if (result.StartsWith("STS"))
                    return AxieAwgSequenceMode.STSequence;
                return AxieAwgSequenceMode.Arbitrary;
            }
            set
            {
                if (value == AxieAwgSequenceMode.Arbitrary)
                {
                    this.Send(":FUNC2:MODE ARBitrary");
                }
                else if (value == AxieAwgSequenceMode.STSequence)
                {
                    this.Send(":FUNC2:MODE STSequence");
                }
                else if (value == AxieAwgSequenceMode.STScenario)
                {
                    this.Send(":FUNC2:MODE STSCenario");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgArmMode ArmingModeChannel1
        {
            get
            {
                // A reply that starts with neither SELF nor ARM reads as Armed.
                string result = this.Query(":INITiate:CONTinuous1:ENABle?");
                if (result.StartsWith("SELF"))
                    return AxieAwgArmMode.Self;
                if (result.StartsWith("ARM"))
                    return AxieAwgArmMode.Armed;

                return AxieAwgArmMode.Armed;
            }
            set
            {
                if (value == AxieAwgArmMode.Armed)
                {
                    this.Send(":INITiate:CONTinuous1:ENABle ARMed");
                }
                else if (value == AxieAwgArmMode.Self)
                {
                    this.Send(":INITiate:CONTinuous1:ENABle SELF");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgArmMode ArmingModeChannel2
        {
            get
            {
                string result = this.Query(":INITiate:CONTinuous2:ENABle?");
                if (result.StartsWith("SELF"))
                    return AxieAwgArmMode.Self;
                if (result.StartsWith("ARM"))
                    return AxieAwgArmMode.Armed;

                return AxieAwgArmMode.Armed;
            }
            set
            {
                if (value == AxieAwgArmMode.Armed)
                {
                    this.Send(":INITiate:CONTinuous2:ENABle ARMed");
                }
                else if (value == AxieAwgArmMode.Self)
                {
                    this.Send(":INITiate:CONTinuous2:ENABle SELF");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgTriggerMode TriggerModeChannel1
        {
            get
            {
                // Both queries always run. Continuous 1 wins whatever the gate says; otherwise
                // gate 0 means Triggered, and any other gate value means Gated.
                double continuous = this.QueryNumber(":INIT:CONT1?");
                // 1: Continuous
                double gated = this.QueryNumber(":INIT:GATE1?");
                // 0: Triggered

                if (continuous == 1)
                    return AxieAwgTriggerMode.Continuous;
                if (gated == 0)
                    return AxieAwgTriggerMode.Triggered;

                return AxieAwgTriggerMode.Gated;
            }
            set
            {
                // Continuous sets only the continuous flag and leaves the gate as it was.
                // Triggered and Gated set the gate first and then turn continuous off. Any value
                // other than Continuous or Triggered is handled as Gated.
                if (value == AxieAwgTriggerMode.Continuous)
                {
                    this.Send(":INIT:CONT1 1");
                }
                else if (value == AxieAwgTriggerMode.Triggered)
                {
                    this.Send(":INIT:GATE1 0");
                    this.Send(":INIT:CONT1 0");
                }
                else
                {
                    this.Send(":INIT:GATE1 1");
                    this.Send(":INIT:CONT1 0");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AxieAwgTriggerMode TriggerModeChannel2
        {
            get
            {
                // Same two queries and decoding as channel 1, on channel 2's flags.
                double continuous = this.QueryNumber(":INIT:CONT2?");
                // 1: Continuous
                double gated = this.QueryNumber(":INIT:GATE2?");
                // 0: Triggered

                if (continuous == 1)
                    return AxieAwgTriggerMode.Continuous;
                if (gated == 0)
                    return AxieAwgTriggerMode.Triggered;
                return AxieAwgTriggerMode.Gated;
            }
            set
            {
                // Same write order as channel 1; the Trig methods set both channels to Triggered
                // through here before starting.
                if (value == AxieAwgTriggerMode.Continuous)
                {
                    this.Send(":INIT:CONT2 1");
                }
                else if (value == AxieAwgTriggerMode.Triggered)
                {
                    this.Send(":INIT:GATE2 0");
                    this.Send(":INIT:CONT2 0");
                }
                else
                {
                    this.Send(":INIT:GATE2 1");
                    this.Send(":INIT:CONT2 0");
                }
            }
        }
        #endregion
        #endregion
    }
}
