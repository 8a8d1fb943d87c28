/*
 * One error entry: numeric code, title, source and detail text.
 */
namespace AlvoTia.DTOs.DTOBaseModels
{
    public class ErrorModelDTO
    {
        public int code { get; set; }
        public string title { get; set; }
        public string source { get; set; }
        public string detail { get; set; }
    }
}
