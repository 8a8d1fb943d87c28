/*
 * Shaped exactly like AprovisionModel and CabeceraAprovisionesModel but kept as its own type;
 * Weight is decimal, so fractional amounts keep exact precision.
 */
namespace AlvoTia.Models;

public class CabeceraLecturaModel
{
    public int Id { get; set; }
    public string? SerialId { get; set; }
    public string? Descri { get; set; }
    public string? CODABR { get; set; }
    public string? CODBAR { get; set; }
    public string? ProductId { get; set; }
    public int? Quantity { get; set; }
    public decimal? Weight { get; set; }
    public string? nropack { get; set; }
    public int? cantxpack { get; set; }
}
