/*
 * Holds one reading line: serial, description, two code fields, product id, quantity and weight,
 * all nullable, without AprovisionModelDTO's pack fields.
 */
namespace AlvoTia.DTOs.DTOBaseModels
{
    public class LecturaModelDTO
    {
        public string? SerialId { get; set; }
        public string? Descri { get; set; }
        public string? CODABR { get; set; }
        public string? CODBAR { get; set; }
        public string? ProductId { get; set; }
        public int? Quantity { get; set; }
        public decimal? Weight { get; set; }
    }
}
