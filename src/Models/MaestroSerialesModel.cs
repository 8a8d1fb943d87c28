/*
 * Serial master record: number, article code, serial text and a decimal stock value.
 */
namespace AlvoTia.Models
{
    public class MaestroSerialesModel
    {
        public int nroser {  get; set; }
        public string codart { get; set; }
        public string serial { get; set; }
        public decimal stkfis { get; set; }
    }
}
