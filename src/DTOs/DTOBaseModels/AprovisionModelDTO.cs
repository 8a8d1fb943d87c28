/*
 * Holds one provisioning line: serial, description, two code fields, product id, quantity and
 * weight, like LecturaModelDTO, plus a pack number and a per-pack count.
 */
namespace AlvoTia.DTOs.DTOBaseModels
{
    public class AprovisionModelDTO
    {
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
}
