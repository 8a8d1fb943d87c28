using AlvoTia.DataAccess;
using AlvoTia.Models;
using AlvoTia.Utils;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;

namespace AlvoTia.Services;

/// <summary>
/// Declares no fields, so every method works only on the DbContext or LocalDb it is given, plus the
/// shared logger.
/// </summary>
public static class DatabaseService
{
    /// <summary>
    /// Makes the live schema match the model in three passes: drop tables the model lacks, create
    /// missing tables, then for each table add missing columns and drop extra ones. Names are
    /// compared by exact, case-sensitive string equality through List.Contains. The connection is
    /// opened here and closed in the finally block even if a statement throws.
    /// </summary>
    public static void SynchronizeDataBase(DbContext context)
    {

        var model = context.Model;
        var tableNames = model.GetEntityTypes()
            .Select(e => e.GetTableName())
            .ToList();

        // Opening the connection here keeps it open across all the reads and statements below;
        // closing it is left to the finally block.
        var connection = context.Database.GetDbConnection();
        connection.Open();
        try
        {
            var existingTables = new List<string>();
            using (var command = connection.CreateCommand())
            {
                // sqlite_master has one row per schema object, and filtering on type='table'
                // leaves out indexes, views and triggers.
                command.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // sqlite_sequence is the table SQLite keeps for AUTOINCREMENT counters;
                        // skipping it keeps it from being dropped, although no entity maps to it.
                        if (reader.GetString(0) != "sqlite_sequence")
                        {
                            existingTables.Add(reader.GetString(0));
                        }

                    }
                }
            }

            // existingTables still lists dropped tables afterwards, but only model table names are
            // checked against it below, and a dropped name is never one of those.
            foreach (var existingTable in existingTables)
            {
                if (!tableNames.Contains(existingTable))
                {
                    // A table that exists in the file but maps to no entity is dropped together
                    // with all its rows.
                    context.Database.ExecuteSqlRaw($"DROP TABLE [{existingTable}]");
                }
            }

