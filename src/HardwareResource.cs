namespace SignalStudio
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using System.Text;
  using System.Windows;
  using System.Xml.Serialization;
  using Ivi.Visa.Interop;
  using SignalStudio.Models;

  /// <summary>
  /// Hardware resource for a single instrument, which is a module in modular instruments, 
  /// and the whole instrument which can be represented by one hardware resource such as NI RFSG and NI RFmx.
  /// </summary>
  /// <remarks>
  /// Please note that if a signal generator has more than one slot it will have any HardwareResource instance for each slot and for the main chassis.
  /// </remarks>
  [Obfuscation(Exclude = true)]
  public class HardwareResource
  {
    /// <summary>
    /// Name of the resource.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Zero-based index.
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// Never null: the Address setter turns null into an empty string, so the comparison in the
    /// setter can call Equals on it without a check.
    /// </summary>
    private string address = string.Empty;

    /// <summary>
    /// The address of the device.
    /// </summary>
    public string Address
    {
      get
      {
        return this.address;
      }
      set
      {
        if (value == null)
        {
          value = string.Empty;
        }

        // The comparison ignores case, so changing only the casing of an address keeps the
        // connection and model number; any other change forces a reconnect.
        if (!this.address.Equals(value, StringComparison.OrdinalIgnoreCase))
        {
          this.address = value;

          // Need to connect after the address is changed.
          this.Connected = false;
          this.ModelNumber = string.Empty;
        }
      }
    }
   
    /// <summary>
    /// Determines whether the device is connected. This is a property not a method because we may use the same interface for NI RFSGs and NI RFSAs
    /// and Tektronix, etc, where some doesn't have the notion of connection. In such case, always return false.
    /// </summary>
    public bool Connected { get; set; }

    /// <summary>
    /// The identity of the instrument, which is the return of "*IDN?" command.
    /// </summary>
    public string Identity { get; set; }

    /// <summary>
    /// Manuefacturer's name.
    /// </summary>
    public string Manufacturer { get; set; }

    /// <summary>
    /// The model string
    /// </summary>
    public string ModelNumber { get; set; }

    /// <summary>
    /// 10 alphanumeric maximum (Others use 5 alphanumeric characters)
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    /// Gets or sets the firmware revision.
    /// </summary>
    public string FirmwareRevision { get; set; }

    /// <summary>
    /// Option strings containing the internal generator and leveling and capacity that are supported by the device.
    /// Examples:
    ///  *OPT? returns "500 551 552 D18"
    ///  R&S's SMW returns like this "OPTION: K105,K205,K22"
    /// </summary>
    public string Options { get; set; }

    /// <summary>
    /// Gets or sets the extension options.
    /// </summary>
    public string ExtOptions { get; set; }

    /// <summary>
    /// Set after the device is reset. This may be useful to initialize the device where a reset is necessary.
    /// </summary>
    public bool Reseted { get; set; }

    /// <summary>
    /// Gets or sets the reference module address. This is the SCPI for M9485 and related modules.
    /// </summary>
    public string ReferenceModuleAddress { get; set; }
  
    /// <summary>
    /// Gets additional data that are assocatied with this hardware resource.
    /// </summary>
    /// <remarks>This property is added for swtiching architecture wher each switching module may contain additional data such as the matrix with preserved routes.</remarks>
    public IDictionary<string, object> Data { get; set; }

   /// <summary>
    /// Initializes a new instance of the <see cref="HardwareResource"/> class.
    /// </summary>
    public HardwareResource()
    {
      this.Name = string.Empty;
      this.Index = 0;
      this.Data = new Dictionary<string, object>();
      // Clear runs after Data is created because ClearData calls Data.Clear and would fail on a
      // null dictionary.
      this.Clear();
    }

    private void Clear()
    {
      this.Address = string.Empty;
      this.ClearData();
    }

    /// <summary>
    /// Clears the device specific data.
    /// </summary>
    public void ClearData()
    {
      this.Connected = false;
      this.Identity = string.Empty;
      this.Manufacturer = string.Empty;
      this.ModelNumber = string.Empty;
      this.SerialNumber = string.Empty;
      this.FirmwareRevision = string.Empty;
      this.Options = string.Empty;
      this.ExtOptions = string.Empty;
      this.Data.Clear();
    }

    /// <summary>
    /// Updates the connection.
    /// </summary>
    /// <param name="scpi">The formatted console.</param>
    public virtual void UpdateConnection(IFormattedIO488 scpi)
    {
      // Once connected, the identity is not queried again; set Connected to false or change
      // Address to force a new *IDN? query.
      if (this.Connected)
      {
        return;
      }

      scpi.WriteString("*IDN?", true);
      string ident = scpi.ReadString();
      // An empty identity leaves the earlier identity fields untouched and only marks the resource
      // as not connected.
      if (string.IsNullOrEmpty(ident))
      {
        this.Connected = false;
        return;
      }

      // ClearData also sets Connected to false, so Connected becomes true again only when the
      // reply has at least four comma-separated fields.
      this.ClearData();
      this.Identity = ident;

      string[] idents = this.Identity.Split(',');

      // Anritsu seems not providing option, NULL is returned.
      if (idents.Length >= 4)
      {
        this.Manufacturer = idents[0].Trim();
        this.ModelNumber = idents[1].Trim();
        this.SerialNumber = idents[2].Trim();
        this.FirmwareRevision = idents[3].Trim();
        scpi.WriteString("*OPT?", true);
        this.Options = scpi.ReadString();
        // The reply is read here, so it is not left in the instrument's output buffer for the
        // next query.
        scpi.WriteString(":SYSTem:LICense:EXTernal:LIST?", true);
        this.ExtOptions = scpi.ReadString();
        this.Connected = true;
      }
    }

    /// <summary>
    /// Determine whether the instrument has the option string. if option is empty, returns false.
    /// </summary>
    /// <param name="option">The option string.</param>
    /// <returns>True if this instrument has the specified option.</returns>
    public virtual bool Has(string option)
    {
      // This also returns false when Options is empty, because IndexOf finds nothing.
      if (string.IsNullOrEmpty(option))
      {
        return false;
      }

      // Each occurrence is checked in turn, until one is bounded by separators.
      for (int index = this.Options.IndexOf(option); index >= 0; index = this.Options.IndexOf(option, index + 1))
      {
        // The match must start the string or follow a space or comma, so "51" is not found inside
        // "551".
        if (index > 0 && this.Options[index - 1] != ' ' && this.Options[index - 1] != ',')
        {
          continue;
        }

        // Find the option followed immediately. For example "551 552 553" should not find "55" because there is no gap between "55" and "1,".
        if (this.Options.Length == index + option.Length)
        {
          return true;  // option is at the end of the options.
        }
        if (this.Options[index + option.Length] == ' ' || this.Options[index + option.Length] == ',')
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Determine whether the instrument has ALL options.
    /// </summary>
    /// <param name="requiredOptions">The array containing required options.</param>
    /// <param name="canThrowException">If true, this methods throws an InvalidInstrumentException if check fails. If false, this methods returns the error message.</param>
    /// <returns>an empty string if all the required options exist. Otherwise, the error message.</returns>
    public string CheckAll(string[] requiredOptions, bool canThrowException = true)
    {
      if (requiredOptions == null || requiredOptions.Length == 0)
      {
        return string.Empty;
      }

      // Each entry is matched as Has does, so "55" is missing when Options is "551 552". Null and
      // blank entries are ignored, and entries are trimmed before matching.
      var missingOptions = requiredOptions.Where(x => x != null).Select(x => x.Trim()).Where(x => x.Length > 0 && !this.Has(x)).ToArray();
      if (missingOptions.Length != 0)
      {
        // The singular message names only the first missing option; with several missing options
        // the next line replaces it with a joined list.
        string text = string.Format("Option {0} is required for {1}.", missingOptions[0], this.ModelNumber);
        if (missingOptions.Length > 1)
        {
          text = string.Format("Options {0} are required for {1}.", Join(missingOptions), this.ModelNumber);
        }

        if (canThrowException)
        {
          throw new InvalidInstrumentException(text);
        }
        else
        {
          return text;
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Determine whether the instrument has ALL options.
    /// </summary>
    /// <param name="requiredOptions">The option seperated by commas.</param>
    /// <param name="canThrowException">If true, this methods throws an InvalidInstrumentException if check fails. If false, this methods returns the error message.</param>
    /// <returns>an empty string if all the required options exist. Otherwise, the error message.</returns>
    public string CheckAll(string requiredOptions, bool canThrowException = true)
    {
      if (requiredOptions == null)
      {
        return string.Empty;
      }

      // Entries are trimmed by the array overload, so "500, 551" is handled the same as "500,551".
      return this.CheckAll(requiredOptions.Split(','), canThrowException);
    }

    /// <summary>
    /// Determine whether the instrument has ANY of the options in the array. Throws an exception if this instrument does not have any given options.
    /// </summary>
    /// <param name="requiredOptions">The array containing the options.</param>
    /// <param name="canThrowException">If true, this methods throws an InvalidInstrumentException if check fails. If false, this methods returns the error message.</param>
    /// <returns>an empty string if the check succeed. Otherwise, the error message.</returns>
    public string CheckAny(string[] requiredOptions, bool canThrowException = true)
    {
      // Empty or null input passes the check, so asking for none of the options always succeeds.
      if (requiredOptions == null || requiredOptions.Length == 0)
      {
        return string.Empty;
      }

      // HasAny matches each entry as Has does, like CheckAll, so an entry only inside a longer
      // option does not count.
      if (!this.HasAny(requiredOptions))
      {
        string text = string.Format("Option {0} is required for {1}.", requiredOptions[0], this.ModelNumber);
        if (requiredOptions.Length > 0)
        {
          text = string.Format("One of the options({0}) is required for {1}.", string.Join("/", requiredOptions), this.ModelNumber);
        }

        if (canThrowException)
        {
          throw new InvalidInstrumentException(text);
        }
        else
        {
          return text;
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Determine whether the instrument has ANY of the required options. Throws an exception if this instrument does not have any given options.
    /// </summary>
    /// <param name="requiredOptions">The string containing all the required options.</param>
    /// <param name="canThrowException">If true, this methods throws an InvalidInstrumentException if check fails. If false, this methods returns the error message.</param>
    /// <returns>an empty string if the check succeed. Otherwise, the error message.</returns>
    public string CheckAny(string requiredOptions, bool canThrowException = true)
    {
      if (requiredOptions == null)
      {
        return string.Empty;
      }

      return this.CheckAny(requiredOptions.Split(','), canThrowException);
    }

    /// <summary>
    /// Determine whether the instrument has ANY of the options.
    /// </summary>
    /// <param name="requiredOptions">The option string contianing one or more of the required options.</param>
    /// <returns>true if this instrument has one of the specified option.</returns>
    public bool HasAny(string[] requiredOptions)
    {
      if (requiredOptions == null || requiredOptions.Length == 0)
      {
        // Null or empty input counts as having one of the options; this is the reverse of Has,
        // which returns false for an empty option.
        return true;
      }

      var matchingOption = requiredOptions.Where(x => x != null).Select(x => x.Trim()).FirstOrDefault(x => x.Length > 0 && this.Has(x));
      return matchingOption != null;
    }

    /// <summary>
    /// Determine whether this resource has ANY of the options.
    /// </summary>
    /// <param name="requiredOptions">The option string separated by commas.</param>
    /// <returns>true if this instrument has one of the specified option.</returns>
    public bool HasAny(string requiredOptions)
    {
      if (requiredOptions == null)
      {
        return true;
      }

      return this.HasAny(requiredOptions.Split(','));
    }

    /// <summary>
    /// Joins the names as "A, B and C"; for two names this gives "A and B", and a single name is
    /// returned unchanged.
    /// </summary>
    private static string Join(string[] requiredOptions)
    {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < requiredOptions.Length; i++)
      {
        sb.Append(requiredOptions[i]);
        if (i < requiredOptions.Length - 2)
        {
          sb.Append(", ");
        }
        else if (i == requiredOptions.Length - 2)
        {
          sb.Append(" and ");
        }
      }

      return sb.ToString();
    }
  }
}
