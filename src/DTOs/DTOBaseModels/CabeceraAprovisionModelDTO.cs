/*
 * Header of a provisioning upload: date, internal and document numbers, deposit, responsible,
 * observations and optional linked numbers, plus its list of lines.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace AlvoTia.DTOs.DTOBaseModels
{
    public class CabeceraAprovisionModelDTO
    {
        /// <summary>
        /// Set to local DateTime.Now when each instance is built, so a header whose date is never
        /// assigned keeps its creation time; it can still be set to null.
        /// </summary>
        public DateTime? fecha { get; set; } = DateTime.Now;
        public int nroint { get; set; }
        public string? compro { get; set; }
        public string? nrocom { get; set; }
        public short deposi { get; set; }
        public string? observ { get; set; }
        public short respon { get; set; }
        public int? nrocon { get; set; }
        public int? intdep { get; set; }
        public short? nrodep { get; set; }

        /// <summary>
        /// System.Text.Json reads and writes this list under the name detallelectura, not
        /// DetalleAprovisiones; it starts empty for each instance.
        /// </summary>
        [JsonPropertyName("detallelectura")]
        public List<AprovisionModelDTO> DetalleAprovisiones { get; set; } = new List<AprovisionModelDTO>();
    }
}
