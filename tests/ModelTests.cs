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
      Assert.Contains("No AMP option", Assert.ThrowsAny<Exception>(() => bench.Model.Connect()).Message);
      Assert.False(bench.Model.IsConnected);
    }
  }
}
