/*
 * Drives the view model that the model creates, as the panel would. Connect starts connecting and
 * is polled until IsConnecting clears. The download actions open a file dialog that reads its
 * answer from console input, so Open feeds the chosen path through Console.SetIn before running
 * the action.
 */
namespace SignalStudio.Hardware.M8190A.Tests
{
  using System;
  using System.IO;
  using System.Threading;
  using SignalStudio.Hardware.EnvelopePlayback;
  using Xunit;

  /// <summary>
  /// The panel: its Connect and its two menu actions, whose file dialogs the host asks on the console.
  /// </summary>
  public class PanelTests
  {
    /// <summary>
    /// The words for samples 0.5, -1 and 0.25, which each waveform file holds.
    /// </summary>
    private static readonly short[] Words = { 16380, -32764, 8188 };

    [Fact]
    public void ConnectConnectsTheModelAndReportsAFailure()
    {
      using var bench = new Bench();
      SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
      var panel = Connect(bench);
      Assert.True(panel.Connected);
      Assert.Equal("Keysight,M8190A,DE00000001", bench.Model.EnvelopeSignalGeneratorModel.Identity);

      using var withoutAmp = new Bench("002,14B,SEQ");
      Assert.False(Connect(withoutAmp).Connected);
    }

    [Fact]
    public void DownloadFileDownloadsTheSamplesOfAWaveformFile()
    {
      using var bench = new Bench().Connected();
      string path = Path.GetTempFileName();
      // Samples may be split by commas and by newlines alike.
      File.WriteAllText(path, "0.5, -1\n0.25\n");

      Open(bench, path, x => x.DownloadFile());

      Assert.Equal(Words, bench.Instrument.Segments[(1, 2)]);
      Assert.Equal(Words, bench.Instrument.Segments[(2, 2)]);
    }

    [Theory]
    [InlineData("data/envelope.mat")]
    [InlineData("data/envelope-compressed.mat")]
    public void DownloadMatlabWaveformDownloadsTheFirstNumericVariable(string path)
    {
      using var bench = new Bench().Connected();

      Open(bench, path, x => x.DownloadMatlabWaveform());

      Assert.Equal(Words, bench.Instrument.Segments[(1, 2)]);
      Assert.Equal(Words, bench.Instrument.Segments[(2, 2)]);
    }

    [Fact]
    public void ACancelledDialogDoesNothingAndAFailedDownloadSurfaces()
    {
      using var bench = new Bench();

      Open(bench, string.Empty, x => x.DownloadFile());
      // An empty answer is a cancelled dialog, so nothing is downloaded.
      Assert.Empty(bench.Instrument.Segments);

      // This bench is not connected, so the download fails and the exception reaches the caller.
      Assert.Throws<InvalidOperationException>(() => Open(bench, "data/envelope.mat", x => x.DownloadMatlabWaveform()));
    }

    private static HardwareViewModel Connect(Bench bench)
    {
      var panel = (HardwareViewModel)bench.Model.CreateViewModel();
      panel.Connect();
      // Polls every 20 ms for at most 500 rounds, about 10 s, and returns either way, leaving the
      // caller to check Connected.
      for (int i = 0; i < 500 && panel.IsConnecting; i++)
      {
        Thread.Sleep(20);
      }

      return panel;
    }

    private static void Open(Bench bench, string answer, Action<M8190AEnvelopePlaybackViewModel> action)
    {
      // The trailing newline ends the one line the dialog reads.
      Console.SetIn(new StringReader(answer + "\n"));
      action((M8190AEnvelopePlaybackViewModel)bench.Model.CreateViewModel());
    }
  }
}
