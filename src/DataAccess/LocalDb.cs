/*
 * Keeps fourteen tables of model records as JSON files in the local application data folder, and
 * caches each table in memory behind a list property. The first read of a property loads its file
 * through TryReadFile. TryReadFile picks the file by the runtime type of the list it is given and
 * hands the parsed list back through that property's setter. Every assignment goes through
 * TryWriteFile and rewrites the whole file. GetFileName links both directions by mapping each list
 * type to a Tables key and then to a file name, and TryClearAll empties all tables by assigning
 * null to each property.
 */
using AlvoTia.Models;
using AlvoTia.Utils;
using Newtonsoft.Json;
using System.Text.Json;

namespace AlvoTia.DataAccess
{
    public class LocalDb
    {
        /// <summary>
        /// One key per table. Each key names one JSON file in the map below and matches one list
        /// property and one branch in both GetFileName and TryReadFile, so these four places have
        /// to stay in step.
        /// </summary>
        private enum Tables
        {
            MaestroProductos,
            ConfiguracionesCodigosBarra,
            UbicacionesArticulos,
            UtilData,
            MaestroSeriales,
            Pedidos,
            Aprovisiones,
            CabeceraAprovisiones,
            DetallesPedidos,
            Lecturas,
            CabeceraLecturas,
            CabeceraHistorial,
            CabeceraLecturasHistorial,
            DetalleLecturasHistorial

        }
        /// <summary>
        /// File name for each table, resolved against the static folder path. Lookups use
        /// GetValueOrDefault, which gives null for a key without an entry; every member of the enum
        /// has an entry here.
        /// </summary>
        private static readonly Dictionary<Tables, string> tables = new()
        {
            { Tables.MaestroProductos, "MaestroProductos.json"},
            { Tables.ConfiguracionesCodigosBarra, "ConfiguracionesCodigosBarra.json"},
            { Tables.UbicacionesArticulos, "UbicacionesArticulos.json"},
            { Tables.UtilData, "UtilData.json"},
            { Tables.MaestroSeriales, "MaestroSeriales.json"},
            { Tables.Pedidos, "Pedidos.json"},
            { Tables.Aprovisiones, "Aprovisiones.json"},
            { Tables.CabeceraAprovisiones, "CabeceraAprovisiones.json"},
            { Tables.DetallesPedidos, "DetallesPedidos.json"},
            { Tables.Lecturas, "Lecturas.json"},
            { Tables.CabeceraLecturas, "CabeceraLecturas.json"},
            { Tables.CabeceraHistorial, "CabeceraHistorial.json"},
            { Tables.CabeceraLecturasHistorial, "CabeceraLecturasHistorial.json"},
            { Tables.DetalleLecturasHistorial, "DetalleLecturasHistorial.json"},
        };
        /// <summary>
        /// Cached product list, loaded from its file on first read and saved on every assignment.
        /// The getter returns the cached list itself, so items added to it or removed from it reach
        /// disk only when a list is assigned to this property again. The other thirteen properties
        /// follow the same pattern, each with its own field and file.
        /// </summary>
        public List<MaestroProductoModel> MaestroProductos
        {
            get
            {
                // A null field means the table has not been loaded yet. Once loaded it is never
                // null again, because the setter also replaces null, so each instance reads a
                // given file at most once.
                if (_maestroProductos == null)
                {
                    // The empty list is stored before the read because GetFileName and TryReadFile
                    // choose the file from the runtime type of the object passed in, and a null
                    // would match none of their type checks. If the file is missing, empty or
                    // unreadable, this empty list is what the getter returns.
                    _maestroProductos ??= [];
                    // On success TryReadFile replaces the field through the setter, so the return
                    // below yields the parsed list rather than the empty one passed here.
                    TryReadFile(_maestroProductos);
                }
                return _maestroProductos;
            }
            set
            {
                // Assigning null is allowed. The next line turns it into an empty list, which is
                // then saved, so the file ends up holding an empty JSON array; TryClearAll relies
                // on this.
                _maestroProductos = value;
                _maestroProductos ??= [];
                // The whole list is serialized and the file rewritten on each assignment. A failed
                // write is only logged, which leaves the new list cached even though the file was
                // not updated.
                TryWriteFile(_maestroProductos);
            }
        }
        /// <summary>
        /// Same lazy load and write-through as MaestroProductos, backed by
        /// ConfiguracionesCodigosBarra.json.
        /// </summary>
        public List<BarCodeConfigModel> ConfiguracionesCodigosBarra
        {
            get
            {
                if (_configuracionesCodigosBarra == null)
                {
                    _configuracionesCodigosBarra ??= [];
                    TryReadFile(_configuracionesCodigosBarra);
                }
                return _configuracionesCodigosBarra;
            }
            set
            {
                _configuracionesCodigosBarra = value;
                _configuracionesCodigosBarra ??= [];
                TryWriteFile(_configuracionesCodigosBarra);
            }
        }
        /// <summary>
        /// Same pattern, backed by UbicacionesArticulos.json.
        /// </summary>
        public List<UbicacionArticuloModel> UbicacionesArticulos
        {
            get
            {
                if (_ubicacionesArticulos == null)
                {
                    _ubicacionesArticulos ??= [];
                    TryReadFile(_ubicacionesArticulos);
                }
                return _ubicacionesArticulos;
            }
            set
            {
                _ubicacionesArticulos = value;
                _ubicacionesArticulos ??= [];
                TryWriteFile(_ubicacionesArticulos);
            }
        }
        /// <summary>
        /// Same pattern, backed by UtilData.json.
        /// </summary>
        public List<UtilDataModel> UtilData
        {
            get
            {
                if (_utilData == null)
                {
                    _utilData ??= [];
                    TryReadFile(_utilData);
                }
                return _utilData;
            }
            set
            {
                _utilData = value;
                _utilData ??= [];
                TryWriteFile(_utilData);
            }
        }

