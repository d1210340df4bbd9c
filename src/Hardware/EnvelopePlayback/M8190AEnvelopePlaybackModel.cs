/*
 * Drives an M8190A waveform generator as an envelope playback instrument through one driver object
 * that is also stored as the signal generator model's Driver. The constructor sets identity and
 * ranges before any connection. Connect opens the driver at the model's address and refreshes
 * identity and connection state from it. Couple locks the trigger source and chooses which
 * settings show. SetupForEtOuput pushes the model's voltage, clock and trigger settings to both
 * channels, and Trig then starts output; these, like Abort, do nothing while not connected.
 */
namespace SignalStudio.Hardware.EnvelopePlayback
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Xml.Serialization;
  using System.ComponentModel.Composition;
  using SignalStudio;
  using SignalStudio.Models;
  using System.Threading;
  using System.Windows;

  /// <summary>
  /// Models SG
  /// </summary>
  [Export(typeof(EnvelopePlaybackModel))]
  public class M8190AEnvelopePlaybackModel : EnvelopePlaybackModel
  {
    /// <summary>
    /// Set once in the constructor and also assigned to EnvelopeSignalGeneratorModel.Driver, so
    /// both names refer to the same driver object.
    /// </summary>
    M8190AEnvelopeSignalGenerator3 driver;

    /// <summary>
    /// Gets a value indicating whether the envelope signal generator is connected.
    /// </summary>
    /// <returns>True if connected.</returns>
    public override bool IsConnected
    {
      get
      {
        // Reads the flag on the signal generator model, which Connect sets from the driver and
        // Disconnect clears; the instrument is not queried here.
        return this.EnvelopeSignalGeneratorModel.IsConnected;
      }
    }

    public override bool IsScpi
    {
      get
      {
        return true;
      }
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="M8190AEnvelopePlaybackModel"/> class.
    /// </summary>
    public M8190AEnvelopePlaybackModel()
    {
      this.EnvelopeSignalGeneratorModel = new M8190AEnvelopeSignalGeneratorModel();
      this.Name = "M8190AAwg";
      this.DisplayName = "M8190A";
      this.Sequence = 1;
      // Placeholder identity until Connect rebuilds it from the model and serial numbers read
      // through the driver.
      this.EnvelopeSignalGeneratorModel.IdentitySetting.Init("Keysight, M8190A");
      this.driver = new M8190AEnvelopeSignalGenerator3(); // to initialize the ranges.
      this.EnvelopeSignalGeneratorModel.Driver = this.driver;
      this.driver.Log = this.EnvelopeSignalGeneratorModel.Get<Log>();
      this.driver.InitializeRanges(this.EnvelopeSignalGeneratorModel);
    }

    public override bool CanSupportRealtime()
    {
      return false;
    }

    public override bool Download(float[] array, string instrumentFileName)
    {
      try
      {
        this.driver.Download3(array, instrumentFileName, true);
      }
      catch (Exception e)
      {
        // Logs a generic message and rethrows as InvalidOperationException carrying only the
        // original message, so callers lose the driver's exception type and stack.
        this.Get<Log>().Error(new Exception("Failed to download "));
        throw new InvalidOperationException(e.Message);
      }
      return true;
    }



    public override Connection Build(Connection connection)
    {
      if (connection == null)
      {
        connection = new Connection();
      }

      // The as-cast leaves Awg null if the model's Driver is some other type; a caller's
      // connection object is updated in place and returned.
      connection.Awg = this.EnvelopeSignalGeneratorModel.Driver as M8190AEnvelopeSignalGenerator3;
     
      return connection;
    }

    public override bool Connect(Connection connection = null)
    {
      // Replaces the log set in the constructor, then connects at the model's Address; the
      // connected flag comes from asking the driver afterward.
      this.EnvelopeSignalGeneratorModel.Driver.Log = this.log;
      this.EnvelopeSignalGeneratorModel.Driver.Connect(this.EnvelopeSignalGeneratorModel.Address);
      this.EnvelopeSignalGeneratorModel.IsConnected = this.driver.IsConnected();
      // Identity becomes Keysight, model number and serial number joined by commas, taken from the
      // driver's hardware resource.
      this.EnvelopeSignalGeneratorModel.IdentitySetting.Init("Keysight" + "," + this.driver.HardwareResource.ModelNumber + "," + this.driver.HardwareResource.SerialNumber);
      this.updateRange();
      return this.EnvelopeSignalGeneratorModel.IsConnected;
    }

    public override void Disconnect(Connection connection = null)
    {
      if (connection != null)
      {
        // A connection passed in is asked for its own driver, which is closed only if present; the
        // model is marked disconnected in every branch.
        M8190AEnvelopeSignalGenerator3 driver = connection.Get<M8190AEnvelopeSignalGenerator3>();
        if (driver != null)
        {
          driver.Close();
        }
      }
      else
      {
        // With no connection given, the driver that Connect opened is closed.
        this.EnvelopeSignalGeneratorModel.Driver.Close();
      }
      this.EnvelopeSignalGeneratorModel.IsConnected = false;
    }

    public override void Couple(Setting currentSetting)
    {
      base.Couple(currentSetting);

      var model = this.EnvelopeSignalGeneratorModel;
      var visibleSettings = new List<Setting>()
      {
        model.AddressSetting,
        model.IdentitySetting,
        model.SampleRateSetting,
        model.TriggerSourceSetting,
        model.TriggerDelaySetting,
        model.TriggerSlopeSetting,
        model.OutputEnabledSetting,
        model.TrackSetting,
        model.VoltageSetting,
        model.VoltageOffsetSetting,
      };

      var hiddenSettings = new List<Setting>()
      {
        model.AddressSetting,
        model.IdentitySetting,
        model.SampleRateSetting,
        model.TriggerSourceSetting,
        model.OutputEnabledSetting,
        model.VoltageOffsetSetting,
        model.IQDelaySetting,
        model.VoltageLimitStateSetting,
        model.VoltageLimitHighSetting,
        model.VoltageLimitLowSetting,
        model.PeakVoltageSetting,
        model.FilterSetting,
        model.OutputLoadSetting,
      };

      // Trig1 is forced and made read-only so no other trigger source can be chosen.
      model.TriggerSource = AwgTriggerSource.Trig1;
      model.TriggerSourceSetting.ReadOnly(true);

      this.updateRange();
      // Order matters: both lists share address, identity, sample rate, trigger source, output
      // enabled and voltage offset, and showing the visible list last leaves those shared settings
      // visible while the rest stay hidden.
      hiddenSettings.ForEach(x => x.Visible = false);
      visibleSettings.ForEach(x => x.Visible = true);
    }

    private void updateRange()
    {
      this.EnvelopeSignalGeneratorModel.SampleRateSetting.Value.Clip(this.EnvelopeSignalGeneratorModel.SampleRateSetting.Min, this.EnvelopeSignalGeneratorModel.SampleRateSetting.Max);
    }

    public override object CreateViewModel()
    {
      return new M8190AEnvelopePlaybackViewModel(this);
    }
    public override void Abort()
    {
      if (IsConnected)
        this.driver.Abort();
    }

    public override IEnumerable<InstrumentModel> SubModels()
    {
      yield return EnvelopeSignalGeneratorModel;
    }

    public override void Trig()
    {
      if (this.IsConnected)
      {
        // Output state is copied to the driver just before triggering, so a later change to
        // OutputEnabled still takes effect.
        this.driver.OutputEnabled = this.EnvelopeSignalGeneratorModel.OutputEnabled;
        this.driver.Trig3();
      }
    }

    public override void SetupForEtOuput()
    {
      if (this.IsConnected)
      {
        // Offset is written first because the channel 2 DC amplitude limits read next depend on
        // the current offset; both channels get the same offset and voltage.
        this.driver.AmplitudeOffsetChannel1 = this.EnvelopeSignalGeneratorModel.VoltageOffset;
        this.driver.AmplitudeOffsetChannel2 = this.EnvelopeSignalGeneratorModel.VoltageOffset;
        double maximalDCAmp = this.driver.DCAmplitudeMaxChannel2;
        double minimalDCAmp = this.driver.DCAmplitudeMinChannel2;
        this.log.WriteLine(System.Diagnostics.TraceLevel.Verbose, "With Current DC Offset, Maxmial DC amplitude which can be set is: " + maximalDCAmp.ToString() + "V");
        this.log.WriteLine(System.Diagnostics.TraceLevel.Verbose, "With Current DC Offset, Minmial DC amplitude which can be set is: " + minimalDCAmp.ToString() + "V");
        // An out-of-range voltage only logs a warning; the value is still written to both channels
        // below.
        if (this.EnvelopeSignalGeneratorModel.Voltage > maximalDCAmp)
        {
          this.log.WriteLine(System.Diagnostics.TraceLevel.Warning, "Volatge is higher than maxmial value which can be set to M8190A, which has risk to turn off the output");
        }
        if (this.EnvelopeSignalGeneratorModel.Voltage < minimalDCAmp)
        {
          this.log.WriteLine(System.Diagnostics.TraceLevel.Warning, "Volatge is lower than minmial value which can be set to M8190A,which has risk to turn off the output");
        }
        this.driver.AmplitudeChannel1 = this.EnvelopeSignalGeneratorModel.Voltage;
        this.driver.AmplitudeChannel2 = this.EnvelopeSignalGeneratorModel.Voltage;

        this.driver.DacFormatChannel1 = AxieAwgDacFormat.DNRZ;
        this.driver.DacFormatChannel2 = AxieAwgDacFormat.DNRZ;

        this.driver.ChannelCoupling = true;

        this.driver.AxieAwgOutputDacWidthChannel1 = AxieAwgOutputDacWidth.WPRecision;
        this.driver.AxieAwgOutputDacWidthChannel2 = AxieAwgOutputDacWidth.WPRecision;

        this.driver.OutputRouteChannel1 = AxieAwgOutputRoute.DC;
        this.driver.OutputRouteChannel2 = AxieAwgOutputRoute.DC;

        this.driver.DiffOffset1 = 0;
        this.driver.DiffOffset2 = 0;

        this.driver.DCVoltTerm1 = 0;
        this.driver.DCVoltTerm2 = 0;

        this.driver.OutputStateChannel1 = true;
        this.driver.OutputStateChannel2 = true;

        this.driver.ComplementOutputState1 = true;
        this.driver.ComplementOutputState2 = true;

        this.driver.ReducedNoiseFloorChannel1 = false;
        this.driver.ReducedNoiseFloorChannel2 = false;

        var internalSampleFrequencyMin = this.driver.InternalSampleFrequencyMin;
        // Valid rates lie between the driver's internal minimum and external maximum; the message
        // shows the limit in MHz, so a limit of 2e8 Hz reads 200MHz.
        if (this.EnvelopeSignalGeneratorModel.SampleRate < internalSampleFrequencyMin)
        {
          throw new InvalidOperationException("Sample rate can not be slower than the minmial internal sample rate M8190A supported: " + (internalSampleFrequencyMin / 1e6) + "MHz");
        }
        var externalSampleFrequencyMax = this.driver.ExternalSampleFrequencyMax;
        if (this.EnvelopeSignalGeneratorModel.SampleRate > externalSampleFrequencyMax)
        {
          throw new InvalidOperationException("Sample rate can not be highter than the maxmial internal sample rate M8190A supported: " + (driver.ExternalSampleFrequencyMax / 1e6) + "MHz");
        }

        this.driver.SampleRate = this.EnvelopeSignalGeneratorModel.SampleRate;

        this.driver.ReferenceSource = AxieAwgReferenceSource.External;
        // The instrument takes an external 1e8 Hz (100 MHz) reference, and channel 1's frequency
        // raster runs on the internal clock at the model's sample rate.
        this.driver.ReferenceFrequency = 1e8;

        this.driver.FrequencyRasterSource1 = AxieAwgChannelClockSource.Internal;
        this.driver.InternalSampleFrequency = this.EnvelopeSignalGeneratorModel.SampleRate;

        // A reply lacking NO ERROR, compared in upper case, aborts setup: status is cleared with
        // *CLS, one second is allowed, the queue is rechecked and cleared again if needed, and the
        // first reply is thrown.
        string returnCmdString = this.driver.CheckErrorQueue();
        if (!returnCmdString.ToUpper().Contains("NO ERROR"))
        {
          this.driver.Send("*CLS");
          Thread.Sleep(1000);
          string errorCode = this.driver.CheckErrorQueue();
          if (!errorCode.Contains("No error"))
          {
            this.driver.Send("*CLS");
            Thread.Sleep(1000);
          }
          throw new InvalidOperationException(returnCmdString);
        }
        // Trigger delay and slope are applied only when the error queue was clear.
        this.driver.TriggerDelay = this.EnvelopeSignalGeneratorModel.TriggerDelay;
        this.driver.TriggerSlope = this.EnvelopeSignalGeneratorModel.TriggerSlope;
      }
    }
  }
}
