// Stand-in for the Keysight M8190A instrument: plain SCPI over the framed TCP protocol of the VISA
// stand-in. A query answers what was last set; the ranges, segments, sequence tables and run state
// that the module relies on are kept, and tests read them directly.
namespace M8190A
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Net.Sockets;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Threading;

  public class M8190AInstrument : IDisposable
  {
    private const string OutOfRange = "-222,\"Data out of range\"";

    // Header pattern, minimum, maximum, and whether a set outside them is refused.
    private static readonly (string Pattern, double Min, double Max, bool Checked)[] Ranges =
    {
      ("FREQ:RAST(:EXT)?", 125e6, 8e9, true),
      ("DC[12]:VOLT:AMPL", 0.05, 1.0, true),
      ("DC[12]:VOLT:OFFS", -1.0, 3.3, true),
      ("ARM:CDEL[12]", 0, 10e-9, false),
      ("ARM:DEL[12]", 0, 30e-12, false),
    };

    private TcpListener listener;
    private int sessions;

    public M8190AInstrument(string options)
    {
      this.Options = options;
    }

    public string Options { get; }

    /// <summary>Prints each message received, when set.</summary>
    public Action<string> Print { get; set; }

    /// <summary>Settings by short-form header, e.g. "OUTP1:ROUT" = "DC".</summary>
    public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

    /// <summary>Waveform segments by channel and segment id.</summary>
    public Dictionary<(int Channel, int Id), short[]> Segments { get; } = new Dictionary<(int, int), short[]>();

    /// <summary>Sequence table rows by channel, then index: the row as sent, index included.</summary>
    public Dictionary<int, SortedDictionary<int, string>> Tables { get; } = new Dictionary<int, SortedDictionary<int, string>>();

    /// <summary>The channels that are running.</summary>
    public HashSet<int> Running { get; } = new HashSet<int>();

    /// <summary>The error queue, oldest first.</summary>
    public Queue<string> Errors { get; } = new Queue<string>();

    /// <summary>The sessions that are open.</summary>
    public int Sessions => this.sessions;

    /// <summary>
    /// Listens on 127.0.0.1; port 0 picks a free one.
    /// </summary>
    /// <returns>The port listened on.</returns>
    public int Start(int port)
    {
      this.listener = new TcpListener(IPAddress.Loopback, port);
      this.listener.Start();
      new Thread(this.Accept) { IsBackground = true }.Start();
      return ((IPEndPoint)this.listener.LocalEndpoint).Port;
    }

    public void Dispose()
    {
      this.listener?.Stop();
    }

    /// <summary>
    /// The short form of a header or character parameter: a keyword longer than four letters is
    /// cut to four, or to three where the fourth is a vowel; a numeric suffix is kept.
    /// </summary>
    public static string ShortForm(string text)
    {
      return string.Join(":", text.TrimStart(':').Split(':').Select(keyword =>
      {
        var match = Regex.Match(keyword.ToUpperInvariant(), @"^([^\d]*)(\d*)$");
        string letters = match.Groups[1].Value;
        if (letters.Length > 4)
        {
          letters = letters.Substring(0, "AEIOU".Contains(letters[3]) ? 3 : 4);
        }

        // A keyword without a numeric suffix stays apart from the same keyword with suffix 1, so
        // OUTP:ROUT and OUTP1:ROUT are separate settings here, while SCPI reads an omitted suffix
        // as 1.
        return letters + match.Groups[2].Value;
      }));
    }

    private static (string Pattern, double Min, double Max, bool Checked) RangeOf(string header)
    {
      return Ranges.FirstOrDefault(x => Regex.IsMatch(header, "^" + x.Pattern + "$"));
    }

    private void Accept()
    {
      try
      {
        while (true)
        {
          var client = this.listener.AcceptTcpClient();
          new Thread(() => this.Serve(client)) { IsBackground = true }.Start();
        }
      }
      catch (SocketException)
      {
        // Stopped.
      }
    }

    private void Serve(TcpClient client)
    {
      var replies = new Queue<string>();
      Interlocked.Increment(ref this.sessions);
      using (client)
      {
        var reader = new BinaryReader(client.GetStream());
        var writer = new BinaryWriter(client.GetStream());
        try
        {
          while (true)
          {
            if (reader.ReadByte() == 'W')
            {
              byte[] message = reader.ReadBytes(reader.ReadInt32());
              lock (this)
              {
                this.Execute(message, replies);
              }

              writer.Write((byte)1);
            }
            else if (replies.Count == 0)
            {
              writer.Write(-1);
            }
            else
            {
              byte[] reply = Encoding.ASCII.GetBytes(replies.Dequeue() + "\n");
              writer.Write(reply.Length);
              writer.Write(reply);
            }

            writer.Flush();
          }
        }
        catch (IOException)
        {
          // The session was closed.
        }
        finally
        {
          Interlocked.Decrement(ref this.sessions);
        }
      }
    }

    private void Execute(byte[] message, Queue<string> replies)
    {
      // An IEEE 488.2 block, #<digits><length><bytes>, ends the message where there is one.
      byte[] block = null;
      int hash = Array.IndexOf(message, (byte)'#');
      string text = Encoding.ASCII.GetString(message, 0, hash < 0 ? message.Length : hash).Trim();
      if (hash >= 0)
      {
        int digits = message[hash + 1] - '0';
        int length = int.Parse(Encoding.ASCII.GetString(message, hash + 2, digits));
        block = message.Skip(hash + 2 + digits).Take(length).ToArray();
      }

      this.Print?.Invoke(block == null ? text : text + "#<" + block.Length + " bytes>");
      if (Regex.IsMatch(text, @",\s*,"))
      {
        this.Errors.Enqueue("-109,\"Missing parameter\"");
        return;
      }

      // Each message is taken as one command: commands joined by semicolons are not split, unlike
      // SCPI, which carries out each in turn.
      int space = text.IndexOfAny(new[] { ' ', '\t' });
      string header = space < 0 ? text : text.Substring(0, space);
      var parameters = (space < 0 ? string.Empty : text.Substring(space + 1)).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0)
        .Select(x => char.IsLetter(x[0]) ? ShortForm(x) : x).Select(x => x == "ON" ? "1" : x == "OFF" ? "0" : x).ToArray();
      if (header.EndsWith("?"))
      {
        replies.Enqueue(this.Answer(ShortForm(header.TrimEnd('?')), parameters));
      }
      else
      {
        this.Set(ShortForm(header), parameters, block);
      }
    }

    private string Answer(string header, string[] parameters)
    {
      switch (header)
      {
        case "*IDN":
          // One fixed identity string, where the instrument reports its own serial number and
          // firmware revision.
          return "Keysight Technologies,M8190A,DE00000001,5.5.0.0";
        case "*OPT":
          return this.Options;
        case "*OPC":
          return "1";
        case "SYST:ERR":
          // The error queue here has no length limit, unlike SCPI instruments, whose bounded queue
          // ends in -350 Queue overflow.
          return this.Errors.Count > 0 ? this.Errors.Dequeue() : "0,\"No error\"";
        case "SYST:LIC:EXT:LIST":
          return string.Empty;
      }

      var range = RangeOf(header);
      if (range.Pattern != null && parameters.Length == 1 && (parameters[0] == "MIN" || parameters[0] == "MAX"))
      {
        return (parameters[0] == "MIN" ? range.Min : range.Max).ToString("R", CultureInfo.InvariantCulture);
      }

      // A header never set answers 0, with no -113 Undefined header error for one the instrument
      // lacks, as SCPI instruments give.
      return this.Settings.TryGetValue(header, out string value) ? value : "0";
    }

    private void Set(string header, string[] parameters, byte[] block)
    {
      var channel = Regex.Match(header, @"^(?:TRAC|SOUR:STAB|INIT:IMM|ABOR)(\d)");
      int n = channel.Success ? int.Parse(channel.Groups[1].Value) : 0;
      var range = RangeOf(header);
      if (header == "*CLS")
      {
        this.Errors.Clear();
      }
      else if (header == "*RST")
      {
        // Reset only empties the stored state, so queries give 0 afterwards, whereas *RST sets the
        // instrument's default values.
        this.Settings.Clear();
        this.Segments.Clear();
        this.Tables.Clear();
        this.Running.Clear();
      }
      else if (range.Checked && !(double.TryParse(parameters.FirstOrDefault(), NumberStyles.Float, CultureInfo.InvariantCulture, out double number) && number >= range.Min && number <= range.Max))
      {
        this.Errors.Enqueue(OutOfRange);
      }
      else if (header == "TRAC" + n + ":DEF")
      {
        this.Segments[(n, int.Parse(parameters[0]))] = new short[int.Parse(parameters[1])];
      }
      else if (header == "TRAC" + n + ":DATA")
      {
        short[] words = block == null
          ? parameters.Skip(2).Select(short.Parse).ToArray()
          : Enumerable.Range(0, block.Length / 2).Select(i => BitConverter.ToInt16(block, 2 * i)).ToArray();
        int offset = int.Parse(parameters[1]);
        if (this.Segments.TryGetValue((n, int.Parse(parameters[0])), out short[] segment) && offset + words.Length <= segment.Length)
        {
          words.CopyTo(segment, offset);
        }
        else
        {
          this.Errors.Enqueue(OutOfRange);
        }
      }
      else if (header == "TRAC" + n + ":DEL:ALL")
      {
        this.Segments.Keys.Where(x => x.Channel == n).ToList().ForEach(x => this.Segments.Remove(x));
      }
      else if (header == "SOUR:STAB" + n + ":DATA")
      {
        if (!this.Tables.ContainsKey(n))
        {
          this.Tables[n] = new SortedDictionary<int, string>();
        }

        this.Tables[n][int.Parse(parameters[0])] = string.Join(",", parameters);
      }
      else if (header == "INIT:IMM" + n)
      {
        this.Running.UnionWith(this.Settings.GetValueOrDefault("INST:COUP:STAT") == "1" ? new[] { 1, 2 } : new[] { n });
      }
      else if (header == "ABOR" + n)
      {
        this.Running.Remove(n);
      }
      else
      {
        this.Settings[header] = string.Join(",", parameters);
      }
    }
  }
}
