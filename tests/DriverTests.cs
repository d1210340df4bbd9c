namespace SignalStudio.Hardware.M8190A.Tests
{
  using System;
  using System.Linq;
  using SignalStudio.Hardware.EnvelopePlayback;
  using Xunit;

  /// <summary>
  /// The three drivers' own download, sequence and level paths against the instrument stand-in.
  /// </summary>
  public class DriverTests
  {
    [Theory]
    [InlineData(typeof(M8190AEnvelopeSignalGenerator), "0,268435456,1,1,1,0,479")]
    [InlineData(typeof(M8190AEnvelopeSignalGenerator2), "0,268435456,1,3,1,952,999")]
    [InlineData(typeof(M8190AEnvelopeSignalGenerator3), "0,268435456,1,1,1,952,999")]
    public void TrigPlaysWholeGranulesOfPaddingThenTheWholeEnvelope(Type type, string padding)
    {
      using var bench = new Bench();
      dynamic driver = Connect(bench, type);
      driver.TriggerDelay = 10e-6;

      driver.Download(Enumerable.Repeat(0.5f, 1000).ToArray(), "envelope");
      driver.Trig();

      // Every sample of segment 2 on channel 1 must be 16380, the same word the model tests expect
      // for 0.5.
      Assert.All(bench.Instrument.Segments[(1, 2)], x => Assert.Equal(16380, x));
      Assert.Equal(new[] { padding, "1,1073807360,1,1,2,0,999" }, bench.Instrument.Tables[1].Values);
    }

    [Theory]
    [InlineData(typeof(M8190AEnvelopeSignalGenerator))]
    [InlineData(typeof(M8190AEnvelopeSignalGenerator2))]
    [InlineData(typeof(M8190AEnvelopeSignalGenerator3))]
    public void TheDirectRoutesLevelsGoToTheDac(Type type)
    {
      using var bench = new Bench();
      dynamic driver = Connect(bench, type);
      bench.Instrument.Settings["OUTP1:ROUT"] = "DAC";
      bench.Instrument.Settings["OUTP2:ROUT"] = "DAC";

      driver.AmplitudeChannel1 = 0.6;
      driver.AmplitudeChannel2 = 0.7;
      driver.AmplitudeOffsetChannel1 = 0.1;
      driver.AmplitudeOffsetChannel2 = 0.2;

      Assert.Equal(new[] { "0.6", "0.7", "0.1", "0.2" }, new[] { "DAC1:VOLT:AMPL", "DAC2:VOLT:AMPL", "DAC1:VOLT:OFFS", "DAC2:VOLT:OFFS" }.Select(x => bench[x]));
      Assert.Equal(new[] { 0.6, 0.7, 0.1, 0.2 }, new double[] { driver.AmplitudeChannel1, driver.AmplitudeChannel2, driver.AmplitudeOffsetChannel1, driver.AmplitudeOffsetChannel2 });
      // No AC amplitude may be written while the route is DAC.
      Assert.False(bench.Instrument.Settings.ContainsKey("AC1:VOLT:AMPL"));
    }

    private static Instrument Connect(Bench bench, Type type)
    {
      // Log is set before Connect, and the console output is captured and dropped so driver
      // messages stay out of the test run.
      var driver = (Instrument)Activator.CreateInstance(type);
      driver.Log = new Log();
      Bench.Console(() => driver.Connect(bench.Model.EnvelopeSignalGeneratorModel.Address));
      return driver;
    }
  }
}
