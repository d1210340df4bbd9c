// Stand-in for the host program's settings, connection and envelope signal generator model.
namespace SignalStudio.Models
{
  using SignalStudio;

  /// <summary>
  /// A named setting, shown in the settings grid while visible.
  /// </summary>
  public class Setting
  {
    public Setting(string name)
    {
      this.Name = name;
      this.Visible = true;
    }

    public string Name { get; }

    public bool Visible { get; set; }

    public bool IsReadOnly { get; private set; }

    public void ReadOnly(bool readOnly)
    {
      this.IsReadOnly = readOnly;
    }
  }

  public class Setting<T> : Setting
  {
    public Setting(string name, T value)
      : base(name)
    {
      this.Value = value;
    }

    public T Value { get; set; }

    public T Min { get; set; }

    public T Max { get; set; }

    public void Init(T value)
    {
      this.Value = value;
    }

    public override string ToString()
    {
      return this.Name + " = " + this.Value;
    }
  }

  /// <summary>
  /// The instruments built for a test.
  /// </summary>
  public class Connection
  {
    public ArbitraryWaveformGenerator Awg { get; set; }

    public T Get<T>() where T : class
    {
      return this.Awg as T;
    }
  }

  /// <summary>
  /// The settings of an envelope signal generator; each instrument's module derives its own.
  /// </summary>
  public abstract class EnvelopeSignalGeneratorModel : InstrumentModel
  {
    protected EnvelopeSignalGeneratorModel()
    {
      this.AddressSetting = this.Add("Address", string.Empty);
      this.IdentitySetting = this.Add("Identity", string.Empty);
      this.SampleRateSetting = this.Add("SampleRate", 1e9);
      this.TriggerSourceSetting = this.Add("TriggerSource", AwgTriggerSource.Trig1);
      this.TriggerDelaySetting = this.Add("TriggerDelay", 0.0);
      this.TriggerSlopeSetting = this.Add("TriggerSlope", AwgTriggerSlope.Positive);
      this.OutputEnabledSetting = this.Add("OutputEnabled", true);
      this.TrackSetting = this.Add("Track", false);
      this.VoltageSetting = this.Add("Voltage", 0.5);
      this.VoltageOffsetSetting = this.Add("VoltageOffset", 0.5);
      this.IQDelaySetting = this.Add("IQDelay", 0.0);
      this.VoltageLimitStateSetting = this.Add("VoltageLimitState", false);
      this.VoltageLimitHighSetting = this.Add("VoltageLimitHigh", 1.0);
      this.VoltageLimitLowSetting = this.Add("VoltageLimitLow", 0.0);
      this.PeakVoltageSetting = this.Add("PeakVoltage", 1.0);
      this.FilterSetting = this.Add("Filter", false);
      this.OutputLoadSetting = this.Add("OutputLoad", 50.0);
    }

    public Instrument Driver { get; set; }

    public Setting<string> AddressSetting { get; }

    public Setting<string> IdentitySetting { get; }

    public Setting<double> SampleRateSetting { get; }

    public Setting<AwgTriggerSource> TriggerSourceSetting { get; }

    public Setting<double> TriggerDelaySetting { get; }

    public Setting<AwgTriggerSlope> TriggerSlopeSetting { get; }

    public Setting<bool> OutputEnabledSetting { get; }

    public Setting<bool> TrackSetting { get; }

    public Setting<double> VoltageSetting { get; }

    public Setting<double> VoltageOffsetSetting { get; }

    public Setting<double> IQDelaySetting { get; }

    public Setting<bool> VoltageLimitStateSetting { get; }

    public Setting<double> VoltageLimitHighSetting { get; }

    public Setting<double> VoltageLimitLowSetting { get; }

    public Setting<double> PeakVoltageSetting { get; }

    public Setting<bool> FilterSetting { get; }

    public Setting<double> OutputLoadSetting { get; }

    public string Address { get => this.AddressSetting.Value; set => this.AddressSetting.Value = value; }

    public string Identity { get => this.IdentitySetting.Value; set => this.IdentitySetting.Value = value; }

    public double SampleRate { get => this.SampleRateSetting.Value; set => this.SampleRateSetting.Value = value; }

    public AwgTriggerSource TriggerSource { get => this.TriggerSourceSetting.Value; set => this.TriggerSourceSetting.Value = value; }

    public double TriggerDelay { get => this.TriggerDelaySetting.Value; set => this.TriggerDelaySetting.Value = value; }

    public AwgTriggerSlope TriggerSlope { get => this.TriggerSlopeSetting.Value; set => this.TriggerSlopeSetting.Value = value; }

    public bool OutputEnabled { get => this.OutputEnabledSetting.Value; set => this.OutputEnabledSetting.Value = value; }

    public bool Track { get => this.TrackSetting.Value; set => this.TrackSetting.Value = value; }

    public double Voltage { get => this.VoltageSetting.Value; set => this.VoltageSetting.Value = value; }

    public double VoltageOffset { get => this.VoltageOffsetSetting.Value; set => this.VoltageOffsetSetting.Value = value; }

    public double IQDelay { get => this.IQDelaySetting.Value; set => this.IQDelaySetting.Value = value; }

    public bool VoltageLimitState { get => this.VoltageLimitStateSetting.Value; set => this.VoltageLimitStateSetting.Value = value; }

    public double VoltageLimitHigh { get => this.VoltageLimitHighSetting.Value; set => this.VoltageLimitHighSetting.Value = value; }

    public double VoltageLimitLow { get => this.VoltageLimitLowSetting.Value; set => this.VoltageLimitLowSetting.Value = value; }

    public double PeakVoltage { get => this.PeakVoltageSetting.Value; set => this.PeakVoltageSetting.Value = value; }

    public bool Filter { get => this.FilterSetting.Value; set => this.FilterSetting.Value = value; }

    public double OutputLoad { get => this.OutputLoadSetting.Value; set => this.OutputLoadSetting.Value = value; }

    private Setting<T> Add<T>(string name, T value)
    {
      var setting = new Setting<T>(name, value);
      this.Settings.Add(setting);
      return setting;
    }
  }
}
