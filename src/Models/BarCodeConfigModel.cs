/*
 * Plain settings record with no logic; only espack is nullable, so any other unset field reads as
 * zero.
 */
namespace AlvoTia.Models;

public class BarCodeConfigModel
{
    public int numero { get; set; }
    public string? nombre { get; set; }
    public string? descri { get; set; }
    public int lartot { get; set; }
    /// <summary>
    /// Stored as sbyte rather than bool, so values other than 0 and 1 also fit.
    /// </summary>
    public sbyte pesable { get; set; }
    public sbyte repite { get; set; }
    public int ubicod { get; set; }
    public int larcod { get; set; }
    public int ubipes { get; set; }
    public int larpes { get; set; }
    public int empcon { get; set; }
    public int decimals { get; set; }
    public short? espack { get; set; }
}
