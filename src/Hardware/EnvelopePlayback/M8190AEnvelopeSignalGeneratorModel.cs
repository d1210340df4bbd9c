namespace SignalStudio.Hardware.EnvelopePlayback
{
  using SignalStudio.Models;

  /// <summary>
  /// The settings of the M8190A used as the envelope signal generator.
  /// </summary>
  public class M8190AEnvelopeSignalGeneratorModel : EnvelopeSignalGeneratorModel
  {
  }
}