        /// <summary>
        /// Same pattern, backed by MaestroSeriales.json.
        /// </summary>
        public List<MaestroSerialesModel> MaestroSeriales
        {
            get
            {
                if (_maestroSeriales == null)
                {
                    _maestroSeriales ??= [];
                    TryReadFile(_maestroSeriales);
                }
                return _maestroSeriales;
            }
            set
            {
                _maestroSeriales = value;
                _maestroSeriales ??= [];
                TryWriteFile(_maestroSeriales);
            }
        }
        /// <summary>
        /// Same pattern, backed by Pedidos.json.
        /// </summary>
        public List<PedidoModel> Pedidos
        {
            get
            {
                if (_pedidos == null)
                {
                    _pedidos ??= [];
                    TryReadFile(_pedidos);
                }
                return _pedidos;
            }
            set
            {
                _pedidos = value;
                _pedidos ??= [];
                TryWriteFile(_pedidos);
            }
        }
        /// <summary>
        /// Same pattern, backed by Aprovisiones.json.
        /// </summary>
        public List<AprovisionModel> Aprovisiones
        {
            get
            {
                if (_aprovisiones == null)
                {
                    _aprovisiones ??= [];
                    TryReadFile(_aprovisiones);
                }
                return _aprovisiones;
            }
            set
            {
                _aprovisiones = value;
                _aprovisiones ??= [];
                TryWriteFile(_aprovisiones);
            }
        }
        /// <summary>
        /// Same pattern, backed by CabeceraAprovisiones.json.
        /// </summary>
        public List<CabeceraAprovisionesModel> CabeceraAprovisiones
        {
            get
            {
                if (_cabeceraAprovisiones == null)
                {
                    _cabeceraAprovisiones ??= [];
                    TryReadFile(_cabeceraAprovisiones);
                }
                return _cabeceraAprovisiones;
            }
            set
            {
                _cabeceraAprovisiones = value;
                _cabeceraAprovisiones ??= [];
                TryWriteFile(_cabeceraAprovisiones);
            }
        }
        /// <summary>
        /// Same pattern, backed by DetallesPedidos.json.
        /// </summary>
        public List<DetallePedidoModel> DetallesPedidos
        {
            get
            {
                if (_detallesPedidos == null)
                {
                    _detallesPedidos ??= [];
                    TryReadFile(_detallesPedidos);
                }
                return _detallesPedidos;
            }
            set
            {
                _detallesPedidos = value;
                _detallesPedidos ??= [];
                TryWriteFile(_detallesPedidos);
            }
        }
        /// <summary>
        /// Same pattern, backed by Lecturas.json.
        /// </summary>
        public List<LecturaModel> Lecturas
        {
            get
            {
                if (_lecturas == null)
                {
                    _lecturas ??= [];
                    TryReadFile(_lecturas);
                }
                return _lecturas;
            }
            set
            {
                _lecturas = value;
                _lecturas ??= [];
                TryWriteFile(_lecturas);
            }
        }
        /// <summary>
        /// Same pattern, backed by CabeceraLecturas.json.
        /// </summary>
        public List<CabeceraLecturaModel> CabeceraLecturas
        {
            get
            {
                if (_cabeceraLecturas == null)
                {
                    _cabeceraLecturas ??= [];
                    TryReadFile(_cabeceraLecturas);
                }
                return _cabeceraLecturas;
            }
            set
            {
                _cabeceraLecturas = value;
                _cabeceraLecturas ??= [];
                TryWriteFile(_cabeceraLecturas);
            }
        }
        /// <summary>
        /// Same pattern, backed by CabeceraHistorial.json.
        /// </summary>
        public List<CabeceraHistorialModel> CabeceraHistorial
        {
            get
            {
                if (_cabeceraHistorial == null)
                {
                    _cabeceraHistorial ??= [];
                    TryReadFile(_cabeceraHistorial);
                }
                return _cabeceraHistorial;
            }
            set
            {
                _cabeceraHistorial = value;
                _cabeceraHistorial ??= [];
                TryWriteFile(_cabeceraHistorial);
            }
        }
        /// <summary>
        /// Same pattern, backed by CabeceraLecturasHistorial.json.
        /// </summary>
        public List<HistorialCabeceraLecturasModel> CabeceraLecturasHistorial
        {
            get
            {
                if (_cabeceraLecturasHistorial == null)
                {
                    _cabeceraLecturasHistorial ??= [];
                    TryReadFile(_cabeceraLecturasHistorial);
                }
                return _cabeceraLecturasHistorial;
            }
            set
            {
                _cabeceraLecturasHistorial = value;
                _cabeceraLecturasHistorial ??= [];
                TryWriteFile(_cabeceraLecturasHistorial);
            }
        }
        /// <summary>
        /// Same pattern, backed by DetalleLecturasHistorial.json.
        /// </summary>
        public List<HistorialDetalleLecturasModel> DetalleLecturasHistorial
        {
            get
            {
                if (_detalleLecturasHistorial == null)
                {
                    _detalleLecturasHistorial ??= [];
                    TryReadFile(_detalleLecturasHistorial);
                }
                return _detalleLecturasHistorial;
            }
            set
            {
                _detalleLecturasHistorial = value;
                _detalleLecturasHistorial ??= [];
                TryWriteFile(_detalleLecturasHistorial);
            }
        }
        /// <summary>
        /// Folder for all table files, read once when the type is first used. The path is static
        /// while the caches are per instance, so every LocalDb instance reads and writes the same
        /// files but keeps its own copy of each table in memory.
        /// </summary>
        static string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// In-memory copies of the tables, one per property; each stays null until its getter first
        /// runs.
        /// </summary>
        List<MaestroProductoModel> _maestroProductos;
        List<BarCodeConfigModel> _configuracionesCodigosBarra;
        List<UbicacionArticuloModel> _ubicacionesArticulos;
        List<UtilDataModel> _utilData;
        List<MaestroSerialesModel> _maestroSeriales;
        List<PedidoModel> _pedidos;
        List<AprovisionModel> _aprovisiones;
        List<CabeceraAprovisionesModel> _cabeceraAprovisiones;
        List<DetallePedidoModel> _detallesPedidos;
        List<LecturaModel> _lecturas;
        List<CabeceraLecturaModel> _cabeceraLecturas;
        List<CabeceraHistorialModel> _cabeceraHistorial;
        List<HistorialCabeceraLecturasModel> _cabeceraLecturasHistorial;
        List<HistorialDetalleLecturasModel> _detalleLecturasHistorial;

