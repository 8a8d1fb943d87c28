/*
 * Plain data holder for one supply row; every field except Id is nullable, so unset values stay
 * null instead of zero or empty.
 */
namespace AlvoTia.Models;

public class AprovisionModel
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