            foreach (var entityType in model.GetEntityTypes())
            {
                var tableName = entityType.GetTableName();

                // A new table starts with only its first property as an INTEGER autoincrement key. Its
                // other columns are added by the column pass below, in the same run.
                if (!existingTables.Contains(tableName))
                {
                    // The first property in the order EF Core returns them becomes the INTEGER key
                    // column, whatever its declared type.
                    var primaryKeyProperty = entityType.GetProperties().First();
                    var columnName = primaryKeyProperty.GetColumnName();

                    context.Database.ExecuteSqlRaw($"CREATE TABLE [{tableName}] ({columnName} INTEGER PRIMARY KEY AUTOINCREMENT)");
                }
                // columns holds every mapped column name of the entity, the key column included,
                // in property order.
                var columns = entityType.GetProperties()
                    .Select(p => p.GetColumnName())
                    .ToList();

                var existingColumns = new List<string>();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"PRAGMA table_info({tableName})";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            existingColumns.Add(reader.GetString(1));
                        }
                    }
                }

                foreach (var column in columns)
                {
                    if (!existingColumns.Contains(column))
                    {
                        // GetColumnType gives the store type from the model; when it is null, the
                        // same property is looked up again through context.Model by the entity's
                        // name.
                        var columnType = entityType.FindProperty(column).GetColumnType() ?? context.Model.FindEntityType(entityType.Name).FindProperty(column).GetColumnType();

                        // ADD COLUMN is issued with no NOT NULL or default clause, so rows already
                        // in the table get NULL in the new column.
                        context.Database.ExecuteSqlRaw($"ALTER TABLE [{tableName}] ADD COLUMN [{column}] {columnType}");
                    }
                }

                foreach (var existingColumn in existingColumns)
                {
                    // Columns no longer in the model are dropped with their data. existingColumns
                    // was read before the add pass, so columns added just above are not in it.
                    if (!columns.Contains(existingColumn))
                        context.Database.ExecuteSqlRaw($"ALTER TABLE [{tableName}] DROP COLUMN [{existingColumn}]");
                }
            }

        }
        finally
        {
            connection.Close();
        }
    }

    /// <summary>
    /// Runs the same steps as SynchronizeDataBase in the same order, awaiting the open, the reads
    /// and each statement. A change to the schema logic in one method needs the same change in the
    /// other.
    /// </summary>
    public static async Task SynchronizeDataBaseAsync(DbContext context)
    {

        var model = context.Model;
        var tableNames = model.GetEntityTypes()
            .Select(e => e.GetTableName())
            .ToList();

        var connection = context.Database.GetDbConnection();
        await connection.OpenAsync();
        try
        {
            var existingTables = new List<string>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                using (var reader = await command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        if (reader.GetString(0) != "sqlite_sequence")
                        {
                            existingTables.Add(reader.GetString(0));
                        }

                    }
                }
            }

            foreach (var existingTable in existingTables)
            {
                if (!tableNames.Contains(existingTable))
                {
                    await context.Database.ExecuteSqlRawAsync($"DROP TABLE [{existingTable}]");
                }
            }

            foreach (var entityType in model.GetEntityTypes())
            {
                var tableName = entityType.GetTableName();

                if (!existingTables.Contains(tableName))
                {
                    var primaryKeyProperty = entityType.GetProperties().First();
                    var columnName = primaryKeyProperty.GetColumnName();

                    await context.Database.ExecuteSqlRawAsync($"CREATE TABLE [{tableName}] ({columnName} INTEGER PRIMARY KEY AUTOINCREMENT)");
                }
                var columns = entityType.GetProperties()
                    .Select(p => p.GetColumnName())
                    .ToList();

                var existingColumns = new List<string>();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"PRAGMA table_info({tableName})";
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            existingColumns.Add(reader.GetString(1));
                        }
                    }
                }

                foreach (var column in columns)
                {
                    if (!existingColumns.Contains(column))
                    {
                        var columnType = entityType.FindProperty(column).GetColumnType() ?? context.Model.FindEntityType(entityType.Name).FindProperty(column).GetColumnType();

                        await context.Database.ExecuteSqlRawAsync($"ALTER TABLE [{tableName}] ADD COLUMN [{column}] {columnType}");
                    }
                }

                foreach (var existingColumn in existingColumns)
                {
                    if (!columns.Contains(existingColumn))
                        await context.Database.ExecuteSqlRawAsync($"ALTER TABLE [{tableName}] DROP COLUMN [{existingColumn}]");
                }
            }

        }
        finally
        {
            // Close is synchronous here, as in SynchronizeDataBase.
            connection.Close();
        }
    }
    /// <summary>
    /// Picks the barcode config for a serial by its length. If the first config whose lartot equals
    /// serial.Length has lartot 14, it is used as is; otherwise the serial's first digit must also
    /// equal empcon. For example, a 13-character serial starting with '2' takes the first config
    /// with lartot 13 and empcon 2, and one starting with a letter looks for empcon 0. Returns null
    /// for an empty serial, when no config matches, when a weighable non-pack config yields no
    /// known product code, or on any exception, which is logged.
    /// </summary>
    public static async Task<BarCodeConfigModel> ObtenerConfiguracionCompatible(string serial, LocalDb db)
    {
        try
        {
            if (serial != "")
            {
                if (db.ConfiguracionesCodigosBarra != null && db.ConfiguracionesCodigosBarra.Count > 0)
                {
                    BarCodeConfigModel config = new BarCodeConfigModel();
                    // item only decides whether the 14-character case applies; for any other
                    // length it is set aside and the search is redone with empcon.
                    var item = db.ConfiguracionesCodigosBarra.FirstOrDefault(x => x.lartot == serial.Length);

                    if (item != null && item.lartot == 14)
                    {
                        config = item;
                    }
                    else
                    {
                        // A first character that is not a digit maps to 0 instead of failing.
                        int primerDigito = int.TryParse(serial[0].ToString(), out int value) ? value : 0;
                        config = db.ConfiguracionesCodigosBarra.FirstOrDefault(x => x.lartot == serial.Length && x.empcon == primerDigito);
                    }

                    if (config == null)
                    {
                        MyLogger.logger.Error("no se encontro ninguna configuracion de cod bar disponible en ObtenerConfiguracionCompatible() para la serial:" + serial);
                        return null;
                    }

                    // For a weighable config that is not a pack, the product code inside the
                    // serial must exist in MaestroProductos before the config is accepted. If the
                    // code cannot be parsed, the exception lands in the catch below and null is
                    // returned.
                    if (config.pesable == 1 && config.espack == 0)
                    {
                        if (string.IsNullOrEmpty(ExtraerCodigoProducto(db, serial, config)))
                        {
                            return null;
                        }
                        return config;
                    }
                    else
                    {
                        return config;
                    }
                }
                else
                {
                    // An empty or missing config list shows an alert on the current Shell page and
                    // then falls through to return null.
                    await Shell.Current.DisplayAlert("ERROR", "No se pudo obtener la configuracion de codigos de barra!", "Ok");
                }

            }

        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(ex, MyLogger.BuildMessage("Error al intentar obtener la configuracion de codigos de barra en SharedTools-GetBarcodeConfig(): " + ex.Message + ex.InnerException?.Message));
        }
        return null;
    }

    /// <summary>
    /// Reads larcod characters starting at the 1-based position ubicod and passes them through
    /// Convert.ToInt32, so leading zeros drop: with ubicod 2 and larcod 5, serial "2001230004567"
    /// gives "00123" and then "123". The result is checked against codigo first and then codabr,
    /// and is returned if either matches. An unknown code logs a warning and yields an empty
    /// string; non-digits, more digits than an int holds, or a range past the serial's end throw to
    /// the caller.
    /// </summary>
    private static string? ExtraerCodigoProducto(LocalDb db, string serial, BarCodeConfigModel config)
    {
        string productCode = Convert.ToString(Convert.ToInt32(serial.Substring(config.ubicod - 1, config.larcod)));

        if (db.MaestroProductos.Any(x => x.codigo == productCode))
        {
            return productCode;
        }
        else if (db.MaestroProductos.Any(x => x.codabr == productCode))
        {
            return productCode;
        }

        MyLogger.logger.Warning("No se pudo obtener el codigo de producto de la serial: " + serial + ", en ExtraerCodigoProducto(), no se encontro el codigo de producto en la base de datos local.");
        return "";
    }
    /// <summary>
    /// Splits a weighable serial into its weight and product code. The list holds the weight text
    /// followed by the code when config.pesable is 1, and only the code otherwise. It returns null
    /// for a null config, a lartot of 0 or a serial whose length differs from lartot, a larpes
    /// below decimals, or any exception; the code entry may be empty when the product is unknown.
    /// </summary>
    public static List<string>? ObtenerPesable(LocalDb db, string serial, BarCodeConfigModel? config)
    {
        try
        {
            List<string> result = new List<string>();

            if (config != null)
            {
                if (config.lartot != 0 && config.lartot == serial.Length)
                {

                    // The code is taken before the weight, and an empty result from
                    // ExtraerCodigoProducto is kept in the list, not rejected.
                    string codigo = ExtraerCodigoProducto(db, serial, config);
                    // characCounter is the 1-based position of the character being copied in the
                    // loops below.
                    int characCounter = 1;

                    if (config.pesable == 1)
                    {
                        if (config.larpes >= config.decimals)
                        {
                            string? pesoTexto;
                            string? pesoCorregido;
                            decimal pesoConvertido;
                            // The weight field is the larpes - 1 characters starting at the
                            // 0-based index ubipes. Convert.ToDecimal parses them with the current
                            // culture, so leading zeros are lost in pesoTexto: "01250" becomes
                            // "1250".
                            decimal pesoDecimal = Convert.ToDecimal(serial.Substring(config.ubipes, config.larpes - 1));
                            pesoTexto = pesoDecimal.ToString();
                            pesoCorregido = "";
                            // For 26-character serials the point is placed in the zero-stripped
                            // pesoTexto, before the character at position posicionPunto. With
                            // decimals 3, "12345" becomes "12.345"; a three-character pesoTexto
                            // moves the point one place left, so "345" becomes "3.45".
                            if (config.lartot == 26)
                            {
                                int posicionPunto;
                                posicionPunto = config.decimals;
                                if (pesoTexto.Length == 3)//esto pasa cuando el peso es de 0,XXXXX
                                {
                                    posicionPunto--;
                                }
                                foreach (char item in pesoTexto)
                                {
                                    if (characCounter == posicionPunto)
                                    {
                                        pesoCorregido = pesoCorregido + '.' + item;
                                    }
                                    else
                                    {
                                        pesoCorregido = pesoCorregido + item;
                                    }
                                    characCounter++;
                                }
                                characCounter = 0;
                            }
                            else
                            {//si el largo del peso extraido es distinto a el peso convertido significa que hay letras; esto genera inconsistencias con el coma/punto
                                int largoPeso = pesoTexto.Length;
                                pesoDecimal = Convert.ToDecimal(serial.Substring(config.ubipes, config.larpes - 1));
                                if (largoPeso == pesoDecimal.ToString().Length)//no hay letras
                                {
                                    // This loop copies the raw field, leading zeros included, and
                                    // puts the point before position decimals + 1, leaving
                                    // decimals digits in front of it: with decimals 2, "01250"
                                    // becomes "01.250", which parses to 1.250.
                                    foreach (char item in serial.Substring(config.ubipes, config.larpes - 1))
                                    {
                                        if (characCounter == config.decimals + 1)
                                        {
                                            pesoCorregido = pesoCorregido + '.' + item;
                                        }
                                        else
                                        {
                                            pesoCorregido = pesoCorregido + item;
                                        }
                                        characCounter++;
                                    }
                                }
                                else//hay letras
                                {
                                    foreach (char item in serial.Substring(config.ubipes, config.larpes - 1).Remove(0, 1))
                                    {
                                        if (characCounter == config.decimals)
                                        {
                                            pesoCorregido = pesoCorregido + '.' + item;
                                        }
                                        else
                                        {
                                            pesoCorregido = pesoCorregido + item;
                                        }
                                        characCounter++;
                                    }
                                }
                            }
                            // The '.' inserted above is the decimal point whatever the device's
                            // culture.
                            pesoConvertido = Convert.ToDecimal(pesoCorregido, System.Globalization.CultureInfo.InvariantCulture);

                            // The weight is added as text in the current culture's format, ahead
                            // of the code added below.
                            result.Add(pesoConvertido.ToString());
                        }
                        else
                        {
                            // A larpes less than decimals rejects the whole serial, not just the
                            // weight.
                            return null;
                        }
                    }

                    result.Add(codigo);

                    return result;
                }
                else
                {
                    MyLogger.logger.Warning("No se obtuvo el codigo ni peso de la serial: " + serial + ", en GetPesable()");
                    return null;
                }
            }
            else
            {
                MyLogger.logger.Error("No se pudo obtener la configuracion de la serial: " + serial + ", en GetPesable()");
                return null;
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar obtener el peso y codigo de la serial " + serial + " en SharedTools-GetPesable(): " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Resolves a non-weighable serial as a whole product barcode, using the first product whose
    /// codbar equals the serial. It returns "0" followed by a code, with the zero in the slot where
    /// ObtenerPesable puts the weight. config is only checked for null and its fields are not read.
    /// Null comes back for a null config, an unknown barcode, a product with no codigo, or an
    /// exception.
    /// </summary>
    public static List<string>? ObtenerNoPesable(LocalDb db, string serial, BarCodeConfigModel? config)
    {
        List<string> noPesable = new List<string>();
        try
        {
            if (config != null)
            {

                MaestroProductoModel producto = db.MaestroProductos.FirstOrDefault(x => x.codbar == serial);

                if (producto != null)
                {
                    // When codigo equals the serial, codbar is returned, which by the lookup above
                    // is also the serial; otherwise the product's own codigo is returned.
                    if (producto.codigo == serial && producto != null)
                    {
                        noPesable.Add("0");
                        noPesable.Add(producto.codbar);
                        return noPesable;
                    }
                    else if (!string.IsNullOrEmpty(producto.codigo))
                    {
                        noPesable.Add("0");
                        noPesable.Add(producto.codigo);
                        return noPesable;
                    }
                    else //esto es si leemos el id de un producto.
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar obtener el producto no pesable en GetNoPesable.", ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Finds the product whose first, second or third pack barcode equals the serial. The result is
    /// the units per pack, a slot tag "P1", "P2" or "P3", and the serial: a match on nropack2 with
    /// cantxpack2 of 12 gives "12", "P2" and the serial. A null config or no match returns null; an
    /// exception is logged and returns the list as built so far, which can be empty instead of
    /// null.
    /// </summary>
    public static List<string>? ObtenerPack(LocalDb db, string serial, BarCodeConfigModel? config)
    {
        List<string> info = new List<string>();
        try
        {
            MaestroProductoModel? seleccionado = null;

            if (config != null)
            {
                // nropack1 is searched across all products before nropack2 and then nropack3, so a
                // serial stored as nropack1 on one product wins over the same value in nropack2 of
                // another.
                seleccionado = db.MaestroProductos.Where(x => x.nropack1 == serial).FirstOrDefault()
                    ?? db.MaestroProductos.Where(x => x.nropack2 == serial).FirstOrDefault()
                    ?? db.MaestroProductos.Where(x => x.nropack3 == serial).FirstOrDefault();
            }

            if (seleccionado != null)
            {
                // The matching slot is identified again on the chosen product, checking 1, 2 and 3
                // in the same order as the search.
                if (!string.IsNullOrEmpty(seleccionado.nropack1) && seleccionado.nropack1 == serial)
                {
                    info.Add(seleccionado.cantxpack1.ToString());
                    info.Add("P1");

                }
                else if (!string.IsNullOrEmpty(seleccionado.nropack2) && seleccionado.nropack2 == serial)
                {
                    info.Add(seleccionado.cantxpack2.ToString());
                    info.Add("P2");
                }
                else if (!string.IsNullOrEmpty(seleccionado.nropack3) && seleccionado.nropack3 == serial)
                {
                    info.Add(seleccionado.cantxpack3.ToString());
                    info.Add("P3");
                }
                info.Add(serial);
            }
            else
            {
                return null;
            }

            return info;
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar obtener el producto no pesable en GetNoPesable.", ex.Message);
        }
        return info;
    }

    /// <summary>
    /// Shortest lartot among all barcode configs, or 0 when there are none or the lookup throws.
    /// </summary>
    public static int ObtenerLargoMinimo(LocalDb db)
    {
        try
        {
            if (db.ConfiguracionesCodigosBarra != null && db.ConfiguracionesCodigosBarra.Count > 0)
            {
                return db.ConfiguracionesCodigosBarra.Min(c => c.lartot);
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(ex, MyLogger.BuildMessage("Error al intentar obtener el largo mínimo en ObtenerLargoMinimo(): " + ex.Message + ex.InnerException?.Message));
        }
        return 0;
    }
    /// <summary>
    /// Longest lartot among all barcode configs, or 0 when there are none or the lookup throws.
    /// </summary>
    public static int ObtenerLargoMaximo(LocalDb db)
    {
        try
        {
            if (db.ConfiguracionesCodigosBarra != null && db.ConfiguracionesCodigosBarra.Count > 0)
            {
                return db.ConfiguracionesCodigosBarra.Max(c => c.lartot);
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(ex, MyLogger.BuildMessage("Error al intentar obtener el largo máximo en ObtenerLargoMaximo(): " + ex.Message + ex.InnerException?.Message));
        }
        return 0;
    }

    /// <summary>
    /// Adds a new header, or for an update removes cabecera and adds it again; the list is then
    /// assigned back to db. Exceptions are caught and logged, not passed on.
    /// </summary>
    private static void AgregarOActualizarCabeceraLectura(LocalDb db, CabeceraLecturaModel cabecera, bool isUpdate = false)
    {
        try
        {
            if (!isUpdate)
            {
                db.CabeceraLecturas.Add(cabecera);
                db.CabeceraLecturas = db.CabeceraLecturas;
            }
            else
            {
                // The update path is given the header instance already in the list, after
                // AgregarOActualizarLecturas has changed its totals.
                db.CabeceraLecturas.Remove(cabecera);
                db.CabeceraLecturas.Add(cabecera);
                db.CabeceraLecturas = db.CabeceraLecturas;

            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar agregar una cabecera de lectura en AgregarCabeceraLectura(): " + ex.Message + ex.InnerException?.Message);
        }
    }

    /**
    * Recibe una nueva lectura.
    * @return retorna el ProductId de la lectura / error
    * @param lectura - objeto que contiene la informacion de una lectura.
    **/
    public static string AgregarOActualizarLecturas(LocalDb db, CabeceraLecturaModel lectura)
    {

        //agregando lectura cruda
        if (lectura != null)
        {
            // The raw reading gets the next Id after the largest one present, or 1 for an empty
            // list: with Ids 1, 2 and 5 it gets 6. Every other field is copied from lectura, so
            // each call leaves one raw row whatever happens to the header.
            LecturaModel lecturaCruda = new LecturaModel
            {
                Id = db.Lecturas.Count > 0 ? db.Lecturas.Max(x => x.Id) + 1 : 1,
                ProductId = lectura.ProductId,
                SerialId = lectura.SerialId,
                Quantity = lectura.Quantity,
                Weight = lectura.Weight,
                Descri = lectura.Descri,
                CODABR = lectura.CODABR,
                CODBAR = lectura.CODBAR,
                cantxpack = lectura.cantxpack,
                nropack = lectura.nropack
            };

            db.Lecturas.Add(lecturaCruda);
            db.Lecturas = db.Lecturas;



            // Headers are grouped by ProductId and by whether the reading was entered by hand,
            // marked by the SerialId "Cargado manualmente"; a product that is both scanned and
            // entered manually has two headers.
            if (lectura.SerialId != "Cargado manualmente")
            {
                if (!db.CabeceraLecturas.Any(x => x.ProductId == lectura.ProductId && x.SerialId != "Cargado manualmente"))//ya ha sido añadido una vez
                {
                    // The first reading of its kind becomes the header itself: the lectura object
                    // passed in is stored, so later totals are added onto that same object.
                    AgregarOActualizarCabeceraLectura(db, lectura, false);
                    return lectura.ProductId;
                }
                else
                {
                    var cabecera = db.CabeceraLecturas.FirstOrDefault(x => x.ProductId == lectura.ProductId && x.SerialId != "Cargado manualmente");
                    if (cabecera != null)
                    {
                        // Totals accumulate: a header at Quantity 2 and Weight 1.5 that receives
                        // Quantity 1 and Weight 0.5 becomes 3 and 2.0.
                        cabecera.Weight = cabecera.Weight + lectura.Weight;
                        cabecera.Quantity = cabecera.Quantity + lectura.Quantity;
                        AgregarOActualizarCabeceraLectura(db, cabecera, true);
                        return cabecera.ProductId;
                    }
                }
            }
            else
            {
                // Manual readings merge only with the manual header of the same product, never
                // with the scanned one.
                if (!db.CabeceraLecturas.Any(x => x.ProductId == lectura.ProductId && x.SerialId == "Cargado manualmente"))
                {
                    AgregarOActualizarCabeceraLectura(db, lectura, false);
                    return lectura.ProductId;
                }
                else
                {
                    var cabecera = db.CabeceraLecturas.FirstOrDefault(x => x.ProductId == lectura.ProductId && x.SerialId == "Cargado manualmente");
                    if (cabecera != null)
                    {
                        cabecera.Weight = cabecera.Weight + lectura.Weight;
                        cabecera.Quantity = cabecera.Quantity + lectura.Quantity;
                        AgregarOActualizarCabeceraLectura(db, cabecera, true);
                        return cabecera.ProductId;
                    }
                }
            }
        }
        // Returns null when lectura is null.
        return null;
    }



    /// <summary>
    /// Same add-or-replace as the reading header, but the update path finds the entry to remove by
    /// product and kind instead of using the instance passed.
    /// </summary>
    private static void AgregarOActualizarCabeceraAprovision(LocalDb db, CabeceraAprovisionesModel cabecera, bool isUpdate = false)
    {
        try
        {
            if (!isUpdate)
            {
                db.CabeceraAprovisiones.Add(cabecera);
                db.CabeceraAprovisiones = db.CabeceraAprovisiones;
            }
            else
            {
                // Removes the header of the same kind as cabecera (scanned or "Cargado manualmente")
                // for the product, then adds cabecera back.
                db.CabeceraAprovisiones.Remove(
                    db.CabeceraAprovisiones.FirstOrDefault(
                        x => x.ProductId == cabecera.ProductId
                        && (x.SerialId == "Cargado manualmente") == (cabecera.SerialId == "Cargado manualmente")
                    )
                );
                db.CabeceraAprovisiones.Add(cabecera);
                db.CabeceraAprovisiones = db.CabeceraAprovisiones;
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar agregar una cabecera de aprovision en AgregarCabeceraAprovision(): " + ex.Message + ex.InnerException?.Message);
        }
    }

    /**Se encarga de agregar las lecturas de aprovisionamientos.
    * Además de buscar y agrupar las lecturas repetidas automaticamente.
    * @return - retorna el ProductId de la lectura.
    **/
    public static string AgregarOActualizarAprovisionamiento(LocalDb db, CabeceraAprovisionesModel aprovision, bool espack = false)
    {
        //agregando lectura cruda
        if (aprovision != null)
        {
            // Unlike the raw reading in AgregarOActualizarLecturas, no Id is set here; the other
            // fields are copied from aprovision.
            AprovisionModel aprovisionCruda = new AprovisionModel
            {
                ProductId = aprovision.ProductId,
                SerialId = aprovision.SerialId,
                Quantity = aprovision.Quantity,
                Weight = aprovision.Weight,
                Descri = aprovision.Descri,
                CODABR = aprovision.CODABR,
                CODBAR = aprovision.CODBAR,
                cantxpack = aprovision.cantxpack,
                nropack = aprovision.nropack
            };

            // Appends the raw reading, so the repeat check sees every earlier one.
            db.Aprovisiones.Add(aprovisionCruda);
            db.Aprovisiones = db.Aprovisiones;

            // Grouping follows AgregarOActualizarLecturas: scanned and hand-entered provisions of
            // a product keep separate headers, and the first of each kind is stored as the header
            // object itself.
            if (aprovision.SerialId != "Cargado manualmente")
            {
                if (!db.CabeceraAprovisiones.Any(x => x.ProductId == aprovision.ProductId && x.SerialId != "Cargado manualmente"))//ya ha sido añadido una vez
                {
                    AgregarOActualizarCabeceraAprovision(db, aprovision, false);
                    return aprovision.ProductId;
                }
                else
                {
                    var cabecera = db.CabeceraAprovisiones.FirstOrDefault(x => x.ProductId == aprovision.ProductId && x.SerialId != "Cargado manualmente");
                    if (cabecera != null)
                    {
                        // Both branches add aprovision.Quantity, so espack does not change the result. A
                        // quantity of 1 adds 1, the same as adding aprovision.Quantity.
                        if (espack)
                        {
                            cabecera.Weight = cabecera.Weight + aprovision.Weight;
                            cabecera.Quantity = cabecera.Quantity + aprovision.Quantity;
                        }
                        else
                        {
                            cabecera.Weight = cabecera.Weight + aprovision.Weight;
                            if (aprovision.Quantity == 1)
                            {
                                cabecera.Quantity = cabecera.Quantity + 1;
                            }
                            else
                            {
                                cabecera.Quantity = cabecera.Quantity + aprovision.Quantity;
                            }
                        }
                        AgregarOActualizarCabeceraAprovision(db, cabecera, true);
                        return cabecera.ProductId;
                    }
                }
            }
            else
            {
                if (!db.CabeceraAprovisiones.Any(x => x.ProductId == aprovision.ProductId && x.SerialId == "Cargado manualmente"))
                {
                    AgregarOActualizarCabeceraAprovision(db, aprovision, false);
                    return aprovision.ProductId;
                }
                else
                {
                    var cabecera = db.CabeceraAprovisiones.FirstOrDefault(x => x.ProductId == aprovision.ProductId && x.SerialId == "Cargado manualmente");
                    if (cabecera != null)
                    {
                        // As in the scanned branch, both espack paths add the same Weight and
                        // Quantity.
                        if (espack)
                        {
                            cabecera.Weight = cabecera.Weight + aprovision.Weight;
                            cabecera.Quantity = cabecera.Quantity + aprovision.Quantity;
                        }
                        else
                        {
                            cabecera.Weight = cabecera.Weight + aprovision.Weight;
                            cabecera.Quantity = cabecera.Quantity + aprovision.Quantity;
                        }
                        AgregarOActualizarCabeceraAprovision(db, cabecera, true);
                        return cabecera.ProductId;
                    }
                }
            }
        }
        // Returns null when aprovision is null.
        return null;
    }
}
