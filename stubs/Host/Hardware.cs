// Stand-in for the host program's envelope playback model and hardware panel view model.
namespace SignalStudio.Hardware.EnvelopePlayback
{
  using SignalStudio.Models;

  /// <summary>
  /// The model of an envelope playback instrument, exported by its module.
  /// </summary>
  public abstract class EnvelopePlaybackModel : InstrumentModel
  {
    public EnvelopeSignalGeneratorModel EnvelopeSignalGeneratorModel { get; set; }

    public abstract bool CanSupportRealtime();

    public abstract bool Download(float[] array, string instrumentFileName);

    public abstract void SetupForEtOuput();

    public abstract void Trig();

    public abstract void Abort();
  }
}

namespace SignalStudio.Hardware
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using SignalStudio.Models;

  /// <summary>
  /// The view model of a hardware panel.
  /// </summary>
  public class HardwareViewModel
  {
    public HardwareViewModel(InstrumentModel model)
    {
      this.Model = model;
    }

    public InstrumentModel Model { get; }

    public bool IsConnecting { get; set; }

    public bool Connected { get; set; }

    /// <summary>
    /// The settings grid: the visible settings of the model's sub-models.
    /// </summary>
    public IList<Setting> PropertyGridViewModel
    {
      get { return this.Model.SubModels().SelectMany(x => x.Settings).Where(x => x.Visible).ToList(); }
    }

    /// <summary>
    /// The panel's Connect button.
    /// </summary>
    public void Connect()
    {
      this.DoConnect();
    }

    protected virtual void DoConnect()
    {
      this.Connected = this.Model.Connect();
    }

    /// <summary>
    /// The host's open-file dialog. This host has no windows: it prints the filter and reads a path
    /// from standard input; an empty line or the end of input cancels.
    /// </summary>
    /// <returns>The path, or null when cancelled.</returns>
    protected string OpenFile(string filter)
    {
      Console.WriteLine("Open file (" + filter + "):");
      string path = Console.ReadLine();
      return string.IsNullOrEmpty(path) ? null : path;
    }
  }
}
