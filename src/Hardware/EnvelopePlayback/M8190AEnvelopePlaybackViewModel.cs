namespace SignalStudio.Hardware.EnvelopePlayback
{
  using System;
  using System.Globalization;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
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
    /// Connects the model.
    /// </summary>
    public void ModelConnect()
    {
      this.Model.Connect();
    }

    /// <summary>
    /// Menu Download File: downloads a waveform file of sample values separated by commas, spaces
    /// or line breaks.
    /// </summary>
    public void DownloadFile()
    {
      string path = this.OpenFile("Waveform files (*.csv;*.txt)|*.csv;*.txt");
      if (path != null)
      {
        float[] samples = File.ReadAllText(path).Split(new[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
          .Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        ((EnvelopePlaybackModel)this.Model).Download(samples, Path.GetFileName(path));
      }
    }

    /// <summary>
    /// Menu Download MATLAB Waveform: downloads the first numeric variable of a level 5 MAT-file,
    /// compressed or not.
    /// </summary>
    public void DownloadMatlabWaveform()
    {
      string path = this.OpenFile("MATLAB files (*.mat)|*.mat");
      if (path != null)
      {
        byte[] file = File.ReadAllBytes(path);
        // The data elements follow the 128-byte header.
        float[] samples = ReadNumericVariable(file, 128, file.Length);
        if (samples == null)
        {
          throw new InvalidDataException("No numeric variable in " + path);
        }

        ((EnvelopePlaybackModel)this.Model).Download(samples, Path.GetFileName(path));
      }
    }

    /// <summary>
    /// Reads the first numeric matrix among the MAT-file data elements from position to end.
    /// </summary>
    /// <returns>Its real part, or null if there is none.</returns>
    private static float[] ReadNumericVariable(byte[] data, int position, int end)
    {
      while (position < end)
      {
        int next = ReadTag(data, position, out int type, out int offset, out int size);
        float[] samples = null;
        if (type == 15)
        {
          // miCOMPRESSED: a zlib stream holding further data elements.
          using (var zlib = new ZLibStream(new MemoryStream(data, offset, size), CompressionMode.Decompress))
          using (var inflated = new MemoryStream())
          {
            zlib.CopyTo(inflated);
            samples = ReadNumericVariable(inflated.ToArray(), 0, (int)inflated.Length);
          }
        }
        else if (type == 14)
        {
          // miMATRIX: array flags, dimensions, name, then the real part. The numeric classes are
          // mxDOUBLE_CLASS (6) to mxUINT64_CLASS (15).
          int dimensions = ReadTag(data, offset, out _, out int flags, out _);
          int name = ReadTag(data, dimensions, out _, out _, out _);
          int real = ReadTag(data, name, out _, out _, out _);
          if (data[flags] >= 6 && data[flags] <= 15)
          {
            ReadTag(data, real, out int realType, out int realOffset, out int realSize);
            int width = new[] { 0, 1, 1, 2, 2, 4, 4, 4, 0, 8, 0, 0, 8, 8 }[realType];
            samples = Enumerable.Range(0, realSize / width).Select(i => (float)ReadNumber(data, realType, realOffset + (i * width))).ToArray();
          }
        }

        if (samples != null)
        {
          return samples;
        }

        position = next;
      }

      return null;
    }

    /// <summary>
    /// Reads a data element's tag, in its full or its small (4-byte data) form.
    /// </summary>
    /// <returns>The position of the next element.</returns>
    private static int ReadTag(byte[] data, int position, out int type, out int offset, out int size)
    {
      type = BitConverter.ToInt32(data, position);
      if ((type >> 16) != 0)
      {
        size = type >> 16;
        type &= 0xFFFF;
        offset = position + 4;
        return position + 8;
      }

      size = BitConverter.ToInt32(data, position + 4);
      offset = position + 8;
      // Elements are padded to 8 bytes, compressed ones are not.
      return offset + (type == 15 ? size : (size + 7) / 8 * 8);
    }

    private static double ReadNumber(byte[] data, int type, int offset)
    {
      switch (type)
      {
        case 1: return (sbyte)data[offset];
        case 2: return data[offset];
        case 3: return BitConverter.ToInt16(data, offset);
        case 4: return BitConverter.ToUInt16(data, offset);
        case 5: return BitConverter.ToInt32(data, offset);
        case 6: return BitConverter.ToUInt32(data, offset);
        case 7: return BitConverter.ToSingle(data, offset);
        case 9: return BitConverter.ToDouble(data, offset);
        case 12: return BitConverter.ToInt64(data, offset);
        case 13: return BitConverter.ToUInt64(data, offset);
        default: throw new InvalidDataException("Unknown MAT-file data type " + type);
      }
    }
  }
}
