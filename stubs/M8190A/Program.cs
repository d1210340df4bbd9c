// Stand-in for the Keysight M8190A instrument: starts M8190AInstrument and prints what it is sent.
// Usage: dotnet run --project stubs/M8190A -- [port] [options]
namespace M8190A
{
  using System;
  using System.Threading;

  public static class Program
  {
    public static void Main(string[] args)
    {
      var instrument = new M8190AInstrument(args.Length > 1 ? args[1] : "002,14B,AMP,SEQ") { Print = Console.WriteLine };
      int port = instrument.Start(args.Length > 0 ? int.Parse(args[0]) : 5025);
      Console.WriteLine("M8190A stand-in listening on 127.0.0.1:" + port + ", options " + instrument.Options);
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
