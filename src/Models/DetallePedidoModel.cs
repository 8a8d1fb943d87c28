/*
 * SQLite table row keyed by numint, holding a requested amount, a prepared amount and two bool
 * flags.
 */
using SQLite;

namespace AlvoTia.Models;

public class DetallePedidoModel
{
    /// <summary>
    /// A plain insert of a second row with an existing numint is rejected by the table.
    /// </summary>
    [PrimaryKey]
    public int numint { get; set; }
    public string? serial { get; set; }    
    public int? cantPedida { get; set; }
    public string? codigo { get; set; }
    public string? descri { get; set; }
    public string? ubiProducto { get; set; }
    public int? pedido { get; set; }
    public string? estado { get; set; }

    public string? codigoUbi { get; set; }
    public int? cantPreparada { get; set; } = 0;

    public bool fuePreparado { get; set; }= false;

    public bool skipped { get; set; } = false;

    public string? estadoPreparacion { get; set; }
}
