namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Reads one tile of a layer, used to read tiles asynchronously.
    /// </summary>
    public delegate byte[] GetCellDataCallback(int layerIndex, int row, int col);
}
