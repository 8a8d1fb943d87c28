/*
 * Error envelope with a state, a numeric code, a type and detail text, plus a list of individual
 * errors.
 */
using System.Collections.Generic;

namespace AlvoTia.DTOs.DTOBaseModels
{
    public class ErrorDetailModelDTO
    {
        /// <summary>
        /// Creates the list up front, so a new instance has an empty errors list, not null.
        /// </summary>
        public ErrorDetailModelDTO()
        {
            errors = new List<ErrorModelDTO>();
        }
        public string state { get; set; }
        public int code { get; set; }

        public string type { get; set; }
        public string detail { get; set; }
        public List<ErrorModelDTO> errors { get; set; }
    }
}
