// The start: does the host program's part. Loads the module through MEF as the host does, sets the
// given settings, couples, presses the panel's Connect, then sets up for ET output, runs the panel's
// two menu actions (their file dialogs answered on the console), triggers, aborts and disconnects.
// Usage: dotnet run --project example -- <VISA address> [Name=value ...]
namespace Example
{
  using System;
  using System.ComponentModel.Composition.Hosting;
  using System.Globalization;
  using System.Linq;
  using System.Reflection;
  using System.Threading;
  using SignalStudio.Hardware;
  using SignalStudio.Hardware.EnvelopePlayback;

  public static class Program
  {
    public static int Main(string[] args)
    {
      try
      {
        var container = new CompositionContainer(new DirectoryCatalog(AppContext.BaseDirectory, "SignalStudio.Hardware.M8190A.dll"));
        var model = container.GetExportedValue<EnvelopePlaybackModel>();
        Console.WriteLine("Loaded: " + model.GetType().Name + " (" + model.DisplayName + ")");
        var settings = model.EnvelopeSignalGeneratorModel;
        settings.Address = args[0];
        foreach (var argument in args.Skip(1).Select(x => x.Split('=', 2)))
        {
          var property = settings.GetType().GetProperty(argument[0]);
          property.SetValue(settings, property.PropertyType.IsEnum
            ? Enum.Parse(property.PropertyType, argument[1])
            : Convert.ChangeType(argument[1], property.PropertyType, CultureInfo.InvariantCulture));
        }

        model.Couple(null);

        // The host's UI thread has a synchronization context; the panel's Connect needs one.
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        var viewModel = (HardwareViewModel)model.CreateViewModel();
        Console.WriteLine("Settings grid after Couple:");
        viewModel.PropertyGridViewModel.ToList().ForEach(x => Console.WriteLine("  " + x + (x.IsReadOnly ? " (read-only)" : string.Empty)));

        viewModel.Connect();
        while (viewModel.IsConnecting)
        {
          Thread.Sleep(20);
        }

        Console.WriteLine("Connect: Connected = " + viewModel.Connected + ", Identity = " + settings.Identity);
        if (!viewModel.Connected)
        {
          throw new InvalidOperationException("Not connected to " + settings.Address);
        }

        model.SetupForEtOuput();
        Console.WriteLine("SetupForEtOuput: done");
        Press(viewModel, "DownloadFile");
        Press(viewModel, "DownloadMatlabWaveform");
        model.Trig();
        Console.WriteLine("Trig: done");
        model.Abort();
        Console.WriteLine("Abort: done");
        var connection = model.Build(null);
        Console.WriteLine("Build: Awg = " + connection.Awg);
        model.Disconnect(connection);
        Console.WriteLine("Disconnect: IsConnected = " + model.IsConnected);
        return 0;
      }
      catch (Exception e)
      {
        Console.WriteLine("Error: " + e.Message);
        return 1;
      }
    }

    /// <summary>
    /// Runs a panel's menu action by its name, as the view binds it.
    /// </summary>
    private static void Press(object viewModel, string action)
    {
      try
      {
        viewModel.GetType().GetMethod(action).Invoke(viewModel, null);
        Console.WriteLine(action + ": done");
      }
      catch (TargetInvocationException e)
      {
        throw e.InnerException;
      }
    }
  }
}
