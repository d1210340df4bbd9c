// Stand-in for the host program's base types: instruments, log, models' base, helpers and enums.
// Plain: the members that the module calls, doing what their names say.
namespace SignalStudio
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Globalization;
  using System.Linq;
  using System.Threading;
  using Ivi.Visa.Interop;
  using SignalStudio.Models;

  /// <summary>
  /// An instrument driver; it is also the formatted I/O of its own VISA session.
  /// </summary>
  public abstract class Instrument : IFormattedIO488, ICloneable
  {
    private readonly FormattedIO488 io = new FormattedIO488();

    public Log Log { get; set; }

    public IMessage IO
    {
      get { return this.io.IO; }
      set { this.io.IO = value; }
    }

    public abstract double TriggerDelay { set; }

    public abstract bool OutputEnabled { get; set; }

    /// <summary>
    /// Opens this instrument's own session.
    /// </summary>
    public virtual void Connect(string address)
    {
      this.IO = new ResourceManager().Open(address, AccessMode.NO_LOCK, 0, "Timeout = 10000");
    }

    public void WriteString(string data, bool flushAndEND = true)
    {
      this.io.WriteString(data, flushAndEND);
    }

    /// <summary>
    /// Reads a reply without its line end.
    /// </summary>
    public string ReadString()
    {
      return this.io.ReadString().TrimEnd('\r', '\n');
    }

    public void WriteIEEEBlock(string command, object data, bool flushAndEND = true)
    {
      this.io.WriteIEEEBlock(command, data, flushAndEND);
    }

    public void Send(string command)
    {
      this.WriteString(command, true);
    }

    public void SendNumber(string prefix, double value)
    {
      this.Send(prefix + value.ToString(CultureInfo.InvariantCulture));
    }

    public string Query(string command)
    {
      this.Send(command);
      return this.ReadString();
    }

    public double QueryNumber(string command)
    {
      return double.Parse(this.Query(command), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public abstract void Trig();

    public abstract bool IsConnected();

    public abstract void Close();

    public abstract object Clone();

    public virtual void InitializeRanges(InstrumentModel model)
    {
    }

    public virtual string CheckErrorQueue()
    {
      return this.Query(":SYST:ERR?");
    }

    public virtual void Reset()
    {
      this.Send("*RST");
    }
  }

  public abstract class ArbitraryWaveformGenerator : Instrument
  {
  }

  /// <summary>
  /// Writes to the console.
  /// </summary>
  public class LogBase
  {
    public void Info(string text)
    {
      this.WriteLine(TraceLevel.Info, text);
    }

    public void WriteLine(TraceLevel level, string text)
    {
      Console.WriteLine(level + ": " + text);
    }
  }

  public class Log : LogBase
  {
    public void Error(Exception exception)
    {
      this.WriteLine(TraceLevel.Error, exception.Message);
    }
  }

  /// <summary>
  /// The base of the host's instrument models: name, settings, connection and the host's services.
  /// </summary>
  public abstract class InstrumentModel
  {
    // The host's shared services.
    private static readonly object[] Services = { new Log() };

    protected Log log;

    protected InstrumentModel()
    {
      this.log = this.Get<Log>();
    }

    public string Name { get; set; }

    public string DisplayName { get; set; }

    public int Sequence { get; set; }

    public IList<Setting> Settings { get; } = new List<Setting>();

    public virtual bool IsConnected { get; set; }

    public virtual bool IsScpi
    {
      get { return false; }
    }

    public T Get<T>() where T : class
    {
      return Services.OfType<T>().FirstOrDefault();
    }

    public virtual void Couple(Setting currentSetting)
    {
    }

    public virtual IEnumerable<InstrumentModel> SubModels()
    {
      return Enumerable.Empty<InstrumentModel>();
    }

    public virtual object CreateViewModel()
    {
      return null;
    }

    public virtual bool Connect(Connection connection = null)
    {
      return this.IsConnected;
    }

    public virtual void Disconnect(Connection connection = null)
    {
      this.IsConnected = false;
    }

    public virtual Connection Build(Connection connection)
    {
      return connection ?? new Connection();
    }
  }

  public static class StaticMethods
  {
    /// <summary>
    /// Makes the current thread's culture invariant.
    /// </summary>
    public static void UpdateCulture()
    {
      Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
      Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
    }

    /// <summary>
    /// Returns the value clipped to [min, max].
    /// </summary>
    public static double Clip(this double value, double min, double max)
    {
      return Math.Max(min, Math.Min(max, value));
    }
  }

  public class InvalidInstrumentException : Exception
  {
    public InvalidInstrumentException(string message)
      : base(message)
    {
    }
  }

  public enum AwgTriggerSource
  {
    Trig1,
  }

  public enum AwgTriggerSlope
  {
    Positive,
    Negative,
  }

  public enum AxieAwgArmMode
  {
    Armed,
    Self,
  }

  public enum AxieAwgChannelClockSource
  {
    Internal,
    External,
  }

  public enum AxieAwgDacFormat
  {
    DNRZ,
    Doublet,
    NRZ,
    RZ,
  }

  public enum AxieAwgOutputDacWidth
  {
    WPRecision,
    WSPeed,
  }

  public enum AxieAwgOutputRoute
  {
    Direct,
    AC,
    DC,
  }

  public enum AxieAwgReferenceSource
  {
    Axi,
    External,
    Internal,
  }

  public enum AxieAwgSequenceMode
  {
    Arbitrary,
    STSequence,
    STScenario,
  }

  public enum AxieAwgTriggerMode
  {
    Continuous,
    Triggered,
    Gated,
  }
}
