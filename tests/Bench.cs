// The test bench: the instrument stand-in in-process and the module loaded through MEF as the host does.
// Tests share the console (the host's log) and its input (the host's file dialog).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SignalStudio.Hardware.M8190A.Tests
{
  using System;
  using System.ComponentModel.Composition.Hosting;
  using System.IO;
  using global::M8190A;
  using SignalStudio.Hardware.EnvelopePlayback;
  using Xunit;

  public sealed class Bench : IDisposable
  {
    public Bench(string options = "002,14B,AMP,SEQ")
    {
      this.Instrument = new M8190AInstrument(options);
      int port = this.Instrument.Start(0);
      this.Model = new CompositionContainer(new AssemblyCatalog(typeof(M8190AEnvelopePlaybackModel).Assembly)).GetExportedValue<EnvelopePlaybackModel>();
      this.Model.EnvelopeSignalGeneratorModel.Address = "TCPIP0::localhost::" + port + "::SOCKET";
    }

    public M8190AInstrument Instrument { get; }

    public EnvelopePlaybackModel Model { get; }

    public string this[string header] => this.Instrument.Settings[header];

    /// <summary>
    /// Runs the action and returns what it wrote to the console.
    /// </summary>
    public static string Console(Action action)
    {
      var output = new StringWriter();
      var console = System.Console.Out;
      System.Console.SetOut(output);
      try
      {
        action();
      }
      finally
      {
        System.Console.SetOut(console);
      }

      return output.ToString();
    }

    public Bench Connected()
    {
      Assert.True(this.Model.Connect());
      return this;
    }

    public void Dispose()
    {
      this.Instrument.Dispose();
    }
  }
}
