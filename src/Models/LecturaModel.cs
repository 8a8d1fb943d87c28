/*
 * Reading record with an integer Id, the LecturaModelDTO fields, and the pack number and per-pack
 * count from AprovisionModelDTO.
 */
namespace AlvoTia.Models
{
    public class LecturaModel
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
}