        /// <summary>
        /// Saves one table: the file name comes from the list's runtime type, and the content is
        /// the Newtonsoft JSON of the whole list. Any exception is logged and swallowed, so callers
        /// of the setters never see a failed save.
        /// </summary>
        static void TryWriteFile(object value)
        {
            try
            {
                string fileName = GetFileName(value);
                var data = Newtonsoft.Json.JsonConvert.SerializeObject(value);
                if (!File.Exists(Path.Combine(path, fileName)))
                {
                    File.Create(Path.Combine(path, fileName)).Close();
                }
                File.WriteAllText(Path.Combine(path, fileName), data);
            }
            catch (Exception e)
            {
                MyLogger.logger.Error(e, "Error al intentar escribir los archivos de la base de datos local");
            }
        }

        /// <summary>
        /// Maps a table list to its file name by testing its runtime type against each list type in
        /// turn, and the first match wins. A null or any other type falls through every check and
        /// gets an empty string.
        /// </summary>
        static string GetFileName(object value)
        {
            try
            {
                if (value is List<MaestroProductoModel>)
                {
                    return tables.GetValueOrDefault(Tables.MaestroProductos);
                }
                if (value is List<BarCodeConfigModel>)
                {
                    return tables.GetValueOrDefault(Tables.ConfiguracionesCodigosBarra);
                }
                if (value is List<UbicacionArticuloModel>)
                {
                    return tables.GetValueOrDefault(Tables.UbicacionesArticulos);
                }
                if (value is List<UtilDataModel>)
                {
                    return tables.GetValueOrDefault(Tables.UtilData);
                }
                if (value is List<MaestroSerialesModel>)
                {
                    return tables.GetValueOrDefault(Tables.MaestroSeriales);
                }
                if (value is List<PedidoModel>)
                {
                    return tables.GetValueOrDefault(Tables.Pedidos);
                }
                if (value is List<AprovisionModel>)
                {
                    return tables.GetValueOrDefault(Tables.Aprovisiones);
                }
                if (value is List<CabeceraAprovisionesModel>)
                {
                    return tables.GetValueOrDefault(Tables.CabeceraAprovisiones);
                }
                if (value is List<DetallePedidoModel>)
                {
                    return tables.GetValueOrDefault(Tables.DetallesPedidos);
                }
                if (value is List<LecturaModel>)
                {
                    return tables.GetValueOrDefault(Tables.Lecturas);
                }
                if (value is List<CabeceraLecturaModel>)
                {
                    return tables.GetValueOrDefault(Tables.CabeceraLecturas);
                }
                if (value is List<CabeceraHistorialModel>)
                {
                    return tables.GetValueOrDefault(Tables.CabeceraHistorial);
                }
                if (value is List<HistorialCabeceraLecturasModel>)
                {
                    return tables.GetValueOrDefault(Tables.CabeceraLecturasHistorial);
                }
                if (value is List<HistorialDetalleLecturasModel>)
                {
                    return tables.GetValueOrDefault(Tables.DetalleLecturasHistorial);
                }
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, "Error al intentar obtener el nombre del archivo de la base de datos local");
            }
            return "";
        }

