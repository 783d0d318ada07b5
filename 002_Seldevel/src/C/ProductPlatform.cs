namespace C
{
    /// <summary>
    /// Which of the product's programs made a file or report: the PingPlotter app (Player), or the Mac one as such.
    /// </summary>
    public enum ProductPlatform
    {
        Player,
        Mac
    }
}
