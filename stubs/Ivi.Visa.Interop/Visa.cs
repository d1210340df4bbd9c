// Stand-in for the VISA COM library (Ivi.Visa.Interop), which does not exist off Windows.
// Only the members that the module and the host call. A session speaks a framed protocol over
// TCP to the instrument stand-in: a write is 'W', an int32 length and the bytes, answered by one
// byte once the instrument has carried it out; a read is 'R', answered by an int32 length (-1:
// no reply waiting) and the bytes of the oldest unread reply.
namespace Ivi.Visa.Interop
{
  using System;
  using System.IO;
  using System.Net.Sockets;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Text.RegularExpressions;

  /// <summary>
  /// How a session is opened.
  /// </summary>
  public enum AccessMode
  {
    NO_LOCK = 0,
  }

  /// <summary>
  /// A message-based session.
  /// </summary>
  public interface IMessage
  {
    /// <summary>
    /// Writes one message and waits until the instrument has carried it out.
    /// </summary>
    void Write(byte[] data);

    /// <summary>
    /// Reads the oldest unread reply, with its line end.
    /// </summary>
    string Read();

    /// <summary>
    /// Closes the session.
    /// </summary>
    void Close();
  }

  /// <summary>
  /// Opens sessions.
  /// </summary>
  public interface IResourceManager3
  {
    IMessage Open(string resourceName, AccessMode mode, int openTimeout, string optionString);
  }

  /// <summary>
  /// Formatted I/O over a session.
  /// </summary>
  public interface IFormattedIO488
  {
    IMessage IO { get; set; }

    void WriteString(string data, bool flushAndEND = true);

    string ReadString();

    void WriteIEEEBlock(string command, object data, bool flushAndEND = true);
  }

  /// <summary>
  /// Opens raw-socket sessions, the only form this stand-in knows: TCPIP[board]::host::port::SOCKET.
  /// </summary>
  public class ResourceManager : IResourceManager3
  {
    public IMessage Open(string resourceName, AccessMode mode, int openTimeout, string optionString)
    {
      var match = Regex.Match(resourceName ?? string.Empty, @"^TCPIP\d*::([^:]+)::(\d+)::SOCKET$", RegexOptions.IgnoreCase);
      try
      {
        if (match.Success)
        {
          return new SocketSession(new TcpClient(match.Groups[1].Value, int.Parse(match.Groups[2].Value)));
        }
      }
      catch (SocketException)
      {
      }

      throw new COMException("VI_ERROR_RSRC_NFOUND: Insufficient location information or the requested device or resource is not present in the system.", unchecked((int)0xBFFF0011));
    }

    private class SocketSession : IMessage
    {
      private readonly TcpClient client;
      private readonly BinaryReader reader;
      private readonly BinaryWriter writer;

      public SocketSession(TcpClient client)
      {
        this.client = client;
        client.NoDelay = true;
        this.reader = new BinaryReader(client.GetStream());
        this.writer = new BinaryWriter(client.GetStream());
      }

      public void Write(byte[] data)
      {
        this.writer.Write((byte)'W');
        this.writer.Write(data.Length);
        this.writer.Write(data);
        this.writer.Flush();
        this.reader.ReadByte();
      }

      public string Read()
      {
        this.writer.Write((byte)'R');
        this.writer.Flush();
        int length = this.reader.ReadInt32();
        if (length < 0)
        {
          throw new COMException("VI_ERROR_TMO: A timeout occurred", unchecked((int)0xBFFF0015));
        }

        return Encoding.ASCII.GetString(this.reader.ReadBytes(length));
      }

      public void Close()
      {
        this.client.Close();
      }
    }
  }

  /// <summary>
  /// Writes and reads strings and IEEE 488.2 blocks over <see cref="IO"/>.
  /// </summary>
  public class FormattedIO488 : IFormattedIO488
  {
    public IMessage IO { get; set; }

    public void WriteString(string data, bool flushAndEND = true)
    {
      this.IO.Write(Encoding.ASCII.GetBytes(data));
    }

    public string ReadString()
    {
      return this.IO.Read();
    }

    public void WriteIEEEBlock(string command, object data, bool flushAndEND = true)
    {
      var bytes = (byte[])data;
      string length = bytes.Length.ToString();
      var header = Encoding.ASCII.GetBytes(command + "#" + length.Length + length);
      var message = new byte[header.Length + bytes.Length];
      header.CopyTo(message, 0);
      bytes.CopyTo(message, header.Length);
      this.IO.Write(message);
    }
  }
}
