namespace Syvator.DigitalSlide
{
    /// <summary>
    /// The way the data file is encrypted.
    /// </summary>
    public enum EncryptType
    {
        None,
        Password
    }
}
