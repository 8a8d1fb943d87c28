/*
 * Header of a readings upload with its detail lines, holding the same header fields as
 * CabeceraAprovisionModelDTO.
 */
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using System;
using System.Collections.Generic;

namespace AlvoTia.DTOs
{
    public class SubirLecturasRequestDTO
    {
        public int nroint { get; set; }
        /// <summary>
        /// Has no default, so it stays null unless set, unlike the DateTime.Now default in
        /// CabeceraAprovisionModelDTO.
        /// </summary>
        public DateTime? fecha { get; set; } 
        public string compro { get; set; }
        public string nrocom { get; set; }
        public short deposi { get; set; }
        public string observ { get; set; }
        public short respon { get; set; }
        public int? nrocon { get; set; }
        public int? intdep { get; set; }
        public short? nrodep { get; set; }

        /// <summary>
        /// Has no JsonPropertyName attribute, so its wire name follows the serializer settings; it
        /// starts as an empty list.
        /// </summary>
        public List<LecturaModelDTO> DetalleLectura { get; set; } = new List<LecturaModelDTO>();

    }
}
