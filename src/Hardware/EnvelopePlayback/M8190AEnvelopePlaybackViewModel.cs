namespace SignalStudio.Hardware.EnvelopePlayback
{
  using System;
  using System.Threading.Tasks;

  /// <summary>
  /// M8190AEnvelopePlaybackView model.
  /// </summary>
  public class M8190AEnvelopePlaybackViewModel : SignalStudio.Hardware.HardwareViewModel
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="M8190AEnvelopePlaybackViewModel"/> class.
    /// </summary>
    /// <param name="model">The Model.</param>
    public M8190AEnvelopePlaybackViewModel(EnvelopePlaybackModel model) : base(model)
    {
    }

    /// <summary>
    /// Connects this device model.
    /// </summary>
    protected override void DoConnect()
    {
      this.IsConnecting = true;
      Task.Factory
        .StartNew(() =>
        {
          StaticMethods.UpdateCulture();
          var tsBefore = DateTime.Now;

          this.ModelConnect();

          bool connected = this.Model.IsConnected;
          var tsAfter = DateTime.Now;
          var delta = tsAfter - tsBefore;
          // The connect step is padded to at least 200 ms, so IsConnecting stays set long enough
          // to be seen.
          if (delta.TotalMilliseconds < 200)
          {
            System.Threading.Thread.Sleep(200);
          }
        })
        .ContinueWith(task =>
        {
          this.IsConnecting = false;
          this.Connected = this.Model.IsConnected;
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Step 2.
    /// </summary>
    public void ModelConnect()
    {
    }
  }
}
