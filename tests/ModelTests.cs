namespace SignalStudio.Hardware.M8190A.Tests
{
  using System;
  using System.Linq;
  using SignalStudio.Hardware.EnvelopePlayback;
  using Xunit;

  /// <summary>
  /// The jobs through the MEF export, as the host runs them.
  /// </summary>
  public class ModelTests
  {
    [Fact]
    public void ConnectIdentifiesAndPreparesTheInstrument()
    {
      using var bench = new Bench();
      Assert.IsType<M8190AEnvelopePlaybackModel>(bench.Model);

      string log = Bench.Console(() => bench.Connected());

      Assert.True(bench.Model.IsConnected);
      // The identity joins manufacturer, model and serial; the firmware appears only in the log.
      Assert.Equal("Keysight,M8190A,DE00000001", bench.Model.EnvelopeSignalGeneratorModel.Identity);
      Assert.Contains("connected: DE00000001", log);
      Assert.Contains("firmware version: 5.5.0.0", log);
      Assert.Contains("installed options: 002,14B,AMP,SEQ", log);
      Assert.Equal(
        new[] { "1", "WPR", "WPR", "DC", "DC" },
        new[] { "INST:COUP:STAT", "TRAC1:DWID", "TRAC2:DWID", "OUTP1:ROUT", "OUTP2:ROUT" }.Select(x => bench[x]));
    }

    [Fact]
    public void ConnectRefusesAnEmptyAddressAndAnInstrumentWithoutAmp()
    {
      using var bench = new Bench("002,14B,SEQ");
      var model = bench.Model.EnvelopeSignalGeneratorModel;
      string address = model.Address;
      model.Address = " ";
      Assert.Equal("Address can not be empty", Assert.Throws<InvalidOperationException>(() => bench.Model.Connect()).Message);

      model.Address = address;
      // ThrowsAny is used because only the message, not the exception type, is fixed for a missing
      // AMP option.
      Assert.Contains("No AMP option", Assert.ThrowsAny<Exception>(() => bench.Model.Connect()).Message);
      Assert.False(bench.Model.IsConnected);
    }

    [Fact]
    public void CoupleShowsTheVisibleSettingsAndFixesTheTriggerSource()
    {
      using var bench = new Bench();
      var model = bench.Model.EnvelopeSignalGeneratorModel;
      // Casting 7 gives a source other than Trig1, which Couple must replace before locking the
      // setting.
      model.TriggerSource = (AwgTriggerSource)7;

      bench.Model.Couple(null);

      var grid = ((HardwareViewModel)bench.Model.CreateViewModel()).PropertyGridViewModel.Select(x => x.Name);
      // The panel grid shows exactly these ten settings, in this order.
      Assert.Equal(new[] { "Address", "Identity", "SampleRate", "TriggerSource", "TriggerDelay", "TriggerSlope", "OutputEnabled", "Track", "Voltage", "VoltageOffset" }, grid);
      Assert.Equal(AwgTriggerSource.Trig1, model.TriggerSource);
      Assert.True(model.TriggerSourceSetting.IsReadOnly);
    }

    [Fact]
    public void SetupForEtOutputSetsLevelsClocksAndTriggerDelay()
    {
      using var bench = new Bench().Connected();
      bench.Model.EnvelopeSignalGeneratorModel.TriggerDelay = 100.3e-9;

      bench.Model.SetupForEtOuput();

      Assert.Equal(
        new[] { "0.5", "0.5", "0.5", "0.5", "DNRZ", "DNRZ", "DC", "DC", "1000000000", "INT", "EXT", "100000000", "0", "0" },
        new[] { "DC1:VOLT:OFFS", "DC2:VOLT:OFFS", "DC1:VOLT:AMPL", "DC2:VOLT:AMPL", "DAC1:FORM", "DAC2:FORM", "OUTP1:ROUT", "OUTP2:ROUT", "FREQ:RAST", "FREQ:RAST:SOUR1", "ROSC:SOUR", "ROSC:FREQ", "ARM:CDEL1", "ARM:DEL1" }.Select(x => bench[x]));
      // At 1 GS/s a sample is 1 ns, so 100.3 ns splits into 100 whole samples and 0.3 ns left for
      // ARM:CDEL2; the tolerance absorbs floating-point error in that remainder.
      Assert.Equal(0.3e-9, double.Parse(bench["ARM:CDEL2"], System.Globalization.CultureInfo.InvariantCulture), 1e-13);

      // A negative delay rounds to the nearer whole sample below it too: -1.6 ns is -2 samples and 0.4 ns.
      bench.Model.EnvelopeSignalGeneratorModel.TriggerDelay = -1.6e-9;
      bench.Model.SetupForEtOuput();
      Assert.Equal(0.4e-9, double.Parse(bench["ARM:CDEL2"], System.Globalization.CultureInfo.InvariantCulture), 1e-13);
    }

    [Fact]
    public void SetupForEtOutputStopsOnASlowSampleRateAndOnTheInstrumentsErrors()
    {
      using var bench = new Bench().Connected();
      var model = bench.Model.EnvelopeSignalGeneratorModel;
      model.SampleRate = 15.36e6;
      Assert.StartsWith("Sample rate can not be slower than", Assert.Throws<InvalidOperationException>(() => bench.Model.SetupForEtOuput()).Message);

      model.SampleRate = 1e9;
      model.Voltage = 1.5;
      Exception error = null;
      // The call runs inside Bench.Console so one call yields both the logged warning and the
      // thrown error.
      string log = Bench.Console(() => error = Record.Exception(() => bench.Model.SetupForEtOuput()));
      Assert.Contains("Warning: Volatge is higher than maxmial value", log);
      Assert.Equal("-222,\"Data out of range\"", error.Message);
    }

    [Fact]
    public void DownloadPutsFourteenBitWordsIntoSegmentTwoOfBothChannels()
    {
      // Connecting twice must still leave the download working.
      using var bench = new Bench().Connected().Connected();

      bench.Model.Download(new[] { 0.5f, -1f, 0.25f }, "envelope");

      // Each word is the sample times 8191, truncated, then shifted left two bits: 0.5 gives 4095
      // and 16380, -1 gives -8191 and -32764, 0.25 gives 2047 and 8188.
      var expected = new short[] { 16380, -32764, 8188 };
      Assert.Equal(expected, bench.Instrument.Segments[(1, 2)]);
      Assert.Equal(expected, bench.Instrument.Segments[(2, 2)]);
    }

    [Fact]
    public void TrigPlaysTheDelayedEnvelopeOnBothChannelsAndAbortStopsThem()
    {
      using var bench = new Bench().Connected();
      var model = bench.Model.EnvelopeSignalGeneratorModel;
      model.TriggerDelay = 100.3e-9;
      // With output disabled, Trig must still run both channels but leave OUTP at 0.
      model.OutputEnabled = false;
      bench.Model.SetupForEtOuput();
      bench.Model.Download(new float[480], "envelope");

      bench.Model.Trig();

      foreach (int channel in new[] { 1, 2 })
      {
        // Both channels carry the same two-entry table, a delay entry ahead of the 480-sample
        // envelope.
        Assert.Equal(new[] { "0,2415919104,1,0,0,580,0", "1,1073807360,1,1,2,0,479" }, bench.Instrument.Tables[channel].Values);
        Assert.Equal("STS", bench["FUNC" + channel + ":MODE"]);
        Assert.Equal("0", bench["OUTP" + channel]);
      }

      Assert.Equal(new[] { 1, 2 }, bench.Instrument.Running.OrderBy(x => x));
      bench.Model.Abort();
      Assert.Empty(bench.Instrument.Running);
    }

    [Fact]
    public void BuildHandsOnTheDriverAndDisconnectClosesIt()
    {
      using var bench = new Bench().Connected();

      var connection = bench.Model.Build(null);
      bench.Model.Disconnect(connection);

      // The connection's Awg is the model's own driver object, so disconnecting the connection
      // closes that driver too.
      Assert.Same(bench.Model.EnvelopeSignalGeneratorModel.Driver, connection.Awg);
      Assert.False(bench.Model.IsConnected);
      Assert.False(((M8190AEnvelopeSignalGenerator3)connection.Awg).IsConnected());
      // Sessions is polled for up to 5 s, so the count may reach zero after Disconnect returns.
      Assert.True(System.Threading.SpinWait.SpinUntil(() => bench.Instrument.Sessions == 0, 5000));

      // Reconnecting and calling the parameterless Disconnect must close the new session as well.
      bench.Connected().Model.Disconnect();
      Assert.True(System.Threading.SpinWait.SpinUntil(() => bench.Instrument.Sessions == 0, 5000));
    }
  }
}
