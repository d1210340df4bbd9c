/*
 * Code-behind for the M8190A envelope playback view, a WPF user control whose constructor only
 * loads its XAML layout.
 */
namespace SignalStudio.Hardware.EnvelopePlayback
{
    using System.Windows.Controls;
    
    /// <summary>
    /// M8190AEnvelopePlaybackView
    /// </summary>
    public partial class M8190AEnvelopePlaybackView : UserControl
    {
        /// <summary>
        /// M8190AEnvelopePlaybackView
        /// </summary>
        public M8190AEnvelopePlaybackView()
        {
            this.InitializeComponent();
        }
    }
}
