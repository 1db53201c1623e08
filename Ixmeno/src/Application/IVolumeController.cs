namespace Ixmeno.Gui
{
    /// <summary>Gives the volume factor that gui sounds are played with.</summary>
    public interface IVolumeController
    {
        /// <remarks />
        double Volume { get; }
    }
}
