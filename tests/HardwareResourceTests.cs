/*
 * Exercises HardwareResource on its own, with no instrument. Option matching and the checks built
 * on it use objects filled by Resource, and UpdateConnection reads from Replies, which hands back
 * queued answers in order. Passed false, the checks return their message; by default they throw
 * InvalidInstrumentException when something is missing.
 */
namespace SignalStudio.Hardware.M8190A.Tests
{
  using System.Collections.Generic;
  using Ivi.Visa.Interop;
  using Xunit;

  /// <summary>
  /// The option checks and the identity parsing that connect rests on.
  /// </summary>
  public class HardwareResourceTests
  {
    private static HardwareResource Resource(string options)
    {
      return new HardwareResource { Options = options, ModelNumber = "M8190A" };
    }

    /// <summary>
    /// Options are whole tokens split by spaces or commas: "55" and "51" sit inside 551 and miss,
    /// "5511 551" still finds its own 551, and an empty option never matches.
    /// </summary>
    [Theory]
    [InlineData("551 552", "551", true)]
    [InlineData("551 552", "552", true)]
    [InlineData("002,AMP,SEQ", "AMP", true)]
    [InlineData("551 552", "55", false)]
    [InlineData("551 552", "51", false)]
    [InlineData("5511 551", "551", true)]
    [InlineData("551 552", "", false)]
    public void HasFindsAnOptionOnlyBetweenSeparators(string options, string option, bool expected)
    {
      Assert.Equal(expected, Resource(options).Has(option));
    }

    [Fact]
    public void CheckAllNamesTheMissingOptions()
    {
      var resource = Resource("002,AMP");

      // The space after the comma does not stop AMP from matching.
      Assert.Equal(string.Empty, resource.CheckAll("002, AMP"));
      Assert.Equal("Option SEQ is required for M8190A.", resource.CheckAll("002,SEQ", false));
      // AM is reported missing although AMP is installed, since matching is by whole token.
      Assert.Equal("Option AM is required for M8190A.", resource.CheckAll("AM", false));
      // Only the absent names are listed, in their given order, with the last joined by "and": AMP
      // drops out of X, AMP, Y, Z.
      Assert.Equal("Options X, Y and Z are required for M8190A.", Assert.Throws<InvalidInstrumentException>(() => resource.CheckAll(new[] { "X", "AMP", "Y", "Z" })).Message);
    }

    [Fact]
    public void CheckAnyAndHasAnyNeedOneOfTheOptions()
    {
      var resource = Resource("002,AMP");

      Assert.Equal(string.Empty, resource.CheckAny("SEQ,AMP"));
      Assert.Equal("One of the options(SEQ/14B) is required for M8190A.", resource.CheckAny("SEQ,14B", false));
      Assert.Throws<InvalidInstrumentException>(() => resource.CheckAny(new[] { "SEQ" }));
      Assert.Throws<InvalidInstrumentException>(() => resource.CheckAny(new[] { "AM" }));
      Assert.False(resource.HasAny("AM,00"));
      Assert.True(resource.HasAny("SEQ,002"));
      Assert.False(resource.HasAny("SEQ,14B"));
      // A null list asks for nothing and so counts as met.
      Assert.True(resource.HasAny((string)null));
    }

    [Fact]
    public void UpdateConnectionParsesTheIdentityAndReadsEveryReply()
    {
      var io = new Replies("Keysight Technologies, M8190A ,DE00000001,5.5.0.0", "002,AMP", "LIC1");
      var resource = new HardwareResource();

      resource.UpdateConnection(io);

      Assert.True(resource.Connected);
      // The identity fields are trimmed, so " M8190A " becomes the model number, and the second
      // and third replies become Options and ExtOptions.
      Assert.Equal(new[] { "Keysight Technologies", "M8190A", "DE00000001", "5.5.0.0", "002,AMP", "LIC1" }, new[] { resource.Manufacturer, resource.ModelNumber, resource.SerialNumber, resource.FirmwareRevision, resource.Options, resource.ExtOptions });
      // An empty queue shows exactly three reads.
      Assert.Empty(io.Queue);

      var partial = new HardwareResource();
      // Only one reply is queued, so any further read would throw from Dequeue; the call must
      // still return, leaving the resource unconnected with the raw reply kept as Identity.
      partial.UpdateConnection(new Replies("Keysight,M8190A"));
      Assert.False(partial.Connected);
      Assert.Equal("Keysight,M8190A", partial.Identity);
    }

    /// <summary>
    /// Answers each query with the next reply.
    /// </summary>
    private class Replies : IFormattedIO488
    {
      public Replies(params string[] replies)
      {
        this.Queue = new Queue<string>(replies);
      }

      public Queue<string> Queue { get; }

      public IMessage IO { get; set; }

      public void WriteString(string data, bool flushAndEND = true)
      {
      }

      public string ReadString()
      {
        return this.Queue.Dequeue();
      }

      public void WriteIEEEBlock(string command, object data, bool flushAndEND = true)
      {
      }
    }
  }
}