        /// <summary>
        /// Loads one table from disk, and acts only when the file exists and is not empty;
        /// otherwise the caller's empty list stays as the cached value. The parsed list is stored
        /// through the property setter rather than the field, so a successful load also writes the
        /// file back as Newtonsoft's serialization of the parsed list.
        /// </summary>
        void TryReadFile(object value)
        {
            try
            {
                string fileName = GetFileName(value);

                if (File.Exists(Path.Combine(path, fileName)))
                {
                    string data = File.ReadAllText(Path.Combine(path, fileName));
                    // A zero-length file is treated like a missing one: nothing is assigned, the
                    // cached empty list remains and the file is left untouched.
                    if (data != "")
                    {
                        // These type checks mirror GetFileName, so the branch taken deserializes
                        // into the same list type that selected the file.
                        if (value is List<MaestroProductoModel>)
                        {
                            // If the file holds the JSON literal null, the deserializer returns
                            // null and the setter turns it into an empty list before saving.
                            MaestroProductos = JsonConvert.DeserializeObject<List<MaestroProductoModel>>(data);
                            return;
                        }
                        if (value is List<BarCodeConfigModel>)
                        {
                            ConfiguracionesCodigosBarra = JsonConvert.DeserializeObject<List<BarCodeConfigModel>>(data);
                            return;
                        }
                        if (value is List<UbicacionArticuloModel>)
                        {
                            UbicacionesArticulos = JsonConvert.DeserializeObject<List<UbicacionArticuloModel>>(data);
                            return;
                        }
                        if (value is List<UtilDataModel>)
                        {
                            UtilData = JsonConvert.DeserializeObject<List<UtilDataModel>>(data);
                            return;
                        }
                        if (value is List<MaestroSerialesModel>)
                        {
                            MaestroSeriales = JsonConvert.DeserializeObject<List<MaestroSerialesModel>>(data);
                            return;
                        }
                        if (value is List<PedidoModel>)
                        {
                            Pedidos = JsonConvert.DeserializeObject<List<PedidoModel>>(data);
                            return;
                        }
                        if (value is List<AprovisionModel>)
                        {
                            Aprovisiones = JsonConvert.DeserializeObject<List<AprovisionModel>>(data);
                            return;
                        }
                        if (value is List<CabeceraAprovisionesModel>)
                        {
                            CabeceraAprovisiones = JsonConvert.DeserializeObject<List<CabeceraAprovisionesModel>>(data);
                            return;
                        }
                        if (value is List<DetallePedidoModel>)
                        {
                            DetallesPedidos = JsonConvert.DeserializeObject<List<DetallePedidoModel>>(data);
                            return;
                        }
                        if (value is List<LecturaModel>)
                        {
                            Lecturas = JsonConvert.DeserializeObject<List<LecturaModel>>(data);
                            return;
                        }
                        if (value is List<CabeceraLecturaModel>)
                        {
                            CabeceraLecturas = JsonConvert.DeserializeObject<List<CabeceraLecturaModel>>(data);
                            return;
                        }
                        if (value is List<CabeceraHistorialModel>)
                        {
                            CabeceraHistorial = JsonConvert.DeserializeObject<List<CabeceraHistorialModel>>(data);
                            return;
                        }
                        if (value is List<HistorialCabeceraLecturasModel>)
                        {
                            CabeceraLecturasHistorial = JsonConvert.DeserializeObject<List<HistorialCabeceraLecturasModel>>(data);
                            return;
                        }
                        if (value is List<HistorialDetalleLecturasModel>)
                        {
                            DetalleLecturasHistorial = JsonConvert.DeserializeObject<List<HistorialDetalleLecturasModel>>(data);
                            return;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Read failures are not rethrown, so a corrupt file looks the same to callers as
                // an empty table. The file is moved aside to .bak, so the next assignment does
                // not overwrite its records.
                MyLogger.logger.Error(e, "Error al intentar leer los archivos de la base de datos local");
                string file = Path.Combine(path, GetFileName(value));
                // The last argument overwrites any existing backup, so only the latest unreadable
                // copy is kept. The move is not inside a try, so an exception from it leaves the
                // property getter.
                File.Move(file, file + ".bak", true);
            }

        }

        /// <summary>
        /// Empties every table by assigning null to each property. Each setter swaps in an empty
        /// list and saves it, so all fourteen files end up as empty arrays. The caches then hold
        /// empty lists instead of null, so later reads do not go back to disk.
        /// </summary>
        public void TryClearAll()
        {
            try
            {
                MaestroProductos = null;
                ConfiguracionesCodigosBarra = null;
                UbicacionesArticulos = null;
                UtilData = null;
                MaestroSeriales = null;
                Pedidos = null;
                Aprovisiones = null;
                CabeceraAprovisiones = null;
                DetallesPedidos = null;
                Lecturas = null;
                CabeceraLecturas = null;
                CabeceraHistorial = null;
                CabeceraLecturasHistorial = null;
                DetalleLecturasHistorial = null;
            }
            catch (Exception e)
            {
                MyLogger.logger.Error(e, "Error al intentar borrar los archivos de la base de datos local");
            }
        }
    }
}
