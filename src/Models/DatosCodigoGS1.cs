/*
 * Holds parsed GS1 barcode pieces as nullable strings, so leading zeros in Gtin survive.
 */
namespace AlvoTia.Models;

public class DatosCodigoGS1
{
    public string? CodigoFormatoGS1 { get; set; }
    public string? Gtin { get; set; }
    public string? Serie { get; set; }
    public string? Lote { get; set; }
    public string? Vencimiento { get; set; }
}
